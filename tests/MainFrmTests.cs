/*
 * Checks how MainFrm(false) loads Setup.xml: title, note, and the sorted driver rows for a good
 * file, and a single error box followed by the form closing for a missing or incomplete file. It
 * also checks that MainFrm(true) refuses a package whose Hash is "AAAA".
 */
using System.IO;
using System.Windows.Forms;
using DriverInstaller;
using Xunit;

namespace Tests {
    public class MainFrmTests {
        private const string Config = "<Title>Test Setup</Title><Note>Read me first</Note><Hash>AAAA</Hash>";

        [Fact]
        public void ListsDriversOfSetupXmlInOrder() {
            // Of the five entries only three may be listed: the msi type and the non-numeric order
            // "x" drop out, and the rows are sorted by Order.
            FormDriver.WriteSetup(Config,
                FormDriver.Driver("3", "cmd", "Third") + FormDriver.Driver("1", "inf", "First")
                + FormDriver.Driver("2", "msi", "Unknown type") + FormDriver.Driver("x", "exe", "No order")
                + FormDriver.Driver("2", "exe", "Second"));
            using (FormDriver driver = new FormDriver(new MainFrm(false))) {
                Assert.True(driver.PumpUntil(() => driver.Drivers.Items.Count == 3));
                Assert.Equal("Test Setup", driver.Form.Text);
                Assert.Equal("Read me first", driver.Form.Controls["lbNote"].Text);
                Assert.Equal(new[] { "1", "First", "Ready" }, driver.Row(0));
                Assert.Equal(new[] { "2", "Second", "Ready" }, driver.Row(1));
                Assert.Equal(new[] { "3", "Third", "Ready" }, driver.Row(2));
                Assert.Empty(driver.Messages);
            }
        }

        /// <summary>
        /// The cases are a missing file, a missing Title, a missing Note, a blank Hash, and an
        /// unclosed Hash element that makes the XML invalid.
        /// </summary>
        [Theory]
        [InlineData(null, "Setup.xml not found.")]
        [InlineData("<Note>n</Note><Hash>AAAA</Hash>", "Setup.xml has error.")]
        [InlineData("<Title>t</Title><Hash>AAAA</Hash>", "Setup.xml has error.")]
        [InlineData("<Title>t</Title><Note>n</Note><Hash> </Hash>", "Setup.xml has error.")]
        [InlineData("<Title>t</Title><Note>n</Note><Hash>AAAA", "Setup.xml has error.")]
        public void BadSetupXmlShowsErrorAndCloses(string config, string message) {
            // The file is written even in the null case and then deleted, so no Setup.xml from an
            // earlier test survives.
            string file = FormDriver.WriteSetup(config ?? Config, "");
            if (config == null) {
                File.Delete(file);
            }
            using (FormDriver driver = new FormDriver(new MainFrm(false))) {
                // The form is expected to hide itself once its error box has been answered.
                Assert.True(driver.PumpUntil(() => !driver.Form.Visible));
                Assert.Equal(new[] { message }, driver.Messages);
            }
        }

        [Fact]
        public void HashCheckRefusesPackage() {
            FormDriver.WriteSetup(Config, FormDriver.Driver("1", "inf", "First"));
            // Only one box is required here, not its text; no drivers may be listed.
            using (FormDriver driver = new FormDriver(new MainFrm(true))) {
                Assert.True(driver.PumpUntil(() => !driver.Form.Visible));
                Assert.Single(driver.Messages);
                Assert.Empty(driver.Drivers.Items);
            }
        }
    }
}
