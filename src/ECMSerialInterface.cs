/*
 * Speaks a binary serial protocol with an energy monitor. It turns the device's real-time packets
 * into ECMData readings and raises events for listeners. DataReceived assembles framed packets
 * byte by byte and checks their checksum, then hands them to ProcessPacket. ProcessPacket decodes
 * counters, volts and amps and derives watts from the previous reading. CheckRaiseEvent then
 * compares the result against a threshold snapshot. Command methods (real-time on/off, reset,
 * settings, polarity) set m_bypass_pkt_processing so the receive handler leaves the device's 0xFC
 * acknowledgements for them to read, and each of them first runs an ACK handshake.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace ECMServer
{
    /// <summary>
    /// Owns one SerialPort and all parser and reading state. Command methods and the receive
    /// handler share that port, coordinated only through the m_bypass_pkt_processing flag.
    /// </summary>
    public class ECMSerialInterface
    {
        private SerialPort m_serial_port;
        /// <summary>
        /// Most recent decoded reading. It is null before the first valid packet and again after
        /// SetReset.
        /// </summary>
        private ECMData m_ecm_data;
        /// <summary>
        /// Clone of the reading before the current packet. ProcessPacket divides counter and
        /// seconds differences against it to get watts.
        /// </summary>
        private ECMData m_prev_ecm_data;
        /// <summary>
        /// Snapshot taken at the first packet and at each triggered event. Thresholds are measured
        /// against it rather than against the previous packet, so slow drift still adds up to a
        /// trigger.
        /// </summary>
        private ECMData m_last_ecm_data;

        /// <summary>
        /// Polarity bits from byte 31 of the last decoded packet: bit 3 for channel 1, bit 4 for
        /// channel 2.
        /// </summary>
        private bool m_ch1_polarity;
        private bool m_ch2_polarity;
        /// <summary>
        /// While true, DataReceived returns at once. This leaves incoming bytes for command methods
        /// that read acknowledgements or settings directly.
        /// </summary>
        private bool m_bypass_pkt_processing;
        /// <summary>
        /// Channel thresholds are in watts and compared with &gt;=. At their default of 0 every
        /// packet after the first raises the triggered event.
        /// </summary>
        private int m_channel1_threshold;
        private int m_channel2_threshold;
        private int m_seconds_threshold;
        /// <summary>
        /// Offsets added to the raw counters to form the second, offset set of counters passed to
        /// ECMData.
        /// </summary>
        private long m_reset_ch1;
        private long m_reset_ch2;
        private long m_reset_ch1_power;
        private long m_reset_ch2_power;
        /// <summary>
        /// Parser state kept across DataReceived calls: bytes stored so far, running byte sum, and
        /// whether a valid three-byte header has been seen.
        /// </summary>
        private int m_byte_cnt;
        private int m_checksum;
        private bool m_pkt_start;
        /// <summary>
        /// Running watt-second value that Timer_Tick advances by 9250 per call and writes into
        /// every counter field of its synthetic packet.
        /// </summary>
        private long m_debug_test_WS;
        private DebugLevel m_debug_level;
        private SettingData m_ecm_settings=new SettingData();
        /// <summary>
        /// Chooses the mode command sent after TOG in EnableRealTime: "PLR" when true, "XTD" when
        /// false. GetSettings sets it true when settings byte 28 is zero.
        /// </summary>
        private bool m_ecm_1220 = true;

        // device data members
        private bool m_realtime_enabled = true;
        /// <summary>
        /// Index where the 0xFF trailer byte is expected: 40 for a standard packet (type 1), 62 for
        /// an extended one (type 3). The checksum follows two bytes later.
        /// </summary>
        private int m_last_byte = 40;
        /// <summary>
        /// Packet buffer. The checksum byte is compared but never stored, so an extended packet
        /// fits: indices 0–63 are filled and index 64 is the checksum.
        /// </summary>
        private byte[] m_byte_array = new byte[64];

        /// <summary>
        /// Raised for every decoded packet after the first one since start or reset, on the thread
        /// that delivered the serial data.
        /// </summary>
        public event ECMDataUpdatedEventHandler ECMDataUpdated;
        /// <summary>
        /// Raised before ECMDataUpdated when any threshold is met; the current reading becomes the
        /// new comparison snapshot.
        /// </summary>
        public event TriggeredECMDataUpdatedEventHandler TriggeredECMDataUpdated;
        public event DebugMessageEventHandler DebugMessage;
        /// <summary>
        /// Connection and real-time events carry only the sender. Handlers read IsConnected or
        /// IsRealtimeEnabled for the new state.
        /// </summary>
        public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;
        public event RealtimeStatusChangedEventHandler RealtimeStatusChanged;
        #region Public methods

        /// <summary>
        /// Configures 19200 baud, 8 data bits, no parity, one stop bit and no flow control, and
        /// attaches the receive handler. The port is not opened here; PortName must be set and
        /// Connect called.
        /// </summary>
        public ECMSerialInterface()
        {
            DebugLevel = DebugLevel.None;
            
            m_serial_port = new SerialPort();
            m_serial_port.DataReceived += DataReceived;
            m_serial_port.BaudRate = 19200;
            m_serial_port.Parity = Parity.None;
            m_serial_port.DataBits = 8;
            m_serial_port.StopBits = StopBits.One;
            // A threshold of 1 makes DataReceived fire as soon as any byte arrives. The handler
            // then drains everything buffered.
            m_serial_port.ReceivedBytesThreshold = 1;
            m_serial_port.ReadBufferSize = 1024;
            m_serial_port.DtrEnable = false;
            m_serial_port.RtsEnable = false;
            m_serial_port.DiscardNull = false;
            // 5000 ms is the baseline that GetAck(false) and GetSettings restore after shortening
            // or lengthening the timeout.
            m_serial_port.ReadTimeout = 5000;
            m_serial_port.Handshake = Handshake.None;

            m_serial_port.Encoding = Encoding.ASCII;
            
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Returns the same object as ECMData. Callers must allow for null before the first packet
        /// and after a reset.
        /// </summary>
        internal ECMData CurrentECMData
        {
            get { return m_ecm_data; }
        }

        /// <summary>
        /// SendDebug forwards a message only when this setting compares at least equal to the
        /// message's level.
        /// </summary>
        internal DebugLevel DebugLevel
        {
            get { return m_debug_level; }
            set { m_debug_level = value;}
        }

        internal bool IsRealtimeEnabled
        {
            get { return m_realtime_enabled; }
        }

        internal bool IsConnected
        {
            get { return m_serial_port.IsOpen; }
        }

        /// <summary>
        /// Read by CheckRaiseEvent on each packet, so a change applies from the next packet.
        /// </summary>
        internal int Channel1Threshold
        {
            get { return m_channel1_threshold; }
            set
            {
                m_channel1_threshold = value;
            }
        }

        internal int Channel2Threshold
        {
            get { return m_channel2_threshold; }
            set
            {
                m_channel2_threshold = value;
            }
        }

        /// <summary>
        /// Compared against the absolute difference of the device's seconds counter between the
        /// current reading and the trigger snapshot.
        /// </summary>
        internal int SecondsThreshold
        {
            get { return m_seconds_threshold; }
            set
            {
                m_seconds_threshold = value;
            }
        }

        internal ECMData ECMData
        {
            get { return m_ecm_data; }
        }

        /// <summary>
        /// Setting the type immediately runs a disable/enable cycle so the new mode command reaches
        /// the device. The device must already be connected, otherwise both calls only log an
        /// error.
        /// </summary>
        internal bool ECM1220
        {
            get { return m_ecm_1220; }
            set 
            {
                m_ecm_1220 = value;
                SendDebug("Toggle device type...", DebugLevel.Verbose);
                DisableRealTime();
                EnableRealTime();
            }
        }

        internal int BaudRate
        {
            get { return m_serial_port.BaudRate; }
            set
            {
                m_serial_port.BaudRate = value;
            }
        }

        /// <summary>
        /// SerialPort refuses a name change while open, so the change is dropped and logged
        /// instead. Other failures are only logged, never thrown.
        /// </summary>
        internal String PortName
        {
            get { return m_serial_port.PortName; }
            set
            {
                // You can't set the port name while connected
                try
                {
                    if (!m_serial_port.IsOpen)
                        m_serial_port.PortName = value;
                    else
                        SendDebug("Serial Port Name not set becuase port is open.",DebugLevel.VeryVerbose);
                }
                catch (Exception ex) {
                    SendDebug(ex.ToString(),DebugLevel.ErrorsOnly);
                }
            }
        }

        internal Parity Parity
        {
            get { return m_serial_port.Parity; }
            set
            {
                m_serial_port.Parity = value;
            }
        }

        internal int DataBits
        {
            get { return m_serial_port.DataBits; }
            set
            {
                m_serial_port.DataBits = value;
            }
        }

        internal StopBits StopBits
        {
            get { return m_serial_port.StopBits; }
            set
            {
                m_serial_port.StopBits = value;
            }
        }

        /// <summary>
        /// Reflects the polarity bit of the most recently processed packet; false until one
        /// arrives.
        /// </summary>
        internal bool Channel1Polarity
        {
            get { return m_ch1_polarity; }
        }

        internal bool Channel2Polarity
        {
            get { return m_ch2_polarity; }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Builds a 43-byte standard packet in a local buffer using the same layout ProcessPacket
        /// decodes. It has fixed volts and amps and a growing watt-second count. The method returns
        /// without writing the buffer anywhere.
        /// </summary>
        private void Timer_Tick(object stateInfo)
        {
            byte[] packetArray = new byte[64];
            int sum = 0;
            ulong temp=0;
            
            m_debug_test_WS += 9250;
            // Header FE FF 01 marks a standard packet; DataReceived keys on exactly these three
            // bytes.
            packetArray[0] = 0xFE;
            packetArray[1] = 0xFF;
            packetArray[2] = 0x01;
            temp = 1195;  // 119.5 volts
            // Voltage is big-endian in tenths: 1195 = 0x04AB gives byte 3 = 0x04 and byte 4 =
            // 0xAB. ProcessPacket decodes this as 1195 × 0.1 = 119.5.
            packetArray[3] = (byte)((temp & 0xFF00) >> 8);
            packetArray[4] = (byte)(temp & 0xFF);

            // channel1 wh watt second
            packetArray[5] = (byte)(m_debug_test_WS & 0xFF);
            packetArray[6] = (byte)((m_debug_test_WS >> 8) & 0xFF);
            packetArray[7] = (byte)((m_debug_test_WS >> 16) & 0xFF);
            packetArray[8] = (byte)((m_debug_test_WS >> 24) & 0xFF);
            packetArray[9] = (byte)((m_debug_test_WS >> 32) & 0xFF);

            // channel2 wh watt second
            packetArray[10] = (byte)(m_debug_test_WS & 0xFF);
            packetArray[11] = (byte)((m_debug_test_WS >> 8) & 0xFF);
            packetArray[12] = (byte)((m_debug_test_WS >> 16) & 0xFF);
            packetArray[13] = (byte)((m_debug_test_WS >> 24) & 0xFF);
            packetArray[14] = (byte)((m_debug_test_WS >> 32) & 0xFF);

            // channel1 polarized watt second
            packetArray[15] = (byte)(m_debug_test_WS & 0xFF);
            packetArray[16] = (byte)((m_debug_test_WS >> 8) & 0xFF);
            packetArray[17] = (byte)((m_debug_test_WS >> 16) & 0xFF);
            packetArray[18] = (byte)((m_debug_test_WS >> 24) & 0xFF);
            packetArray[19] = (byte)((m_debug_test_WS >> 32) & 0xFF);

            // channel2 polarized watt second
            packetArray[20] = (byte)(m_debug_test_WS & 0xFF);
            packetArray[21] = (byte)((m_debug_test_WS >> 8) & 0xFF);
            packetArray[22] = (byte)((m_debug_test_WS >> 16) & 0xFF);
            packetArray[23] = (byte)((m_debug_test_WS >> 24) & 0xFF);
            packetArray[24] = (byte)((m_debug_test_WS >> 32) & 0xFF);

            

            packetArray[25] = 0x00; // overflow
            packetArray[26] = 0x00; // sag channel 1
            packetArray[27] = 0x00; //sag channel 2
            packetArray[28] = 0x00; // swell channel 1
            packetArray[29] = 0x00; //swell channel 2

            packetArray[30] = 0x00;     // exception and polarity
            packetArray[30] = 0x80;     // exception and polarity
            packetArray[32] = 0x00;     // lower 8 bits of external I/O channel

            // channel 1 amperage
            temp = Convert.ToUInt64(919.9999); // 9.20 amps
            packetArray[33] = (byte)(temp & 0xFF);
            packetArray[34] = (byte)((temp >> 8) & 0xFF);

            // channel 2 amperage
            temp = 370;   // 3.70 amps
            packetArray[35] = (byte)(temp & 0xFF);
            packetArray[36] = (byte)((temp >> 8) & 0xFF);

            // packet timestamp
            temp = Convert.ToUInt64((DateTime.Now.Second) + (DateTime.Now.Minute * 60) + (DateTime.Now.Hour * 24));
            packetArray[37] = (byte)(temp & 0xFF);
            packetArray[38] = (byte)((temp >> 8) & 0xFF);
            packetArray[39] = (byte)((temp >> 16) & 0xFF);

            // Trailer FF FE at indices 40–41 is what the parser expects when m_last_byte is 40.
            packetArray[40] = 0xFF;
            packetArray[41] = 0xFE;
            // Checksum is the low byte of the sum of bytes 0–41, matching the running sum
            // DataReceived compares against byte 42.
            sum = 0;
            for (int i = 0; i <= 41; i++)
            {
                sum += packetArray[i];
            }
            packetArray[42] = (byte)(sum & 0xFF);
        }

        #region Serial port methods

        /// <summary>
        /// When connected, the flag is set to the requested value even if Enable/DisableRealTime
        /// failed, and RealtimeStatusChanged fires. When disconnected only the flag changes and no
        /// command is sent.
        /// </summary>
        internal void RealTime(bool enable)
        {
            if (IsConnected)
            {
                if (enable)
                {
                    EnableRealTime();
                    m_realtime_enabled = true;
                }
                else
                {
                    DisableRealTime();
                    m_realtime_enabled = false;
                }

                if (RealtimeStatusChanged != null)
                    RealtimeStatusChanged(this);
            }
            else
            {
                m_realtime_enabled = enable;
            }
        }

        /// <summary>
        /// Opens only a port whose name is in the system's current port list. An open failure is
        /// logged and returns before any event fires. Unexpected errors are also shown in a message
        /// box.
        /// </summary>
        internal void Connect()
        {
            if (!m_serial_port.IsOpen)
            {
                
                try
                {
                    // Does the port exist
                    bool found = false;
                    foreach (string str in SerialPort.GetPortNames())
                    {
                        if (str == m_serial_port.PortName)
                            found = true;
                    }

                    if (found)
                    {

                    
                        try
                        {
                            m_serial_port.Open();
                        }
                        catch (Exception e)
                        {
                            SendDebug("Failed to open serial port " + m_serial_port.PortName + " - " + e.Message, DebugLevel.ErrorsOnly);
                            return;
                        }

                        // Both status events fire only after a successful Open, so handlers see
                        // IsConnected true.
                        if (ConnectionStatusChanged != null)
                            ConnectionStatusChanged(this);

                        SendDebug("Serial Port Connected", DebugLevel.Information);
                    
                        if (RealtimeStatusChanged != null)
                            RealtimeStatusChanged(this);

                        // Clears any bypass left over from a previous session so incoming packets
                        // are parsed again.
                        m_bypass_pkt_processing = false;
                    
                    }
                    else
                        SendDebug("Serial Port was not found", DebugLevel.Information);
                    
                }
                catch (Exception ex)
                {
                    SendDebug("Error: Serial Port NOT Connected - " + ex.ToString(), DebugLevel.ErrorsOnly);
                    MessageBox.Show("Failed to open serial port " + m_serial_port.PortName + " because " + ex.Message, "ECM Server Serial Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                SendDebug("Serial Port Already Connected",DebugLevel.ErrorsOnly); // already open
            }
        }

        /// <summary>
        /// Sets the bypass first so a DataReceived call arriving now returns at once. It then
        /// pauses 20 ms before closing. ConnectionStatusChanged fires even if Close threw.
        /// </summary>
        internal void Disconnect()
        {
            if (m_serial_port.IsOpen)
            {
                m_bypass_pkt_processing = true;
                Thread.Sleep(20);
                
                try
                {
                    m_serial_port.Close();
                }
                catch (Exception ex)
                {
                    SendDebug("Failed to close serial port: " + ex.Message, DebugLevel.ErrorsOnly);
                }

                if (ConnectionStatusChanged != null)
                    ConnectionStatusChanged(this);
            }
        }

        /// <summary>
        /// Runs on the thread SerialPort uses for DataReceived, so ProcessPacket and the update
        /// events execute there too. Parser state survives between calls, so a packet may arrive
        /// split across several calls.
        /// </summary>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int iByte = 0;

            // Command methods are mid-exchange and will read the bytes themselves.
            if (m_bypass_pkt_processing) return;

            // Standard frames are 43 bytes: header at 0–2, data, FF FE at 40–41, checksum at 42.
            // Extended frames are 65 bytes, with FF FE at 62–63 and checksum at 64.
            while (m_serial_port.BytesToRead > 0 && m_serial_port.IsOpen) // default packet size is 41 bytes (extPkt = 63)
            {
                iByte = m_serial_port.ReadByte();
                // Only 0xFE at count 0 starts a frame. A non-matching byte at count 0 falls
                // through to no branch, since m_pkt_start is false, and is discarded.
                if (m_byte_cnt == 0 && iByte == 0xFE)
                {
                    m_checksum = iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;
                    m_last_byte = 40;
                }
                else if (m_byte_cnt == 1 && iByte == 0xFF)
                {
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;
                }
                else if (m_byte_cnt == 2 && iByte == 1)
                {
                    // Type byte 1 selects a standard frame, so the trailer is expected at 40. Type
                    // 3 below selects an extended frame with the trailer at 62.
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;
                    m_last_byte = 40;
                    m_pkt_start = true;
                }
                else if (m_byte_cnt == 2 && iByte == 3)
                {
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;
                    m_last_byte = 62;
                    m_pkt_start = true;
                }
                else if (m_byte_cnt == m_last_byte && iByte == 0xFF)
                {
                    // Trailer bytes are summed and stored like data. If the byte at m_last_byte
                    // isn't 0xFF, it is stored as ordinary data by the final branch instead.
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;

                }
                else if (m_byte_cnt == (m_last_byte + 1 ) && iByte == 0xFE)
                {
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;

                }
                else if (m_byte_cnt == (m_last_byte + 2))
                {
                    // The checksum is the low byte of the sum of all previous frame bytes. For
                    // example, a sum of 0x1A3C must be followed by 0x3C. The frame type recorded
                    // in m_last_byte decides standard or extended decoding.
                    if (iByte == (m_checksum & 0xFF))
                    {
                        // process packet
                        if (m_last_byte == 40)
                            ProcessPacket(m_byte_array, false);
                        else
                            ProcessPacket(m_byte_array, true);
                    }
                    else
                    {
                        SendDebug("Bad packet: Checksum " + (m_checksum&0xFF).ToString() + " vs. " +iByte.ToString(), DebugLevel.ErrorsOnly);
                    }

                    // Resets after both good and bad checksums, so the next byte must be 0xFE to
                    // start a new frame.
                    m_byte_cnt = 0;
                    m_checksum = 0;
                    m_pkt_start = false;
                }
                else if (m_byte_cnt > (m_last_byte + 3))
                {
                    // Resynchronisation guard that discards partial state whenever the count has
                    // run past the expected frame end.
                    m_byte_cnt = 0;
                    m_checksum = 0;
                    m_pkt_start = false;
                }
                else if (m_pkt_start)
                {
                    // Payload bytes are taken only after a complete header; m_pkt_start stops
                    // stray bytes from accumulating between frames.
                    m_checksum += iByte;
                    m_byte_array[m_byte_cnt] = (byte)iByte;
                    m_byte_cnt++;
                }
            }

        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Reverses the given array in place, zero-pads it to 8 bytes and reads it with
        /// BitConverter in host byte order. On a little-endian host the last byte passed is the
        /// most significant. For example, {0x04, 0xAB} becomes 0x04AB = 1195. Inputs of up to 7
        /// bytes always yield a non-negative value.
        /// </summary>
        private static long BytesToLong(byte[] b)
        {
            Array.Reverse(b);
            if (b.Length < 8)
                Array.Resize<byte>(ref b, 8);
            return BitConverter.ToInt64(b, 0);
        }

        #endregion

        /// <summary>
        /// Decodes one checksum-verified frame from the shared buffer into a new ECMData. It
        /// derives per-channel watts from the change since the previous reading and then runs
        /// threshold checks. The ext flag adds the five four-byte aux counters and the two-byte I/O
        /// word found only in 65-byte frames.
        /// </summary>
        private void ProcessPacket(byte[] b, bool ext)
        {
            double voltage = 0;

            // Channel 1 parameters
            long ch1_wh = 0;    // Watt-seconds

            // Channel 2 parameters
            long ch2_wh = 0;    // Watt-seconds
            
            double ch1kWh = 0;
            double ch2kWh = 0;
            double ch1_amp;
            double ch2_amp;
            byte[] tempBytes;
            long seconds;
            long ch1pWh = 0;
            long ch2pWh = 0;
            int exception; 
            int ch1Pol;
            int ch2Pol;
            long aux1WattSeconds = 0;
            long aux2WattSeconds = 0;
            long aux3WattSeconds = 0;
            long aux4WattSeconds = 0;
            long aux5WattSeconds = 0;
            long extIO = 0;
            int extDin;

            // Clone so that the previous reading stays intact after m_ecm_data is replaced below.
            // When it is null the packet is the first since start or reset.
            if (m_ecm_data != null)
                m_prev_ecm_data = (ECMData)m_ecm_data.Clone();

            
            tempBytes = new byte[] { b[3], b[4] };
            voltage=Math.Round(BytesToLong(tempBytes)*.1,3);
            SendDebug("Voltage: " + voltage.ToString(), DebugLevel.VeryVerbose);

            ch1_wh = 0;
            ch1kWh = 0;
            // Bytes are listed high to low because BytesToLong reverses them. Byte 5 ends up least
            // significant, matching the little-endian five-byte counter on the wire.
            tempBytes = new byte[] { b[9], b[8], b[7], b[6], b[5] };
            ch1_wh = BytesToLong(tempBytes);
            // Watt-seconds to kWh: 3,600,000 Ws per kWh, so 36,000,000 Ws gives 10.0 kWh, rounded
            // to four decimals.
            ch1kWh = Math.Round(((double)ch1_wh) / 3600000, 4);
            SendDebug("Watt Second CH1: " + ch1_wh.ToString(), DebugLevel.VeryVerbose);
            SendDebug("kWH CH1: " + ch1kWh.ToString(), DebugLevel.VeryVerbose);

            ch2_wh = 0;
            ch2kWh = 0;
            tempBytes = new byte[] { b[14], b[13], b[12], b[11], b[10] };
            ch2_wh = BytesToLong(tempBytes);
            ch2kWh = Math.Round(((double)ch2_wh) / 3600000, 4);
            SendDebug("Watt Second CH2: " + ch2_wh.ToString(), DebugLevel.VeryVerbose);
            SendDebug("kWH CH2: " + ch2kWh.ToString(), DebugLevel.VeryVerbose);

            ch1pWh = 0;
            tempBytes = new byte[] { b[19], b[18], b[17], b[16], b[15] };
            ch1pWh = BytesToLong(tempBytes);
            SendDebug("Watt Second Polarized CH1: " + ch1pWh.ToString(), DebugLevel.VeryVerbose);

            ch2pWh = 0;
            tempBytes = new byte[] { b[24], b[23], b[22], b[21], b[20] };
            ch2pWh = BytesToLong(tempBytes);
            SendDebug("Watt Second Polarized CH2: " + ch2pWh.ToString(), DebugLevel.VeryVerbose);

            // Byte 31 holds exception and polarity flags; bits 3 and 4 (masks 0x08 and 0x10) give
            // the channel 1 and 2 polarity as 0 or 1.
            exception = b[31];
            ch1Pol = (b[31] & 0x8) >> 3;
            ch2Pol = (b[31] & 0x10) >> 4;

            m_ch1_polarity = (ch1Pol > 0);
            m_ch2_polarity = (ch2Pol > 0);
            
            // Extended I/O data
            tempBytes = new byte[] { b[29], b[30] };
            // Combines bytes 29 and 30 big-endian, shifts them up a byte, and adds byte 32 as the
            // low byte: extDin = b29 << 16 | b30 << 8 | b32.
            extDin=(int)BytesToLong(tempBytes) << 8; //  MSB
            extDin |= b[32];  // LSB

            ch1_amp = 0;
            // Amps are little-endian hundredths in bytes 33–34. For example, 0x0172 = 370 gives
            // 3.70 A.
            tempBytes = new byte[] { b[34], b[33] };
            ch1_amp = Math.Round(BytesToLong(tempBytes) * .01, 3);
            SendDebug("Amperage CH1: " + ch1_amp.ToString(), DebugLevel.VeryVerbose);

            ch2_amp = 0;
            tempBytes = new byte[] { b[36], b[35] };
            ch2_amp = Math.Round(BytesToLong(tempBytes) * .01, 3);
            SendDebug("Amperage CH2: " + ch2_amp.ToString(), DebugLevel.VeryVerbose);

            seconds = 0;
            // The device's seconds counter is three bytes little-endian, so it ranges 0 to
            // 16,777,215.
            tempBytes = new byte[] { b[39], b[38], b[37] };
            seconds = BytesToLong(tempBytes);
            SendDebug("Seconds: " + seconds.ToString(),DebugLevel.VeryVerbose);

            if (ext)
            {
                byte[] tempBytes3;

                // Aux counters are four-byte little-endian watt-seconds at 40–59, present only in
                // extended frames. Standard frames leave them at 0.
                tempBytes3 = new byte[] { b[43], b[42], b[41], b[40] };
                aux1WattSeconds = BytesToLong(tempBytes3);

                tempBytes3 = new byte[] { b[47], b[46], b[45], b[44] };
                aux2WattSeconds = BytesToLong(tempBytes3);

                tempBytes3 = new byte[] { b[51], b[50], b[49], b[48] };
                aux3WattSeconds = BytesToLong(tempBytes3);

                tempBytes3 = new byte[] { b[55], b[54], b[53], b[52] };
                aux4WattSeconds = BytesToLong(tempBytes3);

                tempBytes3 = new byte[] { b[59], b[58], b[57], b[56] };
                aux5WattSeconds = BytesToLong(tempBytes3);

                // Bytes 60–61 form a little-endian 16-bit I/O value.
                tempBytes3 = new byte[] { b[61], b[60] };
                extIO = BytesToLong(tempBytes3);
            }


            // With no previous reading there is nothing to divide by, so every watts argument is 0
            // and only counters and instantaneous values are filled in.
            if (m_prev_ecm_data == null)
            {
                if (ext)
                    m_ecm_data = new ECMData(extDin, DateTime.Now, 0,0,0,0,0,0,0, ch1kWh, ch2kWh, voltage, ch1_amp, ch2_amp, ch1_wh,ch2_wh,ch1_wh+m_reset_ch1, ch2_wh+m_reset_ch2,seconds,ch1pWh,ch2pWh,ch1pWh+m_reset_ch1_power, ch2pWh+m_reset_ch2_power,aux1WattSeconds,aux2WattSeconds,aux3WattSeconds,aux4WattSeconds,aux5WattSeconds,extIO,ch1Pol,ch2Pol);
                else
                    m_ecm_data = new ECMData(extDin, DateTime.Now, 0, 0, ch1kWh, ch2kWh, voltage, ch1_amp, ch2_amp, ch1_wh, ch2_wh, ch1_wh + m_reset_ch1, ch2_wh + m_reset_ch2, seconds, ch1pWh, ch2pWh, ch1pWh + m_reset_ch1_power, ch2pWh + m_reset_ch2_power,ch1Pol,ch2Pol);
            }
            else
            {

                long watts1_diff = 0;
                long watts2_diff = 0;
                long aux1Watts = 0;
                long aux2Watts = 0;
                long aux3Watts = 0;
                long aux4Watts = 0;
                long aux5Watts = 0;

                // Power is computed only when the device's seconds counter moved forward. If it
                // repeats or goes backwards, all watts stay 0 for this packet.
                if ((seconds - m_prev_ecm_data.Seconds) > 0)
                {
                    // Average watts are the watt-second change divided by elapsed seconds, using
                    // integer division. For example, 1,009,250 − 1,000,000 over 101 − 100 s gives
                    // 9250 W.
                    watts1_diff = (ch1_wh - m_prev_ecm_data.Channel1AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    watts2_diff = (ch2_wh - m_prev_ecm_data.Channel2AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    aux1Watts = (aux1WattSeconds - m_prev_ecm_data.Aux1AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    aux2Watts = (aux2WattSeconds - m_prev_ecm_data.Aux2AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    aux3Watts = (aux3WattSeconds - m_prev_ecm_data.Aux3AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    aux4Watts = (aux4WattSeconds - m_prev_ecm_data.Aux4AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    aux5Watts = (aux5WattSeconds - m_prev_ecm_data.Aux5AccumulatedWattSecond) / (seconds - m_prev_ecm_data.Seconds);
                    SendDebug("Watts CH1: " + watts1_diff.ToString(), DebugLevel.VeryVerbose);
                    SendDebug("Watts CH2: " + watts2_diff.ToString(), DebugLevel.VeryVerbose);
                }
                // The previous reading's aux counters are subtracted even when it came from a
                // standard frame. The long results are cast to int for the ECMData constructor.
                if (ext)
                    m_ecm_data = new ECMData(extDin, DateTime.Now, (int)watts1_diff, (int)watts2_diff, (int)aux1Watts, (int)aux2Watts, (int)aux3Watts, (int)aux4Watts, (int)aux5Watts, ch1kWh, ch2kWh, voltage, ch1_amp, ch2_amp, ch1_wh,ch2_wh,ch1_wh+m_reset_ch1, ch2_wh+m_reset_ch2,seconds,ch1pWh,ch2pWh,ch1pWh+m_reset_ch1_power, ch2pWh+m_reset_ch2_power,aux1WattSeconds,aux2WattSeconds,aux3WattSeconds,aux4WattSeconds,aux5WattSeconds,extIO,ch1Pol,ch2Pol);
                else
                    m_ecm_data = new ECMData(extDin, DateTime.Now, (int)watts1_diff, (int)watts2_diff, ch1kWh, ch2kWh, voltage, ch1_amp, ch2_amp, ch1_wh, ch2_wh, ch1_wh + m_reset_ch1, ch2_wh + m_reset_ch2, seconds, ch1pWh, ch2pWh, ch1pWh + m_reset_ch1_power, ch2pWh + m_reset_ch2_power,ch1Pol,ch2Pol);
            }

            // Receiving a decoded packet is taken as proof that the device is streaming, whatever
            // the flag said before.
            m_realtime_enabled = true;

            CheckRaiseEvent();
        }

        /// <summary>
        /// The first packet after start or reset only sets the snapshot and raises no event. Later
        /// packets raise the regular event every time and the triggered event when any threshold is
        /// met.
        /// </summary>
        private void CheckRaiseEvent()
        {
            // check thresholds
            if (m_last_ecm_data != null)
            {
                bool ecm1genEvent = false;
                int ch1watts = 0;
                int ch2watts = 0;
                int seconds=0;

                // Compares against the last trigger snapshot, not the previous packet. A load
                // moving from 500 W to 650 W over several packets triggers once the 150 W total
                // reaches a threshold of 150.
                ch1watts = Math.Abs(m_ecm_data.Channel1Watts - m_last_ecm_data.Channel1Watts);
                if (ch1watts >= m_channel1_threshold)
                {
                    SendDebug("Channel1Watts threshold Surpassed: " + ch1watts.ToString() + " >= " + m_channel1_threshold.ToString(), DebugLevel.Verbose);
                    ecm1genEvent = true;
                }
                ch2watts = Math.Abs(m_ecm_data.Channel2Watts - m_last_ecm_data.Channel2Watts);
                if (ch2watts >= m_channel2_threshold)
                {
                    SendDebug("Channel2Watts threshold Surpassed:" + ch2watts.ToString() + " >= " + m_channel2_threshold.ToString(), DebugLevel.Verbose);
                    ecm1genEvent = true;
                }
                // Gives a time-based trigger: with a snapshot at 100 s and the current reading at
                // 160 s, a threshold of 60 fires.
                seconds = (int)Math.Abs(m_ecm_data.Seconds - m_last_ecm_data.Seconds);
                if (seconds >= m_seconds_threshold)
                {
                    SendDebug("Seconds threshold Surpassed: " + seconds.ToString() + " >= " + m_seconds_threshold.ToString(), DebugLevel.Verbose);
                    ecm1genEvent = true;
                }

                // The triggered event is raised before the regular one, and raising it moves the
                // snapshot to the current reading.
                if (ecm1genEvent)
                {
                    // Trigger an event
                    SendDebug("Threshold Surpassed, triggering TriggeredECMDataUpdateEvent", DebugLevel.Information);
                    RaiseTriggeredECMDataUpdateEvent();
                }

                // Regular Timer event
                RaiseECMDataUpdateEvent();
            }
            else
            {
                // Baseline for later threshold comparisons; m_ecm_data is non-null here because
                // ProcessPacket just assigned it.
                m_last_ecm_data = (ECMData)m_ecm_data.Clone();
            }

        }

        /// <summary>
        /// Listeners get empty EventArgs and read CurrentECMData for the values.
        /// </summary>
        private void RaiseECMDataUpdateEvent()
        {
             // Regular update event
            if (ECMDataUpdated != null)
            {
                ECMDataUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// The snapshot is updated before handlers run, so handlers see the new baseline already in
        /// place.
        /// </summary>
        private void RaiseTriggeredECMDataUpdateEvent()
        {

            // create a copy
            m_last_ecm_data = (ECMData)m_ecm_data.Clone();

            // Triggered update event
            if (TriggeredECMDataUpdated != null)
            {
                TriggeredECMDataUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Filters by the configured level and does nothing when nobody listens to DebugMessage.
        /// </summary>
        private void SendDebug(string message, DebugLevel level)
        {
            if (m_debug_level >= level && DebugMessage != null)
                DebugMessage(this, new DebugEventArgs(message, level));
        }

        private void SendDebug(Exception ex)
        {
            if (m_debug_level >= DebugLevel.ErrorsOnly && DebugMessage != null)
                DebugMessage(this, new DebugEventArgs(ex.ToString(), DebugLevel.ErrorsOnly));
        }

        /// <summary>
        /// Reads one byte and expects 0xFC as acknowledgement. With dontMessWithTimeOut false, the
        /// wait is limited to 2000 ms and the timeout is restored to 5000 ms on both success and
        /// failure. With it true, the port's current timeout is used unchanged.
        /// </summary>
        private bool GetAck(bool dontMessWithTimeOut)
        {
            // Get the response from a port
            byte b;

            if(!dontMessWithTimeOut)
                m_serial_port.ReadTimeout = 2000;
            
            try
            {
                b = (byte)m_serial_port.ReadByte();
            }
            catch(Exception ex)
            {
                if (!dontMessWithTimeOut)
                    m_serial_port.ReadTimeout = 5000;
                
                SendDebug("GetAck: No ACK, timed out (" + ex.Message + ")", DebugLevel.ErrorsOnly);
                return false;
            }

            if (!dontMessWithTimeOut)
                m_serial_port.ReadTimeout = 5000;
            
            // Any byte other than 0xFC counts as a refusal; the byte is consumed and not passed
            // on.
            if (b != 0xFC)
            {
                SendDebug("GetAck: Byte Not ACK", DebugLevel.ErrorsOnly);
                return false;
            }
            else
            {
                SendDebug("GetAck: ACK received.", DebugLevel.VeryVerbose);
                return true;
            }
 
            
        }

        /// <summary>
        /// Opens each command exchange: clears stale input, sends 0xFC and expects 0xFC back. It
        /// leaves the port's read timeout at 2000 ms, which later GetAck(true) calls then use.
        /// Callers write it as A() || A(), so a failed attempt is retried exactly once.
        /// </summary>
        private bool SendReceiveAck()
        {
            byte[] b = new byte[] { 0xFC };
            byte resp;

            try
            {
                // Discarding first stops a buffered packet byte from being mistaken for the reply.
                m_serial_port.DiscardInBuffer();
                m_serial_port.Write(b, 0, b.Length); // send ACK
                Thread.Sleep(2);

                m_serial_port.ReadTimeout = 2000;
            
                try
                {
                    resp = (byte)m_serial_port.ReadByte();
                }
                catch (Exception ex)
                {
                    SendDebug("SendReceiveAck - " + ex.ToString(), DebugLevel.ErrorsOnly);
                    resp = 0;
                }

                // A read failure sets resp to 0, so timeouts end up on this refusal path too.
                if (resp != 0xFC)
                {
                    SendDebug("SendReceiveAck: NACK", DebugLevel.ErrorsOnly);
                    return false;
                }
                else
                {
                    SendDebug("SendReceiveAck: ACK", DebugLevel.VeryVerbose);
                    return true;
                }
            }
            catch (Exception ex)
            {
                SendDebug("SendReceiveAck - " + ex.ToString(),DebugLevel.ErrorsOnly);
                return false;
            }

        }

        #endregion

        #region Public event handlers
        /// <summary>
        /// Toggles to bring the device back into realtime mode
        /// </summary>
        public bool EnableRealTime()
        {
            // Sequence: ACK handshake, "TOG", acknowledgement, then a three-letter mode command
            // chosen by m_ecm_1220, and a final acknowledgement. Returns false on any missing
            // acknowledgement. When not connected it returns the current flag unchanged.
            char[] cmd = new char[3];

            if (m_ecm_1220)
            {
                cmd[0] = 'P';
                cmd[1] = 'L';
                cmd[2] = 'R';
            }
            else
            {
                cmd[0] = 'X';
                cmd[1] = 'T';
                cmd[2] = 'D';
            }

            if (IsConnected)
            {
                // Set before the handshake so the receive handler does not swallow the 0xFC
                // replies. It is cleared again on every return path inside this block.
                m_bypass_pkt_processing = true;

                if (!(SendReceiveAck() || SendReceiveAck()))
                {
                    SendDebug("No response from \"Ack\" command. (EnableRealTime)", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    return false;
                }

                SendDebug("Sending TOG", DebugLevel.Verbose);
                // The string is written using the port's ASCII encoding set in the constructor.
                m_serial_port.Write("TOG");

                if (!GetAck(true))
                {
                    SendDebug("No response from \"Toggle\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    return false; // There was no response from the toggle so we didnt' toggle
                }
                else
                {
                    SendDebug("\"Toggle\" command successful",DebugLevel.Verbose);
                }
            
                SendDebug("Sending " + new string(cmd), DebugLevel.Verbose);
                // A short pause separates the toggle from the mode command.
                Thread.Sleep(20);
                m_serial_port.Write(cmd, 0, 3);

                if(!GetAck(true))
                {
                    SendDebug("No response from \"" + new string(cmd) + "\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    return false; // There was no response from the toggle so we didnt' toggle
                }
                
                SendDebug("Real Time has been enabled successfully", DebugLevel.Information);
                m_realtime_enabled = true;
                
                if (RealtimeStatusChanged != null)
                    RealtimeStatusChanged(this);

                m_bypass_pkt_processing = false;
                
            }
            else
            {
                SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
            }

            // True only after the full sequence succeeded, or the unchanged flag when not
            // connected.
            return m_realtime_enabled;
}

        /// <summary>
        /// Toggles to bring the device out of realtime mode
        /// </summary>
        public void DisableRealTime()
        {
            
            // Mirrors EnableRealTime but ends with "OFF". The flag becomes false and
            // RealtimeStatusChanged fires only when all three acknowledgements arrive.
            if (IsConnected)
            {
                m_bypass_pkt_processing = true;

                if (!(SendReceiveAck() || SendReceiveAck()))
                {
                    SendDebug("No response from \"Ack\" command. (DisableRealTime)", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    return;
                }

                SendDebug("Sending TOG", DebugLevel.Verbose);
                m_serial_port.Write("TOG");
                

                if (!GetAck(true))
                {
                    SendDebug("No response from \"Toggle\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    return; // There was no response from the toggle so we didnt' toggle
                }
                else
                {
                    SendDebug("\"Toggle\" command successful",DebugLevel.Verbose);
                }

                // A 20 ms pause precedes the OFF command, as in EnableRealTime.
                SendDebug("Sending OFF", DebugLevel.Verbose);
                Thread.Sleep(20);
                m_serial_port.Write("OFF");

                if (!GetAck(true))
                {
                    SendDebug("No response from \"OFF\" command", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    return;
                }
                else
                {
                    SendDebug("Real Time has been disabled successfully",DebugLevel.Information);
                    m_realtime_enabled = false;

                    if (RealtimeStatusChanged != null)
                        RealtimeStatusChanged(this);

                    m_bypass_pkt_processing = false;
                    return;
                }
            }
            else
            {
                SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
            }
        }

        /// <summary>
        /// Stops real-time mode if it was on, sends "RQS" then "RST", and on success discards all
        /// stored readings so the next packet becomes a fresh baseline with zero watts. It then
        /// restores real-time mode. All exceptions are caught and logged.
        /// </summary>
        public void SetReset()
        {
           // set reset Channel1 setpoints
            try
            {
                if (IsConnected)
                {
                    // Remembers the starting mode so real-time is re-enabled afterwards only if it
                    // had been on.
                    bool realtime = IsRealtimeEnabled;
                    if (realtime)
                    {
                        int i = 0;
                        while (IsRealtimeEnabled)
                        {
                            // Checked before each attempt: i runs 0–30, giving 31 DisableRealTime
                            // calls spaced 250 ms apart before giving up.
                            if (i > 30)
                            {
                                SendDebug("Could not disable realtime.",DebugLevel.ErrorsOnly);
                                return;
                            }
                            DisableRealTime();
                            i++; 
                            Thread.Sleep(250);
                        }
                    }

                    // Bypass and long timeouts are set after the disable loop, because
                    // DisableRealTime clears the bypass when it returns.
                    m_bypass_pkt_processing = true;
                    m_serial_port.ReadTimeout = 30000;
                    m_serial_port.WriteTimeout = 30000;

                    if (!(SendReceiveAck() || SendReceiveAck()))
                    {
                        SendDebug("No response from \"Ack\" command. (SetReset)", DebugLevel.ErrorsOnly);
                        m_bypass_pkt_processing = false;
                        return;
                    }

                    SendDebug("Sending RQS", DebugLevel.Verbose);
                    // Both commands use GetAck(true), so they wait with whatever read timeout the
                    // port currently has.
                    m_serial_port.Write("RQS");

                    if (!GetAck(true))
                    {
                        SendDebug("No response from \"RQS\" command",DebugLevel.Verbose);
                        m_bypass_pkt_processing = false;
                        return;
                    }
                    else
                    {
                        SendDebug("\"RQS\" command successful", DebugLevel.Verbose);
                    }

                    SendDebug("Sending RST", DebugLevel.Verbose);
                    m_serial_port.Write("RST");

                    if (!GetAck(true))
                    {
                        SendDebug("No response from \"RST\" command", DebugLevel.ErrorsOnly);
                        m_bypass_pkt_processing = false;
                        return;
                    }
                    else
                    {
                        SendDebug("Reset completed successfully", DebugLevel.Information);
                        // Clearing all three readings makes CheckRaiseEvent take its first-packet
                        // path again and ProcessPacket report zero watts for the next packet.
                        m_last_ecm_data = null;
                        m_prev_ecm_data = null;
                        m_ecm_data = null;

                        SendDebug("Current power data as been reset", DebugLevel.Information);
                        m_bypass_pkt_processing = false;
                        // Same 31-attempt pattern as the disable loop, stopping as soon as
                        // EnableRealTime reports success.
                        if (realtime)
                        {
                            int i = 0;
                            while (!IsRealtimeEnabled)
                            {
                                if (i > 30)
                                {
                                    SendDebug("Could not re-enable realtime.", DebugLevel.ErrorsOnly);
                                    return;
                                }
                                EnableRealTime();
                                i++;
                                Thread.Sleep(250);
                            }
                        }
                    }
                }
                else
                {
                    SendDebug("ECM Not connected.  Operation failed",DebugLevel.ErrorsOnly);
                }
            }
            catch (Exception e)
            {
                SendDebug("SetReset: " + e.ToString(), DebugLevel.ErrorsOnly);
            }
        }

        /// <summary>
        /// Stops real-time streaming, requests the 32-byte settings block with "SET" then "RCV",
        /// and parses it into the shared m_ecm_settings. It acknowledges with 0xFC and re-enables
        /// real-time. On any failure it returns the same object with its earlier values.
        /// </summary>
        internal SettingData GetSettings()
        {
            byte[] resp1;
            int respCnt,i;
            int cntr;
            byte[] ack;
                
            if (IsConnected)
            {
                // bypass packet processing
                m_bypass_pkt_processing = true;
                
                // disable real time
                DisableRealTime();

                m_bypass_pkt_processing = true;  // have to bypass after real-time disable because it re-enables it

                // Each early return below re-enables real-time itself and returns before the final
                // EnableRealTime call.
                if (!(SendReceiveAck() || SendReceiveAck()))
                {
                    SendDebug("No response from \"Ack\" command. (GetSettings)", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;

                    EnableRealTime();
                    
                    return m_ecm_settings;
                }

                SendDebug("Sending SET", DebugLevel.Verbose);
                m_serial_port.Write("SET");

                // Unlike the other commands, SET uses the 2000 ms timeout with the baseline
                // restored afterwards.
                if (!GetAck(false))
                {
                    SendDebug("No response from \"SET\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;

                    EnableRealTime();

                    return m_ecm_settings;

                }
                else
                {
                    SendDebug("\"SET\" command successful", DebugLevel.Verbose);
                }

                SendDebug("Sending RCV", DebugLevel.Verbose);
                Thread.Sleep(20);
                m_serial_port.Write("RCV");

                if (!GetAck(true))
                {
                    SendDebug("No response from \"RCV\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    EnableRealTime();
                    return m_ecm_settings;
                }
                else
                {
                    SendDebug("RCV command successful",DebugLevel.Information);
                }

                Thread.Sleep(2);

                // The timeout is raised to 3000 ms; the polling loop below uses it as its
                // iteration count.
                m_serial_port.ReadTimeout = 3000;
                resp1 = new byte[32];

                // Waits until at least 32 bytes are buffered, for about the read timeout at most.
                for (i = 0; m_serial_port.BytesToRead < 32 && i < m_serial_port.ReadTimeout; i++)
                {
                    
                    Thread.Sleep(1);
                }
                respCnt = 0;
                try
                {
                    // Fewer than 32 bytes is turned into an exception so that short reads share
                    // the catch path, which restores the timeout and re-enables real-time.
                    respCnt = m_serial_port.Read(resp1, 0, resp1.Length);
                    if (respCnt < resp1.Length)
                        throw new TimeoutException("Received " + respCnt.ToString() + " of 32 bytes.");
                }
                catch (Exception ex)
                {
                    m_serial_port.ReadTimeout = 5000;
                    SendDebug("GetSettings failed (" + ex.Message + ")", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    EnableRealTime();
                    return m_ecm_settings;
                }

                m_serial_port.ReadTimeout = 5000;

                SendDebug("Received " + respCnt.ToString() + " bytes.", DebugLevel.VeryVerbose);
                cntr = 0;
                // The checksum is the low byte of the sum of bytes 0–30, compared with byte 31. A
                // mismatch is only logged and the fields are still parsed.
                for (i = 0; i < 31; i++)
                {
                    cntr += resp1[i];
                }
                cntr &= 0xFF;
                SendDebug("Checksum: Got " + cntr.ToString() + " Wanted " + resp1[31].ToString(), DebugLevel.VeryVerbose);
                if (cntr == resp1[31])
                {
                    SendDebug("CheckSum Passed",DebugLevel.VeryVerbose);
                }
                else
                {
                    SendDebug("Checksum Failed", DebugLevel.VeryVerbose);
                }
               
                // Bytes 0–7 are copied one-to-one into the settings fields.
                m_ecm_settings.CT1Type=resp1[0];
                m_ecm_settings.CT1Range = resp1[1];
                m_ecm_settings.CT2Type=resp1[2];
                m_ecm_settings.CT2Range = resp1[3];
                m_ecm_settings.PTType=resp1[4];
                m_ecm_settings.PTRange=resp1[5];
                m_ecm_settings.PacketFrequency=resp1[6];
                m_ecm_settings.StorageInterval=resp1[7];
                // Firmware is big-endian: bytes 8 = 0x01 and 9 = 0x02 give 258.
                m_ecm_settings.FirmwareVersion = 0 | (resp1[8] << 8) | (resp1[9]);
                m_ecm_settings.DeviceID = resp1[10];
                // Serial number is little-endian, the opposite byte order from firmware: bytes 11
                // = 0x02 and 12 = 0x01 give 258.
                m_ecm_settings.SerialNumber = 0 | (resp1[12] << 8) | (resp1[11]);

                SendDebug("firmware = " + m_ecm_settings.FirmwareVersion.ToString(), DebugLevel.Verbose);
                SendDebug("DeviceID = " + m_ecm_settings.DeviceID.ToString(), DebugLevel.Verbose);
                SendDebug("SerialNum = " + m_ecm_settings.SerialNumber.ToString(), DebugLevel.Verbose);
                SendDebug("firmware hi = " + (resp1[8] << 8).ToString(), DebugLevel.Verbose);
                
                SendDebug("done byte 29 = " + resp1[28].ToString(), DebugLevel.VeryVerbose);
                // Only a zero byte 28 changes the device type. A nonzero value leaves m_ecm_1220
                // as it was.
                if (resp1[28] == 0)
                {

                    m_ecm_1220 = true;
                }

                // Acknowledges receipt of the settings block before packet processing resumes.
                ack = new byte[] { 0xFC };
                m_serial_port.Write(ack, 0, ack.Length);
                m_bypass_pkt_processing = false;

            }
            else
            {
                SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
            }

            
            // enable real-time again
            EnableRealTime();
           
            
           
            // Returns the shared instance, so callers that keep the reference see later updates to
            // it.
            return m_ecm_settings;
        }

        /// <summary>
        /// Toggle the specified polarity
        /// </summary>
        /// <param name="channel">Channel to toggle.  Must be either 1 or 2</param>
        public void TogglePolarity(int channel)
        {
            if (IsConnected)
            {

                // The channel number is sent as text after "NG". For channel 1 the device receives
                // "NG1".
                m_bypass_pkt_processing = true;

                if (!(SendReceiveAck() || SendReceiveAck()))
                {
                    SendDebug("No response from \"Ack\" command. (TogglePolarity)", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    return;
                }

                SendDebug("Sending SET", DebugLevel.Verbose);
                m_serial_port.Write("SET");

                // Both commands here use GetAck(false), so each waits at most 2000 ms and the 5000
                // ms baseline is restored afterwards.
                if (!GetAck(false))
                {
                    SendDebug("No response from \"Set\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    return;
                }
                else
                {
                    SendDebug("\"Set\" command successful", DebugLevel.Verbose);
                }

                SendDebug("Sending NG" + channel.ToString(), DebugLevel.Verbose);
                m_serial_port.Write("NG" + channel.ToString());

                if (!GetAck(false))
                {
                    SendDebug("No response from \"NG\" command", DebugLevel.Verbose);
                    m_bypass_pkt_processing = false;
                    return; 
                }
                else
                {
                    SendDebug("Polarity of channel "+channel.ToString()+" toggled successfully", DebugLevel.Information);
                    // On success the real-time flag is set to true and RealtimeStatusChanged is
                    // raised, as after an enable.
                    m_realtime_enabled = true;

                    if (RealtimeStatusChanged != null)
                        RealtimeStatusChanged(this);

                    m_bypass_pkt_processing = false;
                    return;
                }
            }
            else
            {
                SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
            }
        }

        #endregion
            
            /// <summary>
        /// Sends a packet with only polarized data. (for testing only)
        /// </summary>
        public void SendSinglePolarizedPacket()
        {
            // Does nothing, and logs nothing, when disconnected.
            if (IsConnected)
            {
                // don't process in data received thread
                m_bypass_pkt_processing = true;

                // Send a Request Reading command 
                if (!(SendReceiveAck() || SendReceiveAck()))
                {
                    SendDebug("No response from \"Ack\" command. (SendPacket)", DebugLevel.ErrorsOnly);
                    m_bypass_pkt_processing = false;
                    return;
                }

                SendDebug("Sending SPK", DebugLevel.Verbose);
                Thread.Sleep(20);
                m_serial_port.Write("SPK");

                if (!GetAck(true))
                {
                    SendDebug("No response from \"SPK\" command", DebugLevel.Verbose);
                }
                else
                {
                    SendDebug("\"SPK\" command successful", DebugLevel.Verbose);
                }

                // The bypass is cleared whether or not SPK was acknowledged.
                m_bypass_pkt_processing = false;

            }

        }

        #region event handler delegates
        /// <summary>
        /// Data events carry empty EventArgs; handlers read CurrentECMData for the values.
        /// </summary>
        public delegate void ECMDataUpdatedEventHandler(object sender, EventArgs e);
        public delegate void TriggeredECMDataUpdatedEventHandler(object sender, EventArgs e);
        public delegate void DebugMessageEventHandler(object sender, DebugEventArgs e);
        /// <summary>
        /// Status delegates carry only the sender, so handlers query IsConnected or
        /// IsRealtimeEnabled for the new state.
        /// </summary>
        public delegate void ConnectionStatusChangedEventHandler(object sender);
        public delegate void RealtimeStatusChangedEventHandler(object sender);

        #endregion
    }
}
