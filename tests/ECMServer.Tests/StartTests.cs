/*
 * Hosts the main form for tests and checks what its load sets up. Window resets the application
 * settings, lets a test change them, and only then builds and shows ECMServer in a fresh current
 * directory, so the form's load reads the test's settings and creates its database there. Its
 * helpers pump messages, find controls, walk menus and pick up owned dialogs. Because tests share
 * the current directory, the static settings and fixed serial paths, the assembly attribute runs
 * them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECMServer.Tests
{
    /// <summary>
    /// Shows the main window as Program.Main does, in an empty folder for the database.
    /// </summary>
    internal class Window : IDisposable
    {
        public ECMServer Server;
        public string Folder = Path.Combine(Path.GetTempPath(), "ecmtest" + Guid.NewGuid().ToString("N"));

        public Window(Action<Properties.Settings> settings = null, string folder = null)
        {
            // A folder passed in lets a test prepare the database before the window opens it.
            Folder = folder ?? Folder;
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            // Resetting before the action means each window starts from defaults plus only the
            // test's changes.
            Properties.Settings.Default.Reset();
            if (settings != null)
                settings(Properties.Settings.Default);
            Server = new ECMServer();
            Server.Show();
            Pump();
        }

        public static void Pump(int milliseconds = 100)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Runs at least once, even for zero milliseconds.
            do
            {
                Application.DoEvents();
            } while (DateTime.Now < end);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port, which is released at once so the
            // code under test can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Single fails the test if the name matches no control or more than one.
            return (T)form.Controls.Find(name, true).Single();
        }

        public ToolStripMenuItem Menu(params string[] path)
        {
            ToolStripItemCollection items = Server.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                // Menu texts carry & for access keys, which are removed before comparing.
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text.Replace("&", "") == text);
                items = item.DropDownItems;
            }
            return item;
        }

        public T Dialog<T>() where T : Form
        {
            Pump();
            // Last picks the most recently opened dialog of that type.
            return Server.OwnedForms.OfType<T>().Last();
        }

        public void Dispose()
        {
            // A form already closed, as by the tray's exit, is only disposed.
            if (!Server.IsDisposed)
                Server.Close();
            Server.Dispose();
            Pump();
            // Resets again so the next test does not see this one's settings.
            Properties.Settings.Default.Reset();
        }
    }

    public class StartTests
    {
        [Fact]
        public void LoadShowsColumnsFromSettingsListsDebugLevelsAndCreatesTheDatabase()
        {
            // With bits 3 and 12 set, only columns 3 and 12 should show.
            using (Window w = new Window(s => s.DisplayColumns = (1UL << 3) | (1UL << 12)))
            {
                DataGridView grid = w.Server.DataGridView1;
                Assert.Equal(32, grid.Columns.Count);
                Assert.Equal("CH1 Watts", grid.Columns[3].HeaderText);
                Assert.Equal(new[] { 3, 12 }, grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Index));
                Assert.Equal(new object[] { "None", "Errors Only", "Information", "Verbose", "Very Verbose" }, w.Server.DebugLevelComboBox.Items.Cast<object>());

                using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(w.Folder, "ECMServer.mdb")))
                {
                    db.Open();
                    // Sorted by name, so the order is AccData, Accumulators, ECMServerData.
                    SqliteCommand tables = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", db);
                    using (SqliteDataReader r = tables.ExecuteReader())
                    {
                        Assert.True(r.Read() && r.GetString(0) == "AccData");
                        Assert.True(r.Read() && r.GetString(0) == "Accumulators");
                        Assert.True(r.Read() && r.GetString(0) == "ECMServerData");
                    }
                }
            }
        }
    }
}
