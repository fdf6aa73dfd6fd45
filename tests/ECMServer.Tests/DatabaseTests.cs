/*
 * Checks ECMDatabase and Accumalator against a real SQLite file. Each test moves the current
 * directory into a fresh temp folder, lets the code under test create ECMServer.mdb there, and
 * then reads that same file through a separate connection. The database tests cover table
 * creation, which columns a reading lands in, saving and restoring accumulators, and the window
 * using both together. The accumulator tests trace the seconds wraparound and how each update adds
 * only the change since the previous one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using Xunit;

namespace ECMServer.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// This must run before any ECMDatabase is made, because the tests then look for
        /// ECMServer.mdb in this folder. The GUID in the name keeps each test's database apart.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ecmtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            return folder;
        }

        /// <summary>
        /// Opens its own connection on every call and returns the first column of the first row.
        /// SQLite returns count(*) as a long, which is why the assertion below compares with 3L.
        /// </summary>
        private static object Query(string folder, string sql)
        {
            using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(folder, "ECMServer.mdb")))
            {
                db.Open();
                return new SqliteCommand(sql, db).ExecuteScalar();
            }
        }

        [Fact]
        public void FirstConstructionCreatesTheTablesAndAddStoresAReading()
        {
            string folder = NewFolder();
            ECMDatabase db = new ECMDatabase();
            Assert.Equal(3L, Query(folder, "SELECT count(*) FROM sqlite_master WHERE name IN ('ECMServerData', 'Accumulators', 'AccData')"));

            ECMData data = new ECMData(4, DateTime.Now, 600, 240, 0.5, 0.25, 120.5, 5, 2, 1800000, 900000, 1800001, 900001, 3000, 1800002, 900002, 1800003, 900003, 0, 1);
            db.Add(ref data);
            // The expected text shows where the constructor arguments land: 4 is the device, 600
            // and 240 the channel watts, 0.5 the channel 1 kWh and 120.5 the volts. 1800000 is the
            // channel 1 watt-seconds, which comes back as a real ("1800000.0"), and 3000 is the
            // seconds.
            Assert.Equal("4|600|240|0.5|120.5|1800000.0|3000", Query(folder, "SELECT device || '|' || ch1watts || '|' || ch2watts || '|' || ch1kwh || '|' || volts || '|' || ch1ws || '|' || seconds FROM ECMServerData"));
            db.Disconnect();
        }

        [Fact]
        public void SavedAccumulatorsComeBackAndASecondSaveUpdatesThem()
        {
            NewFolder();
            ECMDatabase db = new ECMDatabase();
            DateTime now = DateTime.Now;
            // Drops everything below one second, so LastUpdate can be compared for equality after
            // the round trip.
            DateTime update = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            Accumalator saved = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            saved.Init(100, 5000, 4000, update, 2025);
            saved.GetNonPolarized()[5] = 12.5;
            saved.GetPolarized()[7] = 11;
            db.SaveAccumalator(ref saved);

            Accumalator back = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            db.GetSavedAccumalator(ref back);
            Assert.True(back.Initialized);
            Assert.Equal(new long[] { 100, 5000, 4000 }, new[] { back.SSeconds, back.SWatts, back.SPWatts });
            Assert.Equal(2025, back.Year);
            Assert.Equal(update, back.LastUpdate);
            Assert.Equal(12.5, back.GetNonPolarized()[5]);
            Assert.Equal(11, back.GetPolarized()[7]);

            // Saving the same frame and channel again must replace the stored values: the
            // read-back gives 200, 2026 and 20 rather than the first save's figures.
            saved.Init(200, 6000, 5000, update, 2026);
            saved.GetNonPolarized()[5] = 20;
            db.SaveAccumalator(ref saved);
            back = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            db.GetSavedAccumalator(ref back);
            Assert.Equal(200, back.SSeconds);
            Assert.Equal(2026, back.Year);
            Assert.Equal(20, back.GetNonPolarized()[5]);

            // Another channel has nothing saved and starts from zeros.
            Accumalator other = new Accumalator(a_time_frame.A_MINUTE, "ch2");
            db.GetSavedAccumalator(ref other);
            Assert.False(other.Initialized);
            Assert.Equal(0, other.GetNonPolarized().Sum());
            db.Disconnect();
        }

        [Fact]
        public void TheWindowLogsReadingsAndRestoresSavedAccumulators()
        {
            string folder = NewFolder();
            ECMDatabase db = new ECMDatabase();
            Accumalator saved = new Accumalator(a_time_frame.A_MINUTE, "ch2");
            saved.Init(50, 700, 600, DateTime.Now, DateTime.Now.Year);
            db.SaveAccumalator(ref saved);
            // Disconnects before the window opens its own database on the same file in the same
            // folder.
            db.Disconnect();

            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s =>
            {
                s.COMPort = SerialLine.PortName;
                s.WriteToDB = true;
                s.Accumulate = true;
            }, folder))
            {
                // 700 is the SWatts saved above, which shows the window restored the ch2 minute
                // accumulator at start.
                Assert.Equal(700, w.Server.CH2Minutes.SWatts);
                w.Server.Connect();
                MonitorPlayer.Until(() => w.Server.m_ecm_ser.IsConnected);
                line.Monitor.Write(MonitorPlayer.Packet(10, 7200000, 2000));
                line.Monitor.Write(MonitorPlayer.Packet(12, 7201200, 2400));
                // Two packets make one reading. Channel 1 moves 1200 Ws over 2 s, giving 600 W,
                // and channel 2 moves 400 Ws over 2 s, giving 200 W; the row in ECMServerData must
                // hold both.
                MonitorPlayer.Until(() => w.Server.DataGridView1.Rows.Count == 1);
                Assert.Equal("600|200", Query(folder, "SELECT ch1watts || '|' || ch2watts FROM ECMServerData"));
            }
        }
    }

    public class AccumulatorTests
    {
        [Fact]
        public void TheSecondsCounterWrapsAt0x01000000()
        {
            Accumalator a = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            a.Init(0xFFFFF0, 100, 100, DateTime.Now, DateTime.Now.Year);
            a.Update(0x10, 150, 130);
            // 0x10 after 0xFFFFF0 counts as a wrap at 0x1000000, so 0x1000000 + 0x10 - 0xFFFFF0 =
            // 0x20 seconds elapsed. Watts 150 - 100 = 50 and polarized watts 130 - 100 = 30 go
            // into the current minute's slot.
            Assert.Equal(0x20L, typeof(Accumalator).GetField("seconds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a));
            Assert.Equal(50, a.GetNonPolarized()[DateTime.Now.Minute]);
            Assert.Equal(30, a.GetPolarized()[DateTime.Now.Minute]);
        }

        [Fact]
        public void EachUpdateAddsOnlyTheEnergySinceTheLastOne()
        {
            // For both frames, the counts 100→150→250 add 50 + 100 = 150, and 100→130→190 add 30 +
            // 60 = 90. Adding the raw totals instead would give far more.
            foreach (a_time_frame frame in new[] { a_time_frame.A_HOUR, a_time_frame.A_YEAR })
            {
                Accumalator a = new Accumalator(frame, "ch1");
                a.Init(10, 100, 100, DateTime.Now, DateTime.Now.Year);
                a.Update(20, 150, 130);
                a.Update(30, 250, 190);
                Assert.Equal(150, a.GetNonPolarized().Sum());
                Assert.Equal(90, a.GetPolarized().Sum());
            }
        }

        [Fact]
        public void ANewHourClearsTheMinutesAndMovesTheStart()
        {
            Accumalator a = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            // Putting LastUpdate an hour back makes the next update fall in a new hour.
            a.Init(10, 100, 100, DateTime.Now.AddHours(-1), DateTime.Now.Year);
            int minute = DateTime.Now.Minute;
            // A stale value in another minute's slot, which must be gone after the update.
            a.GetNonPolarized()[(minute + 1) % 60] = 99;
            a.Update(20, 400, 300);
            // 400 - 100 = 300 lands in the current minute, and the sum of 300 shows the 99 was
            // cleared. The start values then move to the latest reading.
            Assert.Equal(300, a.GetNonPolarized()[minute]);
            Assert.Equal(300, a.GetNonPolarized().Sum());
            Assert.Equal(new long[] { 20, 400, 300 }, new[] { a.SSeconds, a.SWatts, a.SPWatts });
        }
    }
}
