/*
 * Provides a settings dialog for the ECMServer form that owns it. On load it copies the owner's
 * two TCP ports, its serial port name and its connection method into the controls. The
 * radio-button handlers only record a pending method in m_connection_method. The Close button
 * writes back the valid values, reconnects if the method changed, saves the settings and closes
 * the form. The Open Port, Close Port and Restart buttons act on the server at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;


namespace ECMServer
{
    public class ECMCommunicationForm : System.Windows.Forms.Form
    {
        private ECMServer m_server;
        /// <summary>
        /// Pending connection method: 0 is USB/RS-232, 1 is network, 2 is ZigBee version 1 and 3 is
        /// ZigBee version 2. It reaches the server only in b_commClose_Click.
        /// </summary>
        private int m_connection_method;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cb_ComPort;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rb_115200;
        private System.Windows.Forms.RadioButton rb_19200;
        private System.Windows.Forms.RadioButton rb_9600;
        private System.Windows.Forms.Button b_CloseCom;
        private System.Windows.Forms.Button b_OpenCom;
        private System.Windows.Forms.TextBox tb_tcpPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton rb_usb;
        private System.Windows.Forms.Button b_searchE2;
        private System.Windows.Forms.Button b_searchE1;
        private System.Windows.Forms.RadioButton rb_zb2;
        private System.Windows.Forms.RadioButton rb_zb1;
        private System.Windows.Forms.Button b_commClose;
        private System.Windows.Forms.TextBox tb_tcpDataPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton rb_network;
        private System.Windows.Forms.Button b_restartClientTCP;
        private System.Windows.Forms.Button b_restartECMTCP;

        public ECMCommunicationForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void CommunicationForm_Load(object sender, EventArgs e)
        {
            // The form must be shown with an ECMServer as its Owner. Otherwise this cast or the
            // first member access that follows fails.
            m_server = (ECMServer)Owner;
            GetComPorts();

            // A port of 0 leaves the text box empty instead of showing "0".
            if (m_server.m_tcp_server.TcpPort != 0)
                tb_tcpPort.Text = m_server.m_tcp_server.TcpPort.ToString();

            if (m_server.m_ecm_net.TcpPort != 0)
                tb_tcpDataPort.Text = m_server.m_ecm_net.TcpPort.ToString();

            // Clearing every button first means the switch's assignment always changes one button
            // to checked. That change raises its CheckedChanged handler, which copies the method
            // into m_connection_method. An unrecognised method leaves all four buttons unchecked
            // and the field at its previous value.
            rb_usb.Checked = false;
            rb_network.Checked = false;
            rb_zb1.Checked = false;
            rb_zb2.Checked = false;

            switch (m_server.ConnectionMethod)
            {
                case 0:
                    rb_usb.Checked = true;
                    break;
                case 1:
                    rb_network.Checked = true;
                    break;
                case 2:
                    rb_zb1.Checked = true;
                    break;
                case 3:
                    rb_zb2.Checked = true;
                    break;
            }
        }

        private void b_commClose_Click(object sender, EventArgs e)
        {
            int port;

            // Text that is not a positive integer is ignored and the current port is kept. For
            // example, "abc" or "0" changes nothing, while "5000" sets TcpPort to 5000.
            if (int.TryParse(tb_tcpPort.Text, out port) && (port > 0))
                m_server.m_tcp_server.TcpPort = port;

            if (int.TryParse(tb_tcpDataPort.Text, out port) && (port > 0))
                m_server.m_ecm_net.TcpPort = port; 

            if (cb_ComPort.SelectedIndex != -1)
                m_server.m_ecm_ser.PortName = cb_ComPort.SelectedItem.ToString();

            // Reconnecting only when the method differs means closing without a change does not
            // interrupt the current link. The settings are saved in every case.
            if (m_server.ConnectionMethod != m_connection_method)
            {
                m_server.ConnectionMethod = m_connection_method;
                m_server.ReConnectECM();
            }

            m_server.SaveSettings();

            this.Close();
        }
 
        private void GetComPorts()
        {
            String[] PortNames = SerialPort.GetPortNames();
            // The names are sorted as strings, so "COM10" comes before "COM2".
            Array.Sort(PortNames);

            foreach (String s in PortNames)
                cb_ComPort.Items.Add(s);

            // The server's current port is preselected only if it is present. Setting
            // SelectedIndex raises cb_ComPort_SelectedIndexChanged, which writes the same name
            // back. If the port is absent, nothing is selected and PortName stays unchanged.
            if (cb_ComPort.Items.Contains(m_server.m_ecm_ser.PortName))
            {
                int index = cb_ComPort.Items.IndexOf(m_server.m_ecm_ser.PortName);
                cb_ComPort.SelectedIndex = index;
            }
        }

        private void b_CloseCom_Click(object sender, EventArgs e)
        {
            m_server.Disconnect();
        }

        private void b_OpenCom_Click(object sender, EventArgs e)
        {
            m_server.Connect();
        }

        /// <summary>
        /// A new port name applies to the server immediately, before Close is pressed.
        /// </summary>
        private void cb_ComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_ComPort.SelectedIndex != -1)
                m_server.m_ecm_ser.PortName = cb_ComPort.SelectedItem.ToString();
        }

        /// <summary>
        /// Each radio handler acts only when its button becomes checked. The unchecked events it
        /// causes on the other buttons therefore do nothing.
        /// </summary>
        private void rb_usb_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_usb.Checked)
            {
                m_connection_method = 0;
                rb_network.Checked = false;
                rb_zb1.Checked = false;
                rb_zb2.Checked = false;
            }
        }

        private void rb_network_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_network.Checked)
            {
                m_connection_method = 1;
                rb_usb.Checked = false;
                rb_zb1.Checked = false;
                rb_zb2.Checked = false;
            }
        }

        private void rb_zb1_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_zb1.Checked)
            {
                m_connection_method = 2;
                rb_network.Checked = false;
                rb_usb.Checked = false;
                rb_zb2.Checked = false;
            }    
        }

        private void rb_zb2_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_zb2.Checked)
            {
                m_connection_method = 3;
                rb_network.Checked = false;
                rb_zb1.Checked = false;
                rb_usb.Checked = false;
            } 
        }

        /// <summary>
        /// The raw text is passed without being parsed here. Unlike Close, this does not save the
        /// settings.
        /// </summary>
        private void b_restartClientTCP_Click(object sender, EventArgs e)
        {
            m_server.RestartTCPServer(tb_tcpPort.Text);
        }

        private void b_restartECMTCP_Click(object sender, EventArgs e)
        {
            m_server.RestartECMServer(tb_tcpDataPort.Text);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ECMCommunicationForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.b_CloseCom = new System.Windows.Forms.Button();
            this.b_OpenCom = new System.Windows.Forms.Button();
            this.rb_115200 = new System.Windows.Forms.RadioButton();
            this.rb_19200 = new System.Windows.Forms.RadioButton();
            this.rb_9600 = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_ComPort = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.b_restartECMTCP = new System.Windows.Forms.Button();
            this.b_restartClientTCP = new System.Windows.Forms.Button();
            this.tb_tcpDataPort = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_tcpPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rb_network = new System.Windows.Forms.RadioButton();
            this.b_searchE2 = new System.Windows.Forms.Button();
            this.b_searchE1 = new System.Windows.Forms.Button();
            this.rb_zb2 = new System.Windows.Forms.RadioButton();
            this.rb_zb1 = new System.Windows.Forms.RadioButton();
            this.rb_usb = new System.Windows.Forms.RadioButton();
            this.b_commClose = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.b_CloseCom);
            this.groupBox1.Controls.Add(this.b_OpenCom);
            this.groupBox1.Controls.Add(this.rb_115200);
            this.groupBox1.Controls.Add(this.rb_19200);
            this.groupBox1.Controls.Add(this.rb_9600);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cb_ComPort);
            this.groupBox1.Location = new System.Drawing.Point(12, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 126);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ECM Connection Settings";
            // 
            // b_CloseCom
            // 
            this.b_CloseCom.Location = new System.Drawing.Point(140, 63);
            this.b_CloseCom.Name = "b_CloseCom";
            this.b_CloseCom.Size = new System.Drawing.Size(75, 23);
            this.b_CloseCom.TabIndex = 6;
            this.b_CloseCom.Text = "Close Port";
            this.b_CloseCom.UseVisualStyleBackColor = true;
            this.b_CloseCom.Click += new System.EventHandler(this.b_CloseCom_Click);
            // 
            // b_OpenCom
            // 
            this.b_OpenCom.Location = new System.Drawing.Point(38, 63);
            this.b_OpenCom.Name = "b_OpenCom";
            this.b_OpenCom.Size = new System.Drawing.Size(75, 23);
            this.b_OpenCom.TabIndex = 5;
            this.b_OpenCom.Text = "Open Port";
            this.b_OpenCom.UseVisualStyleBackColor = true;
            this.b_OpenCom.Click += new System.EventHandler(this.b_OpenCom_Click);
            // 
            // rb_115200
            // 
            this.rb_115200.AutoSize = true;
            this.rb_115200.Location = new System.Drawing.Point(237, 66);
            this.rb_115200.Name = "rb_115200";
            this.rb_115200.Size = new System.Drawing.Size(92, 17);
            this.rb_115200.TabIndex = 4;
            this.rb_115200.TabStop = true;
            this.rb_115200.Text = "115,200 Baud";
            this.rb_115200.UseVisualStyleBackColor = true;
            // 
            // rb_19200
            // 
            this.rb_19200.AutoSize = true;
            this.rb_19200.Checked = true;
            this.rb_19200.Location = new System.Drawing.Point(237, 43);
            this.rb_19200.Name = "rb_19200";
            this.rb_19200.Size = new System.Drawing.Size(86, 17);
            this.rb_19200.TabIndex = 3;
            this.rb_19200.TabStop = true;
            this.rb_19200.Text = "19,200 Baud";
            this.rb_19200.UseVisualStyleBackColor = true;
            // 
            // rb_9600
            // 
            this.rb_9600.AutoSize = true;
            this.rb_9600.Location = new System.Drawing.Point(237, 20);
            this.rb_9600.Name = "rb_9600";
            this.rb_9600.Size = new System.Drawing.Size(77, 17);
            this.rb_9600.TabIndex = 2;
            this.rb_9600.TabStop = true;
            this.rb_9600.Text = "9600 Baud";
            this.rb_9600.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(35, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "COM Port";
            // 
            // cb_ComPort
            // 
            this.cb_ComPort.FormattingEnabled = true;
            this.cb_ComPort.Location = new System.Drawing.Point(94, 19);
            this.cb_ComPort.Name = "cb_ComPort";
            this.cb_ComPort.Size = new System.Drawing.Size(121, 21);
            this.cb_ComPort.TabIndex = 0;
            this.cb_ComPort.SelectedIndexChanged += new System.EventHandler(this.cb_ComPort_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.b_restartECMTCP);
            this.groupBox2.Controls.Add(this.b_restartClientTCP);
            this.groupBox2.Controls.Add(this.tb_tcpDataPort);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.tb_tcpPort);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(12, 164);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(342, 76);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Network Settings";
            // 
            // b_restartECMTCP
            // 
            this.b_restartECMTCP.Location = new System.Drawing.Point(251, 44);
            this.b_restartECMTCP.Name = "b_restartECMTCP";
            this.b_restartECMTCP.Size = new System.Drawing.Size(78, 23);
            this.b_restartECMTCP.TabIndex = 5;
            this.b_restartECMTCP.Text = "Restart";
            this.b_restartECMTCP.UseVisualStyleBackColor = true;
            this.b_restartECMTCP.Click += new System.EventHandler(this.b_restartECMTCP_Click);
            // 
            // b_restartClientTCP
            // 
            this.b_restartClientTCP.Location = new System.Drawing.Point(251, 17);
            this.b_restartClientTCP.Name = "b_restartClientTCP";
            this.b_restartClientTCP.Size = new System.Drawing.Size(78, 23);
            this.b_restartClientTCP.TabIndex = 4;
            this.b_restartClientTCP.Text = "Restart";
            this.b_restartClientTCP.UseVisualStyleBackColor = true;
            this.b_restartClientTCP.Click += new System.EventHandler(this.b_restartClientTCP_Click);
            // 
            // tb_tcpDataPort
            // 
            this.tb_tcpDataPort.Location = new System.Drawing.Point(167, 46);
            this.tb_tcpDataPort.Name = "tb_tcpDataPort";
            this.tb_tcpDataPort.Size = new System.Drawing.Size(75, 20);
            this.tb_tcpDataPort.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(151, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "TCP/IP Port networked ECM\'s";
            // 
            // tb_tcpPort
            // 
            this.tb_tcpPort.Location = new System.Drawing.Point(167, 19);
            this.tb_tcpPort.Name = "tb_tcpPort";
            this.tb_tcpPort.Size = new System.Drawing.Size(75, 20);
            this.tb_tcpPort.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "TCP/IP Port For clients";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rb_network);
            this.groupBox3.Controls.Add(this.b_searchE2);
            this.groupBox3.Controls.Add(this.b_searchE1);
            this.groupBox3.Controls.Add(this.rb_zb2);
            this.groupBox3.Controls.Add(this.rb_zb1);
            this.groupBox3.Controls.Add(this.rb_usb);
            this.groupBox3.Location = new System.Drawing.Point(380, 32);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(187, 154);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Communication Method";
            // 
            // rb_network
            // 
            this.rb_network.AutoSize = true;
            this.rb_network.Location = new System.Drawing.Point(17, 43);
            this.rb_network.Name = "rb_network";
            this.rb_network.Size = new System.Drawing.Size(65, 17);
            this.rb_network.TabIndex = 1;
            this.rb_network.Text = "Network";
            this.rb_network.UseVisualStyleBackColor = true;
            this.rb_network.CheckedChanged += new System.EventHandler(this.rb_network_CheckedChanged);
            // 
            // b_searchE2
            // 
            this.b_searchE2.Enabled = false;
            this.b_searchE2.Location = new System.Drawing.Point(98, 113);
            this.b_searchE2.Name = "b_searchE2";
            this.b_searchE2.Size = new System.Drawing.Size(75, 23);
            this.b_searchE2.TabIndex = 5;
            this.b_searchE2.Text = "Search E2";
            this.b_searchE2.UseVisualStyleBackColor = true;
            // 
            // b_searchE1
            // 
            this.b_searchE1.Enabled = false;
            this.b_searchE1.Location = new System.Drawing.Point(17, 113);
            this.b_searchE1.Name = "b_searchE1";
            this.b_searchE1.Size = new System.Drawing.Size(75, 23);
            this.b_searchE1.TabIndex = 4;
            this.b_searchE1.Text = "Search E1";
            this.b_searchE1.UseVisualStyleBackColor = true;
            // 
            // rb_zb2
            // 
            this.rb_zb2.AutoSize = true;
            this.rb_zb2.Enabled = false;
            this.rb_zb2.Location = new System.Drawing.Point(17, 89);
            this.rb_zb2.Name = "rb_zb2";
            this.rb_zb2.Size = new System.Drawing.Size(106, 17);
            this.rb_zb2.TabIndex = 3;
            this.rb_zb2.Text = "ZibBee Version 2";
            this.rb_zb2.UseVisualStyleBackColor = true;
            this.rb_zb2.CheckedChanged += new System.EventHandler(this.rb_zb2_CheckedChanged);
            // 
            // rb_zb1
            // 
            this.rb_zb1.AutoSize = true;
            this.rb_zb1.Enabled = false;
            this.rb_zb1.Location = new System.Drawing.Point(17, 66);
            this.rb_zb1.Name = "rb_zb1";
            this.rb_zb1.Size = new System.Drawing.Size(106, 17);
            this.rb_zb1.TabIndex = 2;
            this.rb_zb1.Text = "ZigBee Version 1";
            this.rb_zb1.UseVisualStyleBackColor = true;
            this.rb_zb1.CheckedChanged += new System.EventHandler(this.rb_zb1_CheckedChanged);
            // 
            // rb_usb
            // 
            this.rb_usb.AutoSize = true;
            this.rb_usb.Checked = true;
            this.rb_usb.Location = new System.Drawing.Point(17, 19);
            this.rb_usb.Name = "rb_usb";
            this.rb_usb.Size = new System.Drawing.Size(118, 17);
            this.rb_usb.TabIndex = 0;
            this.rb_usb.TabStop = true;
            this.rb_usb.Text = "USB/RS-232 Cable";
            this.rb_usb.UseVisualStyleBackColor = true;
            this.rb_usb.CheckedChanged += new System.EventHandler(this.rb_usb_CheckedChanged);
            // 
            // b_commClose
            // 
            this.b_commClose.Location = new System.Drawing.Point(508, 223);
            this.b_commClose.Name = "b_commClose";
            this.b_commClose.Size = new System.Drawing.Size(65, 24);
            this.b_commClose.TabIndex = 0;
            this.b_commClose.Text = "Close";
            this.b_commClose.UseVisualStyleBackColor = true;
            this.b_commClose.Click += new System.EventHandler(this.b_commClose_Click);
            // 
            // ECMCommunicationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(585, 259);
            this.Controls.Add(this.b_commClose);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ECMCommunicationForm";
            this.Text = "Communication Settings";
            this.Load += new System.EventHandler(this.CommunicationForm_Load);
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
