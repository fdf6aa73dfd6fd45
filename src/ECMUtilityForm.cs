using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace ECMServer
{
    /// <summary>
    /// Reads and changes the monitor's own settings through the ECMServer. It must be shown with
    /// an ECMServer as its Owner, because the Load handler casts Owner to that type. The server
    /// sends Set CT only over the network, and polarity and reset only over the cable.
    /// </summary>
    public class ECMUtilityForm : System.Windows.Forms.Form
    {
        private ECMServer m_server;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button b_ReadSettings;
        private System.Windows.Forms.ListBox lb_Settings;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cb_Channel;
        private System.Windows.Forms.ComboBox cb_Mode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_Value;
        private System.Windows.Forms.Button b_SetCT;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button b_TogglePolarity1;
        private System.Windows.Forms.Button b_TogglePolarity2;
        private System.Windows.Forms.Label l_Polarity;
        private System.Windows.Forms.Button b_Reset;
        private System.Windows.Forms.Button b_utilityClose;

        public ECMUtilityForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void ECMUtilityForm_Load(object sender, EventArgs e)
        {
            // Owner is only set once the form is shown, so this cast cannot be done in the
            // constructor.
            m_server = (ECMServer)Owner;
            cb_Channel.SelectedIndex = 0;
            cb_Mode.SelectedIndex = 0;
            ShowPolarity();
        }

        private void b_ReadSettings_Click(object sender, EventArgs e)
        {
            SettingData s = m_server.GetSettings();

            lb_Settings.Items.Clear();
            lb_Settings.Items.Add("CT1 Type: " + s.CT1Type);
            lb_Settings.Items.Add("CT1 Range: " + s.CT1Range);
            lb_Settings.Items.Add("CT2 Type: " + s.CT2Type);
            lb_Settings.Items.Add("CT2 Range: " + s.CT2Range);
            lb_Settings.Items.Add("PT Type: " + s.PTType);
            lb_Settings.Items.Add("PT Range: " + s.PTRange);
            lb_Settings.Items.Add("Packet Frequency: " + s.PacketFrequency);
            lb_Settings.Items.Add("Storage Interval: " + s.StorageInterval);
            lb_Settings.Items.Add("Firmware Version: " + s.FirmwareVersion);
            lb_Settings.Items.Add("Device ID: " + s.DeviceID);
            lb_Settings.Items.Add("Serial Number: " + s.SerialNumber);
        }

        private void b_SetCT_Click(object sender, EventArgs e)
        {
            byte value;

            // The mode is the list position: 0 CT type, 1 CT range, 2 PT type, 3 PT range. A
            // value that is not a byte sends nothing.
            if (byte.TryParse(tb_Value.Text, out value))
                m_server.SetCT(cb_Channel.SelectedIndex + 1, cb_Mode.SelectedIndex, value);
        }

        private void b_TogglePolarity1_Click(object sender, EventArgs e)
        {
            m_server.TogglePolarity(1);
            ShowPolarity();
        }

        private void b_TogglePolarity2_Click(object sender, EventArgs e)
        {
            m_server.TogglePolarity(2);
            ShowPolarity();
        }

        private void b_Reset_Click(object sender, EventArgs e)
        {
            m_server.SetReset();
        }

        private void b_utilityClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The polarity comes from the latest packet, so a toggle shows once the next one is in.
        /// </summary>
        private void ShowPolarity()
        {
            l_Polarity.Text = "CH1 Polarity: " + m_server.Ch1Polarity + "   CH2 Polarity: " + m_server.Ch2Polarity;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.b_ReadSettings = new System.Windows.Forms.Button();
            this.lb_Settings = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cb_Channel = new System.Windows.Forms.ComboBox();
            this.cb_Mode = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_Value = new System.Windows.Forms.TextBox();
            this.b_SetCT = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.b_TogglePolarity1 = new System.Windows.Forms.Button();
            this.b_TogglePolarity2 = new System.Windows.Forms.Button();
            this.l_Polarity = new System.Windows.Forms.Label();
            this.b_Reset = new System.Windows.Forms.Button();
            this.b_utilityClose = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lb_Settings);
            this.groupBox1.Controls.Add(this.b_ReadSettings);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(250, 250);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Monitor Settings";
            // 
            // b_ReadSettings
            // 
            this.b_ReadSettings.Location = new System.Drawing.Point(15, 19);
            this.b_ReadSettings.Name = "b_ReadSettings";
            this.b_ReadSettings.Size = new System.Drawing.Size(100, 23);
            this.b_ReadSettings.TabIndex = 0;
            this.b_ReadSettings.Text = "Read Settings";
            this.b_ReadSettings.UseVisualStyleBackColor = true;
            this.b_ReadSettings.Click += new System.EventHandler(this.b_ReadSettings_Click);
            // 
            // lb_Settings
            // 
            this.lb_Settings.FormattingEnabled = true;
            this.lb_Settings.Location = new System.Drawing.Point(15, 48);
            this.lb_Settings.Name = "lb_Settings";
            this.lb_Settings.Size = new System.Drawing.Size(220, 186);
            this.lb_Settings.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.b_SetCT);
            this.groupBox2.Controls.Add(this.tb_Value);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.cb_Mode);
            this.groupBox2.Controls.Add(this.cb_Channel);
            this.groupBox2.Location = new System.Drawing.Point(274, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(250, 128);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "CT and PT (network)";
            // 
            // cb_Channel
            // 
            this.cb_Channel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Channel.FormattingEnabled = true;
            this.cb_Channel.Items.AddRange(new object[] {
            "CH1",
            "CH2"});
            this.cb_Channel.Location = new System.Drawing.Point(15, 19);
            this.cb_Channel.Name = "cb_Channel";
            this.cb_Channel.Size = new System.Drawing.Size(100, 21);
            this.cb_Channel.TabIndex = 0;
            // 
            // cb_Mode
            // 
            this.cb_Mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Mode.FormattingEnabled = true;
            this.cb_Mode.Items.AddRange(new object[] {
            "CT Type",
            "CT Range",
            "PT Type",
            "PT Range"});
            this.cb_Mode.Location = new System.Drawing.Point(124, 19);
            this.cb_Mode.Name = "cb_Mode";
            this.cb_Mode.Size = new System.Drawing.Size(111, 21);
            this.cb_Mode.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Value";
            // 
            // tb_Value
            // 
            this.tb_Value.Location = new System.Drawing.Point(124, 49);
            this.tb_Value.Name = "tb_Value";
            this.tb_Value.Size = new System.Drawing.Size(111, 20);
            this.tb_Value.TabIndex = 3;
            // 
            // b_SetCT
            // 
            this.b_SetCT.Location = new System.Drawing.Point(15, 86);
            this.b_SetCT.Name = "b_SetCT";
            this.b_SetCT.Size = new System.Drawing.Size(100, 23);
            this.b_SetCT.TabIndex = 4;
            this.b_SetCT.Text = "Set CT";
            this.b_SetCT.UseVisualStyleBackColor = true;
            this.b_SetCT.Click += new System.EventHandler(this.b_SetCT_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.b_Reset);
            this.groupBox3.Controls.Add(this.l_Polarity);
            this.groupBox3.Controls.Add(this.b_TogglePolarity2);
            this.groupBox3.Controls.Add(this.b_TogglePolarity1);
            this.groupBox3.Location = new System.Drawing.Point(274, 146);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(250, 116);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Polarity and Reset (cable)";
            // 
            // b_TogglePolarity1
            // 
            this.b_TogglePolarity1.Location = new System.Drawing.Point(15, 19);
            this.b_TogglePolarity1.Name = "b_TogglePolarity1";
            this.b_TogglePolarity1.Size = new System.Drawing.Size(111, 23);
            this.b_TogglePolarity1.TabIndex = 0;
            this.b_TogglePolarity1.Text = "Toggle CH1 Polarity";
            this.b_TogglePolarity1.UseVisualStyleBackColor = true;
            this.b_TogglePolarity1.Click += new System.EventHandler(this.b_TogglePolarity1_Click);
            // 
            // b_TogglePolarity2
            // 
            this.b_TogglePolarity2.Location = new System.Drawing.Point(130, 19);
            this.b_TogglePolarity2.Name = "b_TogglePolarity2";
            this.b_TogglePolarity2.Size = new System.Drawing.Size(111, 23);
            this.b_TogglePolarity2.TabIndex = 1;
            this.b_TogglePolarity2.Text = "Toggle CH2 Polarity";
            this.b_TogglePolarity2.UseVisualStyleBackColor = true;
            this.b_TogglePolarity2.Click += new System.EventHandler(this.b_TogglePolarity2_Click);
            // 
            // l_Polarity
            // 
            this.l_Polarity.AutoSize = true;
            this.l_Polarity.Location = new System.Drawing.Point(12, 52);
            this.l_Polarity.Name = "l_Polarity";
            this.l_Polarity.Size = new System.Drawing.Size(220, 13);
            this.l_Polarity.TabIndex = 2;
            // 
            // b_Reset
            // 
            this.b_Reset.Location = new System.Drawing.Point(15, 80);
            this.b_Reset.Name = "b_Reset";
            this.b_Reset.Size = new System.Drawing.Size(100, 23);
            this.b_Reset.TabIndex = 3;
            this.b_Reset.Text = "Reset";
            this.b_Reset.UseVisualStyleBackColor = true;
            this.b_Reset.Click += new System.EventHandler(this.b_Reset_Click);
            // 
            // b_utilityClose
            // 
            this.b_utilityClose.Location = new System.Drawing.Point(459, 272);
            this.b_utilityClose.Name = "b_utilityClose";
            this.b_utilityClose.Size = new System.Drawing.Size(65, 24);
            this.b_utilityClose.TabIndex = 3;
            this.b_utilityClose.Text = "Close";
            this.b_utilityClose.UseVisualStyleBackColor = true;
            this.b_utilityClose.Click += new System.EventHandler(this.b_utilityClose_Click);
            // 
            // ECMUtilityForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(536, 308);
            this.Controls.Add(this.b_utilityClose);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ECMUtilityForm";
            this.Text = "ECM Configuration";
            this.Load += new System.EventHandler(this.ECMUtilityForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
