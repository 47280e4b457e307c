// Stand-in for SAP Crystal Reports' CrystalDecisions.Shared, which no registry here serves:
// the connection, parameter and export option types that CrystalReportFunctions sets.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public enum OpenReportMethod { OpenReportByDefault = 0, OpenReportByTempCopy = 1 }

    /// <summary>
    /// Crystal Reports also has number, currency and boolean kinds, among others; this stub has
    /// only these four, so a report line naming another kind fails the enum parse in Load and that
    /// parameter becomes a string parameter.
    /// </summary>
    public enum ParameterValueKind { StringParameter, DateParameter, DateTimeParameter, TimeParameter }

    /// <summary>
    /// Crystal Reports also has BoundExclusive; this stub has only these two members.
    /// </summary>
    public enum RangeBoundType { BoundInclusive, NoBound }

    public enum PaperOrientation { DefaultPaperOrientation, Portrait, Landscape }

    public enum ExportDestinationType { NoDestination, DiskFile }

    public enum ExportFormatType { NoFormat, CrystalReport, PortableDocFormat, HTML32, HTML40, Excel, ExcelRecord, ExcelWorkbook, WordForWindows, RichText, CharacterSeparatedValues, TabSeperatedText, Text, Xml }

    public enum AreaSectionKind { WholeReport = 0, Detail = 1 }

    public enum ExportPageAreaKind { DoNotExport = 0, OncePerReport = 1, OnEachPage = 2 }

    public enum CsvExportMode { Standard = 0, Legacy = 1 }

    public enum CsvExportSectionsOption { Export = 0, ExportIsolated = 1, DoNotExport = 2 }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserID { get; set; }

        public string Password { get; set; }

        public void SetConnection(string server, string database, string user, string password)
        {
            ServerName = server;
            DatabaseName = database;
            UserID = user;
            Password = password;
        }
    }

    public class TableLogOnInfo
    {
        public TableLogOnInfo()
        {
            ConnectionInfo = new ConnectionInfo();
        }

        public ConnectionInfo ConnectionInfo { get; set; }
    }

    public abstract class ParameterValue
    {
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }

    public class ParameterRangeValue : ParameterValue
    {
        public object StartValue { get; set; }

        public object EndValue { get; set; }

        public RangeBoundType UpperBoundType { get; set; }
    }

    public class ParameterValues : List<ParameterValue>
    {
    }

    public class ExportOptions
    {
        public ExportDestinationType ExportDestinationType { get; set; }

        public ExportFormatType ExportFormatType { get; set; }

        public ExportDestinationOptions ExportDestinationOptions { get; set; }

        public ExportFormatOptions ExportFormatOptions { get; set; }

        public static PdfFormatOptions CreatePdfFormatOptions()
        {
            return new PdfFormatOptions();
        }

        public static CharacterSeparatedValuesFormatOptions CreateCharacterSeparatedValuesFormatOptions()
        {
            return new CharacterSeparatedValuesFormatOptions();
        }
    }

    public abstract class ExportDestinationOptions
    {
    }

    public class DiskFileDestinationOptions : ExportDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public abstract class ExportFormatOptions
    {
    }

    public class PdfRtfWordFormatOptions : ExportFormatOptions
    {
        public int FirstPageNumber { get; set; }

        public int LastPageNumber { get; set; }

        public bool PrintOnLoad { get; set; }

        public bool UsePageRange { get; set; }
    }

    public class PdfFormatOptions : PdfRtfWordFormatOptions
    {
        public bool CreateBookmarksFromGroupTree { get; set; }
    }

    public class EditableRTFExportFormatOptions : PdfRtfWordFormatOptions
    {
        public bool InsertPageBreaks { get; set; }
    }

    public class HTMLFormatOptions : ExportFormatOptions
    {
        public int FirstPageNumber { get; set; }

        public int LastPageNumber { get; set; }

        public bool UsePageRange { get; set; }

        public bool HTMLEnableSeparatedPages { get; set; }

        public bool HTMLHasPageNavigator { get; set; }

        public string HTMLBaseFolderName { get; set; }

        public string HTMLFileName { get; set; }
    }

    public class ExcelDataOnlyFormatOptions : ExportFormatOptions
    {
        public short ExcelAreaGroupNumber { get; set; }

        public AreaSectionKind ExcelAreaType { get; set; }

        public int ExcelConstantColumnWidth { get; set; }

        public bool ExcelUseConstantColumnWidth { get; set; }

        public bool ExportImages { get; set; }

        public bool ExportObjectFormatting { get; set; }

        public bool ExportPageHeaderAndPageFooter { get; set; }

        public bool MaintainColumnAlignment { get; set; }

        public bool MaintainRelativeObjectPosition { get; set; }

        public bool ShowGroupOutlines { get; set; }

        public bool SimplifyPageHeaders { get; set; }

        public bool UseWorksheetFunctionsForSummaries { get; set; }
    }

    public class ExcelFormatOptions : ExportFormatOptions
    {
        public bool ConvertDateValuesToString { get; set; }

        public short ExcelAreaGroupNumber { get; set; }

        public AreaSectionKind ExcelAreaType { get; set; }

        public int ExcelConstantColumnWidth { get; set; }

        public bool ExcelTabHasColumnHeadings { get; set; }

        public bool ExcelUseConstantColumnWidth { get; set; }

        public bool ExportPageBreaksForEachPage { get; set; }

        public ExportPageAreaKind ExportPageHeadersAndFooters { get; set; }

        public int FirstPageNumber { get; set; }

        public int LastPageNumber { get; set; }

        public bool ShowGridLines { get; set; }

        public bool UsePageRange { get; set; }
    }

    public class CharacterSeparatedValuesFormatOptions : ExportFormatOptions
    {
        public CsvExportMode ExportMode { get; set; }

        public string Delimiter { get; set; }

        public string SeparatorText { get; set; }

        public CsvExportSectionsOption ReportSectionsOption { get; set; }

        public CsvExportSectionsOption GroupSectionsOption { get; set; }
    }

    public class TextFormatOptions : ExportFormatOptions
    {
        public int CharactersPerInch { get; set; }

        public int LinesPerPage { get; set; }
    }

    public class XmlExportFormatOptions : ExportFormatOptions
    {
        public int ExportSelection { get; set; }
    }
}
