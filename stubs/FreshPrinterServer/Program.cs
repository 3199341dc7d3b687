// Stand-in for the FreshPrinter web service and its socket.io push server, which can't be had here.
// One local port (5080, as in FreshPrinter's App.config):
//   POST /FreshPrinterService  the SOAP 1.2 operations CheckLic, SetPrinterList, GetPrintJobs, SetPrintStatus;
//                              CheckLic always answers false: it stands in for a licence server.
//   /socket.io/                socket.io (EIO=3) over websocket; the socket's hash comes from 42["hashkey","HASH"].
//   POST /jobs?hashKey=H&printer=P   queues the PDF in the body and pushes "new printjob available" to H's sockets.
//   GET /jobs?hashKey=H        reads back H's printer list, its sockets and each job's status and comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace FreshPrinterServer
{
    public class Program
    {
        class Job
        {
            public long Id;
            public string HashKey, Printer, Status = "0", Comment = "";
            public byte[] Pdf;
        }

        public class SocketIo : WebSocketBehavior
        {
            public string HashKey;

            protected override void OnOpen()
            {
                Send("0{\"sid\":\"" + ID + "\",\"upgrades\":[],\"pingInterval\":25000,\"pingTimeout\":60000}");
                Send("40");
                Send("42[\"system\",\"connected\"]");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Console.WriteLine("socket " + ID + ": " + e.Data);
                // Only the upgrade probe gets an answer: a plain engine.io ping "2" gets no "3"
                // pong here, unlike a socket.io server, which answers every ping within
                // pingTimeout.
                if (e.Data == "2probe")
                    Send("3probe");
                var hashkey = Regex.Match(e.Data, "^42\\[\"hashkey\",\"(.*)\"\\]$");
                if (hashkey.Success)
                    HashKey = hashkey.Groups[1].Value;
            }
        }

        static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope", Ns = "urn:FreshPrinter";
        static readonly Dictionary<string, string[]> Printers = new Dictionary<string, string[]>();
        static readonly List<Job> Jobs = new List<Job>();
        static HttpServer _server;

        public static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start()
        {
            _server = new HttpServer(5080);
            _server.AddWebSocketService<SocketIo>("/socket.io");
            _server.OnPost += OnPost;
            _server.OnGet += OnGet;
            _server.Start();
            Console.WriteLine("FreshPrinterServer listening on port 5080");
        }

        static IEnumerable<SocketIo> Sockets(string hashKey)
        {
            return _server.WebSocketServices["/socket.io"].Sessions.Sessions.OfType<SocketIo>().Where(s => s.HashKey == hashKey);
        }

        static void Reply(HttpRequestEventArgs e, string contentType, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            e.Response.ContentType = contentType;
            e.Response.ContentLength64 = data.Length;
            e.Response.OutputStream.Write(data, 0, data.Length);
            e.Response.Close();
        }

        static void OnGet(object sender, HttpRequestEventArgs e)
        {
            string hashKey = e.Request.QueryString["hashKey"] ?? "";
            var text = new StringBuilder();
            lock (Jobs)
            {
                string[] printers;
                Printers.TryGetValue(hashKey, out printers);
                text.AppendLine("printers: " + string.Join(", ", printers ?? new string[0]));
                text.AppendLine("sockets: " + Sockets(hashKey).Count());
                foreach (var job in Jobs.Where(j => j.HashKey == hashKey))
                    text.AppendLine("job " + job.Id + " printer '" + job.Printer + "' status " + job.Status + " comment " + job.Comment);
            }
            Reply(e, "text/plain; charset=utf-8", text.ToString());
        }

        static void OnPost(object sender, HttpRequestEventArgs e)
        {
            var body = new MemoryStream();
            e.Request.InputStream.CopyTo(body);
            Console.WriteLine("POST " + e.Request.RawUrl + " (" + body.Length + " bytes)");

            if (e.Request.Url.AbsolutePath == "/jobs")
            {
                string hashKey = e.Request.QueryString["hashKey"] ?? "";
                Job job;
                lock (Jobs)
                {
                    job = new Job { Id = Jobs.Count + 1, HashKey = hashKey, Printer = e.Request.QueryString["printer"], Pdf = body.ToArray() };
                    Jobs.Add(job);
                }
                foreach (var socket in Sockets(hashKey).ToList())
                    _server.WebSocketServices["/socket.io"].Sessions.SendTo("42[\"print\",{\"msg\":\"new printjob available\"}]", socket.ID);
                Reply(e, "text/plain; charset=utf-8", job.Id + "\n");
                return;
            }

            string request = Encoding.UTF8.GetString(body.ToArray());
            Console.WriteLine(request);
            var operation = XDocument.Parse(request).Root.Element(Soap + "Body").Elements().First();
            string name = operation.Name.LocalName;
            Func<string, string> value = local => operation.Descendants().Where(x => x.Name.LocalName == local).Select(x => x.Value).FirstOrDefault();
            string hash = value("hashKey");
            object result;
            lock (Jobs)
            {
                switch (name)
                {
                    case "CheckLic":
                        result = false;
                        break;
                    case "SetPrinterList":
                        Printers[hash] = operation.Descendants().Where(x => x.Name.LocalName == "ID").Select(x => x.Value).ToArray();
                        result = true;
                        break;
                    case "GetPrintJobs":
                        var jobs = Jobs.Where(j => j.HashKey == hash && j.Status == "0").ToList();
                        jobs.ForEach(j => j.Status = "1");
                        result = jobs.Select(j => new XElement(Ns + "job",
                            new XElement(Ns + "jobID", j.Id),
                            new XElement(Ns + "printerID", j.Printer),
                            new XElement(Ns + "jobData", Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(j.Pdf)))))).ToList();
                        break;
                    case "SetPrintStatus":
                        var job = Jobs.FirstOrDefault(j => j.HashKey == hash && j.Id.ToString() == value("id"));
                        if (job != null)
                        {
                            job.Status = value("status");
                            job.Comment = value("comment");
                        }
                        result = job != null;
                        break;
                    default:
                        e.Response.StatusCode = 400;
                        Reply(e, "text/plain; charset=utf-8", "unknown operation " + name + "\n");
                        return;
                }
            }
            var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Ns + (name + "Response"), new XElement(Ns + (name + "Result"), result))));
            Reply(e, "application/soap+xml; charset=utf-8", envelope.ToString());
        }
    }
}
