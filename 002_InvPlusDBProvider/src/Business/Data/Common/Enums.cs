namespace Business.Data.Common
{
    /// <summary>
    /// How closing stock is valued; the value of system parameter StockValuationType.
    /// </summary>
    public enum StockValuationType
    {
        Fifo = 1,
        Lifo = 2,
        Average = 3,
        Standard = 4
    }

    /// <summary>
    /// SystemParameter.SystemParameterID of the parameters the code reads.
    /// </summary>
    public enum SystemParameters
    {
        StockValuationType = 44
    }
}
