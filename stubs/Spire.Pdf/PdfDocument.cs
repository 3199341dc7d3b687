// Stand-in for Spire.PDF's PdfDocument (Spire.PDF is not served): loads a PDF's bytes and prints them
// by handing them to the system's print queue of that name (CUPS: lp -d NAME).
using System;
using System.Diagnostics;
using System.Text;

namespace Spire.Pdf
{
    public class PdfPrintSettings
    {
        public string PrinterName { get; set; }
    }

    public class PdfDocument
    {
        byte[] _data;

        public PdfPrintSettings PrintSettings { get; } = new PdfPrintSettings();

        public void LoadFromBytes(byte[] bytes)
        {
            // Only the %PDF- header is checked here; Spire.PDF parses the whole document.
            if (bytes == null || bytes.Length < 5 || Encoding.ASCII.GetString(bytes, 0, 5) != "%PDF-")
                throw new ArgumentException("Die Daten sind kein PDF-Dokument.");
            _data = bytes;
        }

        public void Print()
        {
            var info = new ProcessStartInfo("lp", "-d \"" + PrintSettings.PrinterName + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            using (var lp = Process.Start(info))
            {
                lp.StandardInput.BaseStream.Write(_data, 0, _data.Length);
                lp.StandardInput.Close();
                lp.WaitForExit();
                if (lp.ExitCode != 0)
                    throw new InvalidOperationException("lp -d " + PrintSettings.PrinterName + " failed (" + lp.ExitCode + ")");
            }
        }
    }
}
