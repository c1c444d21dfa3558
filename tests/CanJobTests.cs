using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CanTp;
using Xunit;

namespace CANEthernet_Flash_Tool.Tests
{
    /// <summary>
    /// The CAN jobs through mainForm, with the stand-in controller on the bus.
    /// </summary>
    public class CanJobTests : IDisposable
    {
        private readonly mainForm form;

        public CanJobTests()
        {
            // Set before the form is built, so anything posted through SynchronizationContext
            // lands on this thread's message queue, which Finish pumps; otherwise it would run on
            // the thread pool.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            form = new mainForm();
            // Show creates the window and raises its Load event, so the tests start from the state
            // a user sees after start-up.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private T Get<T>(string name)
        {
            // GetField returns null for a renamed field, which ends in a NullReferenceException
            // here; a field of another type makes the cast throw.
            return (T)typeof(mainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Puts a table's package on the form as btn_load_Click does, version from its file name.
        /// </summary>
        private void Load(string version)
        {
            // protocolVersion is static, shared by every form and by LoadTests, so it is set on
            // each load; test parallelization is turned off for the whole assembly in LoadTests.
            mainForm.protocolVersion = "02";
            Get<RichTextBox>("rtb_SendData").Text = Table.Package(new Table().Save(".xls"));
            // The version text goes through the form's own StringToHexString with
            // Encoding.Default, so configVersion holds the same hex the form would produce itself.
            object hex = typeof(mainForm).GetMethod("StringToHexString", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { version, Encoding.Default });
            typeof(mainForm).GetField("configVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, hex);
        }

        /// <summary>
        /// Clicks "Start flashing." and pumps the form's messages until the run is over.
        /// </summary>
        private string Flash()
        {
            Get<Button>("btn_start").PerformClick();
            return Finish();
        }

        private string Finish()
        {
            // The deadline keeps a hung run from hanging the test: after 60 s the label's current
            // text is returned and the assertion fails. If btn_load is already enabled, the text
            // is returned at once.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!Get<Button>("btn_load").Enabled && DateTime.Now < deadline)
            {
                // DoEvents runs the form's queued handlers and posted work on this thread; the 10
                // ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return Get<Label>("lb_result").Text;
        }

        [Fact]
        public void StartOpensTheAdapterAndTheStatusButtonTogglesIt()
        {
            ToolStripButton btn_can = Get<ToolStripButton>("btn_can");
            Assert.Equal("500k", Get<ComboBox>("cb_canbaudrate").Text);
            Assert.Equal("CAN:connected", btn_can.Text);
            Assert.Equal(Color.Green, btn_can.ForeColor);

            btn_can.PerformClick();
            Assert.Equal("CAN:Not connected", btn_can.Text);
            Assert.Equal(Color.Red, btn_can.ForeColor);
            Assert.False(Get<CanTpWork>("canTpWork").IsOpen());

            btn_can.PerformClick();
            Assert.True(Get<CanTpWork>("canTpWork").IsOpen());
            // Choosing the first bit rate in the list leaves the adapter open and the status label
            // unchanged.
            Get<ComboBox>("cb_canbaudrate").SelectedIndex = 0;
            Assert.Equal("CAN:connected", btn_can.Text);
            Assert.True(Get<CanTpWork>("canTpWork").IsOpen());

            // Closing the form must also close the adapter.
            form.Close();
            Assert.False(Get<CanTpWork>("canTpWork").IsOpen());
        }

        [Fact]
        public void FlashOverCanPassesAndTheVersionReadsBack()
        {
            string version = ("V" + Guid.NewGuid().ToString("N")).Substring(0, 16);
            Load(version);

            // Clicked directly rather than through Flash, so the combo box can be checked while
            // the run is still going.
            Get<Button>("btn_start").PerformClick();
            // The bit rate cannot be changed under a running flash.
            Assert.False(Get<ComboBox>("cb_canbaudrate").Enabled);
            Assert.Equal("PASS", Finish());
            Assert.True(Get<ComboBox>("cb_canbaudrate").Enabled);
            Assert.Equal(Color.Green, Get<Label>("lb_result").ForeColor);
            Assert.Equal(100, Get<ProgressBar>("progressBar1").Value);
            Assert.Contains("Verification succeeded.", Get<RichTextBox>("rtb_log").Text);
            Assert.EndsWith("S", Get<Label>("lb_time").Text);

            Get<Button>("bt_ReadConfigVersion").PerformClick();
            Assert.Equal(version, Get<Label>("lb_ConfigVersion").Text);
            Assert.Contains("version number:" + version, Get<RichTextBox>("rtb_log").Text);
        }

        [Fact]
        public void FlashFailsWithoutTableAtAnotherBitRateOrWithTheAdapterClosed()
        {
            // A fresh form has no package loaded, so the run fails.
            Assert.Equal("FAIL", Flash());

            Load("ModbusConfigV101");
            Get<ComboBox>("cb_canbaudrate").SelectedIndex = 0;
            Assert.Equal("FAIL", Flash());
            Assert.Contains("Request download failed.", Get<RichTextBox>("rtb_log").Text);

            // The status button closes the adapter, so the run stops with the connect prompt; its
            // result is not checked.
            Get<ToolStripButton>("btn_can").PerformClick();
            Flash();
            Assert.Contains("Please connect the CAN device.", Get<RichTextBox>("rtb_log").Text);
        }
    }
}
