// Stand-in for SAP Crystal Reports' CrystalDecisions.CrystalReports.Engine, a Windows report
// engine that no registry here serves. A loaded report has one table, no subreports and no rows
// (no database stands behind it); Export and PrintToPrinter write a plain-text rendering of the
// report file, its parameters and the export format. A report file line "Parameter <name>: <kind>"
// declares a parameter of that ParameterValueKind; any other parameter is a string parameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string fileName;

        public ReportDocument()
        {
            Database = new Database();
            DataDefinition = new DataDefinition();
            DataSourceConnections = new List<ConnectionInfo>();
            Subreports = new List<ReportDocument>();
            Rows = new List<object>();
            ReportOptions = new ReportOptions();
            PrintOptions = new PrintOptions();
            ExportOptions = new ExportOptions();
        }

        public Database Database { get; private set; }

        public DataDefinition DataDefinition { get; private set; }

        public List<ConnectionInfo> DataSourceConnections { get; private set; }

        public List<ReportDocument> Subreports { get; private set; }

        public List<object> Rows { get; private set; }

        public ReportOptions ReportOptions { get; private set; }

        public PrintOptions PrintOptions { get; private set; }

        public ExportOptions ExportOptions { get; private set; }

        public void Load(string filename, OpenReportMethod openMethod)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Load report failed: the report file " + filename + " does not exist.");
            }
            fileName = filename;
            Database.Tables.Add(new Table());
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] declaration = line.Split(new[] { ": " }, 2, StringSplitOptions.None);
                ParameterValueKind kind;
                if (declaration.Length == 2 && declaration[0].StartsWith("Parameter ") && Enum.TryParse(declaration[1], out kind))
                {
                    DataDefinition.ParameterFields.Add(new ParameterFieldDefinition(declaration[0].Substring("Parameter ".Length), kind));
                }
            }
        }

        /// <summary>
        /// Crystal Reports writes the report in the chosen format; this stub writes plain text to
        /// DiskFileName whatever the format, followed by the format name and each format option's
        /// value.
        /// </summary>
        public void Export()
        {
            StringBuilder text = new StringBuilder(Render());
            text.AppendLine("Format: " + ExportOptions.ExportFormatType);
            if (ExportOptions.ExportFormatOptions != null)
            {
                foreach (PropertyInfo property in ExportOptions.ExportFormatOptions.GetType().GetProperties().OrderBy(p => p.Name))
                {
                    text.AppendLine("  " + property.Name + ": " + property.GetValue(ExportOptions.ExportFormatOptions, null));
                }
            }
            File.WriteAllText(((DiskFileDestinationOptions)ExportOptions.ExportDestinationOptions).DiskFileName, text.ToString());
        }

        /// <summary>
        /// Crystal Reports sends the report to a printer; this stub writes the printer name,
        /// orientation and a text rendering to the console and ignores the copies, collation and
        /// page range arguments.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            Console.WriteLine("Printer: " + PrintOptions.PrinterName + " (" + PrintOptions.PaperOrientation + ")");
            Console.Write(Render());
        }

        /// <summary>
        /// Empty here, and Dispose below is too, whereas Crystal Reports closes the report and
        /// frees what it holds.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private string Render()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Report: " + fileName);
            foreach (ParameterFieldDefinition field in DataDefinition.ParameterFields)
            {
                text.AppendLine("Parameter " + field.Name + ": " + String.Join(", ", field.CurrentValues.Select(RenderValue)));
            }
            return text.ToString();
        }

        private static string RenderValue(ParameterValue value)
        {
            ParameterRangeValue range = value as ParameterRangeValue;
            if (range == null)
            {
                return Convert.ToString(((ParameterDiscreteValue)value).Value, CultureInfo.InvariantCulture);
            }
            string end = range.UpperBoundType == RangeBoundType.NoBound ? "" : Convert.ToString(range.EndValue, CultureInfo.InvariantCulture);
            return Convert.ToString(range.StartValue, CultureInfo.InvariantCulture) + " to " + end;
        }
    }

    public class Database
    {
        public Database()
        {
            Tables = new List<Table>();
        }

        public List<Table> Tables { get; private set; }
    }

    public class Table
    {
        public Table()
        {
            LogOnInfo = new TableLogOnInfo();
        }

        public TableLogOnInfo LogOnInfo { get; private set; }

        public void ApplyLogOnInfo(TableLogOnInfo logonInfo)
        {
            LogOnInfo = logonInfo;
        }
    }

    public class DataDefinition
    {
        public DataDefinition()
        {
            ParameterFields = new ParameterFieldDefinitions();
        }

        public ParameterFieldDefinitions ParameterFields { get; private set; }
    }

    public class ParameterFieldDefinitions : List<ParameterFieldDefinition>
    {
        public ParameterFieldDefinition this[string fieldName]
        {
            get
            {
                ParameterFieldDefinition field = Find(f => f.Name == fieldName);
                if (field == null)
                {
                    field = new ParameterFieldDefinition(fieldName, ParameterValueKind.StringParameter);
                    Add(field);
                }
                return field;
            }
        }
    }

    public class ParameterFieldDefinition
    {
        public ParameterFieldDefinition(string name, ParameterValueKind kind)
        {
            Name = name;
            ParameterValueKind = kind;
            CurrentValues = new ParameterValues();
        }

        public string Name { get; private set; }

        public ParameterValueKind ParameterValueKind { get; private set; }

        public ParameterValues CurrentValues { get; private set; }

        public void ApplyCurrentValues(ParameterValues currentValues)
        {
            CurrentValues = currentValues;
        }
    }

    public class ReportOptions
    {
        public bool EnableSaveDataWithReport { get; set; }
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }

        public PaperOrientation PaperOrientation { get; set; }
    }
}
