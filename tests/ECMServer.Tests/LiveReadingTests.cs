/*
 * Drives the reading code end to end through a fake monitor: a socat pseudo-terminal pair for the
 * serial path, or a TCP client for the network path. MonitorPlayer writes hand-built packets and
 * answers the command exchange. The tests check the decoded reading and its derived watts, that a
 * wrong checksum leaves the last reading in place, the polarity bits, the settings block layout,
 * the channel 1 threshold filter on the grid, and that an unanswered command does not stop later
 * packets. Each wait uses MonitorPlayer.Until, which pumps window messages while it polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ECMServer.Tests
{
    public class SerialReadingTests
    {
        private static ECMSerialInterface Connect(List<string> log)
        {
            ECMSerialInterface ser = new ECMSerialInterface();
            ser.DebugLevel = DebugLevel.ErrorsOnly;
            // The first test waits for the bad-checksum message, which comes at this level. Adds
            // to the shared list take a lock on it.
            ser.DebugMessage += (s, e) => { lock (log) log.Add(e.Message); };
            ser.PortName = SerialLine.PortName;
            ser.Connect();
            Assert.True(ser.IsConnected);
            return ser;
        }

        [Fact]
        public void TwoPacketsGiveTheReadingWithWattsFromTheChange()
        {
            List<string> log = new List<string>();
            using (SerialLine line = new SerialLine())
            {
                ECMSerialInterface ser = Connect(log);
                int updates = 0;
                ser.ECMDataUpdated += (s, e) => updates++;
                line.Monitor.Write(MonitorPlayer.Packet(10, 7200000, 2000));
                line.Monitor.Write(MonitorPlayer.Packet(12, 7201200, 2400));
                // Only one update is expected from two packets.
                MonitorPlayer.Until(() => updates == 1);

                ECMData d = ser.CurrentECMData;
                // These come from the change between packets: (7201200 - 7200000) / (12 - 10) =
                // 600 W and (2400 - 2000) / 2 = 200 W. The packet's 1200 gives 120.0 V and its 500
                // gives 5.00 A.
                Assert.Equal(600, d.Channel1Watts);
                Assert.Equal(200, d.Channel2Watts);
                Assert.Equal(120.0, d.Volts);
                Assert.Equal(5.0, d.Channel1Amperage);
                // 7201200 Ws / 3600000 = 2.000333 kWh, which is expected rounded to four places.
                Assert.Equal(2.0003, d.Channel1AccumulatedKilowattHours);
                Assert.Equal(12, d.Seconds);

                // A packet whose checksum is wrong is dropped and logged.
                byte[] bad = MonitorPlayer.Packet(14, 7202400, 2800);
                // Byte 42 holds the low byte of the sum of the first 42 bytes, so bumping it makes
                // the checksum fail.
                bad[42]++;
                line.Monitor.Write(bad);
                MonitorPlayer.Until(() => log.Exists(m => m.StartsWith("Bad packet: Checksum")));
                // Still 12, so the reading from packet 14 was never taken.
                Assert.Equal(12, ser.CurrentECMData.Seconds);
                ser.Disconnect();
            }
        }

        [Fact]
        public void PolarityBitsOfByte31AreDecoded()
        {
            using (SerialLine line = new SerialLine())
            {
                ECMSerialInterface ser = Connect(new List<string>());
                // Flag 0x08 in byte 31 sets channel 1 polarity. The ?. covers the time before any
                // reading exists.
                line.Monitor.Write(MonitorPlayer.Packet(1, 100, 100, 0x08));
                MonitorPlayer.Until(() => ser.CurrentECMData?.Channel1Polarity == 1);
                Assert.False(ser.Channel2Polarity);
                // 0x10 sets channel 2, and since 0x08 is now clear, channel 1 reads false again.
                line.Monitor.Write(MonitorPlayer.Packet(2, 200, 200, 0x10));
                MonitorPlayer.Until(() => ser.CurrentECMData.Channel2Polarity == 1);
                Assert.True(ser.Channel2Polarity);
                Assert.False(ser.Channel1Polarity);
                ser.Disconnect();
            }
        }

        [Fact]
        public void GetSettingsReadsTheSettingsBlock()
        {
            using (SerialLine line = new SerialLine())
            {
                ECMSerialInterface ser = Connect(new List<string>());
                byte[] block = line.Monitor.Settings;
                // Byte 0 is the CT1 type, 5 the PT range, 6 the packet frequency, 7 the storage
                // interval and 10 the device ID.
                block[0] = 3; block[5] = 2; block[6] = 4; block[7] = 9;
                // The firmware version is big-endian (0x01, 0x2C = 300), while the serial number
                // is little-endian (0xD2, 0x04 = 0x04D2 = 1234).
                block[8] = 0x01; block[9] = 0x2C; block[10] = 7; block[11] = 0xD2; block[12] = 0x04;
                SettingData s = ser.GetSettings();
                Assert.Equal(3, s.CT1Type);
                Assert.Equal(2, s.PTRange);
                Assert.Equal(4, s.PacketFrequency);
                Assert.Equal(9, s.StorageInterval);
                Assert.Equal(300, s.FirmwareVersion);
                Assert.Equal(7, s.DeviceID);
                Assert.Equal(1234, s.SerialNumber);

                // A block that stops short ends the read and leaves the settings as they were.
                line.Monitor.Settings = new byte[10];
                SettingData back = null;
                // Runs on a background thread with a 15 s join, so a read that never returns fails
                // the test instead of hanging it.
                Thread read = new Thread(() => back = ser.GetSettings()) { IsBackground = true };
                read.Start();
                Assert.True(read.Join(15000));
                // 7 is the device ID from the full block, so the earlier settings come back
                // unchanged.
                Assert.Equal(7, back.DeviceID);
                ser.Disconnect();
            }
        }
    }

    public class TriggeredUpdateTests
    {
        [Fact]
        public void OnlyReadingsPastTheChannel1ThresholdReachTheGrid()
        {
            using (SerialLine line = new SerialLine())
            using (Window w = new Window(s =>
            {
                s.COMPort = SerialLine.PortName;
                s.UpdateOnTriggersOnly = true;
                // Only channel 1 can trigger, because the other thresholds are set out of reach.
                s.Channel1Threshold = 100;
                s.Channel2Threshold = 100000;
                s.SecondsThreshold = 100000;
            }))
            {
                w.Server.Connect();
                MonitorPlayer.Until(() => w.Server.m_ecm_ser.IsConnected);
                // One second apart, these give 600, 650, 720 and 730 W. 600 is logged; 650 is only
                // 50 away and skipped; 720 is 120 away and logged; 730 is 10 away and skipped.
                long[] ws1 = { 0, 600, 1250, 1970, 2700 };
                for (int i = 0; i < ws1.Length; i++)
                    line.Monitor.Write(MonitorPlayer.Packet(i + 1, ws1[i], 0));
                MonitorPlayer.Until(() => w.Server.CurrentECMData.Seconds == 5 && w.Server.DataGridView1.Rows.Count >= 2);
                // Gives any later row time to appear, so the exact comparison below would catch
                // it.
                Window.Pump();
                // Column 3 is CH1 Watts.
                Assert.Equal(new[] { 600, 720 }, w.Server.DataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (int)r.Cells[3].Value));
            }
        }
    }

    public class NetworkReadingTests
    {
        [Fact]
        public void AMonitorOnTheEcmPortFeedsTheServerAndAnswersGetSettings()
        {
            using (Window w = new Window())
            {
                int port = Window.FreePort();
                // 1 selects the network connection, and RestartECMServer then listens on the given
                // port.
                w.Server.ConnectionMethod = 1;
                w.Server.RestartECMServer(port.ToString());
                MonitorPlayer.Until(() => w.Server.m_ecm_net.IsConnected);

                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    MonitorPlayer monitor = new MonitorPlayer(client.GetStream(), client.GetStream());
                    // The number in brackets counts the connected monitors.
                    MonitorPlayer.Until(() => w.Server.ECMConnectionStatusToolStripStatusLabel.Text == "ECM On-Line (1)");
                    monitor.Write(MonitorPlayer.Packet(10, 1000, 2000));
                    monitor.Write(MonitorPlayer.Packet(11, 1600, 2200));
                    // 600 Ws and 200 Ws over one second.
                    MonitorPlayer.Until(() => w.Server.CurrentECMData.Channel1Watts == 600);
                    Assert.Equal(200, w.Server.CurrentECMData.Channel2Watts);

                    // A bad checksum leaves the reading as it was.
                    byte[] bad = MonitorPlayer.Packet(12, 2200, 2400);
                    bad[42]++;
                    monitor.Write(bad);
                    // If packet 12 had been taken, 13 would be compared with it. Instead (3400 -
                    // 1600) / (13 - 11) = 900 W shows it was skipped. 0x18 sets both polarity
                    // bits.
                    monitor.Write(MonitorPlayer.Packet(13, 3400, 2800, 0x18));
                    MonitorPlayer.Until(() => w.Server.CurrentECMData.Seconds == 13);
                    Assert.Equal(900, w.Server.CurrentECMData.Channel1Watts);
                    Assert.Equal(1, w.Server.CurrentECMData.Channel1Polarity);
                    Assert.Equal(1, w.Server.CurrentECMData.Channel2Polarity);

                    // Byte 2 is the CT2 type and byte 10 the device ID.
                    monitor.Settings[2] = 5;
                    monitor.Settings[10] = 9;
                    // The reader took packet 13 just now and looks again a second later, while
                    // the handshake reply, sent at once, waits to be read.
                    Thread.Sleep(850);
                    SettingData s = w.Server.GetSettings();
                    Assert.Equal(5, s.CT2Type);
                    Assert.Equal(9, s.DeviceID);

                    // A command with no reply ends the exchange, and packets are read again.
                    monitor.Unanswered = "SET";
                    w.Server.GetSettings();
                    monitor.Write(MonitorPlayer.Packet(14, 4000, 3000));
                    MonitorPlayer.Until(() => w.Server.CurrentECMData.Seconds == 14);
                }
                w.Server.Disconnect();
                MonitorPlayer.Until(() => w.Server.ECMConnectionStatusToolStripStatusLabel.Text == "ECM Off-Line");
            }
        }
    }
}
