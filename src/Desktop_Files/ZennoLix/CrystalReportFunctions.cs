/*
 * Builds Crystal Reports documents for one configured action and delivers them by printing,
 * emailing an export, or saving an export to disk. getCrystalReport loads the report file,
 * decrypting it first when needed, then applies database logons, per-database alternate
 * credentials and parameter values, and returns the document with success and errorMessage passed
 * back by ref. The caller then hands that document to printCrystalReport, emailCrystalReport or
 * saveCrystalReport, and each of these closes and disposes it on the path that returns true. Every
 * method selects its action with iRecordNumber and checks the licence string to turn features on
 * or off. Export settings for each format come from fileIO.readFormatsConfigFile, which supplies
 * defaults when a key is absent.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Selroro.Common;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.IO;
using System.Net.Mail;

namespace ZennoLix
{
    /// <summary>
    /// Stateless helpers. Nothing is shared between calls except the ReportDocument the caller
    /// passes from the loader to one delivery method.
    /// </summary>
    internal static class CrystalReportFunctions
    {
        /// <summary>
        /// Returns a loaded and configured ReportDocument for ActiveActionList[iRecordNumber], or
        /// null with success set to false and errorMessage filled in. Any exception, including a
        /// bad index or a parameter name the report lacks, ends in the outer catch rather than
        /// escaping. Parameters and alternate credentials are matched to the action by its ID, so
        /// entries for other actions in the shared arrays are ignored.
        /// </summary>
        public static ReportDocument getCrystalReport(actionList[] ActiveActionList, parameterList[] ActiveParameterList, MultiDbAuthentication[] ActiveMultiDBAuthList, int iRecordNumber, ref bool success, ref string errorMessage)
        {
            // These locals are reused across the table loops below. They keep no meaning between
            // loops.
            Table tblDBTable = null;
            TableLogOnInfo tliLogon = null;
            ConnectionInfo ciConnect = null;
            // Holds either the decrypted temporary path or the action's own FileName. The
            // temp-file cleanup after loading depends on which of the two it is.
            string fileName;
            
            try
            {

                // Under the free-version licence string, encrypted reports are refused before any
                // decryption is attempted. The comparison is an exact string match on the licence
                // text.
                if (licenseFunctions.getLicensedVersion().ToString() == "Selroro (Free Version)" && ActiveActionList[iRecordNumber].FileType == "Encrypted Report")
                {
                    success = false;
                    errorMessage = "Trying to open an Encrypted Report which is only supported by Selroro Pro or greater. Please check your registration and try again.";
                    return null;
                }

                // Decrypt the file if necessary

                if (ActiveActionList[iRecordNumber].FileType == "Encrypted Report")
                {
                    // Crypt.DecryptFile returns the path the report is loaded from. The check
                    // below treats a null or empty result as a failed decryption.
                    fileName = Crypt.DecryptFile(ActiveActionList[iRecordNumber].FileName);

                    if (String.IsNullOrEmpty(fileName))
                    {
                        success = false;
                        errorMessage = "Unable to decrypt the Crystal Report file. Please verify your registration and try again.";
                        return null;
                    }

                }
                else
                {
                    fileName = ActiveActionList[iRecordNumber].FileName;
                }
                


                // Created only once a usable path is known. The delivery methods take ownership of
                // it from here.
                ReportDocument crReport = new ReportDocument();

                try
                {
                    // OpenReportByTempCopy makes the engine work from its own copy of the file.
                    // That is what allows the decrypted file to be deleted right after loading.
                    crReport.Load(fileName, OpenReportMethod.OpenReportByTempCopy);
                }
                catch (Exception ex)
                {
                    success = false;
                    errorMessage = ex.Message;
                    // The load error is passed on with a hint about file access rights appended,
                    // because the process account must be able to read the RPT path.
                    errorMessage = errorMessage + "  Please ensure that the service is running as a user with file access to the location of this RPT file.";
                    return null;
                }

                // Did we decrypt the file?

                try
                {
                    // Only a file ending in "tmp" that sits directly in the temp directory is
                    // deleted. GetTempPath ends with a separator, hence the added backslash: a
                    // file named abc.tmp in the user's Temp folder has a directory name plus "\"
                    // equal to GetTempPath, so it is removed. Plain reports elsewhere never match
                    // this test.
                    if (fileName.EndsWith("tmp") && Path.GetDirectoryName(fileName) + "\\" == Path.GetTempPath())
                    {
                        File.Delete(fileName);
                    }
                }
                catch
                {
                    // Ignore errors on deletion
                }
                

                // Action-level login builds one ConnectionInfo from the action's user and
                // password. Server and database default to those stored in the report.
                if (ActiveActionList[iRecordNumber].DatabaseLogin == true)
                {
                    ciConnect = new ConnectionInfo();
                    ciConnect.UserID = ActiveActionList[iRecordNumber].DatabaseUser;
                    ciConnect.Password = ActiveActionList[iRecordNumber].DatabasePassword;
                    // Server and database defaults are taken from the first table. A report with
                    // no tables throws here, and the outer catch turns that into a failed load.
                    ciConnect.ServerName = crReport.Database.Tables[0].LogOnInfo.ConnectionInfo.ServerName;
                    ciConnect.DatabaseName = crReport.Database.Tables[0].LogOnInfo.ConnectionInfo.DatabaseName;

                    // A non-empty action server overrides the server stored in the report. An
                    // empty one keeps the report's server.
                    if (!String.IsNullOrEmpty(ActiveActionList[iRecordNumber].DatabaseServer))
                    {
                        ciConnect.ServerName = ActiveActionList[iRecordNumber].DatabaseServer;
                    }

                    // The same fallback applies to the database name: an empty action field keeps
                    // the name taken from table 0.
                    if (!String.IsNullOrEmpty(ActiveActionList[iRecordNumber].DatabaseDB))
                    {
                        ciConnect.DatabaseName = ActiveActionList[iRecordNumber].DatabaseDB;
                    }

                    foreach (Table tblDBTableFor in crReport.Database.Tables)
                    {
                        tblDBTable = tblDBTableFor;
                        // Only tables that already store a user ID or a password receive the new
                        // logon. Tables with neither keep their own. The single | evaluates both
                        // tests, but neither has side effects, so the result matches ||.
                        if (!String.IsNullOrEmpty(tblDBTable.LogOnInfo.ConnectionInfo.UserID) | !String.IsNullOrEmpty(tblDBTable.LogOnInfo.ConnectionInfo.Password))
                        {
                            tliLogon = tblDBTable.LogOnInfo;
                            // Every matching table receives the same ciConnect instance. Changing
                            // it after this loop would affect all of those tables.
                            tliLogon.ConnectionInfo = ciConnect;
                            tblDBTable.ApplyLogOnInfo(tliLogon);
                        }
                    }

                    // With more than one data source connection, the first connection is also set
                    // straight from the action fields. Unlike ciConnect, empty action values are
                    // passed through here instead of falling back to the report's values.
                    if (crReport.DataSourceConnections.Count > 1)
                    {
                        crReport.DataSourceConnections[0].SetConnection(ActiveActionList[iRecordNumber].DatabaseServer, ActiveActionList[iRecordNumber].DatabaseDB, ActiveActionList[iRecordNumber].DatabaseUser, ActiveActionList[iRecordNumber].DatabasePassword);
                    }
                }

                // Alternate per-database credentials are applied only when the licence string is
                // not the free version.
                if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)")
                {
                    // Process Alt Credentials

                    foreach (Table tblDBTableFor in crReport.Database.Tables)
                    {
                        tblDBTable = tblDBTableFor;
                        // Every slot of the array is scanned and null slots are skipped. An entry
                        // applies when its actionID equals this action's ID and its DatabaseName
                        // equals the table's database name, compared case-sensitively. If several
                        // entries match, the last one applied wins.
                        for (int i = 0; i <= ActiveMultiDBAuthList.GetUpperBound(0); i++)
                        {
                            if (ActiveMultiDBAuthList[i] != null && ActiveMultiDBAuthList[i].actionID == ActiveActionList[iRecordNumber].ID && tblDBTable.LogOnInfo.ConnectionInfo.DatabaseName == ActiveMultiDBAuthList[i].DatabaseName)
                            {
                                // The table's logon is edited in place and then re-applied, so
                                // user and password change while server and database stay as
                                // stored.
                                tblDBTable.LogOnInfo.ConnectionInfo.UserID = ActiveMultiDBAuthList[i].DatabaseUser;
                                tblDBTable.LogOnInfo.ConnectionInfo.Password = ActiveMultiDBAuthList[i].DatabasePass;
                                tblDBTable.ApplyLogOnInfo(tblDBTable.LogOnInfo);
                            }
                        }
                    }

                    // Subreports have their own table collections, so the same matching is
                    // repeated for each one. Without it, subreport tables would keep their stored
                    // credentials.
                    for (int i = 0; i <= crReport.Subreports.Count - 1; i++)
                    {
                        foreach (Table tblDBTableFor in crReport.Subreports[i].Database.Tables)
                        {
                            tblDBTable = tblDBTableFor;
                            for (int j = 0; j <= ActiveMultiDBAuthList.GetUpperBound(0); j++)
                            {
                                if (ActiveMultiDBAuthList[j] != null && ActiveMultiDBAuthList[j].actionID == ActiveActionList[iRecordNumber].ID && tblDBTable.LogOnInfo.ConnectionInfo.DatabaseName == ActiveMultiDBAuthList[j].DatabaseName)
                                {
                                    tblDBTable.LogOnInfo.ConnectionInfo.UserID = ActiveMultiDBAuthList[j].DatabaseUser;
                                    tblDBTable.LogOnInfo.ConnectionInfo.Password = ActiveMultiDBAuthList[j].DatabasePass;
                                    tblDBTable.ApplyLogOnInfo(tblDBTable.LogOnInfo);
                                }
                            }
                        }
                    }


                }

                // When the action asks to discard saved data, the report option that keeps saved
                // data with the report is turned off.
                if (ActiveActionList[iRecordNumber].DiscardSavedData == true)
                {
                    crReport.ReportOptions.EnableSaveDataWithReport = false;
                }

                // Parameter values apply only when the action flags them. Otherwise the report
                // keeps its stored parameter values.
                if (ActiveActionList[iRecordNumber].ParametersSpecified == true)
                {
                    ParameterFieldDefinition crParameterFieldDefinition = null;

                    for (int i = 0; i <= ActiveParameterList.GetUpperBound(0); i++)
                    {
                        // Each matching list entry sets one named parameter field. A name the
                        // report does not define makes the lookup throw, which fails the whole
                        // load.
                        if (ActiveParameterList[i].actionID == ActiveActionList[iRecordNumber].ID)
                        {
                            ParameterValues paramVals = new ParameterValues();

                            crParameterFieldDefinition = crReport.DataDefinition.ParameterFields[ActiveParameterList[i].ParameterName];
                            paramVals = crParameterFieldDefinition.CurrentValues;
                            // Current values are cleared first so the new values replace any
                            // stored ones instead of being added to them.
                            paramVals.Clear();

                            // Value syntax: commas separate entries and a colon marks a range.
                            // This branch builds discrete values when there is no colon at all, or
                            // when the field is a date, time or datetime field and every comma
                            // piece parses as a DateTime. For example, "A,B,C" gives three
                            // discrete values, and "08:00,17:30" on a time field gives two
                            // discrete times even though it contains colons.
                            if (ActiveParameterList[i].Value.IndexOf(":") == -1 | ((crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateTimeParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.TimeParameter) && Array.TrueForAll(ActiveParameterList[i].Value.Split(','), value => DateTime.TryParse(value, out _))))
                            {
                                for(int j=0; j <= ActiveParameterList[i].Value.Split(',').GetUpperBound(0); j++)
                                {
                                    ParameterDiscreteValue discreteValue = new ParameterDiscreteValue();
                                    if (crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateTimeParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.TimeParameter)
                                    {
                                        // Date-kind pieces are converted with Convert.ToDateTime.
                                        // A colon-free piece that is not a valid date throws here
                                        // and fails the load.
                                        discreteValue.Value = Convert.ToDateTime(ActiveParameterList[i].Value.Split(',')[j]);
                                    }
                                    else
                                    {
                                        // Non-date fields receive the raw string pieces, numeric
                                        // fields included. No trimming is done, so "A, B" gives "
                                        // B" with a leading space.
                                        discreteValue.Value = ActiveParameterList[i].Value.Split(',')[j];
                                    }
                                    paramVals.Add(discreteValue);
                                }
                            }
                            else if (ActiveParameterList[i].Value.IndexOf(":") != -1 & ActiveParameterList[i].Value.IndexOf(",") == -1)
                            {
                                ParameterRangeValue rangeValue = new ParameterRangeValue();
                                if (crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateTimeParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.TimeParameter)
                                {
                                    rangeValue.StartValue = Convert.ToDateTime(ActiveParameterList[i].Value.Split(':')[0]);
                                    // For date kinds, an end earlier than the start sets no end
                                    // value. The upper bound becomes NoBound instead, giving an
                                    // open-ended range from the start.
                                    if (Convert.ToDateTime(ActiveParameterList[i].Value.Split(':')[1]) >= Convert.ToDateTime(ActiveParameterList[i].Value.Split(':')[0]))
                                    {
                                        rangeValue.EndValue = Convert.ToDateTime(ActiveParameterList[i].Value.Split(':')[1]);
                                    }
                                    else
                                    {
                                        rangeValue.UpperBoundType = RangeBoundType.NoBound;
                                    }
                                }
                                else
                                {
                                    // Non-date ranges keep both ends as strings. A value with a
                                    // colon but nothing after it gives an empty end value.
                                    rangeValue.StartValue = ActiveParameterList[i].Value.Split(':')[0];
                                    rangeValue.EndValue = ActiveParameterList[i].Value.Split(':')[1];
                                }
                                paramVals.Add(rangeValue);
                            }
                            else
                            {
                                // The remaining case has both commas and colons and produces one
                                // range per comma piece. For example, "1:10,20:30" gives ranges
                                // 1–10 and 20–30. Every piece must contain a colon, otherwise
                                // indexing [1] throws and the load fails.
                                for (int j = 0; j <= ActiveParameterList[i].Value.Split(',').GetUpperBound(0); j++)
                                {
                                    ParameterRangeValue rangeValue = new ParameterRangeValue();
                                    if (crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateTimeParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.DateParameter | crParameterFieldDefinition.ParameterValueKind == ParameterValueKind.TimeParameter)
                                    {
                                        rangeValue.StartValue = Convert.ToDateTime(ActiveParameterList[i].Value.Split(',')[j].Split(':')[0]);
                                        if (Convert.ToDateTime(ActiveParameterList[i].Value.Split(',')[j].Split(':')[1]) >= Convert.ToDateTime(ActiveParameterList[i].Value.Split(',')[j].Split(':')[0]))
                                        {
                                            rangeValue.EndValue = Convert.ToDateTime(ActiveParameterList[i].Value.Split(',')[j].Split(':')[1]);
                                        }
                                        else
                                        {
                                            // This is the same open-ended rule as the single-range
                                            // case, applied to each comma piece separately.
                                            rangeValue.UpperBoundType = RangeBoundType.NoBound;
                                        }
                                    }
                                    else
                                    {
                                        rangeValue.StartValue = ActiveParameterList[i].Value.Split(',')[j].Split(':')[0];
                                        rangeValue.EndValue = ActiveParameterList[i].Value.Split(',')[j].Split(':')[1];
                                    }
                                    paramVals.Add(rangeValue);
                                }
                            }
                            // Values take effect only once applied to the definition. Building
                            // paramVals alone changes nothing in the report.
                            crParameterFieldDefinition.ApplyCurrentValues(paramVals);
                        }
                    }
                }

                // The load is logged only for non-free licences with logging enabled. The log path
                // is LogDirectory and LogFileName joined with a backslash, and the entry records
                // the action's original FileName, not the decrypted temp path.
                if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].LoggingEnabled == true)
                {
                    fileIO.writeLogFile(ActiveActionList[iRecordNumber].LogDirectory + "\\" + ActiveActionList[iRecordNumber].LogFileName, ActiveActionList[iRecordNumber].FileName);
                }
                // Success is set only after every step has passed. Each early return above leaves
                // it false.
                success = true;
                return crReport;
            }
            catch (Exception e)
            {
                // Any failure returns null. The ReportDocument created before the failure is not
                // returned to the caller.
                success = false;
                errorMessage = e.Message;
                return null;
            }

        }


        /// <summary>
        /// Sends the report to the action's printer and then closes and disposes it. Returns false
        /// with errorMessage on any exception, and in that case the document is left open.
        /// </summary>
        public static bool printCrystalReport(ReportDocument crReport, actionList[] ActiveActionList, int iRecordNumber, ref string errorMessage)
        {
            try
            {
                // The printer name is copied unchanged. An unknown name makes the engine throw,
                // which ends in the catch.
                crReport.PrintOptions.PrinterName = ActiveActionList[iRecordNumber].PrintOptions.PrinterName;

                // Only the exact strings "Portrait" and "Landscape" are recognised. Anything else,
                // including null, uses the default orientation.
                switch (ActiveActionList[iRecordNumber].PrintOptions.PrintOrientation)
                {
                    case "Portrait":
                        crReport.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                        break;
                    case "Landscape":
                        crReport.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
                        break;
                    default:
                        crReport.PrintOptions.PaperOrientation = PaperOrientation.DefaultPaperOrientation;
                        break;
                }

                // This reduces to: print unless suppression is on and the report has zero rows.
                // With suppression off, the row count is never read.
                if (!ActiveActionList[iRecordNumber].PrintOptions.PrintSupressIfNoRecords || (ActiveActionList[iRecordNumber].PrintOptions.PrintSupressIfNoRecords && crReport.Rows.Count > 0))
                {
                    // Arguments are one copy, collated, and start and end page 0, which the engine
                    // takes as the whole report.
                    crReport.PrintToPrinter(1, true, 0, 0);
                }
                // The document is closed even when printing was suppressed, so the caller cannot
                // reuse it after a true result.
                crReport.Close();
                crReport.Dispose();
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Exports the report to the temp directory in the chosen format, optionally protects a PDF
        /// with a password, then emails it either as an attachment or as inline HTML. Temp files
        /// listed for deletion are removed after sending. Returns false with errorMessage on any
        /// exception, which also skips the close and the cleanup.
        /// </summary>
        public static bool emailCrystalReport(ReportDocument crReport, actionList[] ActiveActionList, int iRecordNumber, ref string errorMessage)
        {
            try
            {
                ExportOptions exportOptions;
                DiskFileDestinationOptions diskFileDestinationOptions;
                // This is the temp directory path with a trailing separator, so file names are
                // appended by plain concatenation.
                string tmpFile = Path.GetTempPath();
                // The export file name comes from the configured attachment name without its
                // extension; for example, "Sales.pdf" gives "Sales". The HTML cases replace it
                // with the report's own file name.
                string tmpFileNoExtension = Path.GetFileNameWithoutExtension(ActiveActionList[iRecordNumber].EmailOptions.AttachmentFileName);
                string attachmentFileName = null;
                // Collects the temp files to remove after the message is sent. Only files added to
                // it are deleted.
                ArrayList tmpFilesToDelete = new ArrayList();
                string selectedExportFormat;
                string fileExtension;
                // The source report's extension is used only to refuse RPT export of ".ert" files.
                fileExtension = Path.GetExtension(ActiveActionList[iRecordNumber].FileName);

                // Export to disk

                exportOptions = crReport.ExportOptions;
                diskFileDestinationOptions = new DiskFileDestinationOptions();
                // The destination object is attached before its DiskFileName is set. The switch
                // fills in the name, and it can still change until Export runs.
                exportOptions.ExportDestinationOptions = diskFileDestinationOptions;
                exportOptions.ExportDestinationType = ExportDestinationType.DiskFile;

                selectedExportFormat = ActiveActionList[iRecordNumber].EmailOptions.AttachmentFormat;

                // The format is chosen by its exact display string. Unrecognised values fall to
                // the default case, which exports PDF with the same settings as the PDF case.
                switch (selectedExportFormat)
                {
                    case "Adobe Acrobat (PDF)":
                        exportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;

                        PdfFormatOptions pdfFormatOptions = CrystalDecisions.Shared.ExportOptions.CreatePdfFormatOptions();
                        // Each setting is read from a section and key of the formats config, with
                        // the string given as the default. A malformed stored value makes Convert
                        // throw and the whole email fails.
                        pdfFormatOptions.CreateBookmarksFromGroupTree = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "CreateBookmarksFromGroupTree", "False"));
                        pdfFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "FirstPageNumber", "1"));
                        pdfFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "LastPageNumber", "999"));
                        pdfFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "PrintOnLoad", "False"));
                        pdfFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = pdfFormatOptions;
                        // For example, the temp directory plus "Sales" plus ".pdf" is the exported
                        // path. The attachment shown to recipients is named "Sales.pdf".
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".pdf";
                        attachmentFileName = tmpFileNoExtension + ".pdf";
                        break;
                    case "Crystal Reports (RPT)":
                        // RPT export is refused for ".ert" sources. This return happens before
                        // Close, so the document stays open.
                        if (fileExtension == ".ert")
                        {
                            errorMessage = "Cannot export encrypted reports to RPT format.";
                            return false;
                        }
                        exportOptions.ExportFormatType = ExportFormatType.CrystalReport;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".rpt";
                        attachmentFileName = tmpFileNoExtension + ".rpt";
                        break;
                    case "Inline HTML 3.2 (Pro Version Only)":
                        exportOptions.ExportFormatType = ExportFormatType.HTML32;
                        HTMLFormatOptions htmlFormatOptions = new HTMLFormatOptions();

                        htmlFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML32", "FirstPageNumber", "1"));
                        htmlFormatOptions.HTMLEnableSeparatedPages = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "HTMLEnableSeparatedPages", "True"));
                        htmlFormatOptions.HTMLHasPageNavigator = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "HTMLHasPageNavigator", "True"));
                        htmlFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML32", "LastPageNumber", "999"));
                        htmlFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "UsePageRange", "False"));

                        // Inline HTML uses the report's file name, not the attachment name. For a
                        // report "Sales.rpt", HTMLFileName is "Sales.html" and DiskFileName is the
                        // temp directory plus "Sales\Sales.html", which is the path later read
                        // into the message body.
                        htmlFormatOptions.HTMLBaseFolderName = tmpFile;
                        tmpFileNoExtension = Path.GetFileNameWithoutExtension(ActiveActionList[iRecordNumber].FileName);
                        attachmentFileName = tmpFileNoExtension + ".html";
                        htmlFormatOptions.HTMLFileName = attachmentFileName;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + "\\" + attachmentFileName;
                        exportOptions.ExportFormatOptions = htmlFormatOptions;
                        break;
                    case "Inline HTML 4.0 (Pro Version Only)":
                        exportOptions.ExportFormatType = ExportFormatType.HTML40;
                        HTMLFormatOptions htmlFormatOptions2 = new HTMLFormatOptions();

                        htmlFormatOptions2.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML40", "FirstPageNumber", "1"));
                        htmlFormatOptions2.HTMLEnableSeparatedPages = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "HTMLEnableSeparatedPages", "True"));
                        htmlFormatOptions2.HTMLHasPageNavigator = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "HTMLHasPageNavigator", "True"));
                        htmlFormatOptions2.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML40", "LastPageNumber", "999"));
                        htmlFormatOptions2.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "UsePageRange", "False"));

                        htmlFormatOptions2.HTMLBaseFolderName = tmpFile;
                        tmpFileNoExtension = Path.GetFileNameWithoutExtension(ActiveActionList[iRecordNumber].FileName);
                        attachmentFileName = tmpFileNoExtension + ".html";
                        htmlFormatOptions2.HTMLFileName = attachmentFileName;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + "\\" + attachmentFileName;
                        exportOptions.ExportFormatOptions = htmlFormatOptions2;
                        break;
                    case "Microsoft Excel 97-2000 (XLS)":
                        exportOptions.ExportFormatType = ExportFormatType.Excel;
                        ExcelFormatOptions excelFormatOptions = new ExcelFormatOptions();

                        excelFormatOptions.ConvertDateValuesToString = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ConvertDateValuesToString", "False"));
                        // The area group number is read as a 16-bit value. Any setting that does
                        // not fit causes Convert to throw.
                        excelFormatOptions.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("Excel", "ExcelAreaGroupNumber", "0"));
                        // Enum.Parse accepts the numeric text stored in the config, so "0" maps to
                        // the enum member with value 0.
                        excelFormatOptions.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("Excel", "ExcelAreaType", "0"));
                        excelFormatOptions.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions.ExcelTabHasColumnHeadings = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExcelTabHasColumnHeadings", "False"));
                        excelFormatOptions.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions.ExportPageBreaksForEachPage = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExportPageBreaksForEachPage", "False"));
                        excelFormatOptions.ExportPageHeadersAndFooters = (ExportPageAreaKind)Enum.Parse(typeof(ExportPageAreaKind), fileIO.readFormatsConfigFile("Excel", "ExportPageHeadersAndFooters", "1"));
                        excelFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "FirstPageNumber", "1"));
                        excelFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "LastPageNumber", "999"));
                        excelFormatOptions.ShowGridLines = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ShowGridLines", "False"));
                        excelFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions;

                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".xls";
                        attachmentFileName = tmpFileNoExtension + ".xls";

                        break;
                    case "Microsoft Excel 97-2000 - Data Only (XLS)":
                        exportOptions.ExportFormatType = ExportFormatType.ExcelRecord;
                        // The data-only XLS export uses ExcelDataOnlyFormatOptions, which has its
                        // own keys under the ExcelRecord section.
                        ExcelDataOnlyFormatOptions excelFormatOptions2 = new ExcelDataOnlyFormatOptions();

                        excelFormatOptions2.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelAreaGroupNumber", "0"));
                        excelFormatOptions2.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("ExcelRecord", "ExcelAreaType", "0"));
                        excelFormatOptions2.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions2.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions2.ExportImages = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportImages", "False"));
                        excelFormatOptions2.ExportObjectFormatting = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportObjectFormatting", "False"));
                        excelFormatOptions2.ExportPageHeaderAndPageFooter = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportPageHeaderAndPageFooter", "True"));
                        excelFormatOptions2.MaintainColumnAlignment = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "MaintainColumnAlignment", "False"));
                        excelFormatOptions2.MaintainRelativeObjectPosition = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "MaintainRelativeObjectPosition", "False"));
                        excelFormatOptions2.ShowGroupOutlines = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ShowGroupOutlines", "False"));
                        excelFormatOptions2.SimplifyPageHeaders = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "SimplifyPageHeaders", "True"));
                        excelFormatOptions2.UseWorksheetFunctionsForSummaries = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "UseWorksheetFunctionsForSummaries", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions2;

                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".xls";
                        attachmentFileName = tmpFileNoExtension + ".xls";

                        break;

                    case "Microsoft Excel Workbook Data-Only (XLSX)":
                        // The XLSX workbook export uses the same data-only options type, read from
                        // the ExcelWorkbook section.
                        exportOptions.ExportFormatType = ExportFormatType.ExcelWorkbook;
                        ExcelDataOnlyFormatOptions excelFormatOptions3 = new ExcelDataOnlyFormatOptions();

                        excelFormatOptions3.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelAreaGroupNumber", "0"));
                        excelFormatOptions3.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelAreaType", "0"));
                        excelFormatOptions3.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions3.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions3.ExportImages = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportImages", "False"));
                        excelFormatOptions3.ExportObjectFormatting = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportObjectFormatting", "False"));
                        excelFormatOptions3.ExportPageHeaderAndPageFooter = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportPageHeaderAndPageFooter", "True"));
                        excelFormatOptions3.MaintainColumnAlignment = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "MaintainColumnAlignment", "False"));
                        excelFormatOptions3.MaintainRelativeObjectPosition = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "MaintainRelativeObjectPosition", "False"));
                        excelFormatOptions3.ShowGroupOutlines = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ShowGroupOutlines", "False"));
                        excelFormatOptions3.SimplifyPageHeaders = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "SimplifyPageHeaders", "True"));
                        excelFormatOptions3.UseWorksheetFunctionsForSummaries = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "UseWorksheetFunctionsForSummaries", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions3;

                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".xlsx";
                        attachmentFileName = tmpFileNoExtension + ".xlsx";

                        break;

                    case "Microsoft Word (DOC)":
                        exportOptions.ExportFormatType = ExportFormatType.WordForWindows;
                        PdfRtfWordFormatOptions wordFormatOptions = new PdfRtfWordFormatOptions();

                        wordFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("WordForWindows", "FirstPageNumber", "1"));
                        wordFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("WordForWindows", "LastPageNumber", "999"));
                        wordFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("WordForWindows", "PrintOnLoad", "False"));
                        wordFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("WordForWindows", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = wordFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".doc";
                        attachmentFileName = tmpFileNoExtension + ".doc";
                        break;
                    case "Rich Text Format (RTF)":
                        exportOptions.ExportFormatType = ExportFormatType.RichText;
                        EditableRTFExportFormatOptions rtfExportFormatOptions = new EditableRTFExportFormatOptions();

                        rtfExportFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("RichText", "FirstPageNumber", "1"));
                        rtfExportFormatOptions.InsertPageBreaks = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "InsertPageBreaks", "False"));
                        rtfExportFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("RichText", "LastPageNumber", "999"));
                        rtfExportFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "PrintOnLoad", "False"));
                        rtfExportFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = rtfExportFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".rtf";
                        attachmentFileName = tmpFileNoExtension + ".rtf";
                        break;
                    case "Separated Values (CSV)":
                        exportOptions.ExportFormatType = ExportFormatType.CharacterSeparatedValues;
                        CharacterSeparatedValuesFormatOptions characterSeparatedValuesFormatOptions;
                        characterSeparatedValuesFormatOptions = CrystalDecisions.Shared.ExportOptions.CreateCharacterSeparatedValuesFormatOptions();

                        characterSeparatedValuesFormatOptions.ExportMode = (CsvExportMode)Enum.Parse(typeof(CsvExportMode), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "ExportMode", "0"));
                        characterSeparatedValuesFormatOptions.Delimiter = fileIO.readFormatsConfigFile("CharacterSeparatedValues", "Delimiter", "");
                        characterSeparatedValuesFormatOptions.SeparatorText = fileIO.readFormatsConfigFile("CharacterSeparatedValues", "SeparatorText", ",");
                        // Both section options are stored as numbers and parsed into
                        // CsvExportSectionsOption in the same way as the Excel enums.
                        characterSeparatedValuesFormatOptions.ReportSectionsOption = (CsvExportSectionsOption)Enum.Parse(typeof(CsvExportSectionsOption), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "ReportSectionsOption", "1"));
                        characterSeparatedValuesFormatOptions.GroupSectionsOption = (CsvExportSectionsOption)Enum.Parse(typeof(CsvExportSectionsOption), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "GroupSectionsOption", "0"));

                        // A separator written as CHR(n), in any letter case, is turned into that
                        // character code. For example, "Chr(9)" gives the text "9" between the
                        // parentheses and then a tab character.
                        if (characterSeparatedValuesFormatOptions.SeparatorText.ToUpper().StartsWith("CHR("))
                        {
                            string tempStr = characterSeparatedValuesFormatOptions.SeparatorText.Split('(')[1].Split(')')[0];
                            characterSeparatedValuesFormatOptions.SeparatorText = Strings.Chr(Convert.ToInt32(tempStr)).ToString();
                        }

                        exportOptions.ExportFormatOptions = characterSeparatedValuesFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".csv";
                        attachmentFileName = tmpFileNoExtension + ".csv";
                        break;
                    case "Tab Separated Text (TTX)":
                        // Tab-separated text has no format options. Only the type and the file
                        // name are set.
                        exportOptions.ExportFormatType = ExportFormatType.TabSeperatedText;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".ttx";
                        attachmentFileName = tmpFileNoExtension + ".ttx";
                        break;
                    case "Text (TXT)":
                        exportOptions.ExportFormatType = ExportFormatType.Text;
                        TextFormatOptions textFormatOptions = new TextFormatOptions();

                        textFormatOptions.CharactersPerInch = Convert.ToInt32(fileIO.readFormatsConfigFile("Text", "CharactersPerInch", "12"));
                        textFormatOptions.LinesPerPage = Convert.ToInt32(fileIO.readFormatsConfigFile("Text", "LinesPerPage", "60"));
                        exportOptions.ExportFormatOptions = textFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".txt";
                        attachmentFileName = tmpFileNoExtension + ".txt";

                        break;
                    case "Extensible Markup Language (XML)":
                        exportOptions.ExportFormatType = ExportFormatType.Xml;
                        XmlExportFormatOptions xmlFormatOptions = new XmlExportFormatOptions();

                        // The XML export selection is stored as a plain integer index.
                        xmlFormatOptions.ExportSelection = Convert.ToInt32(fileIO.readFormatsConfigFile("XML", "ExportSelection", "0"));
                        exportOptions.ExportFormatOptions = xmlFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".xml";
                        attachmentFileName = tmpFileNoExtension + ".xml";
                        break;
                    default:
                        exportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
                        PdfFormatOptions defaultFormatOptions = CrystalDecisions.Shared.ExportOptions.CreatePdfFormatOptions();
                        defaultFormatOptions.CreateBookmarksFromGroupTree = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "CreateBookmarksFromGroupTree", "False"));
                        defaultFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "FirstPageNumber", "1"));
                        defaultFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "LastPageNumber", "999"));
                        defaultFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "PrintOnLoad", "False"));
                        defaultFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = defaultFormatOptions;
                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".pdf";
                        attachmentFileName = tmpFileNoExtension + ".pdf";
                        break;
                }

                // This has the same suppression rule as printing: no email is sent only when
                // suppression is on and there are zero rows. The method still closes the document
                // and returns true when nothing is sent.
                if (!ActiveActionList[iRecordNumber].EmailOptions.EmailSupressIfNoRecords || (ActiveActionList[iRecordNumber].EmailOptions.EmailSupressIfNoRecords & crReport.Rows.Count > 0))
                {
                    // Pass Name of Temp File to Encrypt

                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].EmailOptions.pdfPassword.Trim().Length > 0)
                    {
                        // Add Underscore to File Name
                        diskFileDestinationOptions.DiskFileName = diskFileDestinationOptions.DiskFileName + "_";
                        // For non-free licences with a PDF password set, Crystal exports to the
                        // name plus an underscore, for example "Sales.pdf_". That intermediate
                        // file is queued for deletion, and the encryption step below writes the
                        // protected copy under the plain name.
                        tmpFilesToDelete.Add(diskFileDestinationOptions.DiskFileName);
                    }

                    // Writes the file at DiskFileName using the options chosen in the switch.
                    // Export errors go to the catch.
                    crReport.Export();

                    // After an HTML export, the file is read once as a test. If reading throws,
                    // the path is switched to the same name with the ".htm" extension, and the
                    // body or attachment steps below use that path.
                    if (System.IO.Path.GetExtension(diskFileDestinationOptions.DiskFileName) == ".html" || System.IO.Path.GetExtension(diskFileDestinationOptions.DiskFileName) == ".htm")
                    {
                        bool isUTF8 = false;
                        try
                        {
                            System.IO.File.ReadAllText(diskFileDestinationOptions.DiskFileName);
                        }
                        catch
                        {
                            isUTF8 = true;
                        }
                        finally
                        {
                            if (isUTF8)
                            {
                                diskFileDestinationOptions.DiskFileName = System.IO.Path.GetDirectoryName(diskFileDestinationOptions.DiskFileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(diskFileDestinationOptions.DiskFileName) + ".htm";
                            }
                        }
                    }

                    // Encryption reads the underscored export and writes a new file at the temp
                    // directory plus the base name plus ".pdf". The reader expects a PDF, whatever
                    // format was chosen.
                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].EmailOptions.pdfPassword.Trim().Length > 0)
                    {
                        string encryptionPassword = ActiveActionList[iRecordNumber].EmailOptions.pdfPassword;
                        iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(diskFileDestinationOptions.DiskFileName);

                        // Dump the underscore

                        diskFileDestinationOptions.DiskFileName = tmpFile + tmpFileNoExtension + ".pdf";

                        // iTextSharp writes with 128-bit strength, using the configured password
                        // as both user and owner password and allowing only screen readers.
                        // DiskFileName now names this encrypted file, which is what gets attached
                        // and later deleted.
                        iTextSharp.text.pdf.PdfEncryptor.Encrypt(reader, new FileStream(diskFileDestinationOptions.DiskFileName, FileMode.Create), true, encryptionPassword, encryptionPassword, iTextSharp.text.pdf.PdfWriter.AllowScreenReaders);

                    }

                    MailMessage msg = new MailMessage();
                    // The body is sent as HTML, so each platform newline in the configured body
                    // becomes <br>. For example, "Hi" + newline + "Thanks" becomes "Hi<br>Thanks".
                    msg.IsBodyHtml = true;
                    msg.Body = ActiveActionList[iRecordNumber].EmailOptions.Body.Replace(System.Environment.NewLine, "<br>");
                    // Every format other than the two inline HTML choices is attached. The inline
                    // choices append the exported HTML text to the body for non-free licences, and
                    // a notice for the free version.
                    if (ActiveActionList[iRecordNumber].EmailOptions.AttachmentFormat != "Inline HTML 3.2 (Pro Version Only)" && ActiveActionList[iRecordNumber].EmailOptions.AttachmentFormat != "Inline HTML 4.0 (Pro Version Only)")
                    {
                        Attachment att = new Attachment(diskFileDestinationOptions.DiskFileName);
                        // Recipients see attachmentFileName, such as "Sales.pdf", rather than the
                        // temp path.
                        att.ContentDisposition.FileName = attachmentFileName;
                        msg.Attachments.Add(att);
                    }
                    else if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)")
                    {
                        // The exported HTML is appended after the configured body text, so both
                        // appear in one message.
                        msg.Body = msg.Body + System.IO.File.ReadAllText(diskFileDestinationOptions.DiskFileName);
                    }
                    else
                    {
                        msg.Body = msg.Body + "<p>Inline HTML output is only supported with Selroro Pro.";
                    }
                    // The exported or encrypted file is queued for deletion in every branch,
                    // including the inline HTML one.
                    tmpFilesToDelete.Add(diskFileDestinationOptions.DiskFileName);
                    if (!String.IsNullOrEmpty(ActiveActionList[iRecordNumber].EmailOptions.Recipients))
                    {
                        // Add takes the whole field as a comma-separated list of addresses. Empty
                        // fields are skipped, so To, CC and BCC are each optional here.
                        msg.To.Add(ActiveActionList[iRecordNumber].EmailOptions.Recipients);
                    }
                    if (!String.IsNullOrEmpty(ActiveActionList[iRecordNumber].EmailOptions.CC))
                    {
                        msg.CC.Add(ActiveActionList[iRecordNumber].EmailOptions.CC);
                    }
                    if (!String.IsNullOrEmpty(ActiveActionList[iRecordNumber].EmailOptions.BCC))
                    {
                        msg.Bcc.Add(ActiveActionList[iRecordNumber].EmailOptions.BCC);
                    }

                    // An invalid From address makes MailAddress throw, and the method returns
                    // false before anything is sent.
                    msg.From = new MailAddress(ActiveActionList[iRecordNumber].EmailOptions.FromAddress);
                    msg.Subject = ActiveActionList[iRecordNumber].EmailOptions.Subject;

                    if (licenseFunctions.getLicensedVersion().ToString() == "Selroro (Free Version)")
                    {
                        // The free version appends a promotional linked image to the body. The
                        // random query values come from systemFunctions.RandomNumber on each
                        // message.
                        msg.Body = msg.Body + "<p><a href=\"http://www.reportmailer.example/promo.html?rand=" + systemFunctions.RandomNumber(100, 0).ToString() + "\"target=\"_blank\"><img src=\"http://www.reportmailer.example/promo.jpg?rand=" + systemFunctions.RandomNumber(100, 0).ToString() + "\" alt=\"\" border=\"0\" /></a>";
                    }
                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].EmailOptions.RequestReadReceipt)
                    {
                        // The read-receipt header is added only for non-free licences. It carries
                        // the From address in angle brackets.
                        msg.Headers.Add("Disposition-Notification-To", "<" + msg.From.ToString() + ">");
                    }
                    SmtpClient client = new SmtpClient(ActiveActionList[iRecordNumber].EmailOptions.SMTPServer);
                    // The port is always set from the action. Credentials are added only when SMTP
                    // authentication is enabled.
                    client.Port = ActiveActionList[iRecordNumber].EmailOptions.SMTPPort;
                    if (ActiveActionList[iRecordNumber].EmailOptions.SMTPAuthentication)
                    {
                        client.Credentials = new System.Net.NetworkCredential(ActiveActionList[iRecordNumber].EmailOptions.SMTPUser, ActiveActionList[iRecordNumber].EmailOptions.SMTPPassword);
                    }
                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)")
                    {
                        // SSL follows the action only for non-free licences. Otherwise the
                        // SmtpClient default stays in place.
                        client.EnableSsl = ActiveActionList[iRecordNumber].EmailOptions.UseSSL;
                    }
                    // Sending is synchronous. A failure jumps to the catch and skips the close and
                    // temp-file cleanup below.
                    client.Send(msg);
                    msg.Dispose();
                }

                // The document is closed whether or not an email was sent, ending its use after
                // this call.
                crReport.Close();
                crReport.Dispose();

                // Cleanup Temp File

                foreach (string deleteF in tmpFilesToDelete)
                {
                    // Deletes the underscored intermediate file, when there is one, and the final
                    // exported file, in the order they were queued.
                    File.Delete(deleteF);
                }

                return true;

            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }
        

        /// <summary>
        /// Exports the report to SaveOptions.DestinationDirectory and SaveOptions.FileName in the
        /// chosen format, creating the directory if needed. It can also rewrite a PDF there with a
        /// password. Returns false with errorMessage on any exception, and in that case the
        /// document is left open.
        /// </summary>
        public static bool saveCrystalReport(ReportDocument crReport, actionList[] ActiveActionList, int iRecordNumber, ref string errorMessage)
        {
            try
            {
                ExportOptions exportOptions;
                DiskFileDestinationOptions diskFileDestinationOptions;
                string selectedExportFormat;
                ArrayList tmpFilesToDelete = new ArrayList();


                exportOptions = crReport.ExportOptions;
                diskFileDestinationOptions = new DiskFileDestinationOptions();
                // The file name is used exactly as configured and no extension is added for any
                // format. For example, "D:\out" combined with "Sales.pdf" gives
                // "D:\out\Sales.pdf", so the configured name must carry the right extension.
                diskFileDestinationOptions.DiskFileName = Path.Combine(ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory, ActiveActionList[iRecordNumber].SaveOptions.FileName);
                string fileExtension;
                fileExtension = Path.GetExtension(ActiveActionList[iRecordNumber].FileName);
                // The destination directory is created before export so that Export can write into
                // a new folder. CreateDirectory also builds missing parent folders.
                if (!Directory.Exists(ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory))
                {
                    Directory.CreateDirectory(ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory);
                }
                exportOptions.ExportDestinationOptions = diskFileDestinationOptions;
                exportOptions.ExportDestinationType = ExportDestinationType.DiskFile;

                // Save uses its own format display strings. The HTML cases here are "HTML 3.2" and
                // "HTML 4.0", not the email's inline labels.
                selectedExportFormat = ActiveActionList[iRecordNumber].SaveOptions.FileFormat;

                switch (selectedExportFormat)
                {
                    case "Adobe Acrobat (PDF)":
                        exportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
                        PdfFormatOptions defaultFormatOptions1 = CrystalDecisions.Shared.ExportOptions.CreatePdfFormatOptions();

                        defaultFormatOptions1.CreateBookmarksFromGroupTree = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "CreateBookmarksFromGroupTree", "False"));
                        defaultFormatOptions1.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "FirstPageNumber", "1"));
                        defaultFormatOptions1.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "LastPageNumber", "999"));
                        defaultFormatOptions1.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "PrintOnLoad", "False"));
                        defaultFormatOptions1.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = defaultFormatOptions1;

                        break;
                    case "Crystal Reports (RPT)":
                        // As in email, ".ert" sources cannot be saved as RPT. The early return
                        // leaves the document open.
                        if (fileExtension == ".ert")
                        {
                            errorMessage = "Cannot export encrypted reports to RPT format.";
                            return false;
                        }
                        exportOptions.ExportFormatType = ExportFormatType.CrystalReport;
                        break;
                    case "HTML 3.2":
                        exportOptions.ExportFormatType = ExportFormatType.HTML32;
                        HTMLFormatOptions htmlFormatOptions = new HTMLFormatOptions();

                        htmlFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML32", "FirstPageNumber", "1"));
                        htmlFormatOptions.HTMLEnableSeparatedPages = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "HTMLEnableSeparatedPages", "True"));
                        htmlFormatOptions.HTMLHasPageNavigator = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "HTMLHasPageNavigator", "True"));
                        htmlFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML32", "LastPageNumber", "999"));
                        htmlFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML32", "UsePageRange", "False"));

                        // The HTML base folder is the destination directory and HTMLFileName is
                        // the configured name, rather than the temp folder and the report name
                        // used by email.
                        htmlFormatOptions.HTMLBaseFolderName = ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory;
                        htmlFormatOptions.HTMLFileName = ActiveActionList[iRecordNumber].SaveOptions.FileName;
                        exportOptions.ExportFormatOptions = htmlFormatOptions;
                        break;
                    case "HTML 4.0":
                        exportOptions.ExportFormatType = ExportFormatType.HTML40;
                        HTMLFormatOptions htmlFormatOptions2 = new HTMLFormatOptions();

                        htmlFormatOptions2.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML40", "FirstPageNumber", "1"));
                        htmlFormatOptions2.HTMLEnableSeparatedPages = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "HTMLEnableSeparatedPages", "True"));
                        htmlFormatOptions2.HTMLHasPageNavigator = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "HTMLHasPageNavigator", "True"));
                        htmlFormatOptions2.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("HTML40", "LastPageNumber", "999"));
                        htmlFormatOptions2.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("HTML40", "UsePageRange", "False"));

                        htmlFormatOptions2.HTMLBaseFolderName = ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory;
                        htmlFormatOptions2.HTMLFileName = ActiveActionList[iRecordNumber].SaveOptions.FileName;
                        exportOptions.ExportFormatOptions = htmlFormatOptions2;
                        break;
                    case "Microsoft Excel 97-2000 (XLS)":
                        exportOptions.ExportFormatType = ExportFormatType.Excel;
                        ExcelFormatOptions excelFormatOptions = new ExcelFormatOptions();

                        excelFormatOptions.ConvertDateValuesToString = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ConvertDateValuesToString", "False"));
                        excelFormatOptions.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("Excel", "ExcelAreaGroupNumber", "0"));
                        excelFormatOptions.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("Excel", "ExcelAreaType", "0"));
                        excelFormatOptions.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions.ExcelTabHasColumnHeadings = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExcelTabHasColumnHeadings", "False"));
                        excelFormatOptions.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions.ExportPageBreaksForEachPage = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ExportPageBreaksForEachPage", "False"));
                        excelFormatOptions.ExportPageHeadersAndFooters = (ExportPageAreaKind)Enum.Parse(typeof(ExportPageAreaKind), fileIO.readFormatsConfigFile("Excel", "ExportPageHeadersAndFooters", "1"));
                        excelFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "FirstPageNumber", "1"));
                        excelFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("Excel", "LastPageNumber", "999"));
                        excelFormatOptions.ShowGridLines = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "ShowGridLines", "False"));
                        excelFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("Excel", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions;
                        break;
                    case "Microsoft Excel 97-2000 - Data Only (XLS)":
                        exportOptions.ExportFormatType = ExportFormatType.ExcelRecord;
                        ExcelDataOnlyFormatOptions excelFormatOptions2 = new ExcelDataOnlyFormatOptions();

                        excelFormatOptions2.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelAreaGroupNumber", "0"));
                        excelFormatOptions2.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("ExcelRecord", "ExcelAreaType", "0"));
                        excelFormatOptions2.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions2.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions2.ExportImages = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportImages", "False"));
                        excelFormatOptions2.ExportObjectFormatting = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportObjectFormatting", "False"));
                        excelFormatOptions2.ExportPageHeaderAndPageFooter = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ExportPageHeaderAndPageFooter", "True"));
                        excelFormatOptions2.MaintainColumnAlignment = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "MaintainColumnAlignment", "False"));
                        excelFormatOptions2.MaintainRelativeObjectPosition = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "MaintainRelativeObjectPosition", "False"));
                        excelFormatOptions2.ShowGroupOutlines = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "ShowGroupOutlines", "False"));
                        excelFormatOptions2.SimplifyPageHeaders = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "SimplifyPageHeaders", "True"));
                        excelFormatOptions2.UseWorksheetFunctionsForSummaries = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelRecord", "UseWorksheetFunctionsForSummaries", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions2;
                        break;
                    case "Microsoft Excel Workbook Data-Only (XLSX)":
                        exportOptions.ExportFormatType = ExportFormatType.ExcelWorkbook;
                        ExcelDataOnlyFormatOptions excelFormatOptions3 = new ExcelDataOnlyFormatOptions();

                        excelFormatOptions3.ExcelAreaGroupNumber = Convert.ToInt16(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelAreaGroupNumber", "0"));
                        excelFormatOptions3.ExcelAreaType = (AreaSectionKind)Enum.Parse(typeof(AreaSectionKind), fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelAreaType", "0"));
                        excelFormatOptions3.ExcelConstantColumnWidth = Convert.ToInt32(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelConstantColumnWidth", "36"));
                        excelFormatOptions3.ExcelUseConstantColumnWidth = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExcelUseConstantColumnWidth", "False"));
                        excelFormatOptions3.ExportImages = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportImages", "False"));
                        excelFormatOptions3.ExportObjectFormatting = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportObjectFormatting", "False"));
                        excelFormatOptions3.ExportPageHeaderAndPageFooter = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ExportPageHeaderAndPageFooter", "True"));
                        excelFormatOptions3.MaintainColumnAlignment = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "MaintainColumnAlignment", "False"));
                        excelFormatOptions3.MaintainRelativeObjectPosition = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "MaintainRelativeObjectPosition", "False"));
                        excelFormatOptions3.ShowGroupOutlines = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "ShowGroupOutlines", "False"));
                        excelFormatOptions3.SimplifyPageHeaders = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "SimplifyPageHeaders", "True"));
                        excelFormatOptions3.UseWorksheetFunctionsForSummaries = Convert.ToBoolean(fileIO.readFormatsConfigFile("ExcelWorkbook", "UseWorksheetFunctionsForSummaries", "False"));
                        exportOptions.ExportFormatOptions = excelFormatOptions3;
                        break;
                    case "Microsoft Word (DOC)":
                        exportOptions.ExportFormatType = ExportFormatType.WordForWindows;
                        PdfRtfWordFormatOptions wordFormatOptions = new PdfRtfWordFormatOptions();

                        wordFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("WordForWindows", "FirstPageNumber", "1"));
                        wordFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("WordForWindows", "LastPageNumber", "999"));
                        wordFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("WordForWindows", "PrintOnLoad", "False"));
                        wordFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("WordForWindows", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = wordFormatOptions;
                        break;
                    case "Rich Text Format (RTF)":
                        exportOptions.ExportFormatType = ExportFormatType.RichText;
                        EditableRTFExportFormatOptions rtfExportFormatOptions = new EditableRTFExportFormatOptions();

                        rtfExportFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("RichText", "FirstPageNumber", "1"));
                        rtfExportFormatOptions.InsertPageBreaks = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "InsertPageBreaks", "False"));
                        rtfExportFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("RichText", "LastPageNumber", "999"));
                        rtfExportFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "PrintOnLoad", "False"));
                        rtfExportFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("RichText", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = rtfExportFormatOptions;
                        break;
                    case "Separated Values (CSV)":
                        exportOptions.ExportFormatType = ExportFormatType.CharacterSeparatedValues;
                        CharacterSeparatedValuesFormatOptions characterSeparatedValuesFormatOptions;
                        characterSeparatedValuesFormatOptions = CrystalDecisions.Shared.ExportOptions.CreateCharacterSeparatedValuesFormatOptions();

                        characterSeparatedValuesFormatOptions.ExportMode = (CsvExportMode)Enum.Parse(typeof(CsvExportMode), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "ExportMode", "0"));
                        characterSeparatedValuesFormatOptions.Delimiter = fileIO.readFormatsConfigFile("CharacterSeparatedValues", "Delimiter", "");
                        characterSeparatedValuesFormatOptions.SeparatorText = fileIO.readFormatsConfigFile("CharacterSeparatedValues", "SeparatorText", ",");
                        characterSeparatedValuesFormatOptions.ReportSectionsOption = (CsvExportSectionsOption)Enum.Parse(typeof(CsvExportSectionsOption), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "ReportSectionsOption", "1"));
                        characterSeparatedValuesFormatOptions.GroupSectionsOption = (CsvExportSectionsOption)Enum.Parse(typeof(CsvExportSectionsOption), fileIO.readFormatsConfigFile("CharacterSeparatedValues", "GroupSectionsOption", "0"));

                        if (characterSeparatedValuesFormatOptions.SeparatorText.ToUpper().StartsWith("CHR("))
                        {
                            string tempStr = characterSeparatedValuesFormatOptions.SeparatorText.Split('(')[1].Split(')')[0];
                            // This is the same CHR(n) conversion as in the email path; for
                            // example, "CHR(44)" produces a comma.
                            characterSeparatedValuesFormatOptions.SeparatorText = Strings.Chr(Convert.ToInt32(tempStr)).ToString();
                        }

                        exportOptions.ExportFormatOptions = characterSeparatedValuesFormatOptions;
                        break;
                    case "Tab Separated Text (TTX)":
                        exportOptions.ExportFormatType = ExportFormatType.TabSeperatedText;
                        break;
                    case "Text (TXT)":
                        exportOptions.ExportFormatType = ExportFormatType.Text;
                        TextFormatOptions textFormatOptions = new TextFormatOptions();

                        textFormatOptions.CharactersPerInch = Convert.ToInt32(fileIO.readFormatsConfigFile("Text", "CharactersPerInch", "12"));
                        textFormatOptions.LinesPerPage = Convert.ToInt32(fileIO.readFormatsConfigFile("Text", "LinesPerPage", "60"));
                        exportOptions.ExportFormatOptions = textFormatOptions;
                        break;
                    case "Extensible Markup Language (XML)":
                        exportOptions.ExportFormatType = ExportFormatType.Xml;
                        XmlExportFormatOptions xmlFormatOptions = new XmlExportFormatOptions();

                        xmlFormatOptions.ExportSelection = Convert.ToInt32(fileIO.readFormatsConfigFile("XML", "ExportSelection", "0"));
                        exportOptions.ExportFormatOptions = xmlFormatOptions;
                        break;
                    default:
                        exportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
                        PdfFormatOptions defaultFormatOptions = CrystalDecisions.Shared.ExportOptions.CreatePdfFormatOptions();
                        defaultFormatOptions.CreateBookmarksFromGroupTree = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "CreateBookmarksFromGroupTree", "False"));
                        defaultFormatOptions.FirstPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "FirstPageNumber", "1"));
                        defaultFormatOptions.LastPageNumber = Convert.ToInt32(fileIO.readFormatsConfigFile("PortableDocFormat", "LastPageNumber", "999"));
                        defaultFormatOptions.PrintOnLoad = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "PrintOnLoad", "False"));
                        defaultFormatOptions.UsePageRange = Convert.ToBoolean(fileIO.readFormatsConfigFile("PortableDocFormat", "UsePageRange", "False"));
                        exportOptions.ExportFormatOptions = defaultFormatOptions;
                        break;

                }

                // The same suppression rule applies again. When the save is skipped, the document
                // is still closed and true is returned.
                if (!ActiveActionList[iRecordNumber].SaveOptions.SaveSupressIfNoRecords || (ActiveActionList[iRecordNumber].SaveOptions.SaveSupressIfNoRecords & crReport.Rows.Count > 0))
                {
                    // Pass Name of Temp File to Encrypt

                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].SaveOptions.pdfPassword.Trim().Length > 0)
                    {
                        // Add Underscore to File Name
                        diskFileDestinationOptions.DiskFileName = diskFileDestinationOptions.DiskFileName + "_";
                        // With a PDF password on a non-free licence, the export goes to the target
                        // name plus an underscore, for example "Sales.pdf_", which is queued for
                        // deletion after encryption.
                        tmpFilesToDelete.Add(diskFileDestinationOptions.DiskFileName);
                    }

                    crReport.Export();


                    // This is the same read test as in email. If reading the HTML export throws,
                    // the path switches to ".htm". For HTML exports, that path is used only by the
                    // encryption step.
                    if (System.IO.Path.GetExtension(diskFileDestinationOptions.DiskFileName) == ".html" || System.IO.Path.GetExtension(diskFileDestinationOptions.DiskFileName) == ".htm")
                    {
                        bool isUTF8 = false;
                        try
                        {
                            System.IO.File.ReadAllText(diskFileDestinationOptions.DiskFileName);
                        }
                        catch
                        {
                            isUTF8 = true;
                        }
                        finally
                        {
                            if (isUTF8)
                            {
                                diskFileDestinationOptions.DiskFileName = System.IO.Path.GetDirectoryName(diskFileDestinationOptions.DiskFileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(diskFileDestinationOptions.DiskFileName) + ".htm";
                            }
                        }
                    }

                    // The encrypted PDF is written to DestinationDirectory joined to FileName with
                    // a backslash, so it replaces the plain name and the underscored export is
                    // then deleted.
                    if (licenseFunctions.getLicensedVersion().ToString() != "Selroro (Free Version)" && ActiveActionList[iRecordNumber].SaveOptions.pdfPassword.Trim().Length > 0)
                    {
                        string encryptionPassword = ActiveActionList[iRecordNumber].SaveOptions.pdfPassword;
                        iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(diskFileDestinationOptions.DiskFileName);

                        // Dump the underscore

                        diskFileDestinationOptions.DiskFileName = ActiveActionList[iRecordNumber].SaveOptions.DestinationDirectory + "\\" + ActiveActionList[iRecordNumber].SaveOptions.FileName;

                        // iTextSharp uses 128-bit strength here, with the same password for user
                        // and owner and only screen-reader permission.
                        iTextSharp.text.pdf.PdfEncryptor.Encrypt(reader, new FileStream(diskFileDestinationOptions.DiskFileName, FileMode.Create), true, encryptionPassword, encryptionPassword, iTextSharp.text.pdf.PdfWriter.AllowScreenReaders);

                    }
                }

                // Closing happens whether the export ran or was suppressed, so the caller must not
                // use the document afterwards.
                crReport.Close();
                crReport.Dispose();

                // Cleanup Temp File

                foreach (string deleteF in tmpFilesToDelete)
                {
                    // Only the underscored intermediate file is ever queued here. The saved output
                    // stays in the destination directory.
                    File.Delete(deleteF);
                }


                return true;

            }
            catch (Exception e)
            {
                // On failure the exception message is returned, and any partly written files are
                // left as they are.
                errorMessage = e.Message;
                return false;
            }
        }
    }
}
