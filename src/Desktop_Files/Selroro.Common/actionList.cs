/*
 * Plain data classes with public get/set properties and no logic: actionList holds one action's
 * report file, database and logging settings plus three option groups, and actionPrintOptions,
 * actionEmailOptions and actionSaveOptions hold those groups. Nothing here validates or fills in
 * values, so every string starts null, every bool false and every int 0 until a caller sets it.
 */
namespace Selroro.Common
{
    /// <summary>
    /// One action of the actions file: the report to load and what to do with it.
    /// </summary>
    public class actionList
    {
        public int ID { get; set; }
        public string controlDisplayName { get; set; }
        public string controlFileName { get; set; }
        /// <summary>
        /// This is separate from SaveOptions.FileName, and the two values may differ.
        /// </summary>
        public string FileName { get; set; }
        public string FileType { get; set; }
        public bool DatabaseLogin { get; set; }
        public string DatabaseUser { get; set; }
        public string DatabasePassword { get; set; }
        public string DatabaseServer { get; set; }
        public string DatabaseDB { get; set; }
        public bool DiscardSavedData { get; set; }
        public bool ParametersSpecified { get; set; }
        public bool LoggingEnabled { get; set; }
        public string LogDirectory { get; set; }
        public string LogFileName { get; set; }
        /// <summary>
        /// The three option groups are references that start null, so a caller must assign one
        /// before reading its members.
        /// </summary>
        public actionPrintOptions PrintOptions { get; set; }
        public actionEmailOptions EmailOptions { get; set; }
        public actionSaveOptions SaveOptions { get; set; }
    }

    public class actionPrintOptions
    {
        public string PrinterName { get; set; }
        /// <summary>
        /// Like AttachmentFormat and FileFormat, this is a free string that nothing in these
        /// classes checks against allowed values.
        /// </summary>
        public string PrintOrientation { get; set; }
        public bool PrintSupressIfNoRecords { get; set; }
    }

    public class actionEmailOptions
    {
        public string AttachmentFileName { get; set; }
        public string AttachmentFormat { get; set; }
        public bool EmailSupressIfNoRecords { get; set; }
        public string pdfPassword { get; set; }
        public string Body { get; set; }
        public string Recipients { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string FromAddress { get; set; }
        public string Subject { get; set; }
        public bool RequestReadReceipt { get; set; }
        public string SMTPServer { get; set; }
        /// <summary>
        /// Because this is an int, an unset port reads 0 rather than being absent.
        /// </summary>
        public int SMTPPort { get; set; }
        public bool SMTPAuthentication { get; set; }
        public string SMTPUser { get; set; }
        public string SMTPPassword { get; set; }
        public bool UseSSL { get; set; }
    }

    public class actionSaveOptions
    {
        public string DestinationDirectory { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public bool SaveSupressIfNoRecords { get; set; }
        public string pdfPassword { get; set; }
    }
}
