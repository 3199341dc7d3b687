/*
 * Static hub for a tray application that links a SOAP web service, the local Windows printers and
 * a socket client. InitClient lazily builds the shared FreshPrinterClient, and each service method
 * calls it again first. CheckLic turns the server's license answer into FreshPrinterState, and
 * SetState shows that state as a balloon tip. SendPrinters reports installed printers, found
 * through WMI, to the server. A "checkpj" socket task runs GetPrintJobs, which fetches job
 * batches; PrintJobs prints each one as a PDF and reports its outcome through SetPrintState. All
 * state sits in static properties, so NotifyIcon must be assigned before SetState changes the
 * state.
 */
using FreshPrinter.FreshPrinterService;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;


namespace FreshPrinter
{
    public class FreshServices
    {
        public enum FreshPrinterStateEnum
        {
            Offline,
            Online,
            Error
        }
        /// <summary>
        /// SetPrintState sends the numeric value, so member order matters: Created=0, Transfered=1,
        /// Printed=2, Error=3. Reordering changes the status codes the server receives.
        /// </summary>
        public enum FreshPrinterJobStateEnum
        {
            Created,
            Transfered,
            Printed,
            Error
        }

        /// <summary>
        /// Defaults to Offline, the first enum member, so an initial SetState(Offline) shows no
        /// balloon.
        /// </summary>
        public static FreshPrinterStateEnum FreshPrinterState { get; set; }
        public static NotifyIcon NotifyIcon { get; set; }
        public static string LastError { get; set; }
        public static FreshPrinterWebService FreshPrinterClient { get; set; }
        public static Logging log { get; set; }
        /// <summary>
        /// Created once by StartSocketClient and reused across restarts.
        /// </summary>
        private static NodeClient _nodeClient { get; set; }

        public static string GetHashKey()
        {
            return Properties.Settings.Default.HashKey;
        }

