using System.Windows.Forms;
using Xunit;

namespace FreshPrinter.Tests
{
    public class FreshServicesTests
    {
        readonly ListView _lv = new ListView();

        public FreshServicesTests()
        {
            FreshServices.log = new Logging(_lv);
            FreshServices.NotifyIcon = new NotifyIcon();
        }

        [Fact]
        public void CheckLicWithNoServerSetsErrorState()
        {
            FreshServices.InitClient(FreshServices.log, "http://localhost:5081/FreshPrinterService", true);

            Assert.False(FreshServices.CheckLic(FreshServices.log, "hash-unreachable"));
            Assert.NotEmpty(FreshServices.LastError);
            Assert.Equal(FreshServices.FreshPrinterStateEnum.Error, FreshServices.FreshPrinterState);
            Assert.Equal((int)Logging.StateEnum.Error, _lv.Items[0].StateImageIndex);
        }
    }
}
