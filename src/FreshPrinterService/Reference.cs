// Web reference proxy of the FreshPrinter web service (SOAP 1.2), in the form the IDE generates from its WSDL;
// only the operations and types that FreshServices uses.
namespace FreshPrinter.FreshPrinterService
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "FreshPrinterWebServiceBinding", Namespace = "urn:FreshPrinter")]
    public partial class FreshPrinterWebService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The endpoint is read once here, so changing the ServerURL setting afterwards only
        /// affects proxies created later.
        /// </summary>
        public FreshPrinterWebService()
        {
            this.Url = global::FreshPrinter.Properties.Settings.Default.ServerURL;
        }

        [SoapDocumentMethod("urn:FreshPrinter/CheckLic", RequestNamespace = "urn:FreshPrinter", ResponseNamespace = "urn:FreshPrinter")]
        public bool CheckLic(string hashKey)
        {
            // Invoke sends a request whose operation element is named CheckLic, with the hash as
            // its only child, and returns the deserialized response parts; results[0] is the
            // operation's result, cast to bool.
            object[] results = this.Invoke("CheckLic", new object[] { hashKey });
            return ((bool)(results[0]));
        }

        [SoapDocumentMethod("urn:FreshPrinter/SetPrinterList", RequestNamespace = "urn:FreshPrinter", ResponseNamespace = "urn:FreshPrinter")]
        public bool SetPrinterList(SetPrinterList1RequestParams parameters)
        {
            // The request object, holding the hash and the printer list together, is the single
            // parameter, so it is serialized as one element.
            object[] results = this.Invoke("SetPrinterList", new object[] { parameters });
            return ((bool)(results[0]));
        }

        [SoapDocumentMethod("urn:FreshPrinter/GetPrintJobs", RequestNamespace = "urn:FreshPrinter", ResponseNamespace = "urn:FreshPrinter")]
        public job[] GetPrintJobs(string hashKey)
        {
            object[] results = this.Invoke("GetPrintJobs", new object[] { hashKey });
            // The cast holds because the serializer builds a job array from the result's job
            // elements, decoding each jobData on the way.
            return ((job[])(results[0]));
        }

        [SoapDocumentMethod("urn:FreshPrinter/SetPrintStatus", RequestNamespace = "urn:FreshPrinter", ResponseNamespace = "urn:FreshPrinter")]
        public bool SetPrintStatus(SetPrintStatus4RequestParams parameters)
        {
            object[] results = this.Invoke("SetPrintStatus", new object[] { parameters });
            return ((bool)(results[0]));
        }
    }

    [XmlType(Namespace = "urn:FreshPrinter")]
    public partial class printer
    {
        public string ID { get; set; }
        public string displayName { get; set; }
    }

    [XmlType(Namespace = "urn:FreshPrinter")]
    public partial class job
    {
        public string jobID { get; set; }
        public string printerID { get; set; }
        /// <summary>
        /// The element text is decoded from base64 exactly once; whatever the server encoded inside
        /// that layer reaches the caller unchanged.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] jobData { get; set; }
    }

    [XmlType(Namespace = "urn:FreshPrinter")]
    public partial class SetPrinterList1RequestParams
    {
        public string hashKey { get; set; }
        public printer[] printerList { get; set; }
    }

    [XmlType(Namespace = "urn:FreshPrinter")]
    public partial class SetPrintStatus4RequestParams
    {
        public string hashKey { get; set; }
        public string status { get; set; }
        /// <summary>
        /// The id is a long here, while job.jobID arrives as a string; the stub server matches the
        /// two by their decimal text.
        /// </summary>
        public long id { get; set; }
        public string comment { get; set; }
    }
}
