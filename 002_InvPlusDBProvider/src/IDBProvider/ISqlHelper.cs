namespace IDBProvider
{
    /// <summary>
    /// A database provider's queries and reports, as the application holds them.
    /// </summary>
    public interface ISqlHelper
    {
    }
}
