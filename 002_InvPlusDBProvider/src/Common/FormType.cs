namespace Common
{
    /// <summary>
    /// The application's forms, as stored in Layout_Info.layout_type.
    /// </summary>
    public enum FormType
    {
        SalesInvoiceFactory
    }
}
