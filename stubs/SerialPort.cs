// Stand-in for System.IO.Ports.SerialPort, which Mono leaves unfinished (ReceivedBytesThreshold
// and DiscardNull throw, Open fails on a pseudo-terminal). It does real I/O on the tty that
// PortName names, set raw at BaudRate with stty, with a reader thread that buffers what arrives
// and raises DataReceived. Only the members that ECMSerialInterface and ECMCommunicationForm use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private FileStream m_in;
        private FileStream m_out;
        private Queue<byte> m_buffer = new Queue<byte>();
        private volatile bool m_open;

        public event SerialDataReceivedEventHandler DataReceived;

        public string PortName = "COM1";
        public int BaudRate = 9600;
        /// <summary>
        /// In this stub, Parity, DataBits, StopBits, Handshake, DtrEnable, RtsEnable, DiscardNull
        /// and WriteTimeout are stored but never used, and only BaudRate reaches the port; the .NET
        /// class applies them all when the port opens.
        /// </summary>
        public Parity Parity;
        public int DataBits = 8;
        public StopBits StopBits = StopBits.One;
        public Handshake Handshake;
        public int ReceivedBytesThreshold = 1;
        public int ReadBufferSize = 4096;
        public bool DtrEnable;
        public bool RtsEnable;
        public bool DiscardNull;
        public int ReadTimeout = -1;
        public int WriteTimeout = -1;
        public Encoding Encoding = Encoding.ASCII;

        public static string[] GetPortNames()
        {
            List<string> names = new List<string>();
            foreach (string pattern in new string[] { "ttyS*", "ttyUSB*", "ttyACM*" })
                names.AddRange(Directory.GetFiles("/dev", pattern));
            return names.ToArray();
        }

        public bool IsOpen
        {
            get { return m_open; }
        }

        public void Open()
        {
            if (!File.Exists(PortName))
                throw new IOException("The port '" + PortName + "' does not exist.");
            // Raw, no echo, and a read that returns after 0.1 s without data, so that the reader
            // thread sees Close.
            Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + PortName + " " + BaudRate + " raw -echo min 0 time 1") { UseShellExecute = false });
            stty.WaitForExit();
            if (stty.ExitCode != 0)
                throw new IOException("The port '" + PortName + "' could not be set up.");
            m_in = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_out = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            // What came down the line while the port was closed is lost, as on a real port.
            byte[] stale = new byte[ReadBufferSize];
            while (m_in.Read(stale, 0, stale.Length) > 0)
            {
            }
            m_buffer.Clear();
            m_open = true;
            Thread reader = new Thread(ReadPort);
            reader.IsBackground = true;
            reader.Start();
        }

        public void Close()
        {
            // The .NET class closes the port at once; this stub closes only the output, and the
            // reader thread closes the input after its next read returns.
            m_open = false;
            m_out.Close();
        }

        private void ReadPort()
        {
            FileStream input = m_in;
            byte[] data = new byte[ReadBufferSize];
            while (m_open && input == m_in)
            {
                int count;
                try
                {
                    count = input.Read(data, 0, data.Length);
                }
                catch (IOException)
                {
                    break;
                }
                if (count <= 0 || !m_open || input != m_in)
                    continue;
                lock (m_buffer)
                {
                    for (int i = 0; i < count; i++)
                        m_buffer.Enqueue(data[i]);
                    Monitor.PulseAll(m_buffer);
                }
                // This stub raises DataReceived after every chunk read, whatever
                // ReceivedBytesThreshold is, and passes null event args; the .NET class passes a
                // SerialDataReceivedEventArgs.
                if (DataReceived != null)
                    DataReceived(this, null);
            }
            input.Close();
        }

        public int BytesToRead
        {
            get { lock (m_buffer) return m_buffer.Count; }
        }

        public void DiscardInBuffer()
        {
            lock (m_buffer) m_buffer.Clear();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (m_buffer)
            {
                WaitForData();
                int n = 0;
                while (n < count && m_buffer.Count > 0)
                    buffer[offset + n++] = m_buffer.Dequeue();
                return n;
            }
        }

        public int ReadByte()
        {
            lock (m_buffer)
            {
                WaitForData();
                return m_buffer.Dequeue();
            }
        }

        private void WaitForData()
        {
            if (!m_open)
                throw new InvalidOperationException("The port is closed.");
            DateTime end = DateTime.Now.AddMilliseconds(ReadTimeout);
            while (m_buffer.Count == 0)
            {
                int left = ReadTimeout < 0 ? Timeout.Infinite : (int)(end - DateTime.Now).TotalMilliseconds;
                if (ReadTimeout >= 0 && left <= 0)
                    throw new TimeoutException("The operation has timed out.");
                Monitor.Wait(m_buffer, left);
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!m_open)
                throw new InvalidOperationException("The port is closed.");
            m_out.Write(buffer, offset, count);
            m_out.Flush();
        }

        public void Write(char[] buffer, int offset, int count)
        {
            byte[] bytes = Encoding.GetBytes(buffer, offset, count);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }
    }
}
