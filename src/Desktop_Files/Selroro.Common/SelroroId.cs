namespace Selroro.Common
{
    /// <summary>
    /// The form of POST /rrdLine: what to do and the IDs it is done for.
    /// </summary>
    public class SelroroId
    {
        public string IDs { get; set; }
        public string strVal { get; set; }
    }

    /// <summary>
    /// The form of the sales report action.
    /// </summary>
    public class SalesReportData
    {
    }

    /// <summary>
    /// What an action gave back.
    /// </summary>
    public class cResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
