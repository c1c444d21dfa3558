namespace CANEthernet_Flash_Tool
{
    partial class mainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
            this.btn_load = new System.Windows.Forms.Button();
            this.tb_path = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.cb_mcu = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_start = new System.Windows.Forms.Button();
            this.rtb_log = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lb_Version = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lb_progress = new System.Windows.Forms.Label();
            this.lb_result = new System.Windows.Forms.Label();
            this.lb_time = new System.Windows.Forms.Label();
            this.rtb_SendData = new System.Windows.Forms.RichTextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.tb_begin = new System.Windows.Forms.TextBox();
            this.lb_length = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btn_can = new System.Windows.Forms.ToolStripButton();
            this.btn_can1 = new System.Windows.Forms.ToolStripButton();
            this.label5 = new System.Windows.Forms.Label();
            this.cb_mode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cb_canbaudrate = new System.Windows.Forms.ComboBox();
            this.tb_ver = new System.Windows.Forms.TextBox();
            this.lb_ConfigVersion = new System.Windows.Forms.Label();
            this.bt_ReadConfigVersion = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_load
            // 
            this.btn_load.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_load.Location = new System.Drawing.Point(12, 83);
            this.btn_load.Name = "btn_load";
            this.btn_load.Size = new System.Drawing.Size(77, 23);
            this.btn_load.TabIndex = 0;
            this.btn_load.Text = "Load Excel";
            this.btn_load.UseVisualStyleBackColor = true;
            this.btn_load.Click += new System.EventHandler(this.btn_load_Click);
            // 
            // tb_path
            // 
            this.tb_path.Location = new System.Drawing.Point(107, 85);
            this.tb_path.Name = "tb_path";
            this.tb_path.ReadOnly = true;
            this.tb_path.Size = new System.Drawing.Size(350, 21);
            this.tb_path.TabIndex = 1;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 207);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(424, 23);
            this.progressBar1.TabIndex = 2;
            // 
            // cb_mcu
            // 
            this.cb_mcu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_mcu.FormattingEnabled = true;
            this.cb_mcu.Location = new System.Drawing.Point(782, 111);
            this.cb_mcu.Name = "cb_mcu";
            this.cb_mcu.Size = new System.Drawing.Size(114, 20);
            this.cb_mcu.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(722, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "MCU COM:";
            // 
            // btn_start
            // 
            this.btn_start.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_start.Location = new System.Drawing.Point(782, 191);
            this.btn_start.Name = "btn_start";
            this.btn_start.Size = new System.Drawing.Size(114, 49);
            this.btn_start.TabIndex = 5;
            this.btn_start.Text = "Start flashing.";
            this.btn_start.UseVisualStyleBackColor = true;
            this.btn_start.Click += new System.EventHandler(this.btn_start_Click);
            // 
            // rtb_log
            // 
            this.rtb_log.Location = new System.Drawing.Point(0, 246);
            this.rtb_log.Name = "rtb_log";
            this.rtb_log.ReadOnly = true;
            this.rtb_log.Size = new System.Drawing.Size(964, 272);
            this.rtb_log.TabIndex = 6;
            this.rtb_log.Text = "";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel1.Controls.Add(this.lb_Version);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(964, 57);
            this.panel1.TabIndex = 7;
            // 
            // lb_Version
            // 
            this.lb_Version.AutoSize = true;
            this.lb_Version.Font = new System.Drawing.Font("宋体", 20F);
            this.lb_Version.Location = new System.Drawing.Point(189, 12);
            this.lb_Version.Name = "lb_Version";
            this.lb_Version.Size = new System.Drawing.Size(0, 34);
            this.lb_Version.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 16F);
            this.label3.ForeColor = System.Drawing.Color.Blue;
            this.label3.Location = new System.Drawing.Point(460, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(355, 34);
            this.label3.TabIndex = 4;
            this.label3.Text = "Configuration table update tool V1.1.6";
            // 
            // lb_progress
            // 
            this.lb_progress.AutoSize = true;
            this.lb_progress.ForeColor = System.Drawing.Color.Red;
            this.lb_progress.Location = new System.Drawing.Point(444, 214);
            this.lb_progress.Name = "lb_progress";
            this.lb_progress.Size = new System.Drawing.Size(17, 12);
            this.lb_progress.TabIndex = 8;
            this.lb_progress.Text = "0%";
            // 
            // lb_result
            // 
            this.lb_result.AutoSize = true;
            this.lb_result.Font = new System.Drawing.Font("宋体", 25F);
            this.lb_result.Location = new System.Drawing.Point(569, 202);
            this.lb_result.Name = "lb_result";
            this.lb_result.Size = new System.Drawing.Size(0, 34);
            this.lb_result.TabIndex = 9;
            // 
            // lb_time
            // 
            this.lb_time.AutoSize = true;
            this.lb_time.ForeColor = System.Drawing.Color.Red;
            this.lb_time.Location = new System.Drawing.Point(788, 170);
            this.lb_time.Name = "lb_time";
            this.lb_time.Size = new System.Drawing.Size(0, 12);
            this.lb_time.TabIndex = 10;
            // 
            // rtb_SendData
            // 
            this.rtb_SendData.Location = new System.Drawing.Point(13, 113);
            this.rtb_SendData.Name = "rtb_SendData";
            this.rtb_SendData.ReadOnly = true;
            this.rtb_SendData.Size = new System.Drawing.Size(444, 84);
            this.rtb_SendData.TabIndex = 11;
            this.rtb_SendData.Text = "";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(716, 143);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 12);
            this.label2.TabIndex = 12;
            this.label2.Text = "Burning location:";
            // 
            // tb_begin
            // 
            this.tb_begin.Location = new System.Drawing.Point(781, 139);
            this.tb_begin.MaxLength = 8;
            this.tb_begin.Name = "tb_begin";
            this.tb_begin.Size = new System.Drawing.Size(115, 21);
            this.tb_begin.TabIndex = 13;
            this.tb_begin.Text = "00000000";
            this.tb_begin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_begin_KeyPress);
            // 
            // lb_length
            // 
            this.lb_length.AutoSize = true;
            this.lb_length.Location = new System.Drawing.Point(464, 183);
            this.lb_length.Name = "lb_length";
            this.lb_length.Size = new System.Drawing.Size(11, 12);
            this.lb_length.TabIndex = 14;
            this.lb_length.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(716, 86);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(59, 12);
            this.label4.TabIndex = 16;
            this.label4.Text = "protocol version:";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btn_can,
            this.btn_can1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 521);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.toolStrip1.Size = new System.Drawing.Size(964, 25);
            this.toolStrip1.TabIndex = 17;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btn_can
            // 
            this.btn_can.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btn_can.ForeColor = System.Drawing.Color.Red;
            this.btn_can.Image = ((System.Drawing.Image)(resources.GetObject("btn_can.Image")));
            this.btn_can.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_can.Name = "btn_can";
            this.btn_can.Size = new System.Drawing.Size(77, 22);
            this.btn_can.Text = "CAN:Not connected";
            this.btn_can.Click += new System.EventHandler(this.btn_can_Click);
            // 
            // btn_can1
            // 
            this.btn_can1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btn_can1.Enabled = false;
            this.btn_can1.ForeColor = System.Drawing.Color.Red;
            this.btn_can1.Image = ((System.Drawing.Image)(resources.GetObject("btn_can1.Image")));
            this.btn_can1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_can1.Name = "btn_can1";
            this.btn_can1.Size = new System.Drawing.Size(77, 22);
            this.btn_can1.Text = "CAN:Not connected";
            this.btn_can1.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(485, 86);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 12);
            this.label5.TabIndex = 18;
            this.label5.Text = "Flashing method:";
            // 
            // cb_mode
            // 
            this.cb_mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_mode.FormattingEnabled = true;
            this.cb_mode.Items.AddRange(new object[] {
            "CAN",
            "serial port"});
            this.cb_mode.Location = new System.Drawing.Point(550, 83);
            this.cb_mode.Name = "cb_mode";
            this.cb_mode.Size = new System.Drawing.Size(114, 20);
            this.cb_mode.TabIndex = 19;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(497, 114);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(47, 12);
            this.label6.TabIndex = 20;
            this.label6.Text = "baud rate:";
            // 
            // cb_canbaudrate
            // 
            this.cb_canbaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_canbaudrate.FormattingEnabled = true;
            this.cb_canbaudrate.Items.AddRange(new object[] {
            "250k",
            "500k"});
            this.cb_canbaudrate.Location = new System.Drawing.Point(550, 111);
            this.cb_canbaudrate.Name = "cb_canbaudrate";
            this.cb_canbaudrate.Size = new System.Drawing.Size(114, 20);
            this.cb_canbaudrate.TabIndex = 21;
            this.cb_canbaudrate.SelectedIndexChanged += new System.EventHandler(this.cb_canbaudrate_SelectedIndexChanged);
            // 
            // tb_ver
            // 
            this.tb_ver.Location = new System.Drawing.Point(781, 82);
            this.tb_ver.MaxLength = 8;
            this.tb_ver.Name = "tb_ver";
            this.tb_ver.Size = new System.Drawing.Size(115, 21);
            this.tb_ver.TabIndex = 22;
            this.tb_ver.Text = "2";
            this.tb_ver.TextChanged += new System.EventHandler(this.tb_ver_TextChanged);
            this.tb_ver.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_ver_KeyPress);
            // 
            // lb_ConfigVersion
            // 
            this.lb_ConfigVersion.AutoSize = true;
            this.lb_ConfigVersion.Location = new System.Drawing.Point(575, 171);
            this.lb_ConfigVersion.Name = "lb_ConfigVersion";
            this.lb_ConfigVersion.Size = new System.Drawing.Size(0, 12);
            this.lb_ConfigVersion.TabIndex = 29;
            // 
            // bt_ReadConfigVersion
            // 
            this.bt_ReadConfigVersion.Location = new System.Drawing.Point(550, 137);
            this.bt_ReadConfigVersion.Name = "bt_ReadConfigVersion";
            this.bt_ReadConfigVersion.Size = new System.Drawing.Size(99, 23);
            this.bt_ReadConfigVersion.TabIndex = 28;
            this.bt_ReadConfigVersion.Text = "Read the version number of the configuration table";
            this.bt_ReadConfigVersion.UseVisualStyleBackColor = true;
            this.bt_ReadConfigVersion.Click += new System.EventHandler(this.bt_ReadConfigVersion_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(486, 171);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(83, 12);
            this.label7.TabIndex = 27;
            this.label7.Text = "Configuration table version number:";
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 546);
            this.Controls.Add(this.lb_ConfigVersion);
            this.Controls.Add(this.bt_ReadConfigVersion);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cb_mcu);
            this.Controls.Add(this.tb_ver);
            this.Controls.Add(this.cb_canbaudrate);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cb_mode);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lb_length);
            this.Controls.Add(this.tb_begin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rtb_SendData);
            this.Controls.Add(this.lb_time);
            this.Controls.Add(this.lb_result);
            this.Controls.Add(this.lb_progress);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.rtb_log);
            this.Controls.Add(this.btn_start);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.tb_path);
            this.Controls.Add(this.btn_load);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "mainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ModbusTCP_CONFIGURATION_Update_Tool_Ver1.1.6";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.mainForm_FormClosed);
            this.Load += new System.EventHandler(this.mainForm_Load);
            this.SizeChanged += new System.EventHandler(this.mainForm_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btn_load;
        private System.Windows.Forms.TextBox tb_path;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.ComboBox cb_mcu;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_start;
        private System.Windows.Forms.RichTextBox rtb_log;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lb_progress;
        private System.Windows.Forms.Label lb_result;
        private System.Windows.Forms.Label lb_time;
        private System.Windows.Forms.RichTextBox rtb_SendData;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_begin;
        private System.Windows.Forms.Label lb_length;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btn_can;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cb_mode;
        private System.Windows.Forms.ToolStripButton btn_can1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cb_canbaudrate;
        private System.Windows.Forms.TextBox tb_ver;
        private System.Windows.Forms.Label lb_Version;
        private System.Windows.Forms.Label lb_ConfigVersion;
        private System.Windows.Forms.Button bt_ReadConfigVersion;
        private System.Windows.Forms.Label label7;
    }
}
