namespace Selroro.Common
{
    /// <summary>
    /// A saved report parameter of an action.
    /// </summary>
    public class parameterList
    {
        public int ID { get; set; }
        public int actionID { get; set; }
        public string ParameterName { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Alternative credentials of an action for one database.
    /// </summary>
    public class MultiDbAuthentication
    {
        public int actionID { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseUser { get; set; }
        public string DatabasePass { get; set; }
    }

    /// <summary>
    /// A value given for the parameter row with this ID.
    /// </summary>
    public class cProcessedParameter
    {
        public cProcessedParameter(int parameterID, string value)
        {
            ParameterID = parameterID;
            Value = value;
        }
        public int ParameterID { get; private set; }
        public string Value { get; private set; }
    }
}
