namespace IDBProvider
{
    /// <summary>
    /// A database provider's queries and reports, as the application calls them.
    /// </summary>
    public interface ISqlHelper
    {
        void SetBranchId(long branchId);
    }
}
