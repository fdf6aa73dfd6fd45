/*
 * Opens the options dialog from the menu, changes its controls by name and closes it. It then
 * checks that the server took the new values and that they were written to the settings store, not
 * just held in memory.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ECMServer.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void CloseAppliesTheChangesToTheServerAndSavesThem()
        {
            using (Window w = new Window())
            {
                w.Menu("Settings", "Options...").PerformClick();
                ECMOptionForm options = w.Dialog<ECMOptionForm>();
                Assert.Equal("Status: Not Listening", options.TcpStatusLabel.Text);
                Window.Find<CheckBox>(options, "cb_UpdateOnTriggers").Checked = true;
                Window.Find<CheckBox>(options, "cb_ShowDebug").Checked = true;
                Window.Find<TextBox>(options, "tb_Channel1Threshold").Text = "75";
                // This text is not a number, so DataRows is expected to stay at 100.
                Window.Find<TextBox>(options, "tb_DataRows").Text = "not a number";
                Window.Find<Button>(options, "b_optionClose").PerformClick();

                Assert.True(w.Server.UpdateOnTriggersOnly);
                Assert.True(w.Server.ShowDebug);
                Assert.Equal(75, w.Server.m_ecm_ser.Channel1Threshold);
                Assert.Equal(100, w.Server.DataRows);

                // Reload reads back what was saved, so the asserts below check the stored values.
                Properties.Settings.Default.Reload();
                Assert.True(Properties.Settings.Default.UpdateOnTriggersOnly);
                Assert.Equal(75, Properties.Settings.Default.Channel1Threshold);
            }
        }
    }
}
