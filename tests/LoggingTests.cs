/*
 * Checks that Logging keeps at most 100 rows, newest first. The assembly attribute here turns off
 * parallel runs for every test class, because they share the static FreshServices and
 * Settings.Default.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FreshPrinter.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void NewestEntryFirstAndAtMostHundred()
        {
            var lv = new ListView();
            var log = new Logging(lv);

            for (int i = 0; i < 105; i++)
                log.Add(Logging.StateEnum.Warning, "Test", "Eintrag " + i);

            Assert.Equal(100, lv.Items.Count);
            Assert.Equal("Eintrag 104", lv.Items[0].SubItems[2].Text);
            // 105 entries numbered 0–104 leave 104 down to 5 in the list, so entries 0 to 4 were
            // dropped.
            Assert.Equal("Eintrag 5", lv.Items[99].SubItems[2].Text);
            Assert.Equal((int)Logging.StateEnum.Warning, lv.Items[0].StateImageIndex);
        }
    }
}
