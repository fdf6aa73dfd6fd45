/*
 * Runs a TCP text-command server for the ECM connection. Listen accepts connections on TcpPort and
 * gives each one a ClientHandler with its own reader thread. That thread parses space-separated
 * commands and answers with readings taken from the single shared ECMServer. StartListening must
 * come first: it starts the listener thread and a cleanup thread, which drops handlers whose Alive
 * has turned false. StopListening then signals the listener and joins it, disconnects every
 * client, and stops the cleanup thread. A 10-second timer pushes real-time data to every client
 * while KeepAlive is set, and a client that sends the 0xFC byte switches to an unterminated,
 * binary-packet raw mode.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;


namespace ECMServer
{
    /// <summary>
    /// Handles TCP connections to this service.
    /// </summary>
    public class ECMClientInterface
    {
        /// <summary>
        /// Listen sets this to true on entry and clears it when signal_listener fires, which ends
        /// its accept loop; IsListening reports it directly.
        /// </summary>
        private bool m_keep_listening = false;    // Control listener thread.
        /// <summary>
        /// Read on the timer thread at each 10 s tick; while it is false, Timer_Tick pushes nothing
        /// to any client.
        /// </summary>
        private bool m_keepalive = false; // Triggering real time client data transfer enabled when true.
        /// <summary>
        /// Interface-wide debug level; Listen copies it into each new ClientHandler and the
        /// DebugLevel setter pushes changes into handlers that already exist.
        /// </summary>
        private DebugLevel m_debug_level = DebugLevel.None;
        /// <summary>
        /// The same ECMServer instance is handed to every ClientHandler, so all clients read and
        /// refresh one shared CurrentECMData.
        /// </summary>
        private ECMServer m_server = null; // ECM connection.

        // Connection information
        private int m_tcp_port;
        /// <summary>
        /// Listen replaces this on each run and stops it when its loop ends, which releases the
        /// port.
        /// </summary>
        private TcpListener m_tcp_listener = null;

        // Use signal events to stop threads.
        private static EventWaitHandle signal_listener = new AutoResetEvent(false);
        /// <summary>
        /// These are static, so every instance of this class shares them; as AutoResetEvents, a Set
        /// stays pending until one WaitOne consumes it, so a Set made while the loop is busy is
        /// still seen on the next wait.
        /// </summary>
        private static EventWaitHandle signal_cleanup = new AutoResetEvent(false);

        /// <summary>
        /// StopListening calls Join on this thread, so StartListening must have run before
        /// StopListening is called.
        /// </summary>
        private Thread m_listener_thread;
        /// <summary>
        /// Runs CleanupConnections until signal_cleanup is set, which StopListening does only after
        /// every client has been disconnected.
        /// </summary>
        private Thread m_cleanup_thread;
        
        // Debug event information.
        public delegate void DebugMessageEventHandler(object sender, string message);
        /// <summary>
        /// Raised on whichever thread called SendDebug: the listener, the cleanup thread, the
        /// timer, or a client reader thread. Subscribers that touch UI controls must marshal to the
        /// UI thread themselves.
        /// </summary>
        public event DebugMessageEventHandler DebugMessage;

        // Connection status change event.
        public delegate void ConectionStatusChangedEventHandler(Object sender);
        /// <summary>
        /// Raised once for each handler added in Listen and for each one removed by Disconnect or
        /// CleanupConnections, and in all three places while the client list lock is held.
        /// </summary>
        public event ConectionStatusChangedEventHandler ConectionStatusChanged;

        // Listening status changed event.
        public delegate void ListeningStatusChangedEventHandler(Object sender);
        /// <summary>
        /// Raised twice per successful Listen run: once after the listener starts and once after it
        /// stops. A failed Start raises neither.
        /// </summary>
        public event ListeningStatusChangedEventHandler ListeningStatusChanged;

        public delegate void ReceivedMessageEventHandler(object sender, string message);

        // List of active clients.
        private ArrayList m_client_sockets = new ArrayList();
        /// <summary>
        /// Both the callback and the timer are kept in fields so the timer stays referenced for the
        /// object's lifetime; an unreferenced System.Threading.Timer can be collected and stop
        /// firing.
        /// </summary>
        TimerCallback timerDelegate;
        System.Threading.Timer stateTimer;

        

        /// <summary>
        /// The timer's due time is 0, so Timer_Tick runs at once on a thread-pool thread and then
        /// every 10 s, even before StartListening. A tick does nothing until KeepAlive is true and
        /// at least one client is in the list.
        /// </summary>
        public ECMClientInterface(ECMServer server)
        {
            m_server = server;

            // Create the TimerCallback delegate.
            timerDelegate = new TimerCallback(Timer_Tick);
            // Create a timer that calls Timer_Tick every 10 seconds (10,000 milliseconds).
            stateTimer = new System.Threading.Timer(timerDelegate, null, 0, 10000);
        }

        // Realtime Heartbeat sender.
        private void Timer_Tick(Object stateInfo)
        {
            if (m_keepalive == true)
            {
                // The lock is held for the whole broadcast, so Listen, Disconnect and
                // CleanupConnections cannot change the list mid-loop. Each RealTime call can block
                // for up to the 1 s write timeout, so with three stalled clients one tick can hold
                // the lock for about 3 s.
                lock (m_client_sockets.SyncRoot)
                {
                    if (m_client_sockets.Count > 0)
                    {
                        for (int i = 0; i <= m_client_sockets.Count - 1; i++)
                        {
                            // The number is the client's current position in the list, not a
                            // stable id; it shifts whenever an earlier entry is removed.
                            SendDebug("Trigger Realtime on client # " + i.ToString());
                            ((ClientHandler)m_client_sockets[i]).RealTime();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Switches the periodic push on or off for every client at once; a change takes effect at
        /// the next 10 s tick.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return m_keepalive;
            }
            set
            {
                m_keepalive = value;
            }

        }
        internal DebugLevel DebugLevel
        {
            get
            {
                return m_debug_level;
            }
            set
            {
                m_debug_level = value;

                // Update all active ClientHandler objects.
                ClientHandler item = null;
                // This loop updates the handlers present now, without taking the list lock;
                // handlers accepted later receive the level in Listen instead.
                for (int i = 0; i <= m_client_sockets.Count - 1; i++)
                {
                    item = (ClientHandler)m_client_sockets[i];
                    item.DebugLevel = value;
                }
            }
        }

        public int TcpPort
        {
            get { return m_tcp_port; }
            set { m_tcp_port = value; }
        }

        public bool IsListening
        {
            get { return m_keep_listening; }
        }

        /// <summary>
        /// True as soon as the list holds any handler, including one whose reader has already ended
        /// but which the cleanup pass, running every 250 ms, has not yet removed.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (m_client_sockets.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Both threads are marked background so process exit does not wait for their polling
        /// loops. StopListening depends on m_listener_thread having been assigned here.
        /// </summary>
        public void StartListening()
        {
            // Create a listener thread to handle incoming connections.
            m_listener_thread = new Thread(new ThreadStart(Listen));
            m_listener_thread.IsBackground = true;
            m_listener_thread.Start();

            // Create a thread and rmeove dead connections.
            m_cleanup_thread = new Thread(new ThreadStart(CleanupConnections));
            m_cleanup_thread.IsBackground = true;
            m_cleanup_thread.Start();
        }

        /// <summary>
        /// Runs on the listener thread. It binds to every local IPv4 address on m_tcp_port, then
        /// polls for connections. Each pass either accepts one pending connection or waits up to
        /// 250 ms on signal_listener, so a new client may wait up to a quarter second to be
        /// accepted.
        /// </summary>
        public void Listen()
        {
            String ipaddress = "";
            IPEndPoint localEP = null;

            // Local TCP client.
            TcpClient client = null;

            // Enable listening.
            m_keep_listening = true;

            // Setup IPEndpoint for listening on the any IP available on this machine.
            localEP = new System.Net.IPEndPoint(IPAddress.Any, m_tcp_port);

            // Check if this is the first time starting listener.
            if (m_tcp_listener == null)
            {
                // Create a new TcpListener
                m_tcp_listener = new TcpListener(localEP);
            }
            else
            {
                // Create a new TcpListener
                m_tcp_listener = new TcpListener(localEP);
            }

            // Start listening and wait for connections before starting background loop.
            try
            {
                // Start is what binds the port; if the port is already in use or cannot be bound,
                // it throws and the catch below ends this thread.
                m_tcp_listener.Start();
            }
            catch (Exception e)
            {
                // The message box is shown from the listener thread, and the return leaves Listen
                // before the loop and before any ListeningStatusChanged is raised.
                System.Windows.Forms.MessageBox.Show("The TCP Interface failed to start. " + e.Message,
                    "ECM Client Interface Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                SendDebug("The listening failed to start. " + e.Message);
                return;
            }

            // Inform we started listening.
            if (ListeningStatusChanged != null)
                ListeningStatusChanged(this);

            SendDebug("Waiting for connection...");
            // ipaddress is not assigned anywhere in Listen, so the bracketed part of this message
            // prints empty.
            SendDebug(String.Format("Listening on : [{0}] {1}:{2}", ipaddress, IPAddress.Any, m_tcp_port));

            // Loop until shutdown event is fired.
            while (m_keep_listening == true)
            {
                // Check if there is any incoming connection and accept the connection.
                if (m_tcp_listener.Pending())
                {
                    // Check we have a valid local tcp_client object and don't reuse.
                    client = m_tcp_listener.AcceptTcpClient();

                    // Pending was true, so AcceptTcpClient returns without blocking. The handler
                    // gets its debug level and Listen's forwarder before Start, so the "client has
                    // connected" message that Start sends and everything from the reader thread
                    // both reach this interface's DebugMessage.
                    lock (m_client_sockets.SyncRoot)
                    {
                        // Add this accepted connection to the client socket list.
                        int socket_list_index = m_client_sockets.Add(new ClientHandler(ref client, m_server, this));
                        ((ClientHandler)m_client_sockets[socket_list_index]).DebugLevel = m_debug_level;
                        ((ClientHandler)m_client_sockets[socket_list_index]).DebugMessage += new ClientHandler.DebugMessageEventHandler(Client_DebugMessage);

                        // Start the handler object.
                        ((ClientHandler)m_client_sockets[socket_list_index]).Start();

                        // Raised on the listener thread with the list lock still held, so a
                        // handler must not wait on another thread that needs this lock.
                        if (ConectionStatusChanged != null)
                            ConectionStatusChanged(this);
                    }
                }
                else
                {
                    // Wait on signal to exit or allow continued listening.
                    if (signal_listener.WaitOne(250, false) == true)
                        m_keep_listening = false;
                }
            }
            // Reached only after the signal ends the loop; Stop frees the port so StopListening's
            // Join can guarantee the port is released.
            m_tcp_listener.Stop();

            // Inform we stopped listening.
            if (ListeningStatusChanged != null)
                ListeningStatusChanged(this);
        }

        /// <summary>
        /// Order matters. Stopping the listener first means no new client can be added while
        /// Disconnect empties the list, and the cleanup thread runs until then so it keeps removing
        /// handlers that die meanwhile.
        /// </summary>
        public void StopListening()
        {
            SendDebug("Listen thread shutting down.");

            // Signal the background listener thread to shutdown and wait until it has, so its
            // port is free. It informs we stopped listening.
            signal_listener.Set();
            // Listen checks the signal only when no connection is pending; because the event stays
            // set until consumed, the next idle WaitOne returns at once and the loop ends, letting
            // Join return.
            m_listener_thread.Join();

            // We are shutting done, disconnect all.
            Disconnect();

            // Last, shutdown connection cleanup thread.
            signal_cleanup.Set();
        }

        /// <summary>
        /// Empties the list. Each handler's Disconnect can block for up to 2 s waiting on its
        /// reader thread, all while the lock is held, so Listen, the timer and the cleanup thread
        /// stall for the whole sweep.
        /// </summary>
        public void Disconnect()
        {
            // Loop through all ClientHandler objects.
            lock (m_client_sockets.SyncRoot)
            {
                if (m_client_sockets.Count > 0)
                {
                    for (int i = 0; i <= m_client_sockets.Count - 1; i++)
                    {
                        // Because of the i-- below, every pass works on index 0, so with three
                        // clients this logs "# 0" three times.
                        SendDebug("Disconnecting client # " + i.ToString());
                        ((ClientHandler)m_client_sockets[i]).Disconnect();

                        // Remove this client socket from the list.
                        m_client_sockets.RemoveAt(i);
                        // RemoveAt shifts the rest down one slot; stepping i back means the loop's
                        // i++ returns to the same index, so no entry is skipped.
                        i--;

                        if (ConectionStatusChanged != null)
                            ConectionStatusChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Loops through connected objects and check if the connection is alive and remove if it is not.
        /// </summary>
        private void CleanupConnections()
        {
            // Loop all ClientHandler objects.
            do
            {
                // Lock access check and cleanup any old or dead connections.
                lock (m_client_sockets.SyncRoot)
                {
                    // The do-while runs one sweep immediately and then one every 250 ms until
                    // signal_cleanup is set. A dead handler is only removed, not disconnected: its
                    // reader thread closes its own client when its loop ends.
                    for (int i = 0; i <= m_client_sockets.Count - 1; i++)
                    {
                        if (((ClientHandler)m_client_sockets[i]).Alive == false)
                        {
                            // Remove this client socket from the list.
                            m_client_sockets.RemoveAt(i);
                            // Trace for [A dead, B alive, C dead]: at i=0 A is removed and i drops
                            // to -1; i=0 is now B, which stays; i=1 is now C, which is removed. B
                            // is left alone and two status events fire.
                            i--;

                            if (ConectionStatusChanged != null)
                                ConectionStatusChanged(this);
                        }
                    }
                }
            }
            while (signal_cleanup.WaitOne(250, false) == false);
        }

        /// <summary>
        /// Uses one threshold, anything above None, whereas ClientHandler's SendDebug compares each
        /// message against its own level.
        /// </summary>
        public void SendDebug(String message)
        {
            if (m_debug_level > DebugLevel.None)
            {
                if (DebugMessage != null)
                    DebugMessage(this, message);
            }
        }


        /// <summary>
        /// Appends the exception text after " - ", but only when the message will actually be
        /// raised.
        /// </summary>
        private void SendDebug(String message, Exception ex)
        {
            if (m_debug_level > DebugLevel.None)
            {
                message = message + " - " + ex.Message;

                if (DebugMessage != null)
                    DebugMessage(this, message);
            }
        }
        /// <summary>
        /// Handler messages have already passed the handler's own level check; here they must also
        /// pass this interface's check, and they are re-raised with this interface as sender.
        /// </summary>
        private void Client_DebugMessage(Object sender, String message)
        {
            // Forward debug message.
            SendDebug(message);
        }

        /// <summary>
        /// Sends each client a fresh twelve-field reply by reusing the command path, since "getALL"
        /// lowercases to the getall case. It runs on the caller's thread and walks the list without
        /// taking its lock.
        /// </summary>
        private void Ecm_TriggeredECMDataUpdated()
        {
            ClientHandler mclient = null;
            for (int i = 0; i <= m_client_sockets.Count - 1; i++)
            {
                mclient = (ClientHandler)m_client_sockets[i];

                mclient.ProcessReceivedMessage("getALL");
            }
        }

        /// <summary>
        /// Handles each TCP connection that is accepted.
        /// </summary>
        public class ClientHandler
        {
            /// <summary>
            /// Closed by ReadFromClient when its loop ends, and by Disconnect if it is still
            /// connected then.
            /// </summary>
            private TcpClient m_client;
            /// <summary>
            /// Obtained once in the constructor and shared by the reader thread, which reads and
            /// sends replies, and by the timer thread, which writes through RealTime.
            /// </summary>
            private NetworkStream m_stream;
            /// <summary>
            /// Created without IsBackground, so it is a foreground thread; Disconnect joins it for
            /// up to 2 s.
            /// </summary>
            private Thread m_reader_thread;
            private Object m_parent;
            /// <summary>
            /// Holds "address:port" of the remote end, or an empty string if the endpoint could not
            /// be read in the constructor.
            /// </summary>
            private String m_ipaddress;
            private ECMServer m_server = null; // ECM connection.
            private DebugLevel m_debug_level = DebugLevel.None;
            /// <summary>
            /// Loop condition of ReadFromClient and the value behind Alive; Start sets it, while
            /// Disconnect or the reader's own close and signal checks clear it.
            /// </summary>
            private bool m_client_connected = false;

            //
            // Raw data is binary data format seen on wire.
            //
            private bool m_use_raw_data = false;
            /// <summary>
            /// One byte, 0xFC, serves both as the raw-mode trigger, compared as its Latin-1
            /// character, and as the acknowledgement written back for raw-mode commands.
            /// </summary>
            private byte[] m_att_byte = { 0xFC };
            // Latin-1 maps each byte to the character of the same value, so 0xFC is not read as '?'.
            private static Encoding m_encoding = Encoding.GetEncoding(28591);

            // Use signal events to stop threads. Each client has its own, so a Set stops only its reader.
            private EventWaitHandle signal_reader = new AutoResetEvent(false);

            // Connection status change event.
            public delegate void ConectionStatusChangedEventHandler(Object sender);
            /// <summary>
            /// Raised only by Start in this class.
            /// </summary>
            public event ConectionStatusChangedEventHandler ConectionStatusChanged;

            // Debug event information.
            public delegate void DebugMessageEventHandler(object sender, string message);
            /// <summary>
            /// Listen attaches the interface's Client_DebugMessage here before calling Start.
            /// </summary>
            public event DebugMessageEventHandler DebugMessage;

            public delegate void ReceivedMessageEventHandler(object sender, string message);

            /// <summary>
            /// The ref argument is only read, never reassigned. The stream and the remote endpoint
            /// are captured at once, while the socket is freshly accepted.
            /// </summary>
            public ClientHandler(ref TcpClient client, ECMServer ecm, Object parent)
            {
                m_client = client;
                m_server = ecm;
                m_parent = parent;
    
                // Get the stream to enable read/write to client.
                m_stream = client.GetStream();

                // Reads are made only after DataAvailable, so the 5 s read timeout rarely matters.
                // The 1 s write timeout bounds how long Send or SendRaw can block on a client that
                // stops reading; the write then throws and its catch logs it.
                m_stream.ReadTimeout = 5000;
                m_stream.WriteTimeout = 1000;

                // Get IP Adress of client.
                try
                {
                    // A failure here leaves the address empty, so PublicIPAddress shows nothing in
                    // later messages while the connection still works.
                    IPEndPoint iep = (IPEndPoint)m_client.Client.RemoteEndPoint;
                    if (iep != null)
                        m_ipaddress = iep.Address.ToString() + ":" + iep.Port.ToString();

                }
                catch (ObjectDisposedException ex)
                {
                    // No subscriber can be attached to DebugMessage while the constructor is still
                    // running, so messages sent from here are never delivered.
                    SendDebug("Error: " + ex.Message, DebugLevel.ErrorsOnly);
                    m_ipaddress = String.Empty;
                }
                catch (SocketException ex)
                {
                    SendDebug("Error: " + ex.Message, DebugLevel.ErrorsOnly);
                    m_ipaddress = String.Empty;
                }
            }

            /// <summary>
            /// The flag must be true before the thread starts, because ReadFromClient loops while
            /// it is true and would exit at once if it were still false.
            /// </summary>
            public void Start()
            {
                m_client_connected = true;

                // Fire connected event.
                if (ConectionStatusChanged != null)
                    ConectionStatusChanged(this);

                // This message is forwarded only because Listen subscribed before calling Start.
                SendDebug("A client has connected - " + this.PublicIPAddress, DebugLevel.Verbose);

                // Start data reading thread.
                m_reader_thread = new Thread(new ThreadStart(ReadFromClient));
                m_reader_thread.Start();
            }

            /// <summary>
            /// Clearing the flag stops the reader at the top of its loop, and the Set wakes it
            /// early from its 250 ms wait; either path ends the loop, after which the reader closes
            /// the client.
            /// </summary>
            public void Disconnect()
            {
                // Signal the receive thread to shutdown.
                m_client_connected = false;
                signal_reader.Set();

                SendDebug("Receive thread shutting down.", DebugLevel.Verbose);

                // Allow time for client to stop reading/writing.
                if (m_reader_thread.Join(2000) == false)
                {
                    // Hmm, the thread did not stop. Abort it.
                    m_reader_thread.Abort();
                }

                // Shutdown socket and stream
                if (m_client.Connected == true)
                {
                    // Shutdown of both directions is done before Close, and only if the client
                    // still reports itself connected.
                    m_client.Client.Shutdown(SocketShutdown.Both);
                    m_client.Close();
                }

            }
            /// <summary>
            /// Read on each SendDebug call of this handler; the interface sets it at accept time
            /// and again whenever its own level changes.
            /// </summary>
            internal DebugLevel DebugLevel
            {
                get
                {
                    return m_debug_level;
                }
                set
                {
                    m_debug_level = value;
                }
            }

            /// <summary>
            /// CleanupConnections reads this every 250 ms and removes the handler once it turns
            /// false.
            /// </summary>
            public bool Alive
            {
                get { return m_client_connected; }
            }

            public string PublicIPAddress
            {
                get { return this.m_ipaddress; }
            }

            /// <summary>
            /// Called by Timer_Tick on the timer thread with the list lock held. It uses
            /// CurrentECMData as it is: unlike the getallp command, it does not refresh the data
            /// and does not check IsConnected first. The text line has the same sixteen fields in
            /// the same order as getallp.
            /// </summary>
            public void RealTime()
            {
                if (m_use_raw_data == true)
                {
                    this.SendRaw();
                    return;
                }

                this.Send(m_server.CurrentECMData.Channel1Watts +
                    "\t" + m_server.CurrentECMData.Channel2Watts + "\t" +
                    m_server.CurrentECMData.Channel1AccumulatedKilowattHours + "\t" +
                    m_server.CurrentECMData.Channel2AccumulatedKilowattHours + "\t" +
                    m_server.CurrentECMData.Volts + "\t" +
                    m_server.CurrentECMData.Channel1Amperage + "\t" +
                    m_server.CurrentECMData.Channel2Amperage + "\t" +
                    m_server.CurrentECMData.Channel1AccumulatedWattSecond + "\t" +
                    m_server.CurrentECMData.Channel2AccumulatedWattSecond + "\t" +
                    m_server.CurrentECMData.Channel1AccumulatedWattSecondStatic + "\t" +
                    m_server.CurrentECMData.Channel2AccumulatedWattSecondStatic + "\t" +
                    m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized + "\t" +
                    m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized + "\t" +
                    m_server.CurrentECMData.Channel1AccumulatedWattSecondStaticPolarized + "\t" +
                    m_server.CurrentECMData.Channel2AccumulatedWattSecondStaticPolarized + "\t" +
                    m_server.CurrentECMData.Seconds);
            }

            /// <summary>
            /// Reader loop. Each pass reads whatever is buffered (if anything), then checks whether
            /// the peer closed, then waits up to 250 ms for the stop signal. So at most one read
            /// happens per pass, and several commands sent close together can arrive in a single
            /// read.
            /// </summary>
            private void ReadFromClient()
            {
                // Read is limited to ReceiveBufferSize, so the extra slot in this buffer is never
                // filled by a read.
                byte[] m_buffer = new byte[m_client.ReceiveBufferSize + 1];
                int nDataRead = 0;
                // Holds the Poll result used with Available below to detect that the peer closed.
                bool part2 = false;

                while (m_client_connected)
                {
                    if (m_stream.DataAvailable)
                    {
                        if (m_use_raw_data)
                        {
                            // Compacts the non-zero bytes into in_buffer and tracks their count in
                            // j; for example, bytes 's', 0, 'e', 't' become "set" with j = 3.
                            byte[] in_buffer = new byte[m_buffer.Length];
                            int j = 0;
                            try
                            {
                                m_buffer[2] = 0;
                                // The bytes at index nDataRead and above may still hold data from
                                // earlier reads, so only 0..nDataRead-1 are scanned.
                                nDataRead = m_stream.Read(m_buffer, 0, m_client.ReceiveBufferSize);
                                if (nDataRead > 0)
                                {
                                    for (int i = 0; i <= nDataRead - 1; i++)
                                    {
                                        SendDebug(i.ToString() + " : " + m_buffer[i].ToString(), DebugLevel.VeryVerbose);
                                        // Zero bytes are dropped wherever they occur, so a command
                                        // padded with NULs still matches its name.
                                        if (m_buffer[i] != 0)
                                        {
                                            in_buffer[j] = m_buffer[i];
                                            j++;
                                        }
                                    }

                                    // Logs all of in_buffer decoded as ASCII, including its unused
                                    // zero tail; this is for the VeryVerbose log only.
                                    SendDebug("Command: " + Encoding.ASCII.GetString(in_buffer), DebugLevel.VeryVerbose);
                                }
                            }
                            catch (Exception ex)
                            {
                                SendDebug("ReadFromClient: " + ex.Message, DebugLevel.ErrorsOnly);
                            }

                            // Only the first j bytes are decoded. If Read threw, or returned 0, j
                            // stays 0 and the empty string is ignored by ProcessReceivedMessage.
                            string in_message = m_encoding.GetString(in_buffer, 0,
                                j).Trim(new char[] { '\0' });

                            ProcessReceivedMessage(in_message);
                        }
                        else
                        {
                            try
                            {
                                // Read returns 0 once the peer has closed, which gives an empty
                                // message; ProcessReceivedMessage ignores it and the Poll check
                                // below ends the loop.
                                nDataRead = m_stream.Read(m_buffer, 0, m_client.ReceiveBufferSize);
                                string in_message = m_encoding.GetString(m_buffer, 0,
                                    nDataRead).Trim(new char[] { '\0' });
                                SendDebug("Received Data: " + in_message, DebugLevel.Verbose);

                                // The reply is written from this reader thread, through Send or
                                // SendRaw.
                                ProcessReceivedMessage(in_message);

                            }
                            catch (Exception ex)
                            {
                                SendDebug("ReadFromClient: " + ex.Message, DebugLevel.ErrorsOnly);
                            }
                        }
                    }

                    // Check for remote connection closed by client.
                    part2 = m_client.Client.Poll(1, System.Net.Sockets.SelectMode.SelectRead);
                    // Poll with SelectRead returns true either when data is readable or when the
                    // connection has closed; when it is true and Available is 0, nothing is left
                    // to read, so the peer has closed. If data arrived instead, the loop goes on
                    // to the 250 ms signal wait and then reads the data on the next pass.
                    if ((part2 & (m_client.Client.Available == 0)))
                    {
                        m_client_connected = false;
                    }
                    else
                    {
                        // Check if we are supposed to shutdown? Wait on signal with pause.
                        if (signal_reader.WaitOne(250, false) == true)
                            m_client_connected = false;
                    }
                }


                // The client is closed here by the reader itself, which is why CleanupConnections
                // only has to drop dead handlers from the list.
                SendDebug("ReadFromClient thread shutting down.", DebugLevel.Verbose);

                // Close connection.
                m_client.Close();
            }


            /// <summary>
            /// Public so that Ecm_TriggeredECMDataUpdated can drive it from outside the reader
            /// thread. Only the first two space-separated words are used, the command and an
            /// optional parameter; any further words are ignored.
            /// </summary>
            public void ProcessReceivedMessage(string in_message)
            {
                string message;
                string pararmeter = "";

                // Only spaces separate words, so "getP1 x\r\n" gives the command "getP1" and the
                // parameter "x" once CR and LF are stripped.
                string[] words = in_message.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);
                // Empty or all-space input returns without any reply.
                if (words.Length == 0)
                    return;
                // Line breaks are removed, not used as separators, so one read carrying
                // "getp1\r\ngetp2\r\n" becomes the single word "getp1getp2", which gets an
                // "Unknown Command" reply.
                message = words[0].Replace("\r", "");
                message = message.Replace("\n", "");
                message = message.Replace("\t", "");
                message = message.Replace(" ", "");

                if (words.Length > 1)
                {
                    pararmeter = words[1].Replace("\r", "");
                    pararmeter = pararmeter.Replace("\n", "");
                    pararmeter = pararmeter.Replace("\t", "");
                    pararmeter = pararmeter.Replace(" ", "");
                }

                // Check for a binary data pkt meaning enable real-time.
                if (message == m_encoding.GetString(m_att_byte))
                {
                    // This branch matches only when the first word is exactly that one Latin-1
                    // character, checked before lowercasing. Once m_use_raw_data is true, nothing
                    // in this class sets it back to false, so from then on Send omits CRLF and
                    // RealTime sends binary packets.
                    SendDebug("Got an ACK byte, Switching to raw mode.", DebugLevel.Verbose);
                    m_use_raw_data = true;
                    // The raw flag is already set, so this echo goes out as the bare 0xFC byte
                    // with no CRLF.
                    this.Send(m_encoding.GetString(m_att_byte));
                    return;
                }

                SendDebug("ProcessReceivedMessage: Processing incoming message.", DebugLevel.Verbose);
                // Matching is case-insensitive, so "GETALL" reaches getall. The cases from
                // getstatus through off answer whether or not the ECM is connected, while later
                // cases reply "ECM Disconnected" when it is not.
                switch (message.ToLower())
                {
                    // Reports the ECM link state; it works even when the ECM is disconnected.
                    case "getstatus":
                        if (m_server.IsConnected == true)
                            Send("ECM Connected");
                        else
                            Send("ECM Disconnected");
                        break;

                    // Fixed "OK" reply, usable as a liveness check of this TCP link alone.
                    case "getack":
                        this.Send("OK");
                        break;

                    // Reached only when the lowercased word is that character but the original
                    // word was not, as with its upper-case form; it then does the same as the ACK
                    // branch above.
                    case "\x00FC":
                        m_use_raw_data = true;
                        this.Send(m_encoding.GetString(m_att_byte));
                        break;
                    // Like "to", "plr" and "of", this only acknowledges with 0xFC and logs,
                    // without changing any state. A client still in text mode receives the byte
                    // followed by CRLF.
                    case "set":
                        this.Send(m_encoding.GetString(m_att_byte));
                        this.SendDebug("Raw: Set something", DebugLevel.Verbose);
                        break;
                    // Real time toggle
                    case "to":
                        this.Send(m_encoding.GetString(m_att_byte));
                        this.SendDebug("Raw: Real time Toggle Command", DebugLevel.Verbose);
                        break;
                    // Plr 
                    case "plr":
                        this.Send(m_encoding.GetString(m_att_byte));
                        this.SendDebug("Raw: Request for Polarized real time on", DebugLevel.Verbose);
                        break;

                    // Off To Raw off Real-time off
                    case "of":
                        this.SendDebug("Raw: Request for real-time off", DebugLevel.Verbose);
                        this.Send(m_encoding.GetString(m_att_byte));
                        break;

                    // Ignored without a reply.
                    case "tog":
                    // "tog" and "off" are swallowed silently, unlike the shorter "to" and "of",
                    // which are acknowledged.
                    case "off":
                        break;

                    // Pattern shared by the single-value getters: refresh CurrentECMData with the
                    // optional parameter, read one field, and reply with its ToString(), or reply
                    // "ECM Disconnected" when the ECM is not connected.
                    case "getp1":

                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Channel1Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getp2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Channel2Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getkwh1":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            // Double values are formatted with the current culture, so in some
                            // cultures the reply uses a comma as the decimal separator.
                            double dValue = m_server.CurrentECMData.Channel1AccumulatedKilowattHours;
                            Send(dValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getkwh2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            double dValue = m_server.CurrentECMData.Channel2AccumulatedKilowattHours;
                            Send(dValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getvolt":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            double dValue = m_server.CurrentECMData.Volts;
                            Send(dValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getamp1":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            double dValue = m_server.CurrentECMData.Channel1Amperage;
                            Send(dValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getamp2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            double dValue = m_server.CurrentECMData.Channel2Amperage;
                            Send(dValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws1":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel1AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel2AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws1static":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel1AccumulatedWattSecondStatic;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws2static":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel2AccumulatedWattSecondStatic;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // Seconds
                    case "getsec":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Seconds;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // The reply is twelve tab-separated fields: watts 1 and 2, kWh 1 and 2, volts,
                    // amps 1 and 2, watt-seconds 1 and 2, static watt-seconds 1 and 2, then
                    // seconds. There is no trailing tab.
                    case "getall":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            Send(m_server.CurrentECMData.Channel1Watts +
                                    "\t" + m_server.CurrentECMData.Channel2Watts + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedKilowattHours + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedKilowattHours + "\t" +
                                    m_server.CurrentECMData.Volts + "\t" +
                                    m_server.CurrentECMData.Channel1Amperage + "\t" +
                                    m_server.CurrentECMData.Channel2Amperage + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecond + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecond + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecondStatic + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecondStatic + "\t" +
                                    m_server.CurrentECMData.Seconds);
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws1p":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws2p":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws1pstatic":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel1AccumulatedWattSecondStaticPolarized;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getws2pstatic":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Channel2AccumulatedWattSecondStaticPolarized;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // getpol1 and getpol2 do not call GetCurrentData, so they report the polarity
                    // from whatever refresh last ran.
                    case "getpol1":
                        if (m_server.IsConnected == true)
                        {
                            int nValue = m_server.CurrentECMData.Channel1Polarity;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getpol2":
                        if (m_server.IsConnected == true)
                        {
                            int nValue = m_server.CurrentECMData.Channel2Polarity;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // Same as getall with the four polarized watt-second fields inserted before
                    // Seconds, for sixteen fields in all; this matches RealTime's text line.
                    case "getallp":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            Send(m_server.CurrentECMData.Channel1Watts +
                                "\t" + m_server.CurrentECMData.Channel2Watts + "\t" +
                                m_server.CurrentECMData.Channel1AccumulatedKilowattHours + "\t" +
                                m_server.CurrentECMData.Channel2AccumulatedKilowattHours + "\t" +
                                m_server.CurrentECMData.Volts + "\t" +
                                m_server.CurrentECMData.Channel1Amperage + "\t" +
                                m_server.CurrentECMData.Channel2Amperage + "\t" +
                                m_server.CurrentECMData.Channel1AccumulatedWattSecond + "\t" +
                                m_server.CurrentECMData.Channel2AccumulatedWattSecond + "\t" +
                                m_server.CurrentECMData.Channel1AccumulatedWattSecondStatic + "\t" +
                                m_server.CurrentECMData.Channel2AccumulatedWattSecondStatic + "\t" +
                                m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized + "\t" +
                                m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized + "\t" +
                                m_server.CurrentECMData.Channel1AccumulatedWattSecondStaticPolarized + "\t" +
                                m_server.CurrentECMData.Channel2AccumulatedWattSecondStaticPolarized + "\t" +
                                m_server.CurrentECMData.Seconds);
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // The five aux getters follow the same refresh-then-read pattern as the main
                    // channel getters.
                    case "getwsaux1":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux1AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;

                    case "getwsaux2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux2AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getwsaux3":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux3AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;

                    case "getwsaux4":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux4AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getwsaux5":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux5AccumulatedWattSecond;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // The DC voltage value is read into a long here, so it is sent as a whole
                    // number.
                    case "getaux5dc":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            long nValue = m_server.CurrentECMData.Aux5DCVoltage;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;



                    case "getpaux1":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Aux1Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getpaux2":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Aux2Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getpaux3":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Aux3Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getpaux4":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Aux4Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    case "getpaux5":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            int nValue = m_server.CurrentECMData.Aux5Watts;
                            Send(nValue.ToString());
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // Twenty-eight tab-separated fields: watts 1, 2 and aux 1 to 5, then the
                    // sixteen getallp fields from kWh 1 to seconds, then aux 1 to 5 watt-seconds,
                    // the aux 5 DC voltage and the device id.
                    case "getallext":
                        if (m_server.IsConnected == true)
                        {
                            m_server.GetCurrentData(pararmeter);
                            Send(m_server.CurrentECMData.Channel1Watts +
                                    "\t" + m_server.CurrentECMData.Channel2Watts + "\t" +
                                    m_server.CurrentECMData.Aux1Watts +
                                    "\t" + m_server.CurrentECMData.Aux2Watts + "\t" +
                                    m_server.CurrentECMData.Aux3Watts +
                                    "\t" + m_server.CurrentECMData.Aux4Watts + "\t" +
                                    m_server.CurrentECMData.Aux5Watts +

                                    "\t" + m_server.CurrentECMData.Channel1AccumulatedKilowattHours + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedKilowattHours + "\t" +
                                    m_server.CurrentECMData.Volts + "\t" +
                                    m_server.CurrentECMData.Channel1Amperage + "\t" +
                                    m_server.CurrentECMData.Channel2Amperage + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecond + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecond + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecondStatic + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecondStatic + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized + "\t" +
                                    m_server.CurrentECMData.Channel1AccumulatedWattSecondStaticPolarized + "\t" +
                                    m_server.CurrentECMData.Channel2AccumulatedWattSecondStaticPolarized + "\t" +
                                    m_server.CurrentECMData.Seconds +
                                    "\t" + m_server.CurrentECMData.Aux1AccumulatedWattSecond +
                                    "\t" + m_server.CurrentECMData.Aux2AccumulatedWattSecond +
                                    "\t" + m_server.CurrentECMData.Aux3AccumulatedWattSecond +
                                    "\t" + m_server.CurrentECMData.Aux4AccumulatedWattSecond +
                                    "\t" + m_server.CurrentECMData.Aux5AccumulatedWattSecond +
                                    "\t" + m_server.CurrentECMData.Aux5DCVoltage +
                                    "\t" + m_server.CurrentECMData.DeviceID

                                );
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                    // The text reply is written before GetSettings runs, so the client gets that
                    // reply whatever GetSettings then does.
                    case "getsettings":
                        if (m_server.IsConnected == true)
                        {
                            this.Send("getSETTING Not Implemented.");
                            m_server.GetSettings();
                        }
                        else
                            Send("ECM Disconnected");
                        break;

                    // This replies first and then calls TogglePolarity(1); setpol2 below only
                    // replies.
                    case "setpol1":
                        if (m_server.IsConnected == true)
                        {
                            this.Send("setPOL1 Not Implemented.");
                            m_server.TogglePolarity(1);
                        }
                        else
                            Send("ECM Disconnected");
                        break;

                    case "setpol2":
                        if (m_server.IsConnected == true)
                            this.Send("setPOL2 Not Implemented.");
                        else
                            Send("ECM Disconnected");
                        break;

                    // settrigon and settrigoff only send a fixed text reply and make no ECMServer
                    // call.
                    case "settrigon":
                        if (m_server.IsConnected == true)
                            this.Send("setTrigON: Not Supported.");
                        else
                            Send("ECM Disconnected");
                        break;
                    case "settrigoff":
                        if (m_server.IsConnected == true)
                            this.Send("setrigOFF: Not Supported.");
                        else
                            Send("ECM Disconnected");
                        break;
                    // When the ECM is connected, this calls SetReset and sends no reply at all.
                    case "setreset":
                        if (m_server.IsConnected == true)
                            m_server.SetReset();
                        else
                            Send("ECM Disconnected");
                        break;

                    // When the ECM is disconnected, even an unrecognised word gets "ECM
                    // Disconnected" rather than "Unknown Command".
                    default:
                        if (m_server.IsConnected)
                        {
                            switch (message.ToLower())
                            {
                                // spk refreshes the data and sends a binary packet whether or not
                                // raw mode is on; SendRaw writes directly, so no CRLF follows it.
                                case "spk":
                                    m_server.GetCurrentData(pararmeter);
                                    SendDebug("Raw: Sending polarized packet", DebugLevel.Verbose);
                                    this.SendRaw();
                                    break;
                                default:
                                    // String command was not understood, so return an error.
                                    SendDebug(message + " was not understood.", DebugLevel.ErrorsOnly);
                                    // Echoes the stripped word with its original case.
                                    Send("Unknown Command: " + message);
                                    break;
                            }
                        }
                        else
                            Send("ECM Disconnected");
                        break;
                }
            }

            /// <summary>
            /// Called from the reader thread for replies, and from the timer thread when RealTime
            /// takes the text path.
            /// </summary>
            public void Send(string message)
            {
                // Logged before the CRLF is added, so the brackets show the message without its
                // terminator.
                SendDebug("Send to " + this.PublicIPAddress + ": [" + message + "]", DebugLevel.Verbose);

                try
                {
                    if (m_stream != null)
                    {
                        if (m_stream.CanWrite)
                        {
                            // Text mode ends each reply with CRLF; raw mode sends the bytes
                            // exactly as given.
                            if (m_use_raw_data != true)
                                message = message + "\r\n";

                            // Latin-1 maps characters up to U+00FF to single bytes and replaces
                            // any higher character with '?'.
                            byte[] myWriteBuffer = m_encoding.GetBytes(message);
                            try
                            {
                                // A client that has not read for the 1 s write timeout makes this
                                // throw; the error is only logged, and the connection stays until
                                // the reader sees it close.
                                m_stream.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                            }
                            catch (Exception ex)
                            {
                                SendDebug("Stream.write: " + ex.Message, DebugLevel.ErrorsOnly);
                            }
                        }
                        else
                            SendDebug("Send: CanWrite is false.", DebugLevel.ErrorsOnly);
                    }
                    else
                        SendDebug("Send: Stream is NULL.", DebugLevel.ErrorsOnly);
                }
                catch (ArgumentNullException ex)
                {
                    SendDebug("ArgumentNullException: " + ex.Message, DebugLevel.ErrorsOnly);
                }
                catch (SocketException ex)
                {
                    SendDebug("SocketException: " + ex.Message, DebugLevel.ErrorsOnly);

                }
            }

            /// <summary>
            /// Builds a binary frame and sends it: bytes 0 to 41 carry the fields, byte 42 is their
            /// checksum, and a 0xFC end byte follows, so 44 bytes go on the wire. Multi-byte fields
            /// are little-endian except the voltage, which is stored high byte first.
            /// </summary>
            private void SendRaw()
            {
                byte[] packetArray = new byte[44];
                byte[] eom_byte = { 0xFC };

                int sum = 0;
                UInt64 tc_valueu64 = 0;

                // Sends nothing until the server has data, so a client in raw mode receives no
                // frame before the first reading.
                if (m_server.CurrentECMData.ContainsData == false)
                {
                    SendDebug("SendRaw: Skipping attempt to send empty data packet.", DebugLevel.Verbose);
                    return;
                }

                // Two header bytes and a status byte open the frame; the same pair appears
                // reversed as the trailer at bytes 40 and 41.
                packetArray[0] = 0xFE;   // Header
                packetArray[1] = 0xFF;   // Header
                packetArray[2] = 0x03;   // Status byte

                // The voltage is stored in tenths with the high byte first; 120.5 V gives 1205 =
                // 0x04B5, so byte 3 is 0x04 and byte 4 is 0xB5. A negative product makes
                // Convert.ToUInt64 throw OverflowException, and that happens outside the try
                // blocks below.
                tc_valueu64 = Convert.ToUInt64(m_server.CurrentECMData.Volts * 10);
                packetArray[3] = (byte)((tc_valueu64 & 0xFF00) >> 8);
                packetArray[4] = (byte)(tc_valueu64 & 0x00FF);

                // Keeps the five low bytes, low byte first; the value 0x0102030405 is sent as 05
                // 04 03 02 01, and any bits from 2^40 upward are dropped. Bytes 10 to 24 repeat
                // this layout for channel 2 and for both polarized counters.
                packetArray[5] = (byte)(m_server.CurrentECMData.Channel1AccumulatedWattSecond & 0x00000000000000FF);
                packetArray[6] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecond & 0x000000000000FF00) >> 8);
                packetArray[7] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecond & 0x0000000000FF0000) >> 16);
                packetArray[8] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecond & 0x00000000FF000000) >> 24);
                packetArray[9] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecond & 0x000000FF00000000) >> 32);

                packetArray[10] = (byte)(m_server.CurrentECMData.Channel2AccumulatedWattSecond & 0x00000000000000FF);
                packetArray[11] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecond & 0x000000000000FF00) >> 8);
                packetArray[12] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecond & 0x0000000000FF0000) >> 16);
                packetArray[13] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecond & 0x00000000FF000000) >> 24);
                packetArray[14] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecond & 0x000000FF00000000) >> 32);

                packetArray[15] = (byte)(m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized & 0x00000000000000FF);
                packetArray[16] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized & 0x000000000000FF00) >> 8);
                packetArray[17] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized & 0x0000000000FF0000) >> 16);
                packetArray[18] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized & 0x00000000FF000000) >> 24);
                packetArray[19] = (byte)((m_server.CurrentECMData.Channel1AccumulatedWattSecondPolarized & 0x000000FF00000000) >> 32);

                packetArray[20] = (byte)(m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized & 0x00000000000000FF);
                packetArray[21] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized & 0x000000000000FF00) >> 8);
                packetArray[22] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized & 0x0000000000FF0000) >> 16);
                packetArray[23] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized & 0x00000000FF000000) >> 24);
                packetArray[24] = (byte)((m_server.CurrentECMData.Channel2AccumulatedWattSecondPolarized & 0x000000FF00000000) >> 32);

                // Bytes 25 to 29 are sent as zero.
                packetArray[25] = 0;             // WS MSB
                packetArray[26] = 0;             // NV MSB
                packetArray[27] = 0;             // Polarity MSB
                packetArray[28] = 0;             // Multiplier MSB
                packetArray[29] = 0;             // Serial MSB

                packetArray[30] = 0;
                // Sets bit 7 of byte 30; byte 31 is never assigned and stays zero from array
                // creation.
                packetArray[30] |= 0x80;        // EC-M

                // 31, Bypass kWh, no bypass
                packetArray[32] = 0x00;

                // I
                tc_valueu64 = Convert.ToUInt64(m_server.CurrentECMData.Channel1Amperage * 100);
                // Amps are stored in hundredths, low byte first; 12.34 A gives 1234 = 0x04D2, so
                // byte 33 is 0xD2 and byte 34 is 0x04. Only 16 bits are kept, so products of 65536
                // or more wrap.
                packetArray[33] = (byte)(tc_valueu64 & 0x000000FF);
                packetArray[34] = (byte)((tc_valueu64 & 0x0000FF00) >> 8);

                tc_valueu64 = Convert.ToUInt64(m_server.CurrentECMData.Channel2Amperage * 100);
                packetArray[35] = (byte)(tc_valueu64 & 0x000000FF);
                packetArray[36] = (byte)((tc_valueu64 & 0x0000FF00) >> 8);

                // TC, assuming little endian
                tc_valueu64 = Convert.ToUInt64(m_server.CurrentECMData.Seconds);
                // Only three bytes are kept; 70000 s = 0x011170 is sent as 0x70, 0x11, 0x01, and
                // counts of 2^24 or more lose their high bits.
                packetArray[37] = (byte)(tc_valueu64 & 0x00000000000000FF);
                packetArray[38] = (byte)((tc_valueu64 & 0x000000000000FF00) >> 8);
                packetArray[39] = (byte)((tc_valueu64 & 0x0000000000FF0000) >> 16);

                packetArray[40] = 0xFF;
                packetArray[41] = 0xFE;

                sum = 0;

                // The sum covers bytes 0 to 41, including the header and the trailer.
                for (int i = 0; i <= 41; i++)
                {
                    sum += packetArray[i];
                }

                // Only the low byte of the sum is kept; a sum of 1300 gives 1300 & 0xFF = 20.
                packetArray[42] = (byte)(sum & 0xFF);

                SendDebug("Packet checksum = " + packetArray[42].ToString(), DebugLevel.VeryVerbose);



                try
                {

                    if (m_stream != null && m_stream.CanWrite)
                    {
                        try
                        {
                            SendDebug("Writing raw packet to : " + this.PublicIPAddress, DebugLevel.VeryVerbose);
                            // Writes bytes 0 to 42 of the frame and then the separate 0xFC end
                            // byte; index 43 of packetArray is never filled or sent.
                            m_stream.Write(packetArray, 0, 42 + 1);
                            m_stream.Write(eom_byte, 0, 1);
                        }
                        catch (Exception ex)
                        {
                            SendDebug("Stream.write: " + ex.Message, DebugLevel.ErrorsOnly);
                        }
                    }
                }
                catch (ArgumentNullException ex)
                {
                    SendDebug("ArgumentNullException: " + ex.Message, DebugLevel.ErrorsOnly);
                }
                catch (SocketException ex)
                {
                    SendDebug("SocketException: " + ex.Message, DebugLevel.ErrorsOnly);

                }



            }
            /// <summary>
            /// A message goes out when this handler's level is at or above the message's level, so
            /// a handler set to Verbose also emits ErrorsOnly messages if that level sorts lower in
            /// DebugLevel.
            /// </summary>
            private void SendDebug(String message, DebugLevel level)
            {
                if (m_debug_level >= level)
                {
                    if (DebugMessage != null)
                        DebugMessage(this, message);
                }
            }
        }
    }
}
