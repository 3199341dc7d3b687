// Stand-in for WMI's System.Management, which Mono doesn't implement: answers "SELECT * from Win32_Printer"
// with the printers the system has (PrinterSettings.InstalledPrinters, the CUPS queues under Mono).
using System.Collections.Generic;
using System.Drawing.Printing;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        internal ManagementObject(string name)
        {
            _properties["Name"] = name;
        }

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }

    public class ManagementObjectSearcher
    {
        readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public List<ManagementObject> Get()
        {
            // Any query naming Win32_Printer returns every installed printer with only Name set;
            // unlike WMI, WHERE clauses and other properties are ignored.
            if (_query.IndexOf("Win32_Printer", StringComparison.OrdinalIgnoreCase) < 0)
                throw new NotSupportedException("Only Win32_Printer is answered: " + _query);
            var result = new List<ManagementObject>();
            foreach (string name in PrinterSettings.InstalledPrinters)
                result.Add(new ManagementObject(name));
            return result;
        }
    }
}
