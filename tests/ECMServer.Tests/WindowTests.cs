/*
 * Checks the main window while readings flow from a pseudo-terminal monitor: how many rows the
 * grid keeps, pausing and clearing it, hiding columns, the debug log's level filter and its cap,
 * the communications dialog and the tray. Feed writes a run of packets and waits until the window
 * has handled the last one, so the asserts after it see a settled grid.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ECMServer.Tests
{
    public class WindowTests
    {
        private static void Feed(SerialLine line, Window w, int from, int count)
        {
            // This handler runs after the window's own, so once it has seen the last reading, the
            // window has decided on its row. While the display is on, the wait ends on the grid.
            long seen = 0;
            ECMSerialInterface.ECMDataUpdatedEventHandler handler = (s, e) => seen = w.Server.CurrentECMData.Seconds;
            w.Server.m_ecm_ser.ECMDataUpdated += handler;
            // Each packet adds 600 Ws per second, so every reading is 600 W, and the seconds value
            // is what tells the rows apart.
            for (int i = from; i < from + count; i++)
                line.Monitor.Write(MonitorPlayer.Packet(i, 600 * i, 0));
            DataGridViewRowCollection rows = w.Server.DataGridView1.Rows;
            // The last packet sent carries from + count - 1 seconds. Column 19 holds the seconds.
            MonitorPlayer.Until(() => seen == from + count - 1
                && (!w.Server.ShowRealtime || rows.Count > 0 && (long)rows[rows.Count - 1].Cells[19].Value == seen));
            // Removed so the next Feed's handler does not stack on top of this one.
            w.Server.m_ecm_ser.ECMDataUpdated -= handler;
        }

        [Fact]
        public void DataDisplayKeepsDataRowsStopsWhenDisabledClearsAndHidesColumns()
        {
            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s => { s.COMPort = SerialLine.PortName; s.DataRows = 2; }))
            {
                DataGridView grid = w.Server.DataGridView1;
                w.Server.Connect();
                MonitorPlayer.Until(() => w.Server.m_ecm_ser.IsConnected);
                // With DataRows at 2, five packets leave only the last two readings, 4 and 5.
                Feed(line, w, 1, 5);
                Assert.Equal(new long[] { 4, 5 }, grid.Rows.Cast<DataGridViewRow>().Select(r => (long)r.Cells[19].Value));

                w.Server.DisableRealtimeToolStripButton.PerformClick();
                Assert.False(grid.Visible);
                // With the display off, reading 6 never reaches the grid. After it is turned back
                // on, reading 7 follows 5, giving 5 and 7.
                Feed(line, w, 6, 1);
                w.Server.EnableRealtimeToolStripButton.PerformClick();
                Feed(line, w, 7, 1);
                Assert.Equal(new long[] { 5, 7 }, grid.Rows.Cast<DataGridViewRow>().Select(r => (long)r.Cells[19].Value));

                // The button sits in the debug log's panel.
                w.Server.ShowDebug = true;
                w.Server.ClearDataLogButton.PerformClick();
                Assert.Empty(grid.Rows);

                // The menu item hides column 3 and saves the mask with bit 3 cleared. Bit 4 still
                // being set shows the other columns were left alone.
                w.Menu("View", "Columns", "CH1 Watts").PerformClick();
                Assert.False(grid.Columns[3].Visible);
                Properties.Settings.Default.Reload();
                Assert.Equal(0UL, Properties.Settings.Default.DisplayColumns & (1UL << 3));
                Assert.NotEqual(0UL, Properties.Settings.Default.DisplayColumns & (1UL << 4));
            }
        }

        [Fact]
        public void DebugLogShowsMessagesOfTheChosenLevelKeeps500AndClears()
        {
            // There is no such port, so Connect must log that the port was not found.
            using (Window w = new Window(s => s.COMPort = "/dev/ttyUSB99"))
            {
                w.Server.ShowDebug = true;
                w.Server.DebugLevelComboBox.SelectedItem = "Very Verbose";
                // The chosen level also goes to the network reader and the TCP server.
                Assert.Equal(DebugLevel.VeryVerbose, w.Server.m_ecm_net.DebugLevel);
                Assert.Equal(DebugLevel.VeryVerbose, w.Server.m_tcp_server.DebugLevel);

                w.Server.Connect();
                MonitorPlayer.Until(() => w.Server.ListBox1.Items.Contains("Serial Port was not found"));

                // At level None, a second failed Connect must add nothing to the log.
                w.Server.DebugLevelComboBox.SelectedItem = "None";
                Assert.Equal(DebugLevel.None, w.Server.m_ecm_ser.DebugLevel);
                int before = w.Server.ListBox1.Items.Count;
                w.Server.Connect();
                Window.Pump(500);
                Assert.Equal(before, w.Server.ListBox1.Items.Count);

                // Each device type button logs a line and enables the other one.
                for (int i = 0; i < 300; i++)
                {
                    // 300 passes log 600 lines, and the list is expected to hold only 500.
                    w.Server.ToolStrip1.Items["ECM1240ToolStripButton"].PerformClick();
                    w.Server.ToolStrip1.Items["ECM1220ToolStripButton"].PerformClick();
                }
                Assert.Equal(500, w.Server.ListBox1.Items.Count);
                w.Server.ClearDebugLogButton.PerformClick();
                Assert.Empty(w.Server.ListBox1.Items);
            }
        }

        [Fact]
        public void CommunicationsListsThePortOpensClosesAndSavesANewMethod()
        {
            // The window gets a free ECM TCP port so the network mode chosen below can start
            // listening.
            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s => s.ECMTCPPort = Window.FreePort()))
            {
                w.Menu("Settings", "Communications...").PerformClick();
                ECMCommunicationForm comm = w.Dialog<ECMCommunicationForm>();
                ComboBox ports = Window.Find<ComboBox>(comm, "cb_ComPort");
                ports.SelectedItem = SerialLine.PortName;
                // Choosing a port in the list sets it on the serial reader at once.
                Assert.Equal(SerialLine.PortName, w.Server.m_ecm_ser.PortName);

                Window.Find<Button>(comm, "b_OpenCom").PerformClick();
                MonitorPlayer.Until(() => w.Server.m_ecm_ser.IsConnected);
                Window.Find<Button>(comm, "b_CloseCom").PerformClick();
                MonitorPlayer.Until(() => !w.Server.m_ecm_ser.IsConnected);

                Window.Find<RadioButton>(comm, "rb_network").Checked = true;
                // Closing with network chosen starts the network reader and saves method 1, and
                // the serial port chosen above is saved as well.
                Window.Find<Button>(comm, "b_commClose").PerformClick();
                MonitorPlayer.Until(() => w.Server.m_ecm_net.IsConnected);
                Properties.Settings.Default.Reload();
                Assert.Equal(1, Properties.Settings.Default.ConnectionMethod);
                Assert.Equal(SerialLine.PortName, Properties.Settings.Default.COMPort);
                w.Server.Disconnect();
            }
        }

        [Fact]
        public void MinimizeGoesToTheTrayRestoreComesBackAndExitClosesTheLink()
        {
            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s => { s.COMPort = SerialLine.PortName; s.TCPPort = Window.FreePort(); s.StartClientServerOnLoad = true; s.DisplayColumns = 0xFFFFFFEF; }))
            {
                // The mask 0xFFFFFFEF clears bit 4 only, so column 4 must still be hidden after
                // the restore. The TCP server here starts with the window.
                MonitorPlayer.Until(() => w.Server.m_tcp_server.IsListening);
                w.Server.WindowState = FormWindowState.Minimized;
                MonitorPlayer.Until(() => !w.Server.Visible, 3000);
                Assert.True(w.Server.NotifyIcon1.Visible);
                w.Server.RestoreNotifyIconToolStripMenuItem.PerformClick();
                Window.Pump(1000);
                Assert.True(w.Server.Visible);
                Assert.False(w.Server.NotifyIcon1.Visible);
                Assert.True(w.Server.m_tcp_server.IsListening);
                Assert.Equal("CH1 Watts", w.Server.DataGridView1.Columns[3].HeaderText);
                Assert.False(w.Server.DataGridView1.Columns[4].Visible);

                w.Server.Connect();
                MonitorPlayer.Until(() => w.Server.m_ecm_ser.IsConnected);
                // The tray's exit closes the serial link and disposes the form, which
                // Window.Dispose then allows for.
                w.Server.ExitNotifyIconToolStripMenuItem.PerformClick();
                Window.Pump();
                Assert.False(w.Server.m_ecm_ser.IsConnected);
                Assert.True(w.Server.IsDisposed);
            }
        }

        [Fact]
        public void StartMinimizedKeepsTakingReadingsInTheTray()
        {
            // The serial link connects during load, and the window goes straight to the tray.
            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s => { s.COMPort = SerialLine.PortName; s.ConnectSerialOnLoad = true; s.MinimizeOnLoad = true; }))
            {
                MonitorPlayer.Until(() => !w.Server.Visible && w.Server.m_ecm_ser.IsConnected, 3000);
                Assert.True(w.Server.NotifyIcon1.Visible);
                // Two packets make one reading, so one row is expected even while the window sits
                // in the tray.
                Feed(line, w, 1, 2);
                Assert.Single(w.Server.DataGridView1.Rows);
            }
        }
    }
}