        #region functions
        /// <summary>
        /// Acts only on a real change, so repeated calls with the same state show the balloon just
        /// once. Display time is 5000 ms for Offline, 500 ms for Online and 10000 ms for Error.
        /// </summary>
        public static void SetState(FreshPrinterStateEnum state)
        {
            if (FreshPrinterState != state)
            {
                FreshPrinterState = state;
                int balloonShowTime = 5000;
                NotifyIcon.BalloonTipTitle = "FreshPrinter";
                if (state == FreshPrinterStateEnum.Offline)
                {
                    NotifyIcon.BalloonTipIcon = ToolTipIcon.Warning;
                    NotifyIcon.BalloonTipText = "Status: Offline";
                }
                if (state == FreshPrinterStateEnum.Online)
                {
                    NotifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                    NotifyIcon.BalloonTipText = "Status: Online";
                    balloonShowTime = 500;
                }
                if (state == FreshPrinterStateEnum.Error)
                {
                    NotifyIcon.BalloonTipIcon = ToolTipIcon.Error;
                    NotifyIcon.BalloonTipText = "Status: Error";
                    balloonShowTime = 10000;
                }
                NotifyIcon.ShowBalloonTip(balloonShowTime);
            }
        }
        /// <summary>
        /// An existing client keeps its old Url even if a different ServerUrl is passed; forceInit
        /// drops it so the new URL takes effect. Exceptions are only logged and never rethrown.
        /// </summary>
        public static void InitClient(Logging log, string ServerUrl = null, bool forceInit = false)
        {
            try
            {
                if (string.IsNullOrEmpty(ServerUrl))
                {
                    ServerUrl = Properties.Settings.Default.ServerURL;
                }

                if (forceInit)
                {
                    FreshPrinterClient = null;
                }
                // Cleared on every call, and every service method calls this first, so LastError
                // only describes the latest failed call.
                LastError = string.Empty;
                if (FreshPrinterClient == null)
                {
                    FreshPrinterClient = new FreshPrinterWebService();
                    FreshPrinterClient.Url = ServerUrl;
                    FreshPrinterClient.AllowAutoRedirect = true;
                    // Five seconds, in milliseconds, for each SOAP request.
                    FreshPrinterClient.Timeout = 5000;
                    FreshPrinterClient.UserAgent = "FreshPrinter Client " + Consts.VERSION;
                    FreshPrinterClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.AddError("InitClient", ex);
            }
        }
        public static bool CheckLic(Logging log)
        {
            string HashCode = GetHashKey();
            return CheckLic(log, HashCode);
        }
        /// <summary>
        /// Returns the server's answer. On an exception it returns false and leaves
        /// FreshPrinterState unchanged, while LastError holds the message.
        /// </summary>
        public static bool CheckLic(Logging log, string HashCode)
        {
            InitClient(log);
            try
            {
                bool result = FreshPrinterClient.CheckLic(HashCode);
                if (result)
                {
                    SetState(FreshPrinterStateEnum.Online);
                    if (log != null)
                        log.Add(Logging.StateEnum.Info, "Service CheckLic()", "Lizenz ist aktiv.");
                }
                else
                {
                    SetState(FreshPrinterStateEnum.Offline);
                    if (log != null)
                        log.Add(Logging.StateEnum.Warning, "Service CheckLic()", "Lizenz nicht verfügbar!");
                }
                return result;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                // The inner message is appended after a blank line, for example "outer" + two
                // newlines + "inner".
                if (ex.InnerException != null)
                    LastError += Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
                if (log != null)
                    log.AddError("Service CheckLic()", ex);
            }
            return false;
        }
        /// <summary>
        /// Returns false without contacting the server when no hash key is configured.
        /// </summary>
        public static bool SendPrinters(Logging log)
        {
            InitClient(log);
            if (!string.IsNullOrEmpty(GetHashKey()))
            {
                List<printer> Printers = new List<printer>();

                // This runs outside the try block, so WMI exceptions propagate to the caller.
                ManagementObjectSearcher mgmtObSearcher = new ManagementObjectSearcher("SELECT * from Win32_Printer");
                foreach (ManagementObject obj in mgmtObSearcher.Get())
                {
                    printer item = new printer();
                    item.displayName = obj.GetPropertyValue("Name").ToString();
                    // The printer name serves as both display name and ID, so a job's printerID
                    // can later be matched against installed printer names in PrintJobs.
                    item.ID = obj.GetPropertyValue("Name").ToString();
                    Printers.Add(item);
                }

                SetPrinterList1RequestParams p = new SetPrinterList1RequestParams();
                p.hashKey = GetHashKey();
                p.printerList = Printers.ToArray();

                try
                {
                    bool result = FreshPrinterClient.SetPrinterList(p);
                    if (log != null)
                        log.Add(Logging.StateEnum.Info, "Service", "Druckerliste gesendet (" + Printers.Count.ToString("N0") + ") ...");
                    return result;
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (ex.InnerException != null)
                        LastError += Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
                    if (log != null)
                        log.AddError("Service SetPrinterList()", ex);
                }
            }
            return false;
        }
        /// <summary>
        /// Fetches, prints and fetches again until the server returns an empty batch or a status
        /// update fails. For example, batches of 3, then 2, then none return 5 jobs. If the first
        /// batch's PrintJobs returns false, only those 3 are returned. On an exception, the jobs
        /// gathered so far are returned.
        /// </summary>
        public static List<job> GetPrintJobs()
        {
            InitClient(log);
            List<job> jobs = new List<job>();
            try
            {
                List<job> pendingJobs = FreshPrinterClient.GetPrintJobs(GetHashKey()).ToList();
                while (pendingJobs != null && pendingJobs.Count > 0)
                {
                    jobs.AddRange(pendingJobs);
                    bool printResult = PrintJobs(log, pendingJobs);
                    if (!printResult)
                        break;
                    pendingJobs.Clear();
                    pendingJobs = FreshPrinterClient.GetPrintJobs(GetHashKey()).ToList();
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                if (ex.InnerException != null)
                    LastError += Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
                if (log != null)
                    log.AddError("Service GetPrintJobs()", ex);
                return jobs;
            }
            log.Add(Logging.StateEnum.Info, "Service GetPrintJobs()", "Es gibt " + jobs.Count.ToString("N0") + " Druckaufträge");
            return jobs;
        }
        /// <summary>
        /// Processes every job even after an earlier failure. It returns true only when every
        /// SetPrintState call returned true, which stops the GetPrintJobs loop otherwise.
        /// </summary>
        private static bool PrintJobs(Logging log, List<job> jobs)
        {
            bool result = true;
            if (jobs != null)
            {
                foreach (job job in jobs)
                {
                    if (log != null)
                        log.Add(Logging.StateEnum.Info, "Service Print", "PrintJob('" + job.jobID + "','" + job.printerID + "')");

                    // jobData holds Base64 text as UTF-8 bytes. It is decoded to a string first,
                    // then from Base64 to the PDF bytes.
                    byte[] Datas = Convert.FromBase64String(Encoding.UTF8.GetString(job.jobData));

                    PdfDocument pdf = new PdfDocument();
                    pdf.LoadFromBytes(Datas);

                    bool printerFound = false;
                    // The printer name must match exactly, as a case-sensitive string comparison.
                    foreach (string printer in PrinterSettings.InstalledPrinters)
                    {
                        if (printer == job.printerID)
                        {
                            printerFound = true;
                            break;
                        }
                    }
                    if (printerFound)
                    {
                        pdf.PrintSettings.PrinterName = job.printerID;
                        pdf.Print();

                        result &= SetPrintState(log, Convert.ToInt64(job.jobID), FreshPrinterJobStateEnum.Printed, DateTime.Now.ToString() + ": gedruckt auf '" + job.printerID + "'!");
                    }
                    else
                    {
                        // A job for a printer that is not installed is not printed; it is reported
                        // with the Error status instead.
                        result &= SetPrintState(log, Convert.ToInt64(job.jobID), FreshPrinterJobStateEnum.Error, DateTime.Now.ToString() + "Drucker '" + job.printerID + "' nicht installiert!");
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Sends the status as an integer string, so Printed is sent as "2". The server's boolean
        /// answer is returned, and exceptions are not caught here.
        /// </summary>
        private static bool SetPrintState(Logging log, long Id, FreshPrinterJobStateEnum state, string comment)
        {
            if (log != null)
                log.Add(Logging.StateEnum.Info, "Service Status", Id.ToString("N0") + " auf Status=" + state.ToString() + " gesetzt");
            InitClient(log);
            SetPrintStatus4RequestParams p = new SetPrintStatus4RequestParams();
            p.hashKey = GetHashKey();
            p.status = ((int)state).ToString();
            p.id = Id;
            p.comment = comment;
            return FreshPrinterClient.SetPrintStatus(p);
        }
        #endregion

        #region Socket Client

        /// <summary>
        /// The first call creates the client and subscribes the handler once. Later calls only
        /// refresh the hash key, so a changed key takes effect without subscribing twice.
        /// </summary>
        public static void StartSocketClient()
        {
            if (_nodeClient == null)
            {
                _nodeClient = new NodeClient(log, GetHashKey());
                _nodeClient.SocketTaskHandler += new EventHandler<NodeClient.SocketTaskHandlerEventArgs>(OnNewSocketTask);
            }
            else
            {
                _nodeClient.HashKey = GetHashKey();
            }
            _nodeClient.StartClient();
        }
        /// <summary>
        /// Stops and starts the same NodeClient instance, which picks up the current hash key.
        /// </summary>
        public static void RestartSocketClient()
        {
            StopSocketClient();
            StartSocketClient();
        }
        /// <summary>
        /// Only the "checkpj" task is handled, and it runs the full fetch-and-print loop. Any other
        /// task is ignored.
        /// </summary>
        private static void OnNewSocketTask(object sender, NodeClient.SocketTaskHandlerEventArgs e)
        {
            if (e.task == "checkpj")
            {
                GetPrintJobs();
            }
        }
        public static void StopSocketClient()
        {
            if (_nodeClient != null)
            {
                _nodeClient.StopClient();
            }
        }
        /// <summary>
        /// Returns false if the client was never started.
        /// </summary>
        public static bool IsSocketConnected()
        {
            return ((_nodeClient != null) && (_nodeClient.IsConnected()));
        }
        #endregion

    }
}
