using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace ECMServer
{
    public partial class ECMServer : Form
    {
        internal System.Windows.Forms.MenuStrip MenuStrip1;
        internal System.Windows.Forms.ToolStripMenuItem FileToolStripMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem ExitToolStripMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem AboutToolStripMenuItem;
        internal System.Windows.Forms.ToolStrip ToolStrip1;
        internal System.Windows.Forms.StatusStrip StatusStrip1;
        internal System.Windows.Forms.ToolStripStatusLabel ECMConnectionStatusToolStripStatusLabel;
        internal System.Windows.Forms.ToolStripStatusLabel ToolStripStatusLabel2;
        internal System.Windows.Forms.ToolStripStatusLabel TCPListeningStatusToolStripStatusLabel;
        internal System.Windows.Forms.ToolStripButton ConnectToolStripButton;
        internal System.Windows.Forms.ToolStripButton DisconnectToolStripButton;
        internal System.Windows.Forms.ListBox ListBox1;
        internal System.Windows.Forms.ToolStripButton EnableRealtimeToolStripButton;
        internal System.Windows.Forms.ToolStripButton DisableRealtimeToolStripButton;
        internal System.Windows.Forms.ToolStripStatusLabel ToolStripStatusLabel1;
        internal System.Windows.Forms.ToolStripStatusLabel RealtimeToolStripStatusLabel;
        internal System.Windows.Forms.SplitContainer SplitContainer1;
        internal System.Windows.Forms.DataGridView DataGridView1;
        internal System.Windows.Forms.Label DebugLabel;
        internal System.Windows.Forms.ComboBox DebugLevelComboBox;
        internal System.Windows.Forms.Button ClearDebugLogButton;
        internal System.Windows.Forms.BindingSource ECMDataBindingSource;
        internal System.Windows.Forms.Button ClearDataLogButton;
        internal System.Windows.Forms.NotifyIcon NotifyIcon1;
        internal System.Windows.Forms.ContextMenuStrip NotifyIconContextMenuStrip;
        internal System.Windows.Forms.ToolStripMenuItem RestoreNotifyIconToolStripMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem ExitNotifyIconToolStripMenuItem;
        private ToolStripMenuItem SettingstoolStripMenutem1;
        private ToolStripMenuItem CommtoolStripMenuItem;
        private ToolStripMenuItem OptiontoolStripMenuItem;
        private ToolStripMenuItem ConfigtoolStripMenuItem;
        private Panel panel1;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem columnsToolStripMenuItem;
        private ToolStripMenuItem CH1WattsToolStripMenuItem;
        private ToolStripMenuItem CH2WattsToolStripMenuItem;
        private ToolStripMenuItem AUX1WattsToolStripMenuItem;
        private ToolStripMenuItem AUX2WattsToolStripMenuItem;
        private ToolStripMenuItem AUX3WattsToolStripMenuItem;
        private ToolStripMenuItem AUX4WattsToolStripMenuItem;
        private ToolStripMenuItem AUX5WattsToolStripMenuItem;
        private ToolStripMenuItem CH1KWhToolStripMenuItem;
        private ToolStripMenuItem CH2KWhToolStripMenuItem;
        private ToolStripMenuItem VoltsToolStripMenuItem;
        private ToolStripMenuItem CH1AmpsToolStripMenuItem;
        private ToolStripMenuItem CH2AmpsToolStripMenuItem;
        private ToolStripMenuItem CH1WattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH2WattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH1TotalWattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH2TotalWattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH1PolarizedWattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH2PolarizedWattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH1TotalPolarizedWattSecondsToolStripMenuItem;
        private ToolStripMenuItem CH2TotalPolarizedWattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX2WattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX3WattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX1WattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX4WattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX5WattSecondsToolStripMenuItem;
        private ToolStripMenuItem AUX5DCVoltsToolStripMenuItem;
        private ToolStripMenuItem CH1PolarityToolStripMenuItem;
        private ToolStripMenuItem CH2PolarityToolStripMenuItem;
        private ToolStripMenuItem contentsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem aboutToolStripMenuItem1;
        private HelpProvider helpProvider1;
        private ToolStripMenuItem ChartsToolStripMenuItem;
        private ToolStripMenuItem ChartToolStripMenuItem1;
        private ToolStripButton ECM1240ToolStripButton;
        private ToolStripButton ECM1220ToolStripButton;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                    // Mono's NotifyIcon does not join the container; left to its finalizer it
                    // hangs or fails at exit beside a system tray.
                    NotifyIcon1.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Windows Form Designer generated code

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ECMServer));
            MenuStrip1 = new System.Windows.Forms.MenuStrip();
            FileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            SettingstoolStripMenutem1 = new System.Windows.Forms.ToolStripMenuItem();
            CommtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            OptiontoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ConfigtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            columnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX1WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX2WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX3WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX4WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX5WattsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1KWhToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2KWhToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            VoltsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1AmpsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2AmpsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1TotalWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2TotalWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1PolarizedWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2PolarizedWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1TotalPolarizedWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2TotalPolarizedWattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX1WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX2WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX3WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX4WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX5WattSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AUX5DCVoltsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH1PolarityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CH2PolarityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ChartsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ChartToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            AboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            ToolStrip1 = new System.Windows.Forms.ToolStrip();
            ConnectToolStripButton = new System.Windows.Forms.ToolStripButton();
            DisconnectToolStripButton = new System.Windows.Forms.ToolStripButton();
            EnableRealtimeToolStripButton = new System.Windows.Forms.ToolStripButton();
            DisableRealtimeToolStripButton = new System.Windows.Forms.ToolStripButton();
            ECM1240ToolStripButton = new System.Windows.Forms.ToolStripButton();
            ECM1220ToolStripButton = new System.Windows.Forms.ToolStripButton();
            StatusStrip1 = new System.Windows.Forms.StatusStrip();
            ECMConnectionStatusToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            RealtimeToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            ToolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            ToolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            TCPListeningStatusToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            ListBox1 = new System.Windows.Forms.ListBox();
            SplitContainer1 = new System.Windows.Forms.SplitContainer();
            DataGridView1 = new System.Windows.Forms.DataGridView();
            panel1 = new System.Windows.Forms.Panel();
            ClearDataLogButton = new System.Windows.Forms.Button();
            ClearDebugLogButton = new System.Windows.Forms.Button();
            DebugLabel = new System.Windows.Forms.Label();
            DebugLevelComboBox = new System.Windows.Forms.ComboBox();
            NotifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            NotifyIconContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            RestoreNotifyIconToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ExitNotifyIconToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            helpProvider1 = new System.Windows.Forms.HelpProvider();
            ECMDataBindingSource = new System.Windows.Forms.BindingSource(components);
            MenuStrip1.SuspendLayout();
            ToolStrip1.SuspendLayout();
            StatusStrip1.SuspendLayout();
            SplitContainer1.Panel1.SuspendLayout();
            SplitContainer1.Panel2.SuspendLayout();
            SplitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)DataGridView1).BeginInit();
            panel1.SuspendLayout();
            NotifyIconContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)ECMDataBindingSource).BeginInit();
            SuspendLayout();
            // 
            // MenuStrip1
            // 
            MenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            FileToolStripMenuItem,
            SettingstoolStripMenutem1,
            viewToolStripMenuItem,
            ChartsToolStripMenuItem,
            AboutToolStripMenuItem});
            MenuStrip1.Location = new System.Drawing.Point(0, 0);
            MenuStrip1.Name = "MenuStrip1";
            MenuStrip1.Size = new System.Drawing.Size(868, 24);
            MenuStrip1.TabIndex = 0;
            MenuStrip1.Text = "MenuStrip1";
            // 
            // FileToolStripMenuItem
            // 
            FileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { ExitToolStripMenuItem });
            FileToolStripMenuItem.Name = "FileToolStripMenuItem";
            FileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            FileToolStripMenuItem.Text = "File";
            // 
            // ExitToolStripMenuItem
            // 
            ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            ExitToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            ExitToolStripMenuItem.Text = "Exit";
            ExitToolStripMenuItem.Click += new System.EventHandler(ExitToolStripMenuItem_Click);
            // 
            // SettingstoolStripMenutem1
            // 
            SettingstoolStripMenutem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            CommtoolStripMenuItem,
            OptiontoolStripMenuItem,
            ConfigtoolStripMenuItem});
            SettingstoolStripMenutem1.Name = "SettingstoolStripMenutem1";
            SettingstoolStripMenutem1.Size = new System.Drawing.Size(58, 20);
            SettingstoolStripMenutem1.Text = "Settings";
            // 
            // CommtoolStripMenuItem
            // 
            CommtoolStripMenuItem.Name = "CommtoolStripMenuItem";
            CommtoolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            CommtoolStripMenuItem.Text = "Communications...";
            CommtoolStripMenuItem.ToolTipText = "Configure ECM communication options.";
            CommtoolStripMenuItem.Click += new System.EventHandler(CommtoolStripMenuItem_Click);
            // 
            // OptiontoolStripMenuItem
            // 
            OptiontoolStripMenuItem.Name = "OptiontoolStripMenuItem";
            OptiontoolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            OptiontoolStripMenuItem.Text = "Options...";
            OptiontoolStripMenuItem.ToolTipText = "Configure startup options.";
            OptiontoolStripMenuItem.Click += new System.EventHandler(OptiontoolStripMenuItem_Click);
            // 
            // ConfigtoolStripMenuItem
            // 
            ConfigtoolStripMenuItem.Name = "ConfigtoolStripMenuItem";
            ConfigtoolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            ConfigtoolStripMenuItem.Text = "ECM Configuration...";
            ConfigtoolStripMenuItem.ToolTipText = "Configure ECM settings.";
            ConfigtoolStripMenuItem.Click += new System.EventHandler(ConfigtoolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { columnsToolStripMenuItem });
            viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            viewToolStripMenuItem.Text = "View";
            // 
            // columnsToolStripMenuItem
            // 
            columnsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            CH1WattsToolStripMenuItem,
            CH2WattsToolStripMenuItem,
            AUX1WattsToolStripMenuItem,
            AUX2WattsToolStripMenuItem,
            AUX3WattsToolStripMenuItem,
            AUX4WattsToolStripMenuItem,
            AUX5WattsToolStripMenuItem,
            CH1KWhToolStripMenuItem,
            CH2KWhToolStripMenuItem,
            VoltsToolStripMenuItem,
            CH1AmpsToolStripMenuItem,
            CH2AmpsToolStripMenuItem,
            CH1WattSecondsToolStripMenuItem,
            CH2WattSecondsToolStripMenuItem,
            CH1TotalWattSecondsToolStripMenuItem,
            CH2TotalWattSecondsToolStripMenuItem,
            CH1PolarizedWattSecondsToolStripMenuItem,
            CH2PolarizedWattSecondsToolStripMenuItem,
            CH1TotalPolarizedWattSecondsToolStripMenuItem,
            CH2TotalPolarizedWattSecondsToolStripMenuItem,
            AUX1WattSecondsToolStripMenuItem,
            AUX2WattSecondsToolStripMenuItem,
            AUX3WattSecondsToolStripMenuItem,
            AUX4WattSecondsToolStripMenuItem,
            AUX5WattSecondsToolStripMenuItem,
            AUX5DCVoltsToolStripMenuItem,
            CH1PolarityToolStripMenuItem,
            CH2PolarityToolStripMenuItem});
            columnsToolStripMenuItem.Name = "columnsToolStripMenuItem";
            columnsToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            columnsToolStripMenuItem.Text = "Columns";
            // 
            // CH1WattsToolStripMenuItem
            // 
            CH1WattsToolStripMenuItem.Checked = true;
            CH1WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1WattsToolStripMenuItem.Name = "CH1WattsToolStripMenuItem";
            CH1WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1WattsToolStripMenuItem.Text = "CH1 Watts";
            CH1WattsToolStripMenuItem.Click += new System.EventHandler(CH1WattsToolStripMenuItem_Click);
            // 
            // CH2WattsToolStripMenuItem
            // 
            CH2WattsToolStripMenuItem.Checked = true;
            CH2WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2WattsToolStripMenuItem.Name = "CH2WattsToolStripMenuItem";
            CH2WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2WattsToolStripMenuItem.Text = "CH2 Watts";
            CH2WattsToolStripMenuItem.Click += new System.EventHandler(CH2WattsToolStripMenuItem_Click);
            // 
            // AUX1WattsToolStripMenuItem
            // 
            AUX1WattsToolStripMenuItem.Checked = true;
            AUX1WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX1WattsToolStripMenuItem.Name = "AUX1WattsToolStripMenuItem";
            AUX1WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX1WattsToolStripMenuItem.Text = "AUX1 Watts";
            AUX1WattsToolStripMenuItem.Click += new System.EventHandler(AUX1WattsToolStripMenuItem_Click);
            // 
            // AUX2WattsToolStripMenuItem
            // 
            AUX2WattsToolStripMenuItem.Checked = true;
            AUX2WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX2WattsToolStripMenuItem.Name = "AUX2WattsToolStripMenuItem";
            AUX2WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX2WattsToolStripMenuItem.Text = "AUX2 Watts";
            AUX2WattsToolStripMenuItem.Click += new System.EventHandler(AUX2WattsToolStripMenuItem_Click);
            // 
            // AUX3WattsToolStripMenuItem
            // 
            AUX3WattsToolStripMenuItem.Checked = true;
            AUX3WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX3WattsToolStripMenuItem.Name = "AUX3WattsToolStripMenuItem";
            AUX3WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX3WattsToolStripMenuItem.Text = "AUX3 Watts";
            AUX3WattsToolStripMenuItem.Click += new System.EventHandler(AUX3WattsToolStripMenuItem_Click);
            // 
            // AUX4WattsToolStripMenuItem
            // 
            AUX4WattsToolStripMenuItem.Checked = true;
            AUX4WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX4WattsToolStripMenuItem.Name = "AUX4WattsToolStripMenuItem";
            AUX4WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX4WattsToolStripMenuItem.Text = "AUX4 Watts";
            AUX4WattsToolStripMenuItem.Click += new System.EventHandler(AUX4WattsToolStripMenuItem_Click);
            // 
            // AUX5WattsToolStripMenuItem
            // 
            AUX5WattsToolStripMenuItem.Checked = true;
            AUX5WattsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX5WattsToolStripMenuItem.Name = "AUX5WattsToolStripMenuItem";
            AUX5WattsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX5WattsToolStripMenuItem.Text = "AUX5 Watts";
            AUX5WattsToolStripMenuItem.Click += new System.EventHandler(AUX5WattsToolStripMenuItem_Click);
            // 
            // CH1KWhToolStripMenuItem
            // 
            CH1KWhToolStripMenuItem.Checked = true;
            CH1KWhToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1KWhToolStripMenuItem.Name = "CH1KWhToolStripMenuItem";
            CH1KWhToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1KWhToolStripMenuItem.Text = "CH1 KWh";
            CH1KWhToolStripMenuItem.Click += new System.EventHandler(CH1KWhToolStripMenuItem_Click);
            // 
            // CH2KWhToolStripMenuItem
            // 
            CH2KWhToolStripMenuItem.Checked = true;
            CH2KWhToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2KWhToolStripMenuItem.Name = "CH2KWhToolStripMenuItem";
            CH2KWhToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2KWhToolStripMenuItem.Text = "CH2 KWh";
            CH2KWhToolStripMenuItem.Click += new System.EventHandler(CH2KWhToolStripMenuItem_Click);
            // 
            // VoltsToolStripMenuItem
            // 
            VoltsToolStripMenuItem.Checked = true;
            VoltsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            VoltsToolStripMenuItem.Name = "VoltsToolStripMenuItem";
            VoltsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            VoltsToolStripMenuItem.Text = "Volts";
            VoltsToolStripMenuItem.Click += new System.EventHandler(VoltsToolStripMenuItem_Click);
            // 
            // CH1AmpsToolStripMenuItem
            // 
            CH1AmpsToolStripMenuItem.Checked = true;
            CH1AmpsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1AmpsToolStripMenuItem.Name = "CH1AmpsToolStripMenuItem";
            CH1AmpsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1AmpsToolStripMenuItem.Text = "CH1 Amps";
            CH1AmpsToolStripMenuItem.Click += new System.EventHandler(CH1AmpsToolStripMenuItem_Click);
            // 
            // CH2AmpsToolStripMenuItem
            // 
            CH2AmpsToolStripMenuItem.Checked = true;
            CH2AmpsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2AmpsToolStripMenuItem.Name = "CH2AmpsToolStripMenuItem";
            CH2AmpsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2AmpsToolStripMenuItem.Text = "CH2 Amps";
            CH2AmpsToolStripMenuItem.Click += new System.EventHandler(CH2AmpsToolStripMenuItem_Click);
            // 
            // CH1WattSecondsToolStripMenuItem
            // 
            CH1WattSecondsToolStripMenuItem.Checked = true;
            CH1WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1WattSecondsToolStripMenuItem.Name = "CH1WattSecondsToolStripMenuItem";
            CH1WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1WattSecondsToolStripMenuItem.Text = "CH1 Watt Seconds";
            CH1WattSecondsToolStripMenuItem.Click += new System.EventHandler(CH1WattSecondsToolStripMenuItem_Click);
            // 
            // CH2WattSecondsToolStripMenuItem
            // 
            CH2WattSecondsToolStripMenuItem.Checked = true;
            CH2WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2WattSecondsToolStripMenuItem.Name = "CH2WattSecondsToolStripMenuItem";
            CH2WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2WattSecondsToolStripMenuItem.Text = "CH2 Watt Seconds";
            CH2WattSecondsToolStripMenuItem.Click += new System.EventHandler(CH2WattSecondsToolStripMenuItem_Click);
            // 
            // CH1TotalWattSecondsToolStripMenuItem
            // 
            CH1TotalWattSecondsToolStripMenuItem.Checked = true;
            CH1TotalWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1TotalWattSecondsToolStripMenuItem.Name = "CH1TotalWattSecondsToolStripMenuItem";
            CH1TotalWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1TotalWattSecondsToolStripMenuItem.Text = "CH1 Total Watt Seconds";
            CH1TotalWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH1TotalWattSecondsToolStripMenuItem_Click);
            // 
            // CH2TotalWattSecondsToolStripMenuItem
            // 
            CH2TotalWattSecondsToolStripMenuItem.Checked = true;
            CH2TotalWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2TotalWattSecondsToolStripMenuItem.Name = "CH2TotalWattSecondsToolStripMenuItem";
            CH2TotalWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2TotalWattSecondsToolStripMenuItem.Text = "CH2 Total Watt Seconds";
            CH2TotalWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH2TotalWattSecondsToolStripMenuItem_Click);
            // 
            // CH1PolarizedWattSecondsToolStripMenuItem
            // 
            CH1PolarizedWattSecondsToolStripMenuItem.Checked = true;
            CH1PolarizedWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1PolarizedWattSecondsToolStripMenuItem.Name = "CH1PolarizedWattSecondsToolStripMenuItem";
            CH1PolarizedWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1PolarizedWattSecondsToolStripMenuItem.Text = "CH1 Polarized Watt Seconds";
            CH1PolarizedWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH1PolarizedWattSecondsToolStripMenuItem_Click);
            // 
            // CH2PolarizedWattSecondsToolStripMenuItem
            // 
            CH2PolarizedWattSecondsToolStripMenuItem.Checked = true;
            CH2PolarizedWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2PolarizedWattSecondsToolStripMenuItem.Name = "CH2PolarizedWattSecondsToolStripMenuItem";
            CH2PolarizedWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2PolarizedWattSecondsToolStripMenuItem.Text = "CH2 Polarized Watt Seconds";
            CH2PolarizedWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH2PolarizedWattSecondsToolStripMenuItem_Click);
            // 
            // CH1TotalPolarizedWattSecondsToolStripMenuItem
            // 
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Checked = true;
            CH1TotalPolarizedWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Name = "CH1TotalPolarizedWattSecondsToolStripMenuItem";
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Text = "CH1 Total Polarized Watt Seconds";
            CH1TotalPolarizedWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH1TotalPolarizedWattSecondsToolStripMenuItem_Click);
            // 
            // CH2TotalPolarizedWattSecondsToolStripMenuItem
            // 
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Checked = true;
            CH2TotalPolarizedWattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Name = "CH2TotalPolarizedWattSecondsToolStripMenuItem";
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Text = "CH2 Total Polarized Watt Seconds";
            CH2TotalPolarizedWattSecondsToolStripMenuItem.Click += new System.EventHandler(CH2TotalPolarizedWattSecondsToolStripMenuItem_Click);
            // 
            // AUX1WattSecondsToolStripMenuItem
            // 
            AUX1WattSecondsToolStripMenuItem.Checked = true;
            AUX1WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX1WattSecondsToolStripMenuItem.Name = "AUX1WattSecondsToolStripMenuItem";
            AUX1WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX1WattSecondsToolStripMenuItem.Text = "AUX 1 Watt Sec.";
            AUX1WattSecondsToolStripMenuItem.Click += new System.EventHandler(AUX1WattSecondsToolStripMenuItem_Click);
            // 
            // AUX2WattSecondsToolStripMenuItem
            // 
            AUX2WattSecondsToolStripMenuItem.Checked = true;
            AUX2WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX2WattSecondsToolStripMenuItem.Name = "AUX2WattSecondsToolStripMenuItem";
            AUX2WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX2WattSecondsToolStripMenuItem.Text = "AUX 2 Watt Sec.";
            AUX2WattSecondsToolStripMenuItem.Click += new System.EventHandler(AUX2WattSecondsToolStripMenuItem_Click);
            // 
            // AUX3WattSecondsToolStripMenuItem
            // 
            AUX3WattSecondsToolStripMenuItem.Checked = true;
            AUX3WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX3WattSecondsToolStripMenuItem.Name = "AUX3WattSecondsToolStripMenuItem";
            AUX3WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX3WattSecondsToolStripMenuItem.Text = "AUX 3 Watt Sec.";
            AUX3WattSecondsToolStripMenuItem.Click += new System.EventHandler(AUX3WattSecondsToolStripMenuItem_Click);
            // 
            // AUX4WattSecondsToolStripMenuItem
            // 
            AUX4WattSecondsToolStripMenuItem.Checked = true;
            AUX4WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX4WattSecondsToolStripMenuItem.Name = "AUX4WattSecondsToolStripMenuItem";
            AUX4WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX4WattSecondsToolStripMenuItem.Text = "AUX 4 Watt Sec.";
            AUX4WattSecondsToolStripMenuItem.Click += new System.EventHandler(AUX4WattSecondsToolStripMenuItem_Click);
            // 
            // AUX5WattSecondsToolStripMenuItem
            // 
            AUX5WattSecondsToolStripMenuItem.Checked = true;
            AUX5WattSecondsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX5WattSecondsToolStripMenuItem.Name = "AUX5WattSecondsToolStripMenuItem";
            AUX5WattSecondsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX5WattSecondsToolStripMenuItem.Text = "AUX 5 Watt Sec.";
            AUX5WattSecondsToolStripMenuItem.Click += new System.EventHandler(AUX5WattSecondsToolStripMenuItem_Click);
            // 
            // AUX5DCVoltsToolStripMenuItem
            // 
            AUX5DCVoltsToolStripMenuItem.Checked = true;
            AUX5DCVoltsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            AUX5DCVoltsToolStripMenuItem.Name = "AUX5DCVoltsToolStripMenuItem";
            AUX5DCVoltsToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            AUX5DCVoltsToolStripMenuItem.Text = "AUX 5 DC Volts";
            AUX5DCVoltsToolStripMenuItem.Click += new System.EventHandler(AUX5DCVoltsToolStripMenuItem_Click);
            // 
            // CH1PolarityToolStripMenuItem
            // 
            CH1PolarityToolStripMenuItem.Checked = true;
            CH1PolarityToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH1PolarityToolStripMenuItem.Name = "CH1PolarityToolStripMenuItem";
            CH1PolarityToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH1PolarityToolStripMenuItem.Text = "CH1 Polarity";
            CH1PolarityToolStripMenuItem.Click += new System.EventHandler(CH1PolarityToolStripMenuItem_Click);
            // 
            // CH2PolarityToolStripMenuItem
            // 
            CH2PolarityToolStripMenuItem.Checked = true;
            CH2PolarityToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            CH2PolarityToolStripMenuItem.Name = "CH2PolarityToolStripMenuItem";
            CH2PolarityToolStripMenuItem.Size = new System.Drawing.Size(248, 22);
            CH2PolarityToolStripMenuItem.Text = "CH2 Polarity";
            CH2PolarityToolStripMenuItem.Click += new System.EventHandler(CH2PolarityToolStripMenuItem_Click);
            // 
            // ChartsToolStripMenuItem
            // 
            ChartsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { ChartToolStripMenuItem1 });
            ChartsToolStripMenuItem.Name = "ChartsToolStripMenuItem";
            ChartsToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
            ChartsToolStripMenuItem.Text = "Charts";
            ChartsToolStripMenuItem.Visible = false;
            // 
            // ChartToolStripMenuItem1
            // 
            ChartToolStripMenuItem1.Name = "ChartToolStripMenuItem1";
            ChartToolStripMenuItem1.Size = new System.Drawing.Size(78, 22);
            // 
            // AboutToolStripMenuItem
            // 
            AboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            contentsToolStripMenuItem,
            toolStripSeparator1,
            aboutToolStripMenuItem1});
            AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            AboutToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            AboutToolStripMenuItem.Text = "Help";
            // 
            // contentsToolStripMenuItem
            // 
            contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            contentsToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            contentsToolStripMenuItem.Text = "Contents";
            contentsToolStripMenuItem.Click += new System.EventHandler(contentsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(170, 6);
            // 
            // aboutToolStripMenuItem1
            // 
            aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            aboutToolStripMenuItem1.Size = new System.Drawing.Size(173, 22);
            aboutToolStripMenuItem1.Text = "About ECM Server";
            aboutToolStripMenuItem1.Click += new System.EventHandler(AboutToolStripMenuItem_Click);
            // 
            // ToolStrip1
            // 
            ToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            ToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            ConnectToolStripButton,
            DisconnectToolStripButton,
            EnableRealtimeToolStripButton,
            DisableRealtimeToolStripButton,
            ECM1240ToolStripButton,
            ECM1220ToolStripButton});
            ToolStrip1.Location = new System.Drawing.Point(0, 24);
            ToolStrip1.Name = "ToolStrip1";
            ToolStrip1.Size = new System.Drawing.Size(868, 25);
            ToolStrip1.TabIndex = 2;
            ToolStrip1.Text = "ToolStrip1";
            // 
            // ConnectToolStripButton
            // 
            ConnectToolStripButton.Image = (System.Drawing.Image)resources.GetObject("ConnectToolStripButton.Image");
            ConnectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            ConnectToolStripButton.Name = "ConnectToolStripButton";
            ConnectToolStripButton.Size = new System.Drawing.Size(91, 22);
            ConnectToolStripButton.Text = "ECM Connect";
            ConnectToolStripButton.Click += new System.EventHandler(ConnectToolStripButton_Click);
            // 
            // DisconnectToolStripButton
            // 
            DisconnectToolStripButton.Image = (System.Drawing.Image)resources.GetObject("DisconnectToolStripButton.Image");
            DisconnectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            DisconnectToolStripButton.Name = "DisconnectToolStripButton";
            DisconnectToolStripButton.Size = new System.Drawing.Size(103, 22);
            DisconnectToolStripButton.Text = "ECM Disconnect";
            DisconnectToolStripButton.Click += new System.EventHandler(DisconnectToolStripButton_Click);
            // 
            // EnableRealtimeToolStripButton
            // 
            EnableRealtimeToolStripButton.Image = (System.Drawing.Image)resources.GetObject("EnableRealtimeToolStripButton.Image");
            EnableRealtimeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            EnableRealtimeToolStripButton.Name = "EnableRealtimeToolStripButton";
            EnableRealtimeToolStripButton.Size = new System.Drawing.Size(122, 22);
            EnableRealtimeToolStripButton.Text = "Enable Data Display";
            EnableRealtimeToolStripButton.Click += new System.EventHandler(EnableRealtimeToolStripButton_Click);
            // 
            // DisableRealtimeToolStripButton
            // 
            DisableRealtimeToolStripButton.Image = (System.Drawing.Image)resources.GetObject("DisableRealtimeToolStripButton.Image");
            DisableRealtimeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            DisableRealtimeToolStripButton.Name = "DisableRealtimeToolStripButton";
            DisableRealtimeToolStripButton.Size = new System.Drawing.Size(124, 22);
            DisableRealtimeToolStripButton.Text = "Disable Data Display";
            DisableRealtimeToolStripButton.Click += new System.EventHandler(DisableRealtimeToolStripButton_Click);
            // 
            // ECM1240ToolStripButton
            // 
            ECM1240ToolStripButton.Image = (System.Drawing.Image)resources.GetObject("ECM1240ToolStripButton.Image");
            ECM1240ToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            ECM1240ToolStripButton.Name = "ECM1240ToolStripButton";
            ECM1240ToolStripButton.Size = new System.Drawing.Size(76, 22);
            ECM1240ToolStripButton.Text = "ECM-1240";
            ECM1240ToolStripButton.Click += new System.EventHandler(ECM1240ToolStripButton_Click);
            // 
            // ECM1220ToolStripButton
            // 
            ECM1220ToolStripButton.Image = (System.Drawing.Image)resources.GetObject("ECM1220ToolStripButton.Image");
            ECM1220ToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            ECM1220ToolStripButton.Name = "ECM1220ToolStripButton";
            ECM1220ToolStripButton.Size = new System.Drawing.Size(76, 22);
            ECM1220ToolStripButton.Text = "ECM-1220";
            ECM1220ToolStripButton.ToolTipText = "Set device type to ECM-1220";
            ECM1220ToolStripButton.Click += new System.EventHandler(ECM1220ToolStripButton_Click);
            // 
            // StatusStrip1
            // 
            StatusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            ECMConnectionStatusToolStripStatusLabel,
            RealtimeToolStripStatusLabel,
            ToolStripStatusLabel1,
            ToolStripStatusLabel2,
            TCPListeningStatusToolStripStatusLabel});
            StatusStrip1.Location = new System.Drawing.Point(0, 384);
            StatusStrip1.Name = "StatusStrip1";
            StatusStrip1.Size = new System.Drawing.Size(868, 22);
            StatusStrip1.TabIndex = 3;
            StatusStrip1.Text = "StatusStrip1";
            // 
            // ECMConnectionStatusToolStripStatusLabel
            // 
            ECMConnectionStatusToolStripStatusLabel.AutoSize = false;
            ECMConnectionStatusToolStripStatusLabel.Name = "ECMConnectionStatusToolStripStatusLabel";
            ECMConnectionStatusToolStripStatusLabel.Size = new System.Drawing.Size(120, 17);
            ECMConnectionStatusToolStripStatusLabel.Text = "ECM Disconnected";
            // 
            // RealtimeToolStripStatusLabel
            // 
            RealtimeToolStripStatusLabel.AutoSize = false;
            RealtimeToolStripStatusLabel.Name = "RealtimeToolStripStatusLabel";
            RealtimeToolStripStatusLabel.Size = new System.Drawing.Size(120, 17);
            RealtimeToolStripStatusLabel.Text = "Realtime Disabled";
            // 
            // ToolStripStatusLabel1
            // 
            ToolStripStatusLabel1.Name = "ToolStripStatusLabel1";
            ToolStripStatusLabel1.Size = new System.Drawing.Size(246, 17);
            ToolStripStatusLabel1.Spring = true;
            // 
            // ToolStripStatusLabel2
            // 
            ToolStripStatusLabel2.Name = "ToolStripStatusLabel2";
            ToolStripStatusLabel2.Size = new System.Drawing.Size(246, 17);
            ToolStripStatusLabel2.Spring = true;
            // 
            // TCPListeningStatusToolStripStatusLabel
            // 
            TCPListeningStatusToolStripStatusLabel.AutoSize = false;
            TCPListeningStatusToolStripStatusLabel.Name = "TCPListeningStatusToolStripStatusLabel";
            TCPListeningStatusToolStripStatusLabel.Size = new System.Drawing.Size(120, 17);
            TCPListeningStatusToolStripStatusLabel.Text = "No TCP Connections";
            // 
            // ListBox1
            // 
            ListBox1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            ListBox1.FormattingEnabled = true;
            ListBox1.Location = new System.Drawing.Point(0, 28);
            ListBox1.Name = "ListBox1";
            ListBox1.Size = new System.Drawing.Size(868, 69);
            ListBox1.TabIndex = 4;
            // 
            // SplitContainer1
            // 
            SplitContainer1.Dock = DockStyle.Fill;
            SplitContainer1.Location = new System.Drawing.Point(0, 49);
            SplitContainer1.Name = "SplitContainer1";
            SplitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitContainer1.Panel1
            // 
            SplitContainer1.Panel1.Controls.Add(DataGridView1);
            // 
            // SplitContainer1.Panel2
            // 
            SplitContainer1.Panel2.Controls.Add(panel1);
            SplitContainer1.Panel2.Controls.Add(ClearDebugLogButton);
            SplitContainer1.Panel2.Controls.Add(DebugLabel);
            SplitContainer1.Panel2.Controls.Add(DebugLevelComboBox);
            SplitContainer1.Panel2.Controls.Add(ListBox1);
            SplitContainer1.Size = new System.Drawing.Size(868, 335);
            SplitContainer1.SplitterDistance = 233;
            SplitContainer1.TabIndex = 5;
            // 
            // DataGridView1
            // 
            DataGridView1.AllowUserToAddRows = false;
            DataGridView1.AllowUserToDeleteRows = false;
            DataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGridView1.Dock = DockStyle.Fill;
            DataGridView1.Location = new System.Drawing.Point(0, 0);
            DataGridView1.Name = "DataGridView1";
            DataGridView1.ReadOnly = true;
            DataGridView1.RowHeadersVisible = false;
            DataGridView1.Size = new System.Drawing.Size(868, 233);
            DataGridView1.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Controls.Add(ClearDataLogButton);
            panel1.Location = new System.Drawing.Point(759, 2);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(109, 25);
            panel1.TabIndex = 10;
            // 
            // ClearDataLogButton
            // 
            ClearDataLogButton.Location = new System.Drawing.Point(3, 1);
            ClearDataLogButton.Name = "ClearDataLogButton";
            ClearDataLogButton.Size = new System.Drawing.Size(103, 23);
            ClearDataLogButton.TabIndex = 9;
            ClearDataLogButton.Text = "Clear Data Log";
            ClearDataLogButton.UseVisualStyleBackColor = true;
            ClearDataLogButton.Click += new System.EventHandler(ClearDataLogButton_Click);
            // 
            // ClearDebugLogButton
            // 
            ClearDebugLogButton.Location = new System.Drawing.Point(207, 4);
            ClearDebugLogButton.Name = "ClearDebugLogButton";
            ClearDebugLogButton.Size = new System.Drawing.Size(75, 23);
            ClearDebugLogButton.TabIndex = 8;
            ClearDebugLogButton.Text = "Clear Debug Log";
            ClearDebugLogButton.UseVisualStyleBackColor = true;
            ClearDebugLogButton.Click += new System.EventHandler(ClearDebugLogButton_Click);
            // 
            // DebugLabel
            // 
            DebugLabel.AutoSize = true;
            DebugLabel.Location = new System.Drawing.Point(3, 9);
            DebugLabel.Name = "DebugLabel";
            DebugLabel.Size = new System.Drawing.Size(71, 13);
            DebugLabel.TabIndex = 7;
            DebugLabel.Text = "Debug Level:";
            DebugLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DebugLevelComboBox
            // 
            DebugLevelComboBox.FormattingEnabled = true;
            DebugLevelComboBox.Location = new System.Drawing.Point(80, 6);
            DebugLevelComboBox.Name = "DebugLevelComboBox";
            DebugLevelComboBox.Size = new System.Drawing.Size(121, 21);
            DebugLevelComboBox.TabIndex = 6;
            DebugLevelComboBox.SelectedIndexChanged += new System.EventHandler(DebugLevelToolStripComboBox_SelectedIndexChanged);
            // 
            // NotifyIcon1
            // 
            NotifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            NotifyIcon1.BalloonTipText = "Blah Blah Blah";
            NotifyIcon1.BalloonTipTitle = "ECMServer";
            NotifyIcon1.ContextMenuStrip = NotifyIconContextMenuStrip;
            NotifyIcon1.Icon = (System.Drawing.Icon)resources.GetObject("NotifyIcon1.Icon");
            NotifyIcon1.Text = "ECMServer";
            NotifyIcon1.Visible = true;
            NotifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon1_MouseDoubleClick);
            // 
            // NotifyIconContextMenuStrip
            // 
            NotifyIconContextMenuStrip.Items.AddRange(new ToolStripItem[] { RestoreNotifyIconToolStripMenuItem, ExitNotifyIconToolStripMenuItem });
            NotifyIconContextMenuStrip.Name = "NotifyIconContextMenuStrip";
            NotifyIconContextMenuStrip.Size = new System.Drawing.Size(124, 48);
            // 
            // RestoreNotifyIconToolStripMenuItem
            // 
            RestoreNotifyIconToolStripMenuItem.Name = "RestoreNotifyIconToolStripMenuItem";
            RestoreNotifyIconToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            RestoreNotifyIconToolStripMenuItem.Text = "Restore";
            RestoreNotifyIconToolStripMenuItem.Click += new System.EventHandler(RestoreNotifyIconToolStripMenuItem_Click);
            // 
            // ExitNotifyIconToolStripMenuItem
            // 
            ExitNotifyIconToolStripMenuItem.Name = "ExitNotifyIconToolStripMenuItem";
            ExitNotifyIconToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            ExitNotifyIconToolStripMenuItem.Text = "Exit";
            ExitNotifyIconToolStripMenuItem.Click += new System.EventHandler(ExitNotifyIconToolStripMenuItem_Click);
            // 
            // helpProvider1
            // 
            helpProvider1.HelpNamespace = "P:\\src\\fenvora\\ECMServer\\ECMServer\\HelpFiles\\ECMServer.chm";
            // 
            // ECMServer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(868, 406);
            Controls.Add(SplitContainer1);
            Controls.Add(StatusStrip1);
            Controls.Add(ToolStrip1);
            Controls.Add(MenuStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = MenuStrip1;
            Name = "ECMServer";
            Text = "ECMServer";
            Load += new System.EventHandler(ECMServer_Load);
            FormClosed += new System.Windows.Forms.FormClosedEventHandler(ECMServer_FormClosed);
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(ECMServer_FormClosing);
            Resize += new System.EventHandler(ECMServer_Resize);
            MenuStrip1.ResumeLayout(false);
            MenuStrip1.PerformLayout();
            ToolStrip1.ResumeLayout(false);
            ToolStrip1.PerformLayout();
            StatusStrip1.ResumeLayout(false);
            StatusStrip1.PerformLayout();
            SplitContainer1.Panel1.ResumeLayout(false);
            SplitContainer1.Panel2.ResumeLayout(false);
            SplitContainer1.Panel2.PerformLayout();
            SplitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)DataGridView1).EndInit();
            panel1.ResumeLayout(false);
            NotifyIconContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)ECMDataBindingSource).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion //Windows Form Designer generated code

    }
}
