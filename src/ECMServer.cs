/*
 * Main window of the program, tying one of two reading sources to a data grid, a debug list, a
 * database and two per-minute accumulators. ConnectionMethod picks the source: 0 is the serial
 * interface and 1 is the network interface. Most commands branch on that value, and other values
 * do nothing or disconnect both. The sources raise events that may come from other threads. Each
 * handler stores the latest reading and, depending on UpdateOnTriggersOnly and ShowRealtime, hands
 * it to AddECMData. AddECMData marshals to the UI thread, appends to the bound list, writes to the
 * database, updates the accumulators and trims old rows. Load runs its work once: it reads
 * settings before connecting or listening, binds the grid before SetupGridColumns indexes its
 * columns, and creates m_db and the accumulators that AddECMData depends on.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ECMServer
{
    public partial class ECMServer : System.Windows.Forms.Form
    {
        #region Variable Declarations

        /// <summary>
        /// These indices are the DataGridView column positions set in SetupGridColumns and the
        /// DisplayColumns bit numbers that the View menu sets.
        /// </summary>
        private const int H_ID = 1;
        /// <summary>
        /// Each constant is both a grid column index and a bit number in DisplayColumns, so H_TS =
        /// 2 pairs column 2 with mask 1 &lt;&lt; 2 = 4. Column 0 has no constant, and
        /// SetupGridColumns always hides it. SetupGridColumns indexes columns 0 to 31, so the
        /// columns generated from ECMData must number at least 32 and come in this order.
        /// </summary>
        private const int H_TS = 2;
        private const int H_WT1 = 3;
        private const int H_WT2 = 4;
        private const int H_AW1 = 5;
        private const int H_AW2 = 6;
        private const int H_AW3 = 7;
        private const int H_AW4 = 8;
        private const int H_AW5 = 9;
        private const int H_KW1 = 10;
        private const int H_KW2 = 11;
        private const int H_VTS = 12;
        private const int H_AM1 = 13;
        private const int H_AM2 = 14;
        private const int H_WS1 = 15;
        private const int H_WS2 = 16;
        private const int H_TW1 = 17;
        private const int H_TW2 = 18;
        /// <summary>
        /// H_SEC has no View menu item, so the Seconds column's visibility comes only from the
        /// saved DisplayColumns value.
        /// </summary>
        private const int H_SEC = 19;
        private const int H_PW1 = 20;
        private const int H_PW2 = 21;
        private const int H_PT1 = 22;
        private const int H_PT2 = 23;
        private const int H_AS1 = 24;
        private const int H_AS2 = 25;
        private const int H_AS3 = 26;
        private const int H_AS4 = 27;
        private const int H_AS5 = 28;
        private const int H_AV5 = 29;
        private const int H_PO1 = 30;
        private const int H_PO2 = 31;

        /// <summary>
        /// Serial reading source. The constructor wires its data, triggered-data, realtime, debug
        /// and connection events.
        /// </summary>
        internal ECMSerialInterface m_ecm_ser;
        /// <summary>
        /// Network reading source. It is given the form itself, and its events go to the TcpECM and
        /// TcpEcm handlers.
        /// </summary>
        internal ECMNetworkInterface m_ecm_net;
        /// <summary>
        /// Listener that clients connect to. Its listening and connection events drive the TCP
        /// status label and the options dialog's status label.
        /// </summary>
        internal ECMClientInterface m_tcp_server;
        /// <summary>
        /// Remains null until Load creates it, and EnableDatabase may replace it later. AddECMData
        /// writes through it only when WriteToDB is set, but UpdateAccumalators saves through it
        /// whenever the accumulator feature is on.
        /// </summary>
        internal ECMDatabase m_db;
        /// <summary>
        /// Created in Load for the minute time frame and swapped by reference when saved values are
        /// loaded. UpdateAccumalators initialises each accumulator on the first reading and updates
        /// it on later ones.
        /// </summary>
        internal Accumalator CH1Minutes;
        internal Accumalator CH2Minutes;

        /// <summary>
        /// Holds the most recent reading from whichever source delivered it. Every data handler
        /// overwrites it, whether or not the reading is displayed, and GetCurrentData can replace
        /// it with a network fetch.
        /// </summary>
        internal ECMData m_currentdata = new ECMData();
        internal SettingData m_settingdata = new SettingData();

        /// <summary>
        /// Each menu click builds a new dialog and overwrites its field, so only the newest
        /// instance stays referenced. m_option_settings_dialog is null until Options is first
        /// opened.
        /// </summary>
        AboutECMServer m_about_dialog;
        ECMCommunicationForm m_comm_settings_dialog;
        ECMOptionForm m_option_settings_dialog;
        ECMUtilityForm m_ecm_ser_settings;

        /// <summary>
        /// Bound to DataGridView1 in Load. AddECMData caps it at DataRows entries by dropping the
        /// oldest, and Clear Data Log empties it without touching the database.
        /// </summary>
        private BindingList<ECMData> m_data = new BindingList<ECMData>();
        /// <summary>
        /// Bound to ListBox1 in Load. UpdateListBox keeps at most 500 entries.
        /// </summary>
        private BindingList<string> m_debug_log = new BindingList<string>();

        private double m_cfg_electric_cost;
        /// <summary>
        /// Bit n set means grid column n is shown. For example, 12 (binary 1100) shows columns 2
        /// and 3 and hides all the others.
        /// </summary>
        private ulong m_cfg_display_columns;
        /// <summary>
        /// 0 selects serial and 1 selects network. Connect and Disconnect ignore any other value,
        /// and ReConnectECM disconnects both sources for it.
        /// </summary>
        private int m_cfg_connection_method;
        /// <summary>
        /// Maximum number of rows kept in m_data. A value of 0 makes AddECMData remove each row
        /// right after it is added, which happens after the database write.
        /// </summary>
        private int m_cfg_data_rows;

        /// <summary>
        /// LoadSettings copies these thresholds into both interfaces. Changing the properties
        /// afterwards changes only the form's copies and the values SaveSettings persists.
        /// </summary>
        private int m_cfg_seconds_threshold;
        private int m_cfg_channel1_threshold;
        private int m_cfg_channel2_threshold;

        /// <summary>
        /// These start false and LoadSettings overwrites them from the saved settings before Load
        /// reads any of them.
        /// </summary>
        private bool m_cfg_connect_on_load = false;
        private bool m_cfg_start_tcp_server_on_load = false;
        private bool m_cfg_enable_realtime = false;
        private bool m_cfg_show_realtime = false;
        private bool m_cfg_update_on_triggers = false;
        private bool m_cfg_show_debug_log = false;
        private bool m_cfg_start_minimized = false;
        private bool m_cfg_enable_database = false;
        private bool m_cfg_enable_accumulator_feature = false;

        /// <summary>
        /// Set before the explicit Exit paths call ExitApp and Close, so ECMServer_FormClosed does
        /// not run ExitApp a second time.
        /// </summary>
        private bool m_is_closing = false;
        private bool m_loaded = false; // Load has run once.
        /// <summary>
        /// Written only by UpdateFormButtons, so IsConnected reflects the last button refresh
        /// rather than a live query.
        /// </summary>
        private bool m_is_connected = false;
        /// <summary>
        /// The Windows message id a window receives when the user session is about to end. WndProc
        /// compares incoming messages with it.
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// Static, so it is shared by every form instance. Only the serial data handlers set it. As
        /// an AutoResetEvent it releases one waiting thread per Set and then resets, and a Set with
        /// no waiter leaves it signaled until the next wait.
        /// </summary>
        private static EventWaitHandle wait_for_ecm_ser_data = new AutoResetEvent(false);

        #endregion

        #region Delegate Functions

        /// <summary>
        /// These delegates let each Update method queue a call to itself through BeginInvoke, so
        /// each one's signature matches the method it wraps.
        /// </summary>
        public delegate void UpdateRealtimeToolStripStatusLabelCallback(string message);
        private delegate void UpdateFormButtonsCallback();
        private delegate void UpdateECMConnectionStatusToolStripStatusLabelCallback(string message);
        public delegate void UpdateTCPListeningStatusToolStripStatusLabelCallback(string message);
        public delegate void UpdateOptionsFormTcpStatusLabelLabelCallback(string message);
        public delegate void UpdateListBoxCallback(string message);
        public delegate void AddECMDataCallback(ECMData data);

        #endregion

        # region Constructor
        /// <summary>
        /// The three communication objects are built and subscribed before InitializeComponent
        /// creates any control. The handlers reach controls only through the Update methods, which
        /// test ListBox1 and catch every exception.
        /// </summary>
        public ECMServer()
        {
            m_ecm_ser = new ECMSerialInterface();
            // The serial interface raises five events: plain and triggered readings, realtime
            // status, debug text and connection status. Each is routed to its own handler below.
            m_ecm_ser.RealtimeStatusChanged += new ECMSerialInterface.RealtimeStatusChangedEventHandler(Ecm_RealtimeStatusChanged);
            m_ecm_ser.ECMDataUpdated += new ECMSerialInterface.ECMDataUpdatedEventHandler(ECM_ECMDataUpdated);
            m_ecm_ser.TriggeredECMDataUpdated += new ECMSerialInterface.TriggeredECMDataUpdatedEventHandler(ECM_TriggeredECMDataUpdated);
            m_ecm_ser.DebugMessage += new ECMSerialInterface.DebugMessageEventHandler(ECM_DebugMessage);
            m_ecm_ser.ConnectionStatusChanged += new ECMSerialInterface.ConnectionStatusChangedEventHandler(Ecm_ConnectionStatusChanged);

            // The network interface gets the same five kinds of event, routed to separate TcpECM
            // and TcpEcm handlers with the same roles.
            m_ecm_net = new ECMNetworkInterface(this);
            m_ecm_net.RealtimeStatusChanged += new ECMNetworkInterface.RealtimeStatusChangedEventHandler(TcpEcm_RealtimeStatusChanged);
            m_ecm_net.ECMDataUpdated += new ECMNetworkInterface.ECMDataUpdatedEventHandler(TcpECM_ECMDataUpdated);
            m_ecm_net.TriggeredECMDataUpdated += new ECMNetworkInterface.TriggeredECMDataUpdatedEventHandler(TcpECM_TriggeredECMDataUpdated);
            m_ecm_net.DebugMessage += new ECMNetworkInterface.DebugMessageEventHandler(TcpECM_DebugMessage);
            m_ecm_net.ConnectionStatusChanged += new ECMNetworkInterface.ConnectionStatusChangedEventHandler(TcpEcm_ConnectionStatusChanged);

            // The client listener reports debug text plus listening and connection changes. Both
            // status events lead to UpdateTCPStatus.
            m_tcp_server = new ECMClientInterface(this);
            m_tcp_server.DebugMessage += new ECMClientInterface.DebugMessageEventHandler(Tcp_DebugMessage);
            m_tcp_server.ConectionStatusChanged += new ECMClientInterface.ConectionStatusChangedEventHandler(Tcp_ConectionStatusChanged);
            m_tcp_server.ListeningStatusChanged += new ECMClientInterface.ListeningStatusChangedEventHandler(Tcp_ListeningStatusChanged);

            // Controls are created last. Every control field is null before this line.
            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public bool ConnectOnLoad
        {
            get
            {
                return m_cfg_connect_on_load;
            }
            set
            {
                m_cfg_connect_on_load = value;
            }
        }

        public bool EnableRealtimeOnConnect
        {
            get
            {
                return m_cfg_enable_realtime;
            }
            set
            {
                m_cfg_enable_realtime = value;
            }
        }

        public bool ListenOnLoad
        {
            get
            {
                return m_cfg_start_tcp_server_on_load;
            }
            set
            {
                m_cfg_start_tcp_server_on_load = value;
            }
        }

        public bool MinimizeOnLoad
        {
            get
            {
                return m_cfg_start_minimized;
            }
            set
            {
                m_cfg_start_minimized  = value;
            }
        }

        /// <summary>
        /// Besides showing or hiding the debug controls, this flag gates every debug handler. While
        /// it is false, messages are dropped rather than queued. LoadSettings always sets it false.
        /// </summary>
        public bool ShowDebug
        {
            get
            {
                return m_cfg_show_debug_log;
            }
            set
            {
                m_cfg_show_debug_log = value;
                this.ListBox1.Visible = value;
                this.DebugLabel.Visible = value;
                this.DebugLevelComboBox.Visible = value;
                this.ClearDebugLogButton.Visible = value;
                // Collapsing Panel2 gives the whole split area to the data grid while the debug
                // controls are hidden.
                this.SplitContainer1.Panel2Collapsed = !value;
            }
        }

        /// <summary>
        /// Besides showing or hiding the grid, this flag gates AddECMData in all four data
        /// handlers. While it is false, readings skip the grid, the database write and the
        /// accumulators, but m_currentdata still updates.
        /// </summary>
        public bool ShowRealtime
        {
            get
            {
                return m_cfg_show_realtime;
            }
            set
            {
                m_cfg_show_realtime = value;
                this.DataGridView1.Visible = value;
                this.ClearDataLogButton.Visible = value;
            }
        }

        /// <summary>
        /// Picks which event of each source adds rows. When false, only the plain data events add
        /// rows; when true, only the triggered events do.
        /// </summary>
        public bool UpdateOnTriggersOnly
        {
            get
            {
                return m_cfg_update_on_triggers;
            }
            set
            {
                m_cfg_update_on_triggers  = value;
            }
        }

        public bool WriteToDB
        {
            get
            {
                // Only the flag is stored here. EnableDatabase and DisableDatabase pair it with
                // creating or disconnecting m_db.
                return m_cfg_enable_database;
            }
            set
            {
                m_cfg_enable_database = value;
            }
        }

        /// <summary>
        /// Gates both loading the saved accumulators in Load and every update and save in
        /// UpdateAccumalators.
        /// </summary>
        public bool AccumulatorFeature
        {
            get
            {
                return m_cfg_enable_accumulator_feature;
            }
            set
            {
                m_cfg_enable_accumulator_feature = value;
            }
        }

        /// <summary>
        /// Setting this does not switch the connection. ReConnectECM is what disconnects the other
        /// source and connects the chosen one.
        /// </summary>
        public int ConnectionMethod
        {
            get
            {
                return m_cfg_connection_method;
            }
            set
            {
                m_cfg_connection_method  = value;
            }
        }

        public int DataRows
        {
            get
            {
                return m_cfg_data_rows;
            }
            set
            {
                m_cfg_data_rows = value;
            }
        }

        public ECMData CurrentECMData
        {
            get
            {
                // Returns the stored reference from the last data event or GetCurrentData. It can
                // come from either source.
                return m_currentdata;
            }
        }

        public int SecondsThreshold
        {
            get
            {
                return m_cfg_seconds_threshold;
            }
            set
            {
                m_cfg_seconds_threshold = value;
            }
        }

        public int Channel1Threshold
        {
            get
            {
                return m_cfg_channel1_threshold;
            }
            set
            {
                m_cfg_channel1_threshold = value;
            }
        }

        public int Channel2Threshold
        {
            get
            {
                return m_cfg_channel2_threshold;
            }
            set
            {
                m_cfg_channel2_threshold = value;
            }
        }

        /// <summary>
        /// Changing this alone does not touch the grid or the menu. SetupGridColumns and
        /// SetupViewMenuItems read it, and SetDisplayBit persists it.
        /// </summary>
        public ulong DisplayColumns
        {
            get
            {
                return m_cfg_display_columns;
            }
            set
            {
                m_cfg_display_columns  = value;
            }
        }

        public double ElectricCost
        {
            get
            {
                return m_cfg_electric_cost;
            }
            set
            {
                m_cfg_electric_cost = value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_is_connected;
            }
        }

        /// <summary>
        /// Both polarity properties read the serial interface regardless of ConnectionMethod.
        /// </summary>
        internal bool Ch1Polarity
        {
            get
            {
               return m_ecm_ser.Channel1Polarity;
            }
        }
        internal bool Ch2Polarity
        {
            get
            {
                return m_ecm_ser.Channel2Polarity;
            }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Each dialog is shown modeless with this form as Owner, so it stays above the main window
        /// and closes with it.
        /// </summary>
        private void CommtoolStripMenuItem_Click(Object sender, EventArgs e)
        {
            m_comm_settings_dialog = new ECMCommunicationForm();
            m_comm_settings_dialog.Owner = this;
            m_comm_settings_dialog.Show();
        }

        /// <summary>
        /// The reference is kept so UpdateOptionsFormTcpStatusLabelLabel can write TCP status into
        /// this dialog. A second click redirects those updates to the newest dialog.
        /// </summary>
        private void OptiontoolStripMenuItem_Click(Object sender, EventArgs e)
        {
            m_option_settings_dialog = new ECMOptionForm();
            m_option_settings_dialog.Owner = this;
            m_option_settings_dialog.Show();
        }

        private void ConfigtoolStripMenuItem_Click(Object sender, EventArgs e)
        {
            m_ecm_ser_settings = new ECMUtilityForm();
            m_ecm_ser_settings.Owner = this;
            m_ecm_ser_settings.Show();
        }

        /// <summary>
        /// Connect starts its work on a new thread and returns at once. The buttons change later,
        /// when the source raises its connection event.
        /// </summary>
        private void ConnectToolStripButton_Click(Object sender, EventArgs e)
        {
            this.Connect();
        }

        private void DisconnectToolStripButton_Click(Object sender, EventArgs e)
        {
            this.Disconnect();
        }

        /// <summary>
        /// Only the display flag changes, and the device's realtime state is untouched. Readings
        /// arriving while it is off are not added to the grid, the database or the accumulators.
        /// </summary>
        private void DisableRealtimeToolStripButton_Click(Object sender, EventArgs e)
        {
            this.ShowRealtime = false;
            this.EnableRealtimeToolStripButton.Enabled = true;
            this.DisableRealtimeToolStripButton.Enabled = false;
        }

        private void EnableRealtimeToolStripButton_Click(Object sender, EventArgs e)
        {
            this.ShowRealtime = true;
            this.EnableRealtimeToolStripButton.Enabled = false;
            this.DisableRealtimeToolStripButton.Enabled = true;
        }

        /// <summary>
        /// The device type is set on the serial interface even in network mode. In serial mode
        /// UpdateFormButtons later re-derives these two buttons from the same flag.
        /// </summary>
        private void ECM1240ToolStripButton_Click(Object sender,EventArgs e)
        {
            UpdateListBox("Switching device type to ECM-1240.");
            this.m_ecm_ser.ECM1220 = false;
            this.ECM1240ToolStripButton.Enabled = false;
            this.ECM1220ToolStripButton.Enabled = true;
        }

        private void ECM1220ToolStripButton_Click(Object sender, EventArgs e)
        {
            UpdateListBox("Switching device type to ECM-1220.");
            this.m_ecm_ser.ECM1220 = true;
            this.ECM1240ToolStripButton.Enabled = true;
            this.ECM1220ToolStripButton.Enabled = false;
        }

        /// <summary>
        /// Clearing the bound list empties ListBox1 through its data binding.
        /// </summary>
        private void ClearDebugLogButton_Click(Object sender, EventArgs e)
        {
            this.m_debug_log.Clear();
        }

        private void ClearDataLogButton_Click(Object sender, EventArgs e)
        {
            this.m_data.Clear();
        }

        /// <summary>
        /// m_is_closing is set before Close, so the FormClosed handler sees the flag and skips its
        /// own ExitApp call.
        /// </summary>
        private void ExitToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            this.m_is_closing = true;
            ExitApp();
            Close();
        }

        private void DebugLevelToolStripComboBox_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // The combo box holds spaced names made by ProperSpace. SelectedItem is null when
            // nothing is selected, and UpdateDebugLevel treats that as no debugging.
            UpdateDebugLevel((string)this.DebugLevelComboBox.SelectedItem);
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Parses the text into DebugLevel and applies the same level to the serial, network and
        /// client objects; m_db's level is not set here. Spaces are removed first to undo
        /// ProperSpace, so an entry shown as "Ab Cd" parses as "AbCd".
        /// </summary>
        private void UpdateDebugLevel(string level)
        {
            Type type = typeof(DebugLevel);

            if (level != null)
            {
                level = level.Replace(" ", "");
                // Enum.Parse is case-sensitive here and throws ArgumentException for text that
                // matches no member. A numeric string such as "0" parses to that underlying value.
                DebugLevel l = (DebugLevel)Enum.Parse(type, level);
                m_ecm_ser.DebugLevel = l;
                m_ecm_net.DebugLevel = l;
                m_tcp_server.DebugLevel = l;
            }
            else
            {
                // A null level turns debugging off on all three objects, not just the active
                // source.
                m_ecm_ser.DebugLevel = DebugLevel.None;
                m_ecm_net.DebugLevel = DebugLevel.None;
                m_tcp_server.DebugLevel = DebugLevel.None;
            }
        }

        /// <summary>
        /// ListBox1 stands in for the whole form, since all its controls share one UI thread.
        /// BeginInvoke queues the call and returns, so worker threads never block on the UI. The
        /// empty catch discards errors, such as BeginInvoke being called before the window handle
        /// exists.
        /// </summary>
        private void UpdateRealtimeToolStripStatusLabel(string  message)
        {
            try
            {
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateRealtimeToolStripStatusLabelCallback d = new UpdateRealtimeToolStripStatusLabelCallback(UpdateRealtimeToolStripStatusLabel);
                    this.BeginInvoke(d, new object[] { message });
                }
                else
                {
                    RealtimeToolStripStatusLabel.Text = message;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebuilds the button states and m_is_connected for the active method only, so any other
        /// ConnectionMethod leaves everything unchanged. In serial mode the realtime buttons are
        /// left alone. In network mode they follow ShowRealtime while connected and are both
        /// disabled while disconnected.
        /// </summary>
        private void UpdateFormButtons()
        {
            try
            {
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateFormButtonsCallback d = new UpdateFormButtonsCallback(UpdateFormButtons);
                    this.BeginInvoke(d);
                }
                else
                {
                    if (this.ConnectionMethod == 0)
                    {
                        if (m_ecm_ser.IsConnected)
                        {
                            m_is_connected = true;
                            this.ConnectToolStripButton.Enabled = false;
                            this.DisconnectToolStripButton.Enabled = true;
                            // Only the button for the other device type stays enabled. An ECM-1220
                            // setting therefore enables the ECM-1240 button and disables its own.
                            if (m_ecm_ser.ECM1220)
                            {
                                this.ECM1240ToolStripButton.Enabled = true;
                                this.ECM1220ToolStripButton.Enabled = false;
                            }
                            else
                            {
                                this.ECM1240ToolStripButton.Enabled = false;
                                this.ECM1220ToolStripButton.Enabled = true;
                            }

                        }
                        else
                        {
                            m_is_connected = false;
                            this.ConnectToolStripButton.Enabled = true;
                            this.DisconnectToolStripButton.Enabled = false;
                        }
                    }
                    else if (this.ConnectionMethod == 1)
                    {
                        if (m_ecm_net.IsConnected)
                        {
                            m_is_connected = true;
                            this.ConnectToolStripButton.Enabled = false;
                            this.DisconnectToolStripButton.Enabled = true;
                            if (ShowRealtime)
                            {
                                this.EnableRealtimeToolStripButton.Enabled = false;
                                this.DisableRealtimeToolStripButton.Enabled = true;
                            }
                            else
                            {
                                this.EnableRealtimeToolStripButton.Enabled = true;
                                this.DisableRealtimeToolStripButton.Enabled = false;
                            }
                        }
                        else
                        {
                            m_is_connected = false;
                            this.ConnectToolStripButton.Enabled = true;
                            this.DisconnectToolStripButton.Enabled = false;
                            this.EnableRealtimeToolStripButton.Enabled = false;
                            this.DisableRealtimeToolStripButton.Enabled = false;
                        }
                    }
                }
            }
            catch
            {

            }
           
        }

        /// <summary>
        /// Same marshalling pattern as the realtime label. The text itself comes from the
        /// connection handlers and from Connect and Disconnect.
        /// </summary>
        private void UpdateECMConnectionStatusToolStripStatusLabel(string message)
        {
            try
            {
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateECMConnectionStatusToolStripStatusLabelCallback d = new UpdateECMConnectionStatusToolStripStatusLabelCallback(UpdateECMConnectionStatusToolStripStatusLabel);
                    this.BeginInvoke(d, new object[] { message });
                }
                else
                {
                    ECMConnectionStatusToolStripStatusLabel.Text = message;
                }
            }
            catch
            {

            }
        }

        private void UpdateTCPListeningStatusToolStripStatusLabel(string message)
        {
            try
            {
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateTCPListeningStatusToolStripStatusLabelCallback d = new UpdateTCPListeningStatusToolStripStatusLabelCallback(UpdateTCPListeningStatusToolStripStatusLabel);
                    this.BeginInvoke(d, new object[] { message });
                }
                else
                {
                    TCPListeningStatusToolStripStatusLabel.Text = message;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes into the options dialog's status label. If that dialog was never opened, the
        /// field is null, and the resulting exception is swallowed by the catch, so nothing
        /// happens.
        /// </summary>
        private void UpdateOptionsFormTcpStatusLabelLabel(string message)
        {
            try
            {
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateOptionsFormTcpStatusLabelLabelCallback d = new UpdateOptionsFormTcpStatusLabelLabelCallback(UpdateOptionsFormTcpStatusLabelLabel);
                    this.BeginInvoke(d, new object[] { message });
                }
                else
                {
                    m_option_settings_dialog.TcpStatusLabel.Text = message;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Appends a line, trims the list from the front down to 500 entries, then scrolls to the
        /// newest line. For example, with 500 entries, a height of 69 and an item height of 13,
        /// integer division gives 5 visible rows and TopIndex becomes 495.
        /// </summary>
        private void UpdateListBox(string message)
        {
            try
            {
                int visibleItems; 
                if (this.ListBox1.InvokeRequired)
                {
                    UpdateListBoxCallback d = new UpdateListBoxCallback(UpdateListBox);
                    this.BeginInvoke(d, new object[] { message });
                }
                else
                {   
                    m_debug_log.Add(message);
                    // Trimming removes the oldest entries first. One add followed by this loop
                    // keeps the count at 500 or fewer.
                    while (m_debug_log.Count > 500)
                    {
                        m_debug_log.RemoveAt(0);
                    }
                    visibleItems = ListBox1.Height / ListBox1.ItemHeight;
                    ListBox1.TopIndex = ListBox1.Items.Count - visibleItems;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on the UI thread, re-posting itself when called from elsewhere. It then adds the
        /// reading, writes it to the database, updates the accumulators, trims old rows and
        /// scrolls. An exception at any step skips the steps after it, and the catch discards it.
        /// </summary>
        private void AddECMData(ECMData data)
        {
            try
            {
                if (this.DataGridView1.InvokeRequired)
                {
                    AddECMDataCallback d = new AddECMDataCallback(AddECMData);
                    this.BeginInvoke(d, new object[] { data });
                }
                else
                {
                    // Add to data in memory
                    m_data.Add(data);

                    // Save entry to database
                    if (this.WriteToDB)
                    {
                        // The reading goes to the database before trimming, so a DataRows of 0
                        // still stores every reading.
                        m_db.Add(ref data);
                    }

                    // Update the accumulators
                    UpdateAccumalators(ref data);

                    // Trim off excess data
                    while (m_data.Count > this.DataRows)
                    {
                        // Rows leave from the front, so the grid keeps the newest DataRows
                        // readings.
                        m_data.RemoveAt(0);
                    }

                    // Scroll the viewing area
                    this.DataGridView1.FirstDisplayedScrollingRowIndex = this.DataGridView1.Rows.Count - this.DataGridView1.DisplayedRowCount(false);
                }
            }
            catch
            {

            }
        }

        #endregion

        #region Communications

        /// <summary>
        /// Asks the active source for its settings, passing 0 to the network call. Any other
        /// ConnectionMethod returns a freshly constructed SettingData.
        /// </summary>
        public SettingData GetSettings()
        {
            if (this.ConnectionMethod == 0) // GetSettingsViaSerial
            {
                return m_ecm_ser.GetSettings();
            }
            else if (this.ConnectionMethod == 1) // GetSettingsViaTCP
            {
                return m_ecm_net.GetSettings(0);
            }
            else
            {
                return new SettingData();
            }
        }

        public void SetCT(int ch, int mode, byte val)
        {
            if (this.ConnectionMethod == 0) // Serial
            {
            }
            else if (this.ConnectionMethod == 1) // TCP
            {
                // Passes 0 as the first argument, as GetSettings does.
                m_ecm_net.SetCT(0, ch, mode, val);
            }
        }

        /// <summary>
        /// Polarity toggling and reset reach only the serial interface. In other modes these calls
        /// do nothing.
        /// </summary>
        public void TogglePolarity(int channel)
        {
            if (this.ConnectionMethod == 0) // Serial
            {
                m_ecm_ser.TogglePolarity(channel);
            }
        }

        public void SetReset()
        {
            if (this.ConnectionMethod == 0) // Serial
            {
                m_ecm_ser.SetReset();
            }
        }

        /// <summary>
        /// A new ECMDatabase with its debug handler is built only on the false-to-true transition.
        /// Calling this while already enabled keeps the current instance.
        /// </summary>
        public void EnableDatabase()
        {
           if(!this.WriteToDB)
           {
               m_db = new ECMDatabase();
               m_db.DebugMessage +=new ECMDatabase.DebugMessageEventHandler(DB_DebugMessage);
           }
           this.WriteToDB = true;
        }

        public void DisableDatabase()
        {
            // Disconnect is called only when writing was enabled. m_db itself is kept, because
            // UpdateAccumalators still saves through it.
            if(this.WriteToDB)
            {
                m_db.Disconnect();
            }
            this.WriteToDB = false;
        }

        /// <summary>
        /// Disconnects the other source before connecting the chosen one, so at most one source
        /// stays connected. Unlike Connect, it connects synchronously on the calling thread and
        /// then refreshes the buttons.
        /// </summary>
        public void ReConnectECM()
        {
            if (this.ConnectionMethod == 0) // Serial
            {
                m_ecm_net.Disconnect();
                if (!m_ecm_ser.IsConnected)
                {
                    m_ecm_ser.Connect();
                }
            }
            else if (this.ConnectionMethod == 1) // TCP
            {
                m_ecm_ser.Disconnect();
                if (!m_ecm_net.IsConnected)
                {
                    m_ecm_net.Connect();
                }
            }
            else
            {
                m_ecm_net.Disconnect();
                m_ecm_ser.Disconnect();
            }
            UpdateFormButtons();
        }

        /// <summary>
        /// int.Parse throws on null, non-numeric or overflowing text, and the catch turns that into
        /// a message and returns. Accepted ports are 1024 to 65535, so "80" is rejected and "8080"
        /// passes. A running listener is stopped before the new port is set and listening restarts
        /// on this thread.
        /// </summary>
        public void RestartTCPServer(string port)
        {
            int p;
            try
            {
                p = int.Parse(port);
            }
            catch
            {
                MessageBox.Show("Invalid port number (" + port + ")");
                return;
            }
            if(p < 1024 || p > 65535)
            {
                MessageBox.Show("Port number is out of range. Valid port numbers are between 1024 and 65535.");
                return;
            }
            if (m_tcp_server.IsListening)
            {
                m_tcp_server.StopListening();
            }
            m_tcp_server.TcpPort = p;
            m_tcp_server.StartListening();
        }

        /// <summary>
        /// Validates the port the same way as RestartTCPServer. A connected network source is
        /// always dropped, but it reconnects on the new port only when ConnectionMethod is 1;
        /// otherwise the port is just stored.
        /// </summary>
        public void RestartECMServer(string port)
        {
            int p;
            try
            {
                p = int.Parse(port);
            }
            catch
            {
                MessageBox.Show("Invalid port number (" + port + ")");
                return;
            }
            if (p < 1024 || p > 65535)
            {
                MessageBox.Show("Port number is out of range. Valid port numbers are between 1024 and 65535.");
                return;
            }
            if (m_ecm_net.IsConnected)
            {
                m_ecm_net.Disconnect();
            }
            m_ecm_net.TcpPort = p;
            if (this.ConnectionMethod == 1 )
            {
                m_ecm_net.Connect();
            }
        }

        public void GetCurrentData(string device_id)
        {
            // The non-short-circuit & evaluates both tests. Any ConnectionMethod other than 0, not
            // only 1, fetches from the network, and an empty id skips the fetch and keeps the old
            // reading.
            if (device_id != "" & this.ConnectionMethod != 0)
               m_currentdata = m_ecm_net.GetData(device_id);
        }

        private void UpdateRealtimeStatus()
        {    
            // The ternary reads the network state only for method 1 and the serial state for every
            // other value.
            if ((this.ConnectionMethod == 1 ? m_ecm_net.IsRealtimeEnabled : m_ecm_ser.IsRealtimeEnabled) == true)
            {
                UpdateRealtimeToolStripStatusLabel("Realtime Enabled");
            }
            else
            {            
                UpdateRealtimeToolStripStatusLabel("Realtime Disabled");
            }
        }

        /// <summary>
        /// A connection takes precedence over listening, so a listener with a client attached
        /// reports "TCP Connected". Each state updates both the status bar and the options dialog
        /// label.
        /// </summary>
        public void UpdateTCPStatus()
        {
            if (m_tcp_server.IsConnected)
            {
                UpdateTCPListeningStatusToolStripStatusLabel("TCP Connected");
                UpdateOptionsFormTcpStatusLabelLabel("Status: Connected");
            }
            else if (m_tcp_server.IsListening)
            {
                UpdateTCPListeningStatusToolStripStatusLabel("TCP Listening");
                UpdateOptionsFormTcpStatusLabelLabel("Status: Listening");
            }
            else
            {
                UpdateTCPListeningStatusToolStripStatusLabel("TCP Not Listening");
                UpdateOptionsFormTcpStatusLabelLabel("Status: Not Listening");
            }
            
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Realtime events carry no state. The handler re-reads it from the active source and then
        /// refreshes the buttons.
        /// </summary>
        private void Ecm_RealtimeStatusChanged(object sender)
        {
            UpdateRealtimeStatus();
            UpdateFormButtons();
        }

        private void TcpEcm_RealtimeStatusChanged(object sender)
        {
            UpdateRealtimeStatus();
            UpdateFormButtons();
        }

        private void Tcp_ListeningStatusChanged(object sender)
        {
            UpdateTCPStatus();
            UpdateFormButtons();
        }

        /// <summary>
        /// Connection and listening changes share one path, because UpdateTCPStatus already ranks
        /// connected above listening.
        /// </summary>
        private void Tcp_ConectionStatusChanged(object sender)
        {
            UpdateTCPStatus();
            UpdateFormButtons();
        }

        /// <summary>
        /// The stored reading comes from CurrentECMData, while the grid gets the ECMData property.
        /// The wait handle is set before the display decision, so waiters are released even when
        /// nothing is shown.
        /// </summary>
        private void ECM_ECMDataUpdated(object sender, System.EventArgs e)
        {
            m_currentdata = m_ecm_ser.CurrentECMData;
            wait_for_ecm_ser_data.Set();
            
            // The non-short-circuit & gives the same result as && here. A row is added only when
            // realtime display is on and triggered-only mode is off.
            if (!this.UpdateOnTriggersOnly & this.ShowRealtime)
                AddECMData(m_ecm_ser.ECMData);
        }

        /// <summary>
        /// Mirror of the plain handler. A triggered reading adds a row only when triggered-only
        /// mode is on.
        /// </summary>
        private void ECM_TriggeredECMDataUpdated(object sender, System.EventArgs e)
        {
            m_currentdata = m_ecm_ser.CurrentECMData;            
            wait_for_ecm_ser_data.Set();

            if (this.UpdateOnTriggersOnly & this.ShowRealtime)
                AddECMData(m_ecm_ser.ECMData);
        }

        /// <summary>
        /// Paired with TcpECM_TriggeredECMDataUpdated in the same way as the serial pair:
        /// UpdateOnTriggersOnly picks which of the two adds rows, and ShowRealtime false stops
        /// both.
        /// </summary>
        private void TcpECM_ECMDataUpdated(object sender, powerEventArgs e)
        {
            // Network readings update m_currentdata, but unlike serial ones they do not signal
            // wait_for_ecm_ser_data.
            m_currentdata = e.GetData;
            if (!this.UpdateOnTriggersOnly & this.ShowRealtime)
                AddECMData(e.GetData);
        }

        private void TcpECM_TriggeredECMDataUpdated(object sender, powerEventArgs e)
        {
            m_currentdata = e.GetData;            
            if (this.UpdateOnTriggersOnly & this.ShowRealtime)
                AddECMData(e.GetData);
        }

        /// <summary>
        /// All four debug handlers forward text only while ShowDebug is true. Since LoadSettings
        /// sets it false, nothing is logged until something sets ShowDebug to true.
        /// </summary>
        private void ECM_DebugMessage(object sender, DebugEventArgs e)
        {
            if (this.ShowDebug)
            {
                UpdateListBox(e.Message);
            }
        }

        private void TcpECM_DebugMessage(object sender, DebugEventArgs e)
        {
            if (this.ShowDebug)
            {
                UpdateListBox(e.Message);
            }
        }

        private void Tcp_DebugMessage(object sender, string message)
        {
            if (this.ShowDebug)
            {
                UpdateListBox(message);
            }
        }

        private void DB_DebugMessage(object sender, DebugEventArgs e)
        {
            if (this.ShowDebug)
            {
                UpdateListBox(e.Message);
            }
        }

        /// <summary>
        /// The state is read from the sender, which must be an ECMSerialInterface. Any other sender
        /// throws InvalidCastException before the label changes.
        /// </summary>
        private void Ecm_ConnectionStatusChanged(object sender)
        {
            if (((ECMSerialInterface)sender).IsConnected)
            {
                UpdateECMConnectionStatusToolStripStatusLabel("ECM Connected");
            }
            else
            {
                UpdateECMConnectionStatusToolStripStatusLabel("ECM Disconnected");
            }
            UpdateFormButtons();
        }

        private void TcpEcm_ConnectionStatusChanged(object sender)
        {
            if (((ECMNetworkInterface)sender).IsConnected)
            {
                // The label includes the interface's connection count, for example "ECM On-Line
                // (2)".
                UpdateECMConnectionStatusToolStripStatusLabel("ECM On-Line (" + ((ECMNetworkInterface)sender).Connections + ")"); 
            }
            else
            {
                UpdateECMConnectionStatusToolStripStatusLabel("ECM Off-Line"); 
            }
            UpdateFormButtons();
        }

        #endregion

        #region Form Settings

        /// <summary>
        /// Copies saved values into the form and the three communication objects. Ports come first,
        /// then thresholds into both interfaces, then the flags. Load calls this before anything
        /// connects, so Connect sees the saved ConnectionMethod.
        /// </summary>
        public void LoadSettings()
        {
            m_tcp_server.TcpPort = Properties.Settings.Default.TCPPort;
            m_ecm_net.TcpPort = Properties.Settings.Default.ECMTCPPort;
            m_ecm_ser.PortName = Properties.Settings.Default.COMPort;

            Channel1Threshold = Properties.Settings.Default.Channel1Threshold;
            Channel2Threshold = Properties.Settings.Default.Channel2Threshold;
            SecondsThreshold = Properties.Settings.Default.SecondsThreshold;
            m_ecm_ser.Channel1Threshold = Channel1Threshold;
            m_ecm_ser.Channel2Threshold = Channel2Threshold;
            m_ecm_ser.SecondsThreshold = SecondsThreshold;

            m_ecm_net.Channel1Threshold = Channel1Threshold;
            m_ecm_net.Channel2Threshold = Channel2Threshold;
            m_ecm_net.SecondsThreshold = SecondsThreshold;

            // The debug log is always hidden at start, because no saved setting for it is read
            // here.
            ShowDebug = false;
            // "0" parses numerically to the DebugLevel whose value is 0, for all three objects.
            UpdateDebugLevel("0");
            this.ConnectOnLoad = Properties.Settings.Default.ConnectSerialOnLoad;
            this.EnableRealtimeOnConnect = Properties.Settings.Default.EnableRealtimeOnConnect;
            this.ListenOnLoad = Properties.Settings.Default.StartClientServerOnLoad;
            // Going through the property also shows or hides the grid and the Clear Data Log
            // button.
            this.ShowRealtime = Properties.Settings.Default.DisplayLiveData;
            this.UpdateOnTriggersOnly = Properties.Settings.Default.UpdateOnTriggersOnly;
            this.MinimizeOnLoad = Properties.Settings.Default.MinimizeOnLoad;
            this.ConnectionMethod = Properties.Settings.Default.ConnectionMethod;
            this.DataRows = Properties.Settings.Default.DataRows;
            this.ElectricCost = Properties.Settings.Default.ElectricCost;
            // Assigned directly rather than through EnableDatabase, so no ECMDatabase is built
            // here; Load creates m_db afterwards.
            this.WriteToDB = Properties.Settings.Default.WriteToDB;
            this.DisplayColumns = Properties.Settings.Default.DisplayColumns;
            this.AccumulatorFeature = Properties.Settings.Default.Accumulate;
        }

        /// <summary>
        /// Persists every setting at once, including ports read back from the interfaces. Each View
        /// menu toggle calls this through SetDisplayBit. The debug visibility and level are not
        /// saved.
        /// </summary>
        public void SaveSettings()
        {
            Properties.Settings.Default.TCPPort = m_tcp_server.TcpPort;
            Properties.Settings.Default.ECMTCPPort = m_ecm_net.TcpPort;
            Properties.Settings.Default.COMPort = m_ecm_ser.PortName;
            Properties.Settings.Default.Channel1Threshold = Channel1Threshold;
            Properties.Settings.Default.Channel2Threshold = Channel2Threshold;
            Properties.Settings.Default.SecondsThreshold = SecondsThreshold;
            
            Properties.Settings.Default.ConnectSerialOnLoad = this.ConnectOnLoad;
            Properties.Settings.Default.EnableRealtimeOnConnect = this.EnableRealtimeOnConnect;
            Properties.Settings.Default.StartClientServerOnLoad = this.ListenOnLoad;
            Properties.Settings.Default.DisplayLiveData = this.ShowRealtime;
            Properties.Settings.Default.UpdateOnTriggersOnly = this.UpdateOnTriggersOnly;
            Properties.Settings.Default.MinimizeOnLoad = this.MinimizeOnLoad;
            Properties.Settings.Default.ConnectionMethod = this.ConnectionMethod;
            Properties.Settings.Default.DataRows = this.DataRows;
            Properties.Settings.Default.ElectricCost = this.ElectricCost;
            Properties.Settings.Default.WriteToDB = this.WriteToDB;

            Properties.Settings.Default.DisplayColumns = this.DisplayColumns;
            Properties.Settings.Default.Accumulate = this.AccumulatorFeature;
            Properties.Settings.Default.Save();
        }

        #endregion

        #region Proper Enum Labeling
        /// <summary>
        /// Converts a PascalCase string to a proper string
        /// with spaces and capitals as needed.
        /// </summary>
        /// <param name="text">PascalCaseString.</param>
        /// <returns></returns>
        public static string ProperSpace(string text)
        {
          // Puts a space before every capital and trims the leading one, so "ValueOne" becomes "
          // Value One" and then "Value One". Consecutive capitals split letter by letter ("ABc"
          // becomes "A Bc"), and digits are never split off.
          return Regex.Replace(text, "[A-Z]", " $0").Trim();

        }
        #endregion

        #region Form Operations

        /// <summary>
        /// Startup order: guard against a second run, load settings, queue the minimize, refresh
        /// buttons, connect and listen if configured, then create the database and accumulators,
        /// bind the grid and debug list, and fill the debug combo.
        /// </summary>
        private void ECMServer_Load(object sender, EventArgs e)
        {
            // Mono raises Load again each time the window is made anew. Its work runs once.
            if (m_loaded)
                return;
            // The flag is set before any other work, so a repeated Load returns at once even if a
            // later step throws.
            m_loaded = true;

            // If already running close and exit
            if (Check_If_Application_Is_Running())
            {
                // The tray icon is hidden before Environment.Exit ends the process, so no icon is
                // left in the tray.
                NotifyIcon1.Visible = false;
                System.Environment.Exit(0);
            }


           
            // Settings have to be loaded before the connect and listen decisions below, which read
            // ConnectionMethod, ConnectOnLoad and ListenOnLoad.
            LoadSettings();
           

            if (this.MinimizeOnLoad)
            {
                // Minimized once shown, the form goes to the tray through ECMServer_Resize and keeps
                // its window, so readings still reach the grid.
                BeginInvoke(new MethodInvoker(delegate { WindowState = FormWindowState.Minimized; }));
            }

            // Run before any connection exists, so it shows the disconnected button state for the
            // saved method.
            UpdateFormButtons();
            
            if (this.ConnectOnLoad)
            {
                // Connect and StartListening each start a worker thread and return at once, so
                // Load keeps going while they connect.
                Connect();
            }

            if (this.ListenOnLoad)
            {
                this.StartListening();
            }

            // In serial mode UpdateFormButtons never sets the realtime buttons, so they are synced
            // with ShowRealtime here.
            if (this.ShowRealtime)
            {
                this.EnableRealtimeToolStripButton.Enabled = false;
                this.DisableRealtimeToolStripButton.Enabled = true;
            }
            else
            {
                this.EnableRealtimeToolStripButton.Enabled = true;
                this.DisableRealtimeToolStripButton.Enabled = false;
            }

            // m_db is built regardless of WriteToDB, because loading and saving the accumulators
            // go through it. Readings queued through BeginInvoke from the worker threads run only
            // after Load returns, so they find m_db and both accumulators in place.
            m_db = new ECMDatabase();
            m_db.DebugMessage += new ECMDatabase.DebugMessageEventHandler(DB_DebugMessage);
            CH1Minutes = new Accumalator(a_time_frame.A_MINUTE, "ch1");
            CH2Minutes = new Accumalator(a_time_frame.A_MINUTE, "ch2");

            // Binding first makes the grid generate its columns, which SetupGridColumns then
            // indexes. SetupViewMenuItems reads the same DisplayColumns value.
            DataGridView1.DataSource = m_data;
            SetupGridColumns();
            SetupViewMenuItems();

            ListBox1.DataSource = m_debug_log;

            // Initialize debug level combo box

            string[] s = Enum.GetNames(typeof(DebugLevel));

            // The combo box shows every DebugLevel name in spaced form.
            foreach (string x in s)
            {
                this.DebugLevelComboBox.Items.Add(ProperSpace(x));
            }

            
            // Try to select the current debug level and trigger an event

            if (DebugLevelComboBox.Items.Contains(ProperSpace(m_ecm_ser.DebugLevel.ToString())))
            {
                // Setting SelectedIndex raises SelectedIndexChanged, which re-applies the level
                // through UpdateDebugLevel. If the current level's text is not found, nothing is
                // selected and the levels stay as LoadSettings set them.
                int index = DebugLevelComboBox.Items.IndexOf(ProperSpace(m_ecm_ser.DebugLevel.ToString()));
                DebugLevelComboBox.SelectedIndex = index;
            }

            // Load accumulators if used
            if (AccumulatorFeature)
            {
                // Each accumulator is passed by reference, so the database can replace it with the
                // saved copy.
                m_db.GetSavedAccumalator(ref CH1Minutes);
                m_db.GetSavedAccumalator(ref CH2Minutes);
            }

            // SystemEvents.SessionEnding is a static event. The m_loaded guard keeps this
            // subscription to one per form.
            Microsoft.Win32.SystemEvents.SessionEnding +=
              new Microsoft.Win32.SessionEndingEventHandler(OnShuttingDown);

        }

        /// <summary>
        /// The first reading initialises each accumulator with the current time and year; later
        /// readings update it. Whether a minute has changed is decided from CH1Minutes.LastUpdate
        /// before the updates run, and that single decision also governs the CH2 save.
        /// </summary>
        private void UpdateAccumalators(ref ECMData data)
        {
            if (this.AccumulatorFeature)
            {
                // Only the Minute fields are compared. A last update at 14:07:59 and a reading at
                // 14:08:01 give true, while a reading at 15:07 after a last update at 14:07 gives
                // false.
                bool new_minute = DateTime.Now.Minute != CH1Minutes.LastUpdate.Minute;
                if (CH1Minutes.Initialized)
                    CH1Minutes.Update(data.Seconds, data.Channel1AccumulatedWattSecond, data.Channel1AccumulatedWattSecondPolarized);
                else
                    CH1Minutes.Init(data.Seconds, data.Channel1AccumulatedWattSecond, data.Channel1AccumulatedWattSecondPolarized, DateTime.Now, DateTime.Now.Year);

                if (CH2Minutes.Initialized)
                    CH2Minutes.Update(data.Seconds, data.Channel2AccumulatedWattSecond, data.Channel2AccumulatedWattSecondPolarized);
                else
                    CH2Minutes.Init(data.Seconds, data.Channel2AccumulatedWattSecond, data.Channel2AccumulatedWattSecondPolarized, DateTime.Now, DateTime.Now.Year);

                // Saving happens at the first reading of each new minute.
                if (new_minute)
                {
                    // Both accumulators are saved together, even though the minute test looked
                    // only at CH1.
                    m_db.SaveAccumalator(ref CH1Minutes);
                    m_db.SaveAccumalator(ref CH2Minutes);
                }
            }
        }

        /// <summary>
        /// Shuts down only what is active: it drops the client and stops listening when a listener
        /// runs, then disconnects whichever reading sources are connected. Everything runs
        /// synchronously on the calling thread.
        /// </summary>
        private void ExitApp()
        {
            if (m_tcp_server.IsListening)
            {
                m_tcp_server.Disconnect();
                m_tcp_server.StopListening();
            }

            if (m_ecm_ser.IsConnected)
            {
                m_ecm_ser.Disconnect();
            }

            if (m_ecm_net.IsConnected)
            {
                m_ecm_net.Disconnect();
            }

            UpdateListBox("exiting ExitApp");
        }

        /// <summary>
        /// Every message, including the session-end query, is passed on to base.WndProc, so the
        /// form's normal handling is unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {   
            if (m.Msg == WM_QUERYENDSESSION)
            {
              
            }
            base.WndProc(ref m);
        }

        private void ECMServer_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// The fallback for closes that bypass the Exit items, such as the window's close box. The
        /// flag keeps ExitApp to one call.
        /// </summary>
        private void ECMServer_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!m_is_closing)
            {
                m_is_closing = true;
                ExitApp();
            }
        }

        // Threaded method to start TCP listener
        private void DoStartListening()
        {
            // These four methods are the bodies for the worker threads started below. They run off
            // the UI thread, so anything they trigger reaches controls only through the
            // BeginInvoke paths.
            m_tcp_server.StartListening();
        }

        // Threaded method to stop TCP listener 
        private void DoStopListening()
        {
            m_tcp_server.StopListening();
        }

        // Threaded method start ECM TCP listening
        private void DoStartListeningData()
        {
            m_ecm_net.Connect();
        }

        // Threaded method start serial interface 
        private void DoConnect()
        {
            m_ecm_ser.Connect();
        }

        /// <summary>
        /// Call this to start the TCP server
        /// </summary>
        public void StartListening()
        {
            // Each call creates a new foreground thread and returns at once. A foreground thread
            // keeps the process alive until it finishes.
            Thread t = new Thread(new ThreadStart(DoStartListening));
            t.Start();
        }

        /// <summary>
        /// Call this to stop the TCP server
        /// </summary>
        public void StopListening()
        {
            Thread t = new Thread(new ThreadStart(DoStopListening));
            t.Start();
        }

        /// <summary>
        /// Call this to start serial connection
        /// </summary>
        public void Connect()
        {
            // In serial mode the "ECM Connecting" label is shown only when not already connected,
            // but the connect thread starts either way. In network mode "ECM On-Line" is shown
            // before connecting, and TcpEcm_ConnectionStatusChanged later replaces it with the
            // connection count.
            Thread t; 
            switch (ConnectionMethod)
            {
                case 0:
                    if (!m_ecm_ser.IsConnected)
                    {
                        this.UpdateECMConnectionStatusToolStripStatusLabel("ECM Connecting");
                    }
                    t = new Thread(new ThreadStart(DoConnect));
                    t.Start();
                    break;
                case 1:
                    this.UpdateECMConnectionStatusToolStripStatusLabel("ECM On-Line");
                    t = new Thread(new ThreadStart(DoStartListeningData));
                    t.Start();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Call this to stop serial connection
        /// </summary>
        public void Disconnect()
        {
            // A serial disconnect runs on a worker thread, while a network disconnect runs
            // synchronously on the calling thread. Any other ConnectionMethod does nothing.
            switch (ConnectionMethod)
            {
                case 0:
                    if (m_ecm_ser.IsConnected)
                    {
                        this.UpdateECMConnectionStatusToolStripStatusLabel("ECM Disconnecting");
                    }
                    Thread t = new Thread(new ThreadStart(m_ecm_ser.Disconnect));
                    t.Start();
                    break;
                case 1:
                    this.UpdateECMConnectionStatusToolStripStatusLabel("ECM Off-Line"); 
                    m_ecm_net.Disconnect();
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Sets each header, then sets visibility from DisplayColumns, then hides column 0 whatever
        /// bit 0 holds. Shift binds tighter than &amp;, so the test is DisplayColumns &amp; (1
        /// &lt;&lt; j). For example, 6 (binary 110) shows columns 1 and 2 and hides the rest.
        /// </summary>
        private void SetupGridColumns()
        {

            this.DataGridView1.Columns[0].HeaderText = "X";
            this.DataGridView1.Columns[0].Width = 20;
            this.DataGridView1.Columns[0].Visible = false;

            this.DataGridView1.Columns[H_ID].HeaderText = "ID";
            this.DataGridView1.Columns[H_ID].Width = 28;

            this.DataGridView1.Columns[H_TS].HeaderText = "Timestamp";

            this.DataGridView1.Columns[H_WT1].HeaderText = "CH1 Watts";
            this.DataGridView1.Columns[H_WT2].HeaderText = "CH2 Watts";
            this.DataGridView1.Columns[H_AW1].HeaderText = "AUX1 Watts";
            this.DataGridView1.Columns[H_AW2].HeaderText = "AUX2 Watts";
            this.DataGridView1.Columns[H_AW3].HeaderText = "AUX3 Watts";
            this.DataGridView1.Columns[H_AW4].HeaderText = "AUX4 Watts";
            this.DataGridView1.Columns[H_AW5].HeaderText = "AUX5 Watts";
            this.DataGridView1.Columns[H_KW1].HeaderText = "CH1 KWh";
            this.DataGridView1.Columns[H_KW2].HeaderText = "CH2 KWh";
            this.DataGridView1.Columns[H_VTS].HeaderText = "Volts";
            this.DataGridView1.Columns[H_AM1].HeaderText = "CH1 Amps";
            this.DataGridView1.Columns[H_AM2].HeaderText = "CH2 Amps";
            this.DataGridView1.Columns[H_WS1].HeaderText = "CH1 Watt Sec.";
            this.DataGridView1.Columns[H_WS2].HeaderText = "CH2 Watt Sec.";
            this.DataGridView1.Columns[H_TW1].HeaderText = "CH1 Total Watt Sec.";
            this.DataGridView1.Columns[H_TW2].HeaderText = "CH2 Total Watt Sec.";
            this.DataGridView1.Columns[H_SEC].HeaderText = "Seconds";
            this.DataGridView1.Columns[H_PW1].HeaderText = "CH1 Polarized Watt Sec.";
            this.DataGridView1.Columns[H_PW2].HeaderText = "CH2 Polarized Watt Sec.";
            this.DataGridView1.Columns[H_PT1].HeaderText = "CH1 Total Polarized Watt Sec.";
            this.DataGridView1.Columns[H_PT2].HeaderText = "CH2 Total Polarized Watt Sec.";
            this.DataGridView1.Columns[H_AS1].HeaderText = "AUX1 Watt Sec.";
            this.DataGridView1.Columns[H_AS2].HeaderText = "AUX2 Watt Sec.";
            this.DataGridView1.Columns[H_AS3].HeaderText = "AUX3 Watt Sec.";
            this.DataGridView1.Columns[H_AS4].HeaderText = "AUX4 Watt Sec.";
            this.DataGridView1.Columns[H_AS5].HeaderText = "AUX5 Watt Sec.";
            this.DataGridView1.Columns[H_AV5].HeaderText = "AUX5 DC Volts";
            this.DataGridView1.Columns[H_PO1].HeaderText = "CH1 Polarity";
            this.DataGridView1.Columns[H_PO2].HeaderText = "CH2 Polarity";

            // Walks bits 0 to 31, one per grid column, so the grid needs at least 32 columns or
            // the indexer throws.
            ulong mask = 1UL;
            for (int j = 0; j < 32; j++)
            {
                if((DisplayColumns & mask << j) > 0)
                {
                    DataGridView1.Columns[j].Visible = true;
                }
                else
                {
                    DataGridView1.Columns[j].Visible = false;
                }
            }

            // Column 0 is hidden last so that a set bit 0 cannot make it visible.
            DataGridView1.Columns[0].Visible = false;
        }

        /// <summary>
        /// Replaces the designer's all-checked defaults with the saved bits. ID, Timestamp and
        /// Seconds have no menu item, so only the saved value controls those columns.
        /// </summary>
        private void SetupViewMenuItems()
        {
            CH1WattsToolStripMenuItem.Checked = GetDisplayBit(H_WT1);
            CH2WattsToolStripMenuItem.Checked = GetDisplayBit(H_WT2);

            AUX1WattsToolStripMenuItem.Checked = GetDisplayBit(H_AW1);
            AUX2WattsToolStripMenuItem.Checked = GetDisplayBit(H_AW2);
            AUX3WattsToolStripMenuItem.Checked = GetDisplayBit(H_AW3);
            AUX4WattsToolStripMenuItem.Checked = GetDisplayBit(H_AW4);
            AUX5WattsToolStripMenuItem.Checked = GetDisplayBit(H_AW5);

            CH1KWhToolStripMenuItem.Checked = GetDisplayBit(H_KW1);
            CH2KWhToolStripMenuItem.Checked = GetDisplayBit(H_KW2);

            VoltsToolStripMenuItem.Checked = GetDisplayBit(H_VTS);

            CH1AmpsToolStripMenuItem.Checked = GetDisplayBit(H_AM1);
            CH2AmpsToolStripMenuItem.Checked = GetDisplayBit(H_AM2);

            CH1WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_WS1);
            CH2WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_WS2);

            CH1TotalWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_TW1);
            CH2TotalWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_TW2);
            
            CH1PolarizedWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_PW1);
            CH2PolarizedWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_PW2);

            CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_PT1);
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_PT2);

            AUX2WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_AS2);
            AUX3WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_AS3);
            AUX1WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_AS1);
            AUX4WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_AS4);
            AUX5WattSecondsToolStripMenuItem.Checked = GetDisplayBit(H_AS5);

            AUX5DCVoltsToolStripMenuItem.Checked = GetDisplayBit(H_AV5);

            CH1PolarityToolStripMenuItem.Checked = GetDisplayBit(H_PO1);
            CH2PolarityToolStripMenuItem.Checked = GetDisplayBit(H_PO2);
        }

        /// <summary>
        /// Setting bit 3 on 0 gives 8; clearing it ANDs with ~(1 &lt;&lt; 3), which leaves every
        /// other bit as it was. SaveSettings then persists all settings, not just the columns.
        /// </summary>
        private void SetDisplayBit(int bit, bool set)
        {
            ulong mask = 1UL;
            if (set)
            {
                DisplayColumns |= mask << bit;
            }
            else
            {
                DisplayColumns &= ~(mask << bit);
            }
            SaveSettings();
        }

        private bool GetDisplayBit(int bit)
        {
            ulong mask = 1UL;
            // Tests only the given bit. A result above zero means the column is shown.
            if ((DisplayColumns & (mask << bit)) > 0)
            {
                 return true;
            }
            else
            {
                return false;
            }
        }

        #region View Menu Events

        /// <summary>
        /// The items do not check themselves on click, so each handler flips Checked itself,
        /// applies the new state to the matching column, and stores and saves the bit. Every
        /// handler below follows the same three steps.
        /// </summary>
        private void CH1WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1WattsToolStripMenuItem.Checked = !CH1WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_WT1].Visible = CH1WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_WT1, CH1WattsToolStripMenuItem.Checked);
        }

        private void CH2WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2WattsToolStripMenuItem.Checked = !CH2WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_WT2].Visible = CH2WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_WT2, CH2WattsToolStripMenuItem.Checked);
        }

        private void AUX1WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX1WattsToolStripMenuItem.Checked = !AUX1WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AW1].Visible = AUX1WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_AW1, AUX1WattsToolStripMenuItem.Checked);
        }

        private void AUX2WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX2WattsToolStripMenuItem.Checked = !AUX2WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AW2].Visible = AUX2WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_AW2, AUX2WattsToolStripMenuItem.Checked);
        }

        private void AUX3WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX3WattsToolStripMenuItem.Checked = !AUX3WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AW3].Visible = AUX3WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_AW3, AUX3WattsToolStripMenuItem.Checked);
        }

        private void AUX4WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX4WattsToolStripMenuItem.Checked = !AUX4WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AW4].Visible = AUX4WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_AW4, AUX4WattsToolStripMenuItem.Checked);
        }

        private void AUX5WattsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX5WattsToolStripMenuItem.Checked = !AUX5WattsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AW5].Visible = AUX5WattsToolStripMenuItem.Checked;
            SetDisplayBit(H_AW5, AUX5WattsToolStripMenuItem.Checked);
        }

        /// <summary>
        /// The kWh handlers follow the same pattern, pairing each menu item with the constant of
        /// the same column.
        /// </summary>
        private void CH1KWhToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1KWhToolStripMenuItem.Checked = !CH1KWhToolStripMenuItem.Checked;
            DataGridView1.Columns[H_KW1].Visible = CH1KWhToolStripMenuItem.Checked;
            SetDisplayBit(H_KW1, CH1KWhToolStripMenuItem.Checked);
        }

        private void CH2KWhToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2KWhToolStripMenuItem.Checked = !CH2KWhToolStripMenuItem.Checked;
            DataGridView1.Columns[H_KW2].Visible = CH2KWhToolStripMenuItem.Checked;
            SetDisplayBit(H_KW2, CH2KWhToolStripMenuItem.Checked);
        }

        private void VoltsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            VoltsToolStripMenuItem.Checked = !VoltsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_VTS].Visible = VoltsToolStripMenuItem.Checked;
            SetDisplayBit(H_VTS, VoltsToolStripMenuItem.Checked);
        }

        private void CH1AmpsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1AmpsToolStripMenuItem.Checked = !CH1AmpsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AM1].Visible = CH1AmpsToolStripMenuItem.Checked;
            SetDisplayBit(H_AM1, CH1AmpsToolStripMenuItem.Checked);
        }

        private void CH2AmpsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2AmpsToolStripMenuItem.Checked = !CH2AmpsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AM2].Visible = CH2AmpsToolStripMenuItem.Checked;
            SetDisplayBit(H_AM2, CH2AmpsToolStripMenuItem.Checked);
        }

        private void CH1WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1WattSecondsToolStripMenuItem.Checked = !CH1WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_WS1].Visible = CH1WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_WS1, CH1WattSecondsToolStripMenuItem.Checked);
        }

        private void CH2WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2WattSecondsToolStripMenuItem.Checked = !CH2WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_WS2].Visible = CH2WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_WS2, CH2WattSecondsToolStripMenuItem.Checked);
        }

        private void CH1TotalWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1TotalWattSecondsToolStripMenuItem.Checked = !CH1TotalWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_TW1].Visible = CH1TotalWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_TW1, CH1TotalWattSecondsToolStripMenuItem.Checked);
        }

        private void CH2TotalWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2TotalWattSecondsToolStripMenuItem.Checked = !CH2TotalWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_TW2].Visible = CH2TotalWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_TW2, CH2TotalWattSecondsToolStripMenuItem.Checked);
        }

        private void CH1PolarizedWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1PolarizedWattSecondsToolStripMenuItem.Checked = !CH1PolarizedWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PW1].Visible = CH1PolarizedWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_PW1, CH1PolarizedWattSecondsToolStripMenuItem.Checked);
        }

        private void CH2PolarizedWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2PolarizedWattSecondsToolStripMenuItem.Checked = !CH2PolarizedWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PW2].Visible = CH2PolarizedWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_PW2, CH2PolarizedWattSecondsToolStripMenuItem.Checked);
        }

        private void CH1TotalPolarizedWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked = !CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PT1].Visible = CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_PT1, CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked);
        }

        private void CH2TotalPolarizedWattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked = !CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PT2].Visible = CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_PT2, CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked);
        }

        private void AUX1WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX1WattSecondsToolStripMenuItem.Checked = !AUX1WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AS1].Visible = AUX1WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_AS1, AUX1WattSecondsToolStripMenuItem.Checked);
        }

        private void AUX2WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX2WattSecondsToolStripMenuItem.Checked = !AUX2WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AS2].Visible = AUX2WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_AS2, AUX2WattSecondsToolStripMenuItem.Checked);
        }

        private void AUX3WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX3WattSecondsToolStripMenuItem.Checked = !AUX3WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AS3].Visible = AUX3WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_AS3, AUX3WattSecondsToolStripMenuItem.Checked);
        }

        private void AUX4WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX4WattSecondsToolStripMenuItem.Checked = !AUX4WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AS4].Visible = AUX4WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_AS4, AUX4WattSecondsToolStripMenuItem.Checked);
        }

        private void AUX5WattSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX5WattSecondsToolStripMenuItem.Checked = !AUX5WattSecondsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AS5].Visible = AUX5WattSecondsToolStripMenuItem.Checked;
            SetDisplayBit(H_AS5, AUX5WattSecondsToolStripMenuItem.Checked);
        }

        private void AUX5DCVoltsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AUX5DCVoltsToolStripMenuItem.Checked = !AUX5DCVoltsToolStripMenuItem.Checked;
            DataGridView1.Columns[H_AV5].Visible = AUX5DCVoltsToolStripMenuItem.Checked;
            SetDisplayBit(H_AV5, AUX5DCVoltsToolStripMenuItem.Checked);
        }

        /// <summary>
        /// The polarity columns use the highest bits, 30 and 31, still inside the 32-bit loop of
        /// SetupGridColumns.
        /// </summary>
        private void CH1PolarityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH1PolarityToolStripMenuItem.Checked = !CH1PolarityToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PO1].Visible = CH1PolarityToolStripMenuItem.Checked;
            SetDisplayBit(H_PO1, CH1PolarityToolStripMenuItem.Checked);
        }

        private void CH2PolarityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CH2PolarityToolStripMenuItem.Checked = !CH2PolarityToolStripMenuItem.Checked;
            DataGridView1.Columns[H_PO2].Visible = CH2PolarityToolStripMenuItem.Checked;
            SetDisplayBit(H_PO2, CH2PolarityToolStripMenuItem.Checked);
        }

        #endregion

        #endregion

        #region Tray Icon Stuff

        private void NotifyIcon1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Restore();
        }

        /// <summary>
        /// A minimized window is first set back to Normal; a hidden one that is not minimized is
        /// just shown. In both cases the tray icon is hidden, the taskbar button returns and the
        /// grid columns are set up again.
        /// </summary>
        private void Restore()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                Show();
                this.WindowState = FormWindowState.Normal;
                this.Visible = true;
                this.Focus();

                NotifyIcon1.Visible = false;
                this.ShowInTaskbar = true;
                SetupGridColumns();
                return;
            }
            Show();
            this.Visible = true;
            this.Focus();
            NotifyIcon1.Visible = false;
            this.ShowInTaskbar = true;
            // The grid makes its columns afresh from the binding when the window is made anew.
            SetupGridColumns();
        }

        /// <summary>
        /// Hides the window and its taskbar button and shows the tray icon, so the user restores
        /// the form through the tray rather than the taskbar.
        /// </summary>
        private void MinimizeToTray()
        {
            //if maximized, then minimize first to provide the restore state. only minimize form don't hide from taskbar
            if (this.WindowState == FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Minimized;
            }
            else
            {
                this.Visible = false;
                this.ShowInTaskbar = false;
                NotifyIcon1.Visible = true;
            }
        }

        /// <summary>
        /// Minimizing the form, by the user or by the queued call in Load, sends it to the tray.
        /// </summary>
        private void ECMServer_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                MinimizeToTray();
            }
        }

        #endregion

        #region Tray Icon Event Handlers

        /// <summary>
        /// Same path as File &gt; Exit: the flag is set first, so FormClosed does not repeat
        /// ExitApp.
        /// </summary>
        private void ExitNotifyIconToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            this.m_is_closing = true;
            ExitApp();
            Close();
        }

        private void RestoreNotifyIconToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            Restore();
        }

        #endregion

        #region Check if app is already running
        /// <summary>
        /// Counts processes that share this process's name, including this one. Two instances give
        /// a length of 2 and return true. Any other process with the same name also counts, and any
        /// exception makes it return false, so startup continues.
        /// </summary>
        private bool Check_If_Application_Is_Running()
        {
            bool running = false;
            try
            {
                Process currentProcess = Process.GetCurrentProcess();

                Process[] currentProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                if (currentProcesses.Length > 1)
                {
                    running = true;
                }
            }
            catch
            {
                running = false;
            }

            return running;
        }
        #endregion


        private void AboutToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            m_about_dialog = new AboutECMServer();
            m_about_dialog.Owner = this;
            m_about_dialog.Show();
        }
        /// <summary>
        /// Subscribed in Load to the session-ending event. It only shows a message box and does not
        /// cancel the session end.
        /// </summary>
        public void OnShuttingDown(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {

            MessageBox.Show("onShuttingDown called.");
        }

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {         
            try
            {
                // Help.ShowHelp opens the table of contents of the named help file. Any exception,
                // such as a missing file, is shown to the user in a message box instead of
                // propagating.
                Help.ShowHelp(this, "ECMServer.chm", HelpNavigator.TableOfContents);
            }
            catch (System.Exception Excep)
            {
                MessageBox.Show(Excep.Message);
            }
        }
    }
}
