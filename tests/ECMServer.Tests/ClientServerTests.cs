/*
 * Drives the ECMServer form through real TCP clients on local ports. The first test asks text
 * commands before and after a monitor link comes up, with a reading set directly on the server. It
 * then switches the same connection to raw mode and checks the binary packet. The second test
 * starts the client listener on load, restarts it through the Communications dialog, and checks
 * that a new client on the same port is still answered.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ECMServer.Tests
{
    public class ClientServerTests
    {
        /// <summary>
        /// Sends the command as ASCII with no terminator, then reads byte by byte until the reply
        /// ends in CR LF, and trims it. Each call therefore relies on the server ending every text
        /// reply that way. The caller's ReadTimeout bounds the wait for each byte.
        /// </summary>
        private static string Ask(NetworkStream stream, string command)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(command);
            stream.Write(bytes, 0, bytes.Length);
            StringBuilder answer = new StringBuilder();
            while (!answer.ToString().EndsWith("\r\n"))
                answer.Append((char)stream.ReadByte());
            return answer.ToString().TrimEnd();
        }

        [Fact]
        public void ClientsAreAnsweredFromTheCurrentReading()
        {
            int port = Window.FreePort();
            using (Window w = new Window(s => s.TCPPort = port))
            {
                w.Server.StartListening();
                MonitorPlayer.Until(() => w.Server.TCPListeningStatusToolStripStatusLabel.Text == "TCP Listening");
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    // The label only turns to TCP Connected once the server has taken this client,
                    // so the asks below start after that.
                    MonitorPlayer.Until(() => w.Server.TCPListeningStatusToolStripStatusLabel.Text == "TCP Connected");
                    // With no ECM link yet, a data command is answered with the link status
                    // instead of a value.
                    Assert.Equal("ECM Disconnected", Ask(stream, "getp1"));

                    // A monitor link is up once the ECM port listens.
                    w.Server.ConnectionMethod = 1;
                    w.Server.RestartECMServer(Window.FreePort().ToString());
                    MonitorPlayer.Until(() => w.Server.IsConnected);
                    // The asserts below expect getp1 to give the third argument, 600, and getall
                    // the third through fourteenth arguments, tab-separated.
                    w.Server.m_currentdata = new ECMData(1, DateTime.Now, 600, 240, 0.5, 0.25, 120.5, 5, 2, 1800000, 900000, 1800001, 900001, 3000, 1800000, 900000, 1800000, 900000, 0, 1);

                    Assert.Equal("ECM Connected", Ask(stream, "getstatus"));
                    Assert.Equal("600", Ask(stream, "getp1"));
                    Assert.Equal("600\t240\t0.5\t0.25\t120.5\t5\t2\t1800000\t900000\t1800001\t900001\t3000", Ask(stream, "getall"));
                    // An unknown command is echoed back after the prefix; a single character such
                    // as ? is treated the same way.
                    Assert.Equal("Unknown Command: bogus", Ask(stream, "bogus"));
                    Assert.Equal("Unknown Command: ?", Ask(stream, "?"));

                    // The byte 0xFC switches to raw mode, where spk sends the reading as a packet.
                    stream.WriteByte(0xFC);
                    // The server is expected to echo the 0xFC byte before anything else is sent in
                    // raw mode.
                    Assert.Equal(0xFC, stream.ReadByte());
                    stream.Write(Encoding.ASCII.GetBytes("spk"), 0, 3);
                    byte[] packet = new byte[44];
                    // A network read may return fewer bytes than asked, so the loop keeps reading
                    // until all 44 have arrived.
                    for (int n = 0; n < packet.Length; )
                        n += stream.Read(packet, n, packet.Length - n);
                    // The packet starts FE FF 03, followed by 1205 big-endian: 1205 >> 8 = 4 and
                    // 1205 & 0xFF = 181.
                    Assert.Equal(new byte[] { 0xFE, 0xFF, 0x03, 1205 >> 8, 1205 & 0xFF }, packet.Take(5));
                    // Byte 42 is the low 8 bits of the sum of bytes 0 to 41, since the int sum is
                    // cast to byte; byte 43 closes the packet with FC.
                    Assert.Equal((byte)packet.Take(42).Sum(b => b), packet[42]);
                    Assert.Equal(0xFC, packet[43]);
                }
                // Drops the monitor link before the window is disposed.
                w.Server.m_ecm_net.Disconnect();
            }
        }

        [Fact]
        public void RestartOnTheSamePortWhileListeningKeepsOneListener()
        {
            int port = Window.FreePort();
            using (Window w = new Window(s => { s.TCPPort = port; s.StartClientServerOnLoad = true; }))
            {
                MonitorPlayer.Until(() => w.Server.TCPListeningStatusToolStripStatusLabel.Text == "TCP Listening");
                w.Menu("Settings", "Communications...").PerformClick();
                Window.Find<Button>(w.Dialog<ECMCommunicationForm>(), "b_restartClientTCP").PerformClick();
                // The new listener binds the port on its own thread: the wait ends on a connect.
                TcpClient client = null;
                // A refused connect throws SocketException and is retried, so a client is only set
                // once the new listener accepts.
                MonitorPlayer.Until(() => { try { client = new TcpClient("127.0.0.1", port); } catch (SocketException) { } return client != null; });
                using (client)
                {
                    client.GetStream().ReadTimeout = 5000;
                    Assert.Equal("OK", Ask(client.GetStream(), "getack"));
                }
                // After the client is closed, the status is expected to go back to TCP Listening.
                MonitorPlayer.Until(() => w.Server.TCPListeningStatusToolStripStatusLabel.Text == "TCP Listening");
            }
        }
    }
}
