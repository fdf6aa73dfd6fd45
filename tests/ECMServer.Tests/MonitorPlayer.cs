using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ECMServer.Tests
{
    /// <summary>
    /// The test's side of the line: answers the command exchange with 0xFC, the settings block
    /// after RCV, and sends the packets that a test builds.
    /// </summary>
    internal class MonitorPlayer
    {
        private Stream m_output;
        public byte[] Settings = new byte[32];
        public string Unanswered;   // a command that gets no reply

        public MonitorPlayer(Stream input, Stream output)
        {
            m_output = output;
            Thread t = new Thread(() => Answer(input));
            t.IsBackground = true;
            t.Start();
        }

        private void Answer(Stream input)
        {
            string text = "";
            int b;
            try
            {
                while ((b = input.ReadByte()) >= 0)
                {
                    if (b == 0xFC)
                    {
                        text = "";
                        Write(0xFC);
                    }
                    else if ((text += (char)b).Length == 3)
                    {
                        if (text != Unanswered)
                            Write(0xFC);
                        if (text == "RCV")
                        {
                            // The block comes in two parts, as it can over TCP.
                            Write(Settings.Take(8).ToArray());
                            Thread.Sleep(200);
                            Write(Settings.Skip(8).ToArray());
                        }
                        text = "";
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        public void Write(params byte[] bytes)
        {
            lock (m_output)
            {
                m_output.Write(bytes, 0, bytes.Length);
                m_output.Flush();
            }
        }

        /// <summary>
        /// A normal (type 1) packet at 120.0 V, 5.00 A and 2.00 A.
        /// </summary>
        public static byte[] Packet(long seconds, long ws1, long ws2, byte flags = 0)
        {
            byte[] b = new byte[43];
            b[0] = 0xFE; b[1] = 0xFF; b[2] = 1;
            b[3] = 1200 >> 8; b[4] = 1200 & 0xFF;
            for (int i = 0; i < 5; i++)
            {
                b[5 + i] = b[15 + i] = (byte)(ws1 >> (8 * i));
                b[10 + i] = b[20 + i] = (byte)(ws2 >> (8 * i));
            }
            b[31] = flags;
            b[33] = 500 & 0xFF; b[34] = 500 >> 8;
            b[35] = 200;
            for (int i = 0; i < 3; i++)
                b[37 + i] = (byte)(seconds >> (8 * i));
            b[40] = 0xFF; b[41] = 0xFE;
            b[42] = (byte)b.Take(42).Sum(x => x);
            return b;
        }

        public static void Until(Func<bool> condition, int milliseconds = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    throw new TimeoutException("Condition not met in time.");
                Window.Pump(20);
            }
        }
    }

    /// <summary>
    /// A pseudo-terminal pair made by socat: the program opens PortName, a name that the port
    /// list shows, and the test plays the monitor on the other end.
    /// </summary>
    internal class SerialLine : IDisposable
    {
        public const string PortName = "/dev/ttyUSB7";
        private const string MonitorEnd = "/tmp/ecmtest-monitor";
        private Process m_socat;
        private FileStream m_in;
        private FileStream m_out;
        public MonitorPlayer Monitor;

        public SerialLine()
        {
            File.Delete(PortName);
            File.Delete(MonitorEnd);
            m_socat = Process.Start("socat", "pty,raw,echo=0,link=" + PortName + " pty,raw,echo=0,link=" + MonitorEnd);
            MonitorPlayer.Until(() => File.Exists(PortName) && File.Exists(MonitorEnd));
            m_in = new FileStream(MonitorEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_out = new FileStream(MonitorEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Monitor = new MonitorPlayer(m_in, m_out);
        }

        public void Dispose()
        {
            m_socat.Kill();
            m_socat.WaitForExit();
            File.Delete(PortName);
            File.Delete(MonitorEnd);
        }
    }
}
