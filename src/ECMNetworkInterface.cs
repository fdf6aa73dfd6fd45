/*
 * Runs a TCP server that accepts connections from power-monitoring devices, parses the binary
 * packets each one streams, and raises events carrying the decoded readings. Connect starts two
 * threads. One is a listener thread that accepts sockets and wraps each in an ecmClient. The other
 * is a cleanup thread that drops clients whose reader has stopped. Each ecmClient runs its own
 * reader thread, which checks the framing and checksum of each packet, turns it into ECMData, and
 * raises data events that the outer class re-raises with itself as sender. Settings reads and CT
 * writes pause a client's reader through a shared flag and monitor, so the command replies are not
 * parsed as packets. Disconnect stops the listener first, then every client, then the cleanup
 * thread.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using System.Data.OleDb;

namespace ECMServer
{
	public class ECMNetworkInterface
	{

		/// <summary>
		/// Passed to every client, which copies its three thresholds from this object when it is
		/// constructed.
		/// </summary>
		private ECMServer m_server;
		private int m_tcp_port;
		private TcpListener m_tcp_listener;
		private Thread m_listener_thread;
		private Thread m_cleanup_thread;
		private bool m_is_on_line;
		private DebugLevel m_debug_level;

		/// <summary>
		/// Holds ecmClient objects; the listener adds them and the cleanup thread and Disconnect
		/// remove them, all under SyncRoot. An entry's position is the client_num that GetSettings
		/// and SetCT take, so the numbers shift when an earlier client is removed.
		/// </summary>
		private ArrayList m_client_sockets = new ArrayList();

		/// <summary>
		/// These are static, so every instance of this class shares them; an AutoResetEvent
		/// releases one waiter per Set and then clears itself.
		/// </summary>
		private static EventWaitHandle signal_listener = new AutoResetEvent(false);
		private static EventWaitHandle signal_cleanup = new AutoResetEvent(false);

		/// <summary>
		/// Set true when a client is accepted and false when the list empties, but in both places
		/// only when RealtimeStatusChanged has a subscriber.
		/// </summary>
		private bool m_realtime_enabled = true;
		private bool m_ecm_1220 = true;

		public event ECMDataUpdatedEventHandler ECMDataUpdated;
		public event TriggeredECMDataUpdatedEventHandler TriggeredECMDataUpdated;
		public event DebugMessageEventHandler DebugMessage;
		public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;
		public event RealtimeStatusChangedEventHandler RealtimeStatusChanged;

		public delegate void ECMDataUpdatedEventHandler(
			object sender, powerEventArgs e);
		public delegate void TriggeredECMDataUpdatedEventHandler(
			object sender, powerEventArgs e);
		public delegate void DebugMessageEventHandler(
			object sender, DebugEventArgs e);
		public delegate void ConnectionStatusChangedEventHandler(
			object sender);
		public delegate void RealtimeStatusChangedEventHandler(
			object sender);

		/// <summary>
		/// TcpPort must be set before Connect, because Listen returns without going online when the
		/// port is zero or negative.
		/// </summary>
		internal ECMNetworkInterface(ECMServer server)
		{
			m_server = server;
			DebugLevel = DebugLevel.Verbose;
		}

		internal DebugLevel DebugLevel
		{
			get { return m_debug_level; }
			set { m_debug_level = value; }
		}

		internal bool IsRealtimeEnabled
		{
			get { return m_realtime_enabled; }
		}

		internal int TcpPort
		{
			get
			{
				return (m_tcp_port);
			}
			set
			{
				m_tcp_port = value;
			}
		}

		internal bool IsConnected
		{
			get { return m_is_on_line; }
		}

		internal int Connections
		{
			get { return m_client_sockets.Count; }
		}

		internal bool ECM1220
		{
			get { return m_ecm_1220; }
			// Stores the flag and logs; each client keeps its own device-type flag, which its
			// GetSettings sets.
			set
			{
				m_ecm_1220 = value;
				SendDebug("Toggle device type...", DebugLevel.Verbose);
			}
		}

		// Threshold 1
		internal int Channel1Threshold
		{
			// Pushes the value only to clients already connected; a client accepted later copies
			// its threshold from the server object in its constructor instead.
			set
			{
				ecmClient ec = null;

				for(int i=0; i <= (m_client_sockets.Count - 1); i++)
				{
					ec = (ecmClient)m_client_sockets[i];
					ec.Channel1Threshold = value;
				}
			}
		}

		// Threshold 2
		internal int Channel2Threshold
		{
			// Same pattern as Channel1Threshold: only current clients receive the value.
			set
			{
				ecmClient ec = null;

				for(int i=0; i <= (m_client_sockets.Count - 1); i++)
				{
					ec = (ecmClient)m_client_sockets[i];
					ec.Channel2Threshold = value;
				}
			}
		}

		// Threshold Aux
		internal int SecondsThreshold
		{
			// Same pattern: only current clients receive the value.
			set
			{
				ecmClient ec = null;

				for(int i=0; i <= (m_client_sockets.Count - 1); i++)
				{
					ec = (ecmClient)m_client_sockets[i];
					ec.SecondsThreshold = value;
				}
			}
		}

		private void Timer_Tick(Object stateInfo)
		{
		}

		/// <summary>
		/// Binds to every local address on m_tcp_port, marks the interface online, and then loops.
		/// Each pass accepts at most one pending connection and then waits up to 250 ms on
		/// signal_listener, so a Disconnect is seen within about a quarter second. On exit it stops
		/// the listener, clears the online flag that Disconnect spins on, and reports the change.
		/// </summary>
		internal void Listen()
		{
			bool run;
			string from_str = "";
			IPEndPoint my_ip = null;
			TcpClient temp_client = null;

			if (m_tcp_port <= 0)
				return;

			my_ip = new IPEndPoint(IPAddress.Any, m_tcp_port);
			if (m_tcp_listener == null)
				m_tcp_listener = new TcpListener(my_ip);
			else
				m_tcp_listener = new TcpListener(my_ip);

			try
			{
				m_tcp_listener.Start();
			}
			catch(Exception ex)
			{
				// A start failure, for example a port already in use, shows a dialog from this
				// background thread and returns before m_is_on_line is set, so IsConnected stays
				// false and Disconnect does not wait.
				MessageBox.Show("The TCP interface failed to start. " + ex.Message, 
					"ECM Network Interface Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				SendDebug("The TCP Listener failed to start. " + ex.Message, DebugLevel.ErrorsOnly);
				return;
			}

			SendDebug(String.Format("Listening on : [{0}] {1}:{2}", from_str, IPAddress.Any, m_tcp_port), DebugLevel.Verbose);
			// Set before ConnectionStatusChanged so handlers that read IsConnected see true.
			m_is_on_line = true;
			// A Set that the last Disconnect repeated after the listener had stopped is dropped.
			signal_listener.Reset();

			ConnectionStatusChanged(this);

			run = true;
			while(run)
			{
				// Handle new connections
				if (m_tcp_listener.Pending())
				{
					// Pending was checked first, so AcceptTcpClient does not block and the loop
					// keeps reaching the WaitOne that lets it stop.
					temp_client = m_tcp_listener.AcceptTcpClient();
					// The client is added and wired under the lock, and its handlers and debug
					// level are attached before Start, so its first packet already has
					// subscribers. The debug level is copied once, so later changes to DebugLevel
					// here do not reach this client.
					lock(m_client_sockets.SyncRoot)
					{
						int i = m_client_sockets.Add(new ecmClient(ref temp_client, m_server, this));
						((ecmClient)m_client_sockets[i]).ECMDataUpdated +=
							new ecmClient.ECMDataUpdatedEventHandler(RaiseECMDataUpdateEvent);
						((ecmClient)m_client_sockets[i]).TriggeredECMDataUpdated +=
							new ecmClient.TriggeredECMDataUpdatedEventHandler(RaiseTriggeredECMDataUpdateEvent);
						((ecmClient)m_client_sockets[i]).Debug = m_debug_level;
						((ecmClient)m_client_sockets[i]).DebugMessage +=
							new ecmClient.DebugMessageEventHandler(Client_DebugMessage);
						((ecmClient)m_client_sockets[i]).Start();
					}
					

					if (RealtimeStatusChanged != null)
					{
						m_realtime_enabled = true;
						RealtimeStatusChanged(this);
					}

					ConnectionStatusChanged(this);
				}

				// The wait is both the idle delay between Pending checks and the stop signal; true
				// means Disconnect called Set.
				if (signal_listener.WaitOne(250, false))
					run = false;
			}

			m_tcp_listener.Stop();
			m_is_on_line = false;

			ConnectionStatusChanged(this);
		}

		/// <summary>
		/// Both threads are background threads and start together; the cleanup loop keeps going
		/// only while the listener reports itself online.
		/// </summary>
		internal void Connect()
		{
			SendDebug("Start Listener Thread", DebugLevel.Information);
			m_listener_thread = new Thread(new ThreadStart(Listen));
			m_listener_thread.IsBackground = true;
			m_listener_thread.Start();

			m_cleanup_thread = new Thread(new ThreadStart(CleanupConnections));
			m_cleanup_thread.IsBackground = true;
			m_cleanup_thread.Start();
		}

		/// <summary>
		/// Blocks until the listener thread has gone offline, then disconnects every client, then
		/// stops the cleanup thread. Listen resets signal_listener when it starts, which would
		/// clear an earlier Set, so the Set is repeated every 100 ms until the flag drops. If the
		/// listener never went online, the loop ends at once.
		/// </summary>
		internal void Disconnect()
		{
			// Tell listener to shut down
			signal_listener.Set();

			while(m_is_on_line)
			{
				Thread.Sleep(100);
				signal_listener.Set();
			}

			int i = 0;
			// Disconnect any clients
			lock(m_client_sockets.SyncRoot)
			{
				if (m_client_sockets.Count > 0)
				{
					// The loop runs backward so RemoveAt does not shift entries still to be
					// visited. Each client's Disconnect sleeps 1 s and may wait up to 2 s more for
					// its reader, so this takes at least a second per client while the lock is
					// held.
					for(i = m_client_sockets.Count - 1; i >= 0; i--)
					{
						SendDebug("Disconnecting client # " + i.ToString(), DebugLevel.Verbose);
						((ecmClient)m_client_sockets[i]).Disconnect();
						m_client_sockets.RemoveAt(i);
					}
				}
			}

			// Tell cleanup thread to shut down
			signal_cleanup.Set();

			// The list was just emptied under the lock, so this reports realtime off whenever
			// someone subscribes.
			if (m_client_sockets.Count == 0 && RealtimeStatusChanged != null)
			{
				m_realtime_enabled = false;
				RealtimeStatusChanged(this);
			}

			SendDebug("ECM TCP server Off-line.", DebugLevel.Information);
		}

		/// <summary>
		/// Every 250 ms this removes clients whose Alive flag is false. A client's reader closes
		/// its own stream and socket when its loop ends, so removal here does not disconnect
		/// anything. ConnectionStatusChanged is raised on each pass, even when nothing changed. The
		/// loop ends when signal_cleanup is set or when the listener is offline after a pass.
		/// </summary>
		private void CleanupConnections()
		{
			// Likewise the last Disconnect's Set, which comes after this thread has ended.
			signal_cleanup.Reset();
			do
			{
				int i = 0;
				lock(m_client_sockets.SyncRoot)
				{
					// The i-- after RemoveAt makes the loop re-check the index the next client
					// moved into. Example: with [A dead, B dead], removing A at 0 moves B to 0; i
					// goes to -1 and then back to 0, so B is removed too.
					for(i=0; i <= (m_client_sockets.Count - 1); i++)
					{
						if (((ecmClient)m_client_sockets[i]).Alive == false)
						{
							m_client_sockets.RemoveAt(i);
							SendDebug("Cleanup stale client connection " + i.ToString(), DebugLevel.Verbose);
							i--;
						}
					}
				}

				// Returning here skips the status events below, since Disconnect reports the final
				// state itself.
				if (signal_cleanup.WaitOne(250, false))
				{
					SendDebug("Cleanup: Exiting/Aporting.", DebugLevel.Verbose);
					return;
				}

				if (m_client_sockets.Count == 0 && RealtimeStatusChanged != null)
				{
					m_realtime_enabled = false;
					RealtimeStatusChanged(this);
				}

				ConnectionStatusChanged(this);

			} while(m_is_on_line);

			SendDebug("Cleanup: m_is_on_line is false, exit.", DebugLevel.Verbose);
		}

		/// <summary>
		/// A message passes only when the configured level is at or above the message's level, and
		/// only when there is a subscriber.
		/// </summary>
		private void SendDebug(string message, DebugLevel level)
		{
			if (m_debug_level >= level)
				if (DebugMessage != null)
					DebugMessage(this, new DebugEventArgs(message, level));
		}

		/// <summary>
		/// client_num is an index into the current client list; an index at or past the end returns
		/// a new SettingData without querying a device. Otherwise the call blocks the caller's
		/// thread for the whole command exchange.
		/// </summary>
		internal SettingData GetSettings(int client_num)
		{
			if (client_num < m_client_sockets.Count)
				return ((ecmClient)m_client_sockets[client_num]).GetSettings();

			return new SettingData();
		}

		/// <summary>
		/// An index at or past the end does nothing.
		/// </summary>
		internal void SetCT(int client_num, int ch, int mode, byte val)
		{
			if (client_num < m_client_sockets.Count)
				((ecmClient)m_client_sockets[client_num]).SetCT(ch, mode, val);
		}

		/// <summary>
		/// DeviceID comes from the settings block that the client's GetSettings last read, and the
		/// first match in list order wins. The returned object is that client's latest reading,
		/// which is null until its first packet has been parsed; with no match, a new ECMData is
		/// returned.
		/// </summary>
		internal ECMData GetData(string id)
		{
			for (int i=0; i < m_client_sockets.Count; i++)
			{
				if (((ecmClient)m_client_sockets[i]).DeviceID == id)
					return((ecmClient)m_client_sockets[i]).GetData;
			}
			return new ECMData();
		}

		/// <summary>
		/// Client messages pass the client's own level filter first and then this one, so a message
		/// appears only when both levels allow it.
		/// </summary>
		private void Client_DebugMessage(object sender, DebugEventArgs args)
		{
			SendDebug(args.Message, args.Level);
		}

		/// <summary>
		/// Re-raised with this interface as sender, so subscribers do not see which ecmClient
		/// produced the reading; handlers run on that client's reader thread.
		/// </summary>
		private void RaiseECMDataUpdateEvent(object sender, powerEventArgs p)
		{
			ECMDataUpdated(this, p);
		}

		/// <summary>
		/// Also runs on the reader thread; the argument carries the clone that became the client's
		/// new trigger baseline.
		/// </summary>
		private void RaiseTriggeredECMDataUpdateEvent(object sender, powerEventArgs p)
		{
			TriggeredECMDataUpdated(this, p);
		}

		/// <summary>
		/// Wraps one connected device. A reader thread assembles and decodes packets into ECMData.
		/// GetSettings and SetCT, called from other threads, take the stream over for command
		/// exchanges by setting m_cmd_mode under locker.
		/// </summary>
		public class ecmClient
		{
			/// <summary>
			/// The newest decoded reading, replaced as a whole object per packet.
			/// </summary>
			private ECMData m_ecm_server_data;
			/// <summary>
			/// The reading before the newest one; ProcessPacket uses it to turn accumulated
			/// watt-seconds into watts.
			/// </summary>
			private ECMData m_prev_ecm_server_data;
			/// <summary>
			/// The reading last sent through TriggeredECMDataUpdated; the thresholds are measured
			/// against it.
			/// </summary>
			private ECMData m_last_ecm_server_data;
			private SettingData m_ecm_settings = new SettingData();
			private TcpClient m_client;
			private ECMServer m_ecm_server;
			private object m_parent;
			private NetworkStream m_stream;
			private Thread m_reader_thread;

			private string m_ipaddress;
			private bool m_client_connected;
			private bool m_ecm_1220;
			private bool m_ch1_polarity;
			private bool m_ch2_polarity;
			private DebugLevel m_debug_level;
			private object locker = new object();
			
			/// <summary>
			/// Each threshold is compared against an absolute difference in CheckRaiseEvent, so a
			/// value of 0 makes every reading trigger.
			/// </summary>
			private int  m_channel1_threshold;
			private int  m_channel2_threshold;
			private int  m_seconds_threshold;

			/// <summary>
			/// Each ecmClient has its own handle, so a Set stops only its reader.
			/// </summary>
			private EventWaitHandle signal_reader = new AutoResetEvent(false);

			/// <summary>
			/// Offsets added to the channel totals to fill the adjusted total fields of each
			/// ECMData.
			/// </summary>
			private long m_reset_ch1;
			private long m_reset_ch2;
			private long m_reset_ch1_power;
			private long m_reset_ch2_power;

			/// <summary>
			/// True while a command exchange owns the stream; the reader parks on locker while it
			/// is set.
			/// </summary>
			private bool m_cmd_mode;
			
			public event ECMDataUpdatedEventHandler ECMDataUpdated;
			public event TriggeredECMDataUpdatedEventHandler TriggeredECMDataUpdated;
			public event DebugMessageEventHandler DebugMessage;

			public delegate void DebugMessageEventHandler(
				object sender, DebugEventArgs e);
			public delegate void ECMDataUpdatedEventHandler(
				object sender, powerEventArgs e);
			public delegate void TriggeredECMDataUpdatedEventHandler(
				object sender, powerEventArgs e);

			/// <summary>
			/// The stream gets a 5 s read timeout and a 1 s write timeout. The remote
			/// "address:port" text is kept for log lines and is empty if the endpoint cannot be
			/// read.
			/// </summary>
			public ecmClient(ref TcpClient client, ECMServer ecm, object parent)
			{
				m_client = client;
				m_ecm_server = ecm;
				m_parent = parent;
				m_ecm_server_data = null;
				m_prev_ecm_server_data = null;
				m_last_ecm_server_data = null;
				m_stream = client.GetStream();
				m_stream.ReadTimeout = 5000;
				m_stream.WriteTimeout = 1000;

				m_channel1_threshold = m_ecm_server.Channel1Threshold;
				m_channel2_threshold = m_ecm_server.Channel2Threshold;
				m_seconds_threshold = m_ecm_server.SecondsThreshold;

				// Get the IP address of the connection
				try
				{
					IPEndPoint ipe = (IPEndPoint)m_client.Client.RemoteEndPoint;
					if (ipe != null)
						m_ipaddress = ipe.Address.ToString() + ":" + ipe.Port.ToString();
				}
				catch(ObjectDisposedException oe)
				{
					SendDebug("Error: " + oe.Message, DebugLevel.ErrorsOnly);
					m_ipaddress = string.Empty;
				}
				catch(SocketException se)
				{
					SendDebug("Error: " + se.Message, DebugLevel.ErrorsOnly);
					m_ipaddress = string.Empty;
				}
			}

			public void Start()
			{
				// Set before the reader starts so the cleanup thread cannot drop the client in the
				// gap.
				m_client_connected = true;
				SendDebug("A client has connected - " + m_ipaddress, DebugLevel.Verbose);

				m_reader_thread = new Thread(new ThreadStart(ReadFromClient));
				m_reader_thread.Start();
			}

			/// <summary>
			/// Clearing the flag and signalling the reader's 1 s wait ends its loop; the socket is
			/// shut down here only if it still reports connected, since the reader closes it on
			/// exit.
			/// </summary>
			public void Disconnect()
			{
				m_client_connected = false;
				
				signal_reader.Set();

				Thread.Sleep(1000);
				m_reader_thread.Join(2000);

				if (m_client.Connected)
				{
					m_client.Client.Shutdown(SocketShutdown.Both);
					m_client.Close();
				}
			}

			public bool Alive
			{
				get { return m_client_connected; }
			}

			internal string DeviceID
			{
				get
				{
					// The numeric DeviceID from the settings block, as text, which is what GetData
					// compares against.
					return (m_ecm_settings.DeviceID).ToString();
				}
			}

			internal ECMData GetData
			{
				get
				{
					return m_ecm_server_data;
				}
			}

			public DebugLevel Debug
			{
				get { return m_debug_level; }
				set { m_debug_level = value; }
			}

			public int SecondsThreshold
			{
				set
				{
					m_seconds_threshold = value;
				}
			}

			// Threshold 1
			public int Channel1Threshold
			{
				set
				{
					m_channel1_threshold = value;
				}
			}

			// Threshold 2
			public int Channel2Threshold
			{
				set
				{
					m_channel2_threshold = value;
				}
			}


			/// <summary>
			/// Feeds bytes one at a time through a state machine indexed by i. A frame is 254, 255,
			/// a type byte (1 standard, 3 extended), the payload, 255 and 254 at last_byte and
			/// last_byte+1, and then a checksum. The checksum is the low 8 bits of the sum of all
			/// earlier bytes; for example, a byte sum of 0x1234 needs a checksum byte of 0x34.
			/// </summary>
			private void ReadFromClient()
			{
				byte[] b = new byte[100];
				byte c = 0;
				int cs = 0;
				int i = 0;
				int last_byte = 0;
				bool pkt = false;

				// Sized from the socket's receive buffer, which is far larger than the 65-byte
				// extended frame.
				b = new byte[m_client.ReceiveBufferSize+1];
				m_client_connected = true;
				cs = 0;
				i = 0;

				while(m_client_connected)
				{
					// Parks here while a command owns the stream; the command methods Pulse locker
					// when they clear the flag.
					lock(locker)
					{
						while (m_cmd_mode)
						{
							Monitor.Wait(locker);
						}
					}

					// Check incoming
					try
					{
						// Only data already buffered is read, so ReadByte does not sit in the 5 s
						// timeout here. Checking m_cmd_mode on every byte stops parsing as soon as
						// a command starts.
						while(m_stream.DataAvailable && !m_cmd_mode)
						{
							try
							{
								c = (byte)((m_stream.ReadByte()) & 0xFF);

								// Process incoming byte  - we must have 2 header bytes
								if (i == 0 && c == 254)
								{
									// The first header byte starts a fresh checksum.
									cs = c;
									b[i] = c;
									i++;
								}
								else if (i == 1 && c == 255)
								{
									cs += c;
									b[i] = c;
									i++;
								}

									// Check for standard or extended message types
								else if (i == 2 && c == 1)
								{
									// Type 1 puts the trailer at 40: the payload fills 3 to 39,
									// 255 and 254 sit at 40 and 41, and the checksum at 42, 43
									// bytes in all.
									cs += c;
									b[i] = c;
									i++;
									last_byte = 40;
									pkt = true;
								}

								else if (i == 2 && c == 3)
								{
									// Type 3 moves the trailer to 62, giving a 65-byte frame with
									// its payload at 3 to 61.
									cs += c;
									b[i] = c;
									i++;
									last_byte = 62;
									pkt = true;
								}

								else if (i == last_byte && c == 255)
								{
									cs += c;
									b[i] = c;
									i++;
								}
								else if (i == (last_byte + 1) && c == 254)
								{
									cs += c;
									b[i] = c;
									i++;
								}

									// Check for valid check sum == last byte
								else if (i == (last_byte + 2))
								{
									// ProcessPacket reads fixed indices from the whole buffer, so
									// bytes past the frame left from an earlier, longer packet are
									// ignored.
									if (c == (cs & 0xFF))
									{
										try
										{
											if (last_byte == 40)
											{
												ProcessPacket(b, false);
											}
											else
											{
												ProcessPacket(b, true);
											}
										}
										catch(Exception e)
										{
											SendDebug("ECM Message processing error. (" + e.Message + ")", DebugLevel.ErrorsOnly);
										}
									}
									else
										SendDebug("ECM Message checksum error.", DebugLevel.ErrorsOnly);

									// Reset after every complete frame, good or bad, so the next
									// 254 can start a new one.
									i = 0;
									cs = 0;
									pkt = false;
								}

									// Check for a valid header
								else if (i > last_byte)
								{
									// The index has passed the trailer position without a match,
									// so the frame is dropped and parsing waits for a new header.
									SendDebug("ECM Unknown Data Packet.", DebugLevel.ErrorsOnly);
									SendDebug("   bytecount = " + i.ToString() + " last_byte = " + last_byte.ToString(), DebugLevel.Verbose);
									i = 0;
									cs = 0;
									pkt = false;
								}
									// Assemble packet
								else if (pkt)
								{
									// pkt is set only after a known type byte, so stray bytes
									// before a valid header fall through every branch and are
									// dropped.
									cs += c;
									b[i] = c;
									i++;
								}
							}
							catch (Exception e)
							{
								SendDebug("ECMTCP Server: " + e.Message, DebugLevel.ErrorsOnly);
							}
						} // while..available
					}
					catch
					{}

					// Check to see if this socket has been closed if there is no data in the queue 
					bool b1 = m_client.Client.Poll(1, SelectMode.SelectRead);
					// Poll with SelectRead is true when data is readable or the peer has closed;
					// true with nothing available means the connection is closed.
					if (b1 & (m_client.Client.Available == 0))
					{
						m_client_connected = false;
					}
					else
					{
						// Otherwise this waits up to 1 s, which paces the loop and lets Disconnect
						// end it at once.
						if (signal_reader.WaitOne(1000, false))
							m_client_connected = false;
					}
				} // end while

				SendDebug("Listen: client connection went false.", DebugLevel.Verbose);

				// The reader releases its own stream and socket; the flag is already false, so the
				// cleanup thread drops the entry.
				m_stream.Close();
				m_client.Close();
			}

			// Routine to convert byte sequence to 64bit long
			private static long BytesToLong(byte[] b)
			{
				// Callers list bytes most significant first. Reversing gives
				// least-significant-first order, which BitConverter reads on a little-endian
				// machine. Resize pads with zeros, so short inputs stay positive. Example: {0x04,
				// 0xB0} becomes {0xB0, 0x04, 0, ...}, which is 0x04B0 = 1200. Reverse works in
				// place on the caller's array.
				Array.Reverse(b);
				if (b.Length < 8)
					Array.Resize(ref b, 8);
				return BitConverter.ToInt64(b, 0);
			}

			/// <summary>
			/// Decodes fixed offsets from the frame buffer into a new ECMData; ext selects the
			/// 65-byte layout with its extra fields. The current reading is cloned first so watt
			/// rates can come from the change in accumulated values. It finishes by running the
			/// threshold checks and events.
			/// </summary>
			private void ProcessPacket(byte[] b, bool ext)
			{
				// Variable Declarations
				long ch1, ch2;

				if (m_ecm_server_data != null)
					m_prev_ecm_server_data = (ECMData)m_ecm_server_data.Clone();

				// CALCULATIONS
				double vol = 0;
				// b[3] is the high byte; a raw value of 1200 gives 120.0.
				byte[] vol_arr = new byte[] {b[3], b[4]};
				vol = Math.Round((BytesToLong(vol_arr) * 0.1), 3);
				SendDebug("Voltage: " + vol.ToString(), DebugLevel.VeryVerbose);

				// Power Consumption CH1 - KWH (kilowatts per hour)
				ch1 = 0;
				// Five bytes with b[5] least significant. Example: 7,200,000 watt-seconds /
				// 3,600,000 = 2.0 kWh.
				double kwh_ch1 = 0;
				byte[] ch1_arr = new byte[5] {b[9], b[8], b[7], b[6], b[5] };
				ch1 = BytesToLong(ch1_arr);
				kwh_ch1 = Math.Round((ch1 / 3600000d), 4);
				SendDebug("Watt Second CH1: " + ch1.ToString(), DebugLevel.VeryVerbose);
				SendDebug("kWH CH1: " + kwh_ch1.ToString(), DebugLevel.VeryVerbose);

				// Power Consumption CH2 - KWH (kilowatts per hour)
				ch2 = 0;
				double kwh_ch2 = 0;
				byte[] ch2_arr = new byte[5] {b[14], b[13], b[12], b[11], b[10] };
				ch2 = BytesToLong(ch2_arr);
				kwh_ch2 = Math.Round((ch2 / 3600000d), 4);
				SendDebug("Watt Second CH2: " + ch2.ToString(), DebugLevel.VeryVerbose);
				SendDebug("kWH CH2: " + kwh_ch2.ToString(), DebugLevel.VeryVerbose);

				// Power Consumption CH1
				long ch1_polar = 0;
				// The same 5-byte layout, least significant first, at 15 to 19 and at 20 to 24
				// below.
				byte[] ch1_arr_polar = new byte[5] {b[19], b[18], b[17], b[16], b[15] };
				ch1_polar = BytesToLong(ch1_arr_polar);
				SendDebug("Watt Second Polarized CH1: " + ch1_polar.ToString(), DebugLevel.VeryVerbose);

				// Power Consumption CH2 
				long ch2_polar = 0;
				byte[] ch2_arr_polar = new byte[5] {b[24], b[23], b[22], b[21], b[20] };
				ch2_polar = BytesToLong(ch2_arr_polar);
				SendDebug("Watt Second Polarized CH2: " + ch2_polar.ToString(), DebugLevel.VeryVerbose);

				// Power Polarity
				int x1 = b[31] & 0x08;
				// Bits 3 and 4 of b[31] become 0 or 1 flags; for example, b[31] = 0x18 sets both.
				int x2 = b[31] & 0x10;
				int polarity1 = (x1 >> 3);
				int polarity2 = (x2 >> 4);
				m_ch1_polarity = (polarity1 > 0);
				m_ch2_polarity = (polarity2 > 0);

				// Builds a 24-bit value with b[29] highest, b[30] next and b[32] lowest, skipping
				// the polarity byte b[31]. Example: 0x01, 0x02, 0x03 gives 0x010203.
				int ext_din = 0;
				byte[] ext_din_bytes = new byte[2] {b[29], b[30] };
				ext_din = ((int)BytesToLong(ext_din_bytes)) << 8;
				ext_din |= b[32];

				// Calculate AMPS CH1
				double amperage_ch1 = 0;
				// Two bytes with b[33] low; a raw value of 1234 gives 12.34.
				byte [] amperage_ch1_bytes = new byte[2] { b[34], b[33] };
				amperage_ch1 = Math.Round((BytesToLong(amperage_ch1_bytes) * 0.01), 3);
				SendDebug("Amperage CH1: " + amperage_ch1.ToString(), DebugLevel.VeryVerbose);

				// Calculate AMPS CH2
				double amperage_ch2 = 0;
				byte [] amperage_ch2_bytes = new byte[2] { b[36], b[35] };
				amperage_ch2 = Math.Round((BytesToLong(amperage_ch2_bytes) * 0.01), 3);
				SendDebug("Amperage CH2: " + amperage_ch2.ToString(), DebugLevel.VeryVerbose);

				// Calculate Seconds
				long seconds = 0;
				// A 3-byte counter with b[37] least significant; its change between readings
				// divides the watt-second deltas.
				byte[] sec_bytes = new byte[3] { b[39], b[38], b[37] };
				seconds = BytesToLong(sec_bytes);
				SendDebug("Seconds: " + seconds.ToString(), DebugLevel.VeryVerbose);

				// Extended variables
				long aux1 = 0;
				long aux2 = 0;
				long aux3 = 0;
				long aux4 = 0;
				long aux5 = 0;
				long ext_io = 0;

				// Extended frames add five 4-byte values at 40 to 59 and a 2-byte value at 60 to
				// 61, each least significant first.
				if (ext)
				{
					byte[] aux1_arr = new byte[4] {b[43], b[42], b[41], b[40] };
					aux1 = BytesToLong(aux1_arr);
					byte[] aux2_arr = new byte[4] {b[47], b[46], b[45], b[44] };
					aux2 = BytesToLong(aux2_arr);
					byte[] aux3_arr = new byte[4] {b[51], b[50], b[49], b[48] };
					aux3 = BytesToLong(aux3_arr);
					byte[] aux4_arr = new byte[4] {b[55], b[54], b[53], b[52] };
					aux4 = BytesToLong(aux4_arr);
					byte[] aux5_arr = new byte[4] { b[59], b[58], b[57], b[56] };
					aux5 = BytesToLong(aux5_arr);
					byte[] ext_io_arr = new byte[2] { b[61], b[60] };
					ext_io = BytesToLong(ext_io_arr);
				}

				// The first packet has no earlier reading, so every rate field is 0.
				if (m_prev_ecm_server_data == null)
				{
					if (ext)
						m_ecm_server_data = new ECMData(
							ext_din, DateTime.Now, 0, 0, 0, 0, 0, 0, 0,
							kwh_ch1, kwh_ch2, vol,
							amperage_ch1, amperage_ch2,
							ch1, ch2, ch1 + m_reset_ch1, ch2 + m_reset_ch2, seconds, ch1_polar, ch2_polar,
							ch1_polar + m_reset_ch1_power, ch2_polar + m_reset_ch2_power,
							aux1, aux2, aux3, aux4, aux5, ext_io, //add in new extended readings
							polarity1, polarity2);
					else
						m_ecm_server_data = new ECMData(
							ext_din, DateTime.Now, 0, 0, 
							kwh_ch1, kwh_ch2, vol,
							amperage_ch1, amperage_ch2,
							ch1, ch2, ch1 + m_reset_ch1, ch2 + m_reset_ch2, seconds, ch1_polar, ch2_polar,
							ch1_polar + m_reset_ch1_power, ch2_polar + m_reset_ch2_power,
							polarity1, polarity2);
				}
				else
				{
					// Time for some math
					long watts_cur1 = 0;
					long watts_cur2 = 0;

					long wcaux1 = 0;	
					long wcaux2 = 0;	
					long wcaux3 = 0;	
					long wcaux4 = 0;	
					long wcaux5 = 0;	

					long seconds_diff = 0;

					// Example: previous 100 s and 1,000,000 Ws, now 110 s and 1,012,000 Ws gives
					// 12,000 / 10 = 1200 W, truncated by integer division. If the counter did not
					// advance, the rates stay 0 instead of dividing by zero or by a negative span.
					seconds_diff = seconds - m_prev_ecm_server_data.Seconds;

					if (seconds_diff > 0) 
					{
						watts_cur1 = ch1 - m_prev_ecm_server_data.Channel1AccumulatedWattSecond;
						watts_cur1 = watts_cur1 / seconds_diff;

						watts_cur2 = ch2 - m_prev_ecm_server_data.Channel2AccumulatedWattSecond;
						watts_cur2 = watts_cur2 / seconds_diff;

						wcaux1 = aux1 - m_prev_ecm_server_data.Aux1AccumulatedWattSecond;
						wcaux1 = wcaux1 / seconds_diff;

						wcaux2 = aux2 - m_prev_ecm_server_data.Aux2AccumulatedWattSecond;
						wcaux2 = wcaux2 / seconds_diff;
						
						wcaux3 = aux3 - m_prev_ecm_server_data.Aux3AccumulatedWattSecond;
						wcaux3 = wcaux3 / seconds_diff;
						
						wcaux4 = aux4 - m_prev_ecm_server_data.Aux4AccumulatedWattSecond;
						wcaux4 = wcaux4 / seconds_diff;
						
						wcaux5 = aux5 - m_prev_ecm_server_data.Aux5AccumulatedWattSecond;
						wcaux5 = wcaux5 / seconds_diff;

						SendDebug("Watts CH1: " + watts_cur1.ToString(), DebugLevel.VeryVerbose);
						SendDebug("Watts CH2: " + watts_cur2.ToString(), DebugLevel.VeryVerbose);
					}

					// Rates are cast to int for ECMData.
					if (ext)
						m_ecm_server_data = new ECMData(
							ext_din, DateTime.Now, 
							(int)watts_cur1, 
							(int)watts_cur2, 
							(int)wcaux1, 
							(int)wcaux2, 
							(int)wcaux3, 
							(int)wcaux4, 
							(int)wcaux5,
							kwh_ch1, kwh_ch2, vol,
							amperage_ch1, amperage_ch2,
							ch1, ch2, ch1 + m_reset_ch1, ch2 + m_reset_ch2, seconds, ch1_polar, ch2_polar,
							ch1_polar + m_reset_ch1_power, ch2_polar + m_reset_ch2_power,
							aux1, aux2, aux3, aux4, aux5, ext_io,
							polarity1, polarity2);
					else
						m_ecm_server_data = new ECMData(
							ext_din, DateTime.Now, (int)watts_cur1, (int)watts_cur2,
							kwh_ch1, kwh_ch2, vol,
							amperage_ch1, amperage_ch2,
							ch1, ch2, ch1 + m_reset_ch1, ch2 + m_reset_ch2, seconds, ch1_polar, ch2_polar,
							ch1_polar + m_reset_ch1_power, ch2_polar + m_reset_ch2_power,
							polarity1, polarity2);
				}

				try
				{
					// An exception from a subscriber is logged here, so the reader keeps running.
					CheckRaiseEvent();
				}
				catch
				{
					SendDebug("ProcessPacket: Failed to notify main process.", DebugLevel.VeryVerbose);
				}
			}

			/// <summary>
			/// The first reading only becomes the baseline, and no event fires for it. After that,
			/// every reading raises ECMDataUpdated. The triggered event fires first when any of
			/// three differences from the baseline reaches its threshold. Example: with a threshold
			/// of 50 W, a baseline of 1000 W and a reading of 1060 W, the difference of 60 fires
			/// the event.
			/// </summary>
			private void CheckRaiseEvent()
			{
				if (m_last_ecm_server_data != null)
				{
					bool b = false;
					int i = 0;
					
					i = Math.Abs(m_ecm_server_data.Channel1Watts - m_last_ecm_server_data.Channel1Watts);
					if (i >= m_channel1_threshold)
					{
						SendDebug("Channel1Watts threshold Surpassed: " + i.ToString() + " >= " + m_channel1_threshold.ToString(), DebugLevel.Verbose);
						b = true;
					}
				
					i = Math.Abs(m_ecm_server_data.Channel2Watts - m_last_ecm_server_data.Channel2Watts);
					if (i >= m_channel2_threshold)
					{
						SendDebug("Channel2Watts threshold Surpassed:" + i.ToString() + " >= " + m_channel2_threshold.ToString(), DebugLevel.Verbose);
						b = true;
					}

					// Measured from the last triggered reading, so with a threshold of 60 a
					// triggered update fires at least every 60 device seconds while packets keep
					// arriving.
					i = (int)(Math.Abs(m_ecm_server_data.Seconds - m_last_ecm_server_data.Seconds));
					if (i >= m_seconds_threshold)
					{
						SendDebug("Seconds threshold Surpassed: " + i.ToString() + " >= " + m_seconds_threshold.ToString(), DebugLevel.Verbose);
						b = true;
					}

					if (b)
					{
						SendDebug("Threshold Surpassed, triggering TriggeredECMDataUpdateEvent", DebugLevel.Verbose);
						RaiseTriggeredECMDataUpdateEvent();
					}

					RaiseECMDataUpdateEvent();
				}
				else
					m_last_ecm_server_data = (ECMData)m_ecm_server_data.Clone();
			}

			private void RaiseECMDataUpdateEvent()
			{
				if (ECMDataUpdated != null)
					ECMDataUpdated(this, new powerEventArgs(m_ecm_server_data));
			}

			private void RaiseTriggeredECMDataUpdateEvent()
			{
				// The baseline moves only here, so small changes add up until one passes a
				// threshold; the handler receives this clone, not the live reading.
				m_last_ecm_server_data = (ECMData)m_ecm_server_data.Clone();

				if (TriggeredECMDataUpdated != null)
					TriggeredECMDataUpdated(this, new powerEventArgs(m_last_ecm_server_data));
			}

			private void SendDebug(string message, DebugLevel level)
			{
				if (m_debug_level >= level)
					if (DebugMessage != null)
						DebugMessage(this, new DebugEventArgs(message, level));
			}

			private void SendDebug(Exception ex)
			{
				// The exception always goes to the console; the event is raised only when the
				// configured level is at or above ErrorsOnly.
				Console.WriteLine(ex.ToString());
				if (m_debug_level >= DebugLevel.ErrorsOnly)
					if (DebugMessage != null)
						DebugMessage(this, new DebugEventArgs(ex.ToString(), DebugLevel.ErrorsOnly));
			}

			/// <summary>
			/// Stops the packet reader and then sends 0xFC. It reads up to 67 bytes, which is
			/// enough to skip a 65-byte packet already in flight, looking for the 0xFC reply. The 2
			/// s read timeout stays in place for the rest of the command.
			/// </summary>
			private bool SendReceiveAck()
			{
				byte c = 0;
				int count = 0;

				try
				{
					lock(locker)
					{
						// This is set before the byte goes out, so the reader stops before the
						// reply can arrive and leaves it to this command.
						m_cmd_mode = true;
						Monitor.Pulse(locker);
					}

					// The ack exchange begins once the flag is set under the lock.
					m_stream.WriteByte(0xFC);
					Thread.Sleep(300);

					m_stream.ReadTimeout = 2000;

					// count++ < 67 allows 67 reads, with count 0 to 66. A timed-out read sets c to
					// 0 and continues, so with no reply the loop can take up to 67 × 2 s. ReadByte
					// returns -1 at end of stream, which the cast makes 255, so a closed stream
					// ends the loop only by the count.
					while (c != 0xFC && count++ < 67)
					{
						try
						{
							c = (byte)m_stream.ReadByte();
						}
						catch(Exception e)
						{
							SendDebug("SendReceiveAck - " + e.ToString(), DebugLevel.ErrorsOnly);
							c = 0;
						}
					}

					// m_cmd_mode stays set on either result; the calling command clears it.
					if (c == 0xFC)
					{
						SendDebug("SendReceiveAck: ACK", DebugLevel.VeryVerbose);
						return true;
					}

					SendDebug("SendReceiveAck: NACK (" + c.ToString() + ")", DebugLevel.ErrorsOnly);
				}
				catch(Exception e)
				{
					SendDebug("SendReceiveAck - " + e.ToString(), DebugLevel.ErrorsOnly);
					return false;
				}
				return false;
			}

			private byte get_byte()
			{
				// A reply that does not come in time reads as 0, so the command stops and packet
				// reading resumes.
				try
				{
					// Only IOException is caught, so other exceptions go to the caller.
					return ((byte)(m_stream.ReadByte()));
				}
				catch(System.IO.IOException e)
				{
					SendDebug("No reply (" + e.Message + ")", DebugLevel.ErrorsOnly);
					return 0;
				}
			}

			private int get_bytes(byte[] b, int s, int l)
			{
				// This may return fewer bytes than asked for; GetSettings loops on it.
				return (m_stream.Read(b, s, l));
			}

			private void put_bytes(byte[] b, int s, int l)
			{
				m_stream.Write(b, s, l);
			}

			/// <summary>
			/// The exchange is the ack, then "SET" answered by 0xFC, then "RCV" answered by 0xFC,
			/// then a 32-byte settings block. A missing reply skips the rest and leaves the
			/// previous settings unchanged. On every path m_cmd_mode is cleared and the reader
			/// pulsed before returning.
			/// </summary>
			internal SettingData GetSettings()
			{
				byte[] b = new byte[4];
				byte c = 0;

				if (m_client_connected)
				{
					if (SendReceiveAck())
					{
						// Send SET
						b[0] = (byte)('S');
						b[1] = (byte)('E');
						b[2] = (byte)('T');
						SendDebug("Sending SET", DebugLevel.Verbose);
						put_bytes(b, 0, 3);

						// get reply
						c = get_byte();
						if (c == 0xFC)
						{
							SendDebug("\"SET\" command successful", DebugLevel.Verbose);

							// Send RCV
							SendDebug("Sending RCV", DebugLevel.Verbose);
							Thread.Sleep(20);
							b[0] = (byte)('R');
							b[1] = (byte)('C');
							b[2] = (byte)('V');
							put_bytes(b, 0, 3);

							c = get_byte();
							if (c == 0xFC)
							{
								SendDebug("RCV command successful", DebugLevel.Information);
								byte[] sb = new byte[32];	// SET packet
								int i = 0;
								try
								{
									// The block can arrive split across TCP segments, so reading
									// goes on until all 32 bytes are in.
									while (i < sb.Length)
									{
										// A read of 0 bytes means the peer closed, which ends the
										// exchange through the catch below.
										int n = get_bytes(sb, i, sb.Length - i);
										if (n == 0)
											throw new System.IO.IOException("The connection closed.");
										i += n;
									}
								}
								catch(Exception e)
								{
									SendDebug("GetSettings failed (" + e.Message + ")", DebugLevel.ErrorsOnly);
									lock(locker)
									{
										m_cmd_mode = false;
										Monitor.Pulse(locker);
									}
									return m_ecm_settings;
								}

								SendDebug("Received " + i.ToString() + " bytes.", DebugLevel.VeryVerbose);

								// Checksum this packet
								int cs = 0;
								// The checksum is the low byte of the sum of bytes 0 to 30,
								// compared with byte 31. A mismatch is only logged, and the fields
								// below are still stored.
								for(int x=0; x < 31 ; x++)
								{
									cs += sb[x];
								}
								SendDebug("Checksum: Got " + cs.ToString() + " Wanted " + sb[31].ToString(), DebugLevel.VeryVerbose);

								if ((cs & 0xFF) == sb[31])
								{
									SendDebug("CheckSum Passed", DebugLevel.VeryVerbose);
								}
								else
								{
									SendDebug("Checksum Failed", DebugLevel.VeryVerbose);
								}


								// Get device setup information
								m_ecm_settings.CT1Type = sb[0];
								// The two-byte fields differ in byte order: firmware has sb[8]
								// high, while serial has sb[12] high and sb[11] low, so sb[11] =
								// 0x34 and sb[12] = 0x12 give 0x1234.
								m_ecm_settings.CT1Range = sb[1];
								m_ecm_settings.CT2Type = sb[2];
								m_ecm_settings.CT2Range = sb[3];
								m_ecm_settings.PTType = sb[4];
								m_ecm_settings.PTRange = sb[5];
								m_ecm_settings.PacketFrequency = sb[6];
								m_ecm_settings.StorageInterval = sb[7];
								m_ecm_settings.FirmwareVersion = (sb[8] << 8) | sb[9];
								m_ecm_settings.DeviceID = sb[10];
								m_ecm_settings.SerialNumber = (sb[12] << 8) | sb[11];

								if (sb[28] == 0x00)
								{
									// The flag is only ever set to true here.
									m_ecm_1220 = true;
								}
							}
						}
					}

					// Reached after success and after any missing ack, so the reader always
					// resumes.
					SendDebug("Enable packet reading.", DebugLevel.VeryVerbose);
					lock(locker)
					{
						m_cmd_mode = false;
						Monitor.Pulse(locker);
					}
				}
				else
				{
					SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
				}
				return m_ecm_settings;
			}

			/// <summary>
			/// ct 1 selects "CT1" and any other value "CT2". type 0 to 3 chooses TYP, RNG, PTT or
			/// PTR, and any other type stops after the CT step. Each step waits for a 0xFC reply
			/// before the next.
			/// </summary>
			internal void SetCT(int ct, int type, byte value)
			{
				byte[] b = new byte[4];

				if (m_client_connected)
				{
					if (SendReceiveAck())
					{
						// Write SET
						b[0] = (byte)('S');
						b[1] = (byte)('E');
						b[2] = (byte)('T');
						SendDebug("Sending SET", DebugLevel.Verbose);
						put_bytes(b, 0, 3);

						// get reply
						byte c = get_byte();
						if (c == 0xFC)
						{
							SendDebug("\"SET\" command successful", DebugLevel.Verbose);

							// Send CT
							SendDebug("Sending CT", DebugLevel.Verbose);
							Thread.Sleep(20);
							b[0] = (byte)('C');
							b[1] = (byte)('T');
							if (ct == 1)
								b[2] = (byte)('1');
							else
								b[2] = (byte)('2');
							put_bytes(b, 0, 3);

							c = get_byte();
							if (c == 0xFC)
							{
								SendDebug("CT command successful", DebugLevel.Information);

								if (type == 0)	// Type
								{
									// Send TYP
									SendDebug("Sending TYP", DebugLevel.Verbose);
									Thread.Sleep(20);
									b[0] = (byte)('T');
									b[1] = (byte)('Y');
									b[2] = (byte)('P');
									put_bytes(b, 0, 3);

									c = get_byte();
									if (c == 0xFC)
									{
										SendDebug("TYP command successful", DebugLevel.Information);

										// Send value
										SendDebug("Sending type value", DebugLevel.Verbose);
										// The value byte goes out once the command is
										// acknowledged; no reply is read for it, so the caller
										// gets no confirmation.
										b[0] = value;
										put_bytes(b, 0, 1);
									}
								}
								else if (type == 1)	// Range
								{
									// Send RNG
									SendDebug("Sending RNG", DebugLevel.Verbose);
									Thread.Sleep(20);
									b[0] = (byte)('R');
									b[1] = (byte)('N');
									b[2] = (byte)('G');
									put_bytes(b, 0, 3);

									c = get_byte();
									if (c == 0xFC)
									{
										SendDebug("RNG command successful", DebugLevel.Information);
										SendDebug("Sending range value", DebugLevel.Verbose);
										b[0] = value;
										put_bytes(b, 0, 1);
									}
								}
								else if (type == 2)	// PTType
								{
									// Send PTT
									SendDebug("Sending PTT", DebugLevel.Verbose);
									Thread.Sleep(20);
									b[0] = (byte)('P');
									b[1] = (byte)('T');
									b[2] = (byte)('T');
									put_bytes(b, 0, 3);

									c = get_byte();
									if (c == 0xFC)
									{
										SendDebug("PTT command successful", DebugLevel.Information);

										// Send value
										SendDebug("Sending type value", DebugLevel.Verbose);
										b[0] = value;
										put_bytes(b, 0, 1);
									}
								}
								else if (type == 3)	// PTRange
								{
									// Send PTR
									SendDebug("Sending PTR", DebugLevel.Verbose);
									Thread.Sleep(20);
									b[0] = (byte)('P');
									b[1] = (byte)('T');
									b[2] = (byte)('R');
									put_bytes(b, 0, 3);

									c = get_byte();
									if (c == 0xFC)
									{
										SendDebug("PTR command successful", DebugLevel.Information);

										// Send value
										SendDebug("Sending range value", DebugLevel.Verbose);
										b[0] = value;
										put_bytes(b, 0, 1);
									}
								}
							}
						}
					}
					// As in GetSettings, the flag is cleared on every path after the ack attempt,
					// so packet reading resumes.
					SendDebug("Enable packet reading.", DebugLevel.VeryVerbose);
					lock(locker)
					{
						m_cmd_mode = false;
						Monitor.Pulse(locker);
					}
				}
				else
				{
					SendDebug("ECM Not connected.  Operation failed", DebugLevel.ErrorsOnly);
				}
			}
		} // end of ecmClient class
	} // end of ECMNetworkInterface class
} //end of ECMServer namespace
