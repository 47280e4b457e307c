/*
 * Drives the ZennoLix service end to end over HTTP. One NancyHost on a free loopback port, started
 * once for the class, receives form posts to /rrdLine. Each test writes actions.xml into the
 * application's base directory, runs an action and checks the JSON reply, the files written into
 * its own temp folder, captured console output or what a small SMTP listener received. The report
 * engine linked here renders reports as text lines such as "Parameter Customer: Acme", which the
 * assertions search for. Test parallelization is switched off because the tests share actions.xml,
 * formats.ini, the console and the service settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Nancy.Hosting.Self;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZennoLix.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Static, so the host starts the first time the class is used and serves every test;
        /// nothing stops it.
        /// </summary>
        private static readonly string hostUri = StartHost();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, deleted in
        /// Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zennolix-" + Guid.NewGuid().ToString("N"));
        private readonly string reportFile;

        public ServiceTests()
        {
            Directory.CreateDirectory(folder);
            reportFile = Path.Combine(folder, "customers.rpt");
            // The report file only has to exist; its text "report" declares no typed parameters,
            // so every parameter set on it is a string one.
            File.WriteAllText(reportFile, "report");
        }

        public void Dispose()
        {
            // Deleted after every test so the export options written by
            // FormatsFileSetsTheExportOptions do not reach later tests; File.Delete does not throw
            // when the file is absent.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "formats.ini"));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Lets a test call OnStart and OnStop of Server directly, running the service's start and
        /// stop in process.
        /// </summary>
        private class TestServer : Server
        {
            public void StartService()
            {
                OnStart(new string[0]);
            }

            public void StopService()
            {
                OnStop();
            }
        }

        /// <summary>
        /// Binding port 0 makes the system pick an unused port; it is released at once for the
        /// caller to bind.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string StartHost()
        {
            string uri = "http://localhost:" + FreePort();
            new NancyHost(new Bootstrapper(), new Uri(uri)).Start();
            return uri;
        }

        private static string Post(string id, string ids, string strVal = "")
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // Only IDs is escaped, because its values carry separators such as "|" and "*";
                // the IDs and strVal passed here are digits or plain words.
                return client.UploadString(hostUri + "/rrdLine", "ID=" + id + "&strVal=" + strVal + "&IDs=" + Uri.EscapeDataString(ids));
            }
        }

        private static JObject Run(string id, string ids = "")
        {
            return JObject.Parse(Post(id, ids));
        }

        /// <summary>
        /// options carries the PrintOptions, EmailOptions or SaveOptions element; fileType
        /// "Encrypted Report" and a missing fileName are how the failure test makes loading fail.
        /// </summary>
        private string Action(int id, string options, string fileType = "Crystal Report", string fileName = null)
        {
            return "<actionList><ID>" + id + "</ID><controlDisplayName>Action " + id + "</controlDisplayName><controlFileName>file" + id + ".rpt</controlFileName>"
                + "<FileName>" + (fileName ?? reportFile) + "</FileName><FileType>" + fileType + "</FileType><ParametersSpecified>true</ParametersSpecified>" + options + "</actionList>";
        }

        /// <summary>
        /// The flag is lowered because XmlSerializer accepts "true" or "false" but not "True";
        /// output goes to an out folder inside the test's folder.
        /// </summary>
        private string Save(string fileName, string format = "Adobe Acrobat (PDF)", bool supress = false)
        {
            return "<SaveOptions><DestinationDirectory>" + Path.Combine(folder, "out") + "</DestinationDirectory><FileName>" + fileName + "</FileName><FileFormat>" + format
                + "</FileFormat><SaveSupressIfNoRecords>" + supress.ToString().ToLower() + "</SaveSupressIfNoRecords><pdfPassword /></SaveOptions>";
        }

        private static string Parameter(int id, int actionID, string name, string value)
        {
            return "<parameterList><ID>" + id + "</ID><actionID>" + actionID + "</actionID><ParameterName>" + name + "</ParameterName><Value>" + value + "</Value></parameterList>";
        }

        private static void WriteActions(params string[] rows)
        {
            // cReportAction loads this file when it is constructed, and all rows go under a single
            // root element.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actions.xml"), "<actions>" + String.Concat(rows) + "</actions>");
        }

        private string Saved(string fileName)
        {
            return File.ReadAllText(Path.Combine(folder, "out", fileName));
        }

        [Fact]
        public void ServiceAnswersWhileRunningAndLogsStartAndStop()
        {
            string uri = "http://localhost:" + FreePort();
            string logFile = Path.Combine(folder, "info.log");
            // The settings are reached by reflection and changed in memory, so this service gets
            // its own port, separate from the shared host, and logs into this test's folder.
            SettingsBase settings = (SettingsBase)typeof(Server).Assembly.GetType("ZennoLix.Properties.Settings").GetProperty("Default").GetValue(null, null);
            settings["serverUri"] = uri;
            settings["LogInfoDestination"] = "file=" + logFile;
            TestServer server = new TestServer();

            server.StartService();
            using (WebClient client = new WebClient())
            {
                Assert.Contains("/rrdLine", client.DownloadString(uri + "/"));
            }
            server.StopService();

            // Once OnStop has run, nothing listens on the port, so the request fails instead of
            // getting a page.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(uri + "/"));
            string log = File.ReadAllText(logFile);
            Assert.Contains("started on " + uri, log);
            Assert.Contains("stopped", log);
        }

        [Fact]
        public void IndexServesThePage()
        {
            using (WebClient client = new WebClient())
            {
                string page = client.DownloadString(hostUri + "/");
                Assert.Contains("<form method=\"post\" action=\"/rrdLine\">", page);
                Assert.Equal("text/html", client.ResponseHeaders[HttpResponseHeader.ContentType]);
            }
        }

        [Fact]
        public void DetailsListsTheActionsOfTheIds()
        {
            WriteActions(Action(1, ""), Action(2, ""), Action(3, ""));

            // An empty ID with strVal "Details" lists the actions whose IDs are in the comma list:
            // "1,3" gives two rows in that order and skips action 2. With no IDs the reply is an
            // empty JSON string.
            JArray rows = (JArray)JObject.Parse(Post("", "1,3", "Details"))["ResponseRows"];

            Assert.Equal(new[] { "Action 1|file1.rpt", "Action 3|file3.rpt" }, rows.Select(r => r["DisplayName"] + "|" + r["FileName"]));
            Assert.Equal("\"\"", Post("", "", "Details"));
        }

        [Fact]
        public void SaveWritesTheReportWithTheValuesOfTheRequest()
        {
            WriteActions(Action(5, Save("customers.pdf")), Parameter(1, 5, "Customer", "Saved"), Parameter(2, 5, "Region", "Saved"));

            // Entries are split by "|||||" and each pairs a parameter ID with its value through
            // "*|*|*"; here parameter 1 gets Acme and parameter 2 North, replacing both saved
            // values.
            JObject result = Run("5", "1*|*|*Acme|||||2*|*|*North");

            Assert.True((bool)result["Success"], (string)result["ErrorMessage"]);
            string report = Saved("customers.pdf");
            Assert.Contains("Parameter Customer: Acme", report);
            Assert.Contains("Parameter Region: North", report);
            Assert.DoesNotContain("Saved", report);
        }

        [Fact]
        public async Task EmailSendsTheReportToTheSmtpServer()
        {
            // Port 0 again; the listener starts and ReceiveMail waits on it before the action
            // runs, so the service's mail client finds a server answering.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            Task<string> mail = Task.Run(() => ReceiveMail(smtp));
            WriteActions(Action(6, "<EmailOptions><AttachmentFileName>customers.pdf</AttachmentFileName><AttachmentFormat>Adobe Acrobat (PDF)</AttachmentFormat>"
                + "<Body>Here it is.</Body><Recipients>boss@example.com</Recipients><FromAddress>selroro@example.com</FromAddress><Subject>Customers</Subject>"
                + "<SMTPServer>127.0.0.1</SMTPServer><SMTPPort>" + ((IPEndPoint)smtp.LocalEndpoint).Port + "</SMTPPort></EmailOptions>"));

            JObject result = Run("6");

            Assert.True((bool)result["Success"], (string)result["ErrorMessage"]);
            // Bounds the wait at ten seconds, so a mail that never arrives fails the test instead
            // of hanging it.
            Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(10000)));
            smtp.Stop();
            string received = await mail;
            Assert.Contains("RCPT TO:<boss@example.com>", received);
            Assert.Contains("Subject: Customers", received);
            Assert.Contains("filename=customers.pdf", received);
            Assert.Contains("Here it is.<p><a href=\"http://www.reportmailer.example/promo.html", received);
        }

        /// <summary>
        /// Plays a minimal SMTP server: it greets with 220, answers 250 to each command, 354 to
        /// DATA, 250 once a line that is only "." ends the message, and 221 to QUIT, then stops.
        /// Every received line is kept and returned, commands and message alike.
        /// </summary>
        private static string ReceiveMail(TcpListener smtp)
        {
            using (TcpClient client = smtp.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder received = new StringBuilder();
                bool data = false;
                string line;
                writer.WriteLine("220 localhost");
                while ((line = reader.ReadLine()) != null)
                {
                    received.AppendLine(line);
                    if (data)
                    {
                        // Inside the message only a line that is exactly "." ends it; all other
                        // lines, headers and attachment included, are just collected.
                        data = line != ".";
                        if (!data)
                        {
                            writer.WriteLine("250 OK");
                        }
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else
                    {
                        data = line.StartsWith("DATA");
                        writer.WriteLine(data ? "354 Go on" : "250 OK");
                    }
                }
                return received.ToString();
            }
        }

        [Fact]
        public void PrintSendsTheReportToThePrinter()
        {
            WriteActions(Action(7, "<PrintOptions><PrinterName>Office</PrinterName><PrintOrientation>Portrait</PrintOrientation></PrintOptions>"), Parameter(1, 7, "Customer", "Saved"));
            // Printing goes to the console, so Console.Out is swapped for a StringWriter; finally
            // restores it even when the assertion fails, so later tests keep the real console.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Assert.True((bool)Run("7", "1*|*|*Acme")["Success"]);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Printer: Office (Portrait)" + Environment.NewLine + "Report: " + reportFile + Environment.NewLine + "Parameter Customer: Acme", printed.ToString());
        }

        [Fact]
        public void SalesReportRunsWithItsSavedValues()
        {
            WriteActions(Action(8, Save("sales.pdf")).Replace("file8.rpt", "salesReport.rpt"), Parameter(1, 8, "Region", "North,South"));

            // An action whose control file is salesReport.rpt keeps its saved values: East from
            // the request is ignored, and the saved "North,South" becomes two values rendered
            // "North, South".
            Assert.True((bool)Run("8", "1*|*|*East")["Success"]);
            Assert.Contains("Parameter Region: North, South", Saved("sales.pdf"));
        }

        [Fact]
        public void LogWritesToEveryFileDestination()
        {
            string first = Path.Combine(folder, "first.log");
            string second = Path.Combine(folder, "second.log");

            // The destination holds several "file=" entries split by ";", and the message must
            // reach each one.
            Log.WriteLog("Something happened", "Warn", "Tests", "file=" + first + ";file=" + second);

            Assert.Contains("Something happened", File.ReadAllText(first));
            Assert.Contains("Something happened", File.ReadAllText(second));
        }

        [Fact]
        public void ParameterValuesAreListsRangesOrListsOfRanges()
        {
            // Start, Visits and Month are declared as date kinds, so their values are parsed and
            // rendered in the invariant culture's month/day/year form with seconds; the other
            // parameters stay strings. A comma separates list entries and a colon splits a range,
            // so "A:C,X:Z" becomes two ranges.
            File.WriteAllText(reportFile, "Parameter Start: DateTimeParameter\nParameter Visits: DateTimeParameter\nParameter Month: DateParameter\n");
            WriteActions(Action(9, Save("forms.pdf")), Parameter(1, 9, "Customer", "Acme,Globex"), Parameter(2, 9, "Period", "A:C"), Parameter(3, 9, "Codes", "A:C,X:Z"),
                Parameter(4, 9, "Start", "2026-01-15 10:30"), Parameter(5, 9, "Visits", "2026-01-15 10:30,2026-01-16 11:00"), Parameter(6, 9, "Month", "2026-01-01:2026-01-31"));

            JObject result = Run("9");

            Assert.True((bool)result["Success"], (string)result["ErrorMessage"]);
            string report = Saved("forms.pdf");
            Assert.Contains("Parameter Customer: Acme, Globex" + Environment.NewLine, report);
            Assert.Contains("Parameter Period: A to C" + Environment.NewLine, report);
            Assert.Contains("Parameter Codes: A to C, X to Z" + Environment.NewLine, report);
            Assert.Contains("Parameter Start: 01/15/2026 10:30:00" + Environment.NewLine, report);
            Assert.Contains("Parameter Visits: 01/15/2026 10:30:00, 01/16/2026 11:00:00" + Environment.NewLine, report);
            Assert.Contains("Parameter Month: 01/01/2026 00:00:00 to 01/31/2026 00:00:00" + Environment.NewLine, report);
        }

        [Fact]
        public void FormatsFileSetsTheExportOptions()
        {
            // The section name matches the export format type; CHR(9) must come out as a tab and
            // ExportMode=1 as Legacy. ReportSectionsOption is not in the file, yet it reads
            // ExportIsolated rather than the enum's first member, so the service sets it itself.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "formats.ini"), "[CharacterSeparatedValues]\nSeparatorText=CHR(9)\nExportMode=1\n");
            WriteActions(Action(10, Save("customers.csv", "Separated Values (CSV)")));

            Assert.True((bool)Run("10")["Success"]);
            string report = Saved("customers.csv");
            Assert.Contains("Format: CharacterSeparatedValues", report);
            Assert.Contains("  SeparatorText: \t" + Environment.NewLine, report);
            Assert.Contains("  ExportMode: Legacy", report);
            Assert.Contains("  ReportSectionsOption: ExportIsolated", report);
        }

        [Fact]
        public void ActionsThatCannotLoadTheirReportFail()
        {
            // Neither report can be loaded, and the out folder must not exist afterwards, which
            // shows both failures come before anything is saved.
            WriteActions(Action(11, Save("a.pdf"), "Encrypted Report"), Action(12, Save("b.pdf"), fileName: Path.Combine(folder, "missing.rpt")));

            JObject encrypted = Run("11");
            JObject missing = Run("12");

            Assert.False((bool)encrypted["Success"]);
            Assert.StartsWith("Trying to open an Encrypted Report which is only supported by Selroro Pro", (string)encrypted["ErrorMessage"]);
            Assert.False((bool)missing["Success"]);
            Assert.Contains("missing.rpt does not exist.  Please ensure that the service is running as a user", (string)missing["ErrorMessage"]);
            Assert.False(Directory.Exists(Path.Combine(folder, "out")));
        }

        [Fact]
        public void SupressIfNoRecordsWritesNothingForAnEmptyReport()
        {
            // The loaded report has no rows, so with supress set nothing is written, yet the
            // action still reports success.
            WriteActions(Action(13, Save("empty.pdf", supress: true)));

            Assert.True((bool)Run("13")["Success"]);
            Assert.False(File.Exists(Path.Combine(folder, "out", "empty.pdf")));
        }
    }
}
