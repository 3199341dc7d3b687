/*
 * xUnit tests that drive the static FreshServices against the in-process server stub on port 5080
 * and a CUPS queue. xUnit builds a new test-class instance per test, so each test gets a fresh
 * ListView logger and a reinitialised client before it runs. Each test picks its own hash key
 * through the settings indexer, and it reads outcomes back from the server's plain-text GET /jobs
 * report. Asynchronous effects such as socket registration or printing are polled with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using FreshPrinter.Properties;
using Xunit;

namespace FreshPrinter.Tests
{
    // The server stand-in (stubs/FreshPrinterServer) runs in this process; the CUPS queue FreshPDF writes
    // each job to /tmp/FreshPDF.pdf (set up by .ci/run).
    public class ServerFixture
    {
        public ServerFixture()
        {
            // The fixture is created once per test class. The server keeps printers and jobs in
            // statics, so data persists across tests; distinct hash keys keep their results apart.
            FreshPrinterServer.Program.Start();
        }
    }

    public class FreshServicesTests : IClassFixture<ServerFixture>
    {
        const string Queue = "FreshPDF", QueueFile = "/tmp/FreshPDF.pdf", Jobs = "http://localhost:5080/jobs?hashKey=";
        readonly ListView _lv = new ListView();

        public FreshServicesTests()
        {
            FreshServices.log = new Logging(_lv);
            FreshServices.NotifyIcon = new NotifyIcon();
            // Runs before every test and resets the static client to this instance's logger.
            FreshServices.InitClient(FreshServices.log, null, true);
        }

        bool Logged(string description)
        {
            // SubItems[2] is the description column.
            return _lv.Items.Cast<ListViewItem>().ToList().Any(i => i.SubItems[2].Text == description);
        }

        static string ServerJobs(string hashKey)
        {
            return new WebClient().DownloadString(Jobs + hashKey);
        }

        static void QueueJob(string hashKey, string printer)
        {
            new WebClient().UploadData(Jobs + hashKey + "&printer=" + printer, File.ReadAllBytes("test.pdf"));
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms (about 30 s), then asserts once more so that a
            // timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        static bool QueuePrintedSince(DateTime start)
        {
            // Callers take start one second early, so a file timestamp with coarse resolution
            // still counts as written after it.
            return File.Exists(QueueFile) && File.GetLastWriteTime(QueueFile) >= start
                && File.ReadAllText(QueueFile).Contains("%PDF");
        }

        [Fact]
        public void CheckLicWithNoServerSetsErrorState()
        {
            // Nothing listens on 5081, so the request fails instead of getting an answer.
            FreshServices.InitClient(FreshServices.log, "http://localhost:5081/FreshPrinterService", true);

            Assert.False(FreshServices.CheckLic(FreshServices.log, "hash-unreachable"));
            Assert.NotEmpty(FreshServices.LastError);
            Assert.Equal(FreshServices.FreshPrinterStateEnum.Error, FreshServices.FreshPrinterState);
            // The newest entry is at index 0, so Items[0] is the error just logged.
            Assert.Equal((int)Logging.StateEnum.Error, _lv.Items[0].StateImageIndex);
        }

        [Fact]
        public void LicenceIsRefusedByServer()
        {
            Settings.Default["HashKey"] = "hash-licence";

            Assert.False(FreshServices.CheckLic(FreshServices.log));
            // The stub answers CheckLic with false, so a refused licence gives Offline, unlike the
            // unreachable case above, which gives Error.
            Assert.Equal(FreshServices.FreshPrinterStateEnum.Offline, FreshServices.FreshPrinterState);
            Assert.True(Logged("Lizenz nicht verfügbar!"));
        }

        [Fact]
        public void PrinterListReachesServerOnlyWithHash()
        {
            Settings.Default["HashKey"] = "";
            Assert.False(FreshServices.SendPrinters(FreshServices.log));
            // With an empty hash the server must not have stored this queue under the key "".
            Assert.DoesNotContain(Queue, ServerJobs(""));

            Settings.Default["HashKey"] = "hash-printers";
            Assert.True(FreshServices.SendPrinters(FreshServices.log));
            // The report's first line is "printers: ...", listing the IDs the client sent.
            Assert.Contains(Queue, ServerJobs("hash-printers").Split('\n')[0]);
        }

        [Fact]
        public void JobsArePrintedOrReportedNotInstalled()
        {
            Settings.Default["HashKey"] = "hash-print";
            QueueJob("hash-print", Queue);
            QueueJob("hash-print", "NoSuchPrinter");
            var start = DateTime.Now.AddSeconds(-1);

            // One fetch returns both jobs; the server marks fetched jobs with status 1, so they
            // are not handed out again. Status 2 marks the job on the existing queue and status 3
            // the one for the unknown printer.
            Assert.Equal(2, FreshServices.GetPrintJobs().Count);
            Assert.True(Logged("Es gibt 2 Druckaufträge"));
            string jobs = ServerJobs("hash-print");
            Assert.Contains("printer 'FreshPDF' status 2 comment", jobs);
            Assert.Contains("printer 'NoSuchPrinter' status 3 comment", jobs);
            WaitFor(() => QueuePrintedSince(start));
        }

        [Fact]
        public void PushedJobIsPrinted()
        {
            Settings.Default["HashKey"] = "hash-push";
            FreshServices.StartSocketClient();
            // Start, wait for the socket to register its hash, stop, wait for it to close, then
            // check it stays closed before connecting again for the push.
            WaitFor(() => ServerJobs("hash-push").Contains("sockets: 1"));
            FreshServices.StopSocketClient();
            WaitFor(() => ServerJobs("hash-push").Contains("sockets: 0"));
            Thread.Sleep(5000); // past the watchdog's 4 s
            Assert.Contains("sockets: 0", ServerJobs("hash-push"));
            FreshServices.StartSocketClient();
            WaitFor(() => ServerJobs("hash-push").Contains("sockets: 1"));
            var start = DateTime.Now.AddSeconds(-1);

            QueueJob("hash-push", Queue);

            // Status 2 can only come from the client fetching and reporting the job after the
            // push, since no test code calls GetPrintJobs here.
            WaitFor(() => ServerJobs("hash-push").Contains("status 2"));
            Assert.True(Logged("Druckjob vorhanden"));
            WaitFor(() => QueuePrintedSince(start));
        }
    }
}
