namespace ObleTia
{
    partial class frmObleTia
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grpConnection = new System.Windows.Forms.GroupBox();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.ledComms = new ObleTia.PicBoxLedLight();
            this.grpCommands = new System.Windows.Forms.GroupBox();
            this.btnThresholdTest = new System.Windows.Forms.Button();
            this.btnTripTimeTest = new System.Windows.Forms.Button();
            this.btnRTStart = new System.Windows.Forms.Button();
            this.btnRTStop = new System.Windows.Forms.Button();
            this.grpFrontPanel = new System.Windows.Forms.GroupBox();
            this.picInterface = new System.Windows.Forms.PictureBox();
            this.lblTrip = new System.Windows.Forms.Label();
            this.ledTrip = new ObleTia.PicBoxLedLight();
            this.lblAlarm = new System.Windows.Forms.Label();
            this.ledAlarm = new ObleTia.PicBoxLedLight();
            this.btnTripTest = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.grpTables = new System.Windows.Forms.GroupBox();
            this.cboTable = new System.Windows.Forms.ComboBox();
            this.btnRead = new System.Windows.Forms.Button();
            this.btnWrite = new System.Windows.Forms.Button();
            this.pgTable = new System.Windows.Forms.PropertyGrid();
            this.grpRecording = new System.Windows.Forms.GroupBox();
            this.rbPrimary = new System.Windows.Forms.RadioButton();
            this.rbSecondary = new System.Windows.Forms.RadioButton();
            this.lblInterval = new System.Windows.Forms.Label();
            this.nudInterval = new System.Windows.Forms.NumericUpDown();
            this.lblDuration = new System.Windows.Forms.Label();
            this.nudDuration = new System.Windows.Forms.NumericUpDown();
            this.lblThreshold = new System.Windows.Forms.Label();
            this.nudThreshold = new System.Windows.Forms.NumericUpDown();
            this.btnRecordStart = new System.Windows.Forms.Button();
            this.btnRecordStop = new System.Windows.Forms.Button();
            this.ledRecording = new ObleTia.PicBoxLedLight();
            this.lstRecording = new System.Windows.Forms.ListBox();
            this.lblCommandResult = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.tmrRecording = new System.Windows.Forms.Timer(this.components);
            this.grpConnection.SuspendLayout();
            this.grpCommands.SuspendLayout();
            this.grpFrontPanel.SuspendLayout();
            this.grpTables.SuspendLayout();
            this.grpRecording.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picInterface)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).BeginInit();
            this.SuspendLayout();
            // 
            // grpConnection
            // 
            this.grpConnection.Controls.Add(this.cboPort);
            this.grpConnection.Controls.Add(this.btnConnect);
            this.grpConnection.Controls.Add(this.btnDisconnect);
            this.grpConnection.Controls.Add(this.ledComms);
            this.grpConnection.Location = new System.Drawing.Point(12, 12);
            this.grpConnection.Size = new System.Drawing.Size(420, 60);
            this.grpConnection.Text = "Connection";
            this.grpConnection.Name = "grpConnection";
            this.grpConnection.TabIndex = 0;
            // 
            // cboPort
            // 
            this.cboPort.Location = new System.Drawing.Point(10, 24);
            this.cboPort.Size = new System.Drawing.Size(150, 21);
            this.cboPort.Name = "cboPort";
            this.cboPort.TabIndex = 1;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(170, 22);
            this.btnConnect.Size = new System.Drawing.Size(90, 25);
            this.btnConnect.Text = "Connect";
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Location = new System.Drawing.Point(270, 22);
            this.btnDisconnect.Size = new System.Drawing.Size(90, 25);
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.TabIndex = 3;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // ledComms
            // 
            this.ledComms.Location = new System.Drawing.Point(380, 24);
            this.ledComms.Size = new System.Drawing.Size(20, 20);
            this.ledComms.Name = "ledComms";
            this.ledComms.TabIndex = 4;
            // 
            // grpCommands
            // 
            this.grpCommands.Controls.Add(this.btnThresholdTest);
            this.grpCommands.Controls.Add(this.btnTripTimeTest);
            this.grpCommands.Controls.Add(this.btnRTStart);
            this.grpCommands.Controls.Add(this.btnRTStop);
            this.grpCommands.Location = new System.Drawing.Point(440, 12);
            this.grpCommands.Size = new System.Drawing.Size(460, 60);
            this.grpCommands.Text = "Commands";
            this.grpCommands.Name = "grpCommands";
            this.grpCommands.TabIndex = 5;
            // 
            // btnThresholdTest
            // 
            this.btnThresholdTest.Location = new System.Drawing.Point(10, 22);
            this.btnThresholdTest.Size = new System.Drawing.Size(105, 25);
            this.btnThresholdTest.Text = "Threshold test";
            this.btnThresholdTest.Name = "btnThresholdTest";
            this.btnThresholdTest.TabIndex = 6;
            this.btnThresholdTest.Click += new System.EventHandler(this.btnThresholdTest_Click);
            // 
            // btnTripTimeTest
            // 
            this.btnTripTimeTest.Location = new System.Drawing.Point(120, 22);
            this.btnTripTimeTest.Size = new System.Drawing.Size(105, 25);
            this.btnTripTimeTest.Text = "Trip time test";
            this.btnTripTimeTest.Name = "btnTripTimeTest";
            this.btnTripTimeTest.TabIndex = 7;
            this.btnTripTimeTest.Click += new System.EventHandler(this.btnTripTimeTest_Click);
            // 
            // btnRTStart
            // 
            this.btnRTStart.Location = new System.Drawing.Point(230, 22);
            this.btnRTStart.Size = new System.Drawing.Size(105, 25);
            this.btnRTStart.Text = "RT current start";
            this.btnRTStart.Name = "btnRTStart";
            this.btnRTStart.TabIndex = 8;
            this.btnRTStart.Click += new System.EventHandler(this.btnRTStart_Click);
            // 
            // btnRTStop
            // 
            this.btnRTStop.Location = new System.Drawing.Point(340, 22);
            this.btnRTStop.Size = new System.Drawing.Size(105, 25);
            this.btnRTStop.Text = "RT current stop";
            this.btnRTStop.Name = "btnRTStop";
            this.btnRTStop.TabIndex = 9;
            this.btnRTStop.Click += new System.EventHandler(this.btnRTStop_Click);
            // 
            // grpFrontPanel
            // 
            this.grpFrontPanel.Controls.Add(this.picInterface);
            this.grpFrontPanel.Controls.Add(this.lblTrip);
            this.grpFrontPanel.Controls.Add(this.ledTrip);
            this.grpFrontPanel.Controls.Add(this.lblAlarm);
            this.grpFrontPanel.Controls.Add(this.ledAlarm);
            this.grpFrontPanel.Controls.Add(this.btnTripTest);
            this.grpFrontPanel.Controls.Add(this.btnReset);
            this.grpFrontPanel.Location = new System.Drawing.Point(12, 80);
            this.grpFrontPanel.Size = new System.Drawing.Size(260, 420);
            this.grpFrontPanel.Text = "Front panel";
            this.grpFrontPanel.Name = "grpFrontPanel";
            this.grpFrontPanel.TabIndex = 10;
            // 
            // picInterface
            // 
            this.picInterface.Image = global::ObleTia.Properties.Resources.OBLETIAInterface;
            this.picInterface.Location = new System.Drawing.Point(10, 20);
            this.picInterface.Size = new System.Drawing.Size(240, 320);
            this.picInterface.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picInterface.TabStop = false;
            this.picInterface.Name = "picInterface";
            // 
            // lblTrip
            // 
            this.lblTrip.Location = new System.Drawing.Point(10, 350);
            this.lblTrip.Size = new System.Drawing.Size(40, 20);
            this.lblTrip.Text = "Trip";
            this.lblTrip.Name = "lblTrip";
            // 
            // ledTrip
            // 
            this.ledTrip.Location = new System.Drawing.Point(50, 348);
            this.ledTrip.Size = new System.Drawing.Size(20, 20);
            this.ledTrip.Name = "ledTrip";
            this.ledTrip.TabIndex = 11;
            // 
            // lblAlarm
            // 
            this.lblAlarm.Location = new System.Drawing.Point(10, 380);
            this.lblAlarm.Size = new System.Drawing.Size(40, 20);
            this.lblAlarm.Text = "Alarm";
            this.lblAlarm.Name = "lblAlarm";
            // 
            // ledAlarm
            // 
            this.ledAlarm.Location = new System.Drawing.Point(50, 378);
            this.ledAlarm.Size = new System.Drawing.Size(20, 20);
            this.ledAlarm.Name = "ledAlarm";
            this.ledAlarm.TabIndex = 12;
            // 
            // btnTripTest
            // 
            this.btnTripTest.Image = global::ObleTia.Properties.Resources.TripTestButton;
            this.btnTripTest.Location = new System.Drawing.Point(80, 348);
            this.btnTripTest.Size = new System.Drawing.Size(80, 50);
            this.btnTripTest.Text = "Trip test";
            this.btnTripTest.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnTripTest.Name = "btnTripTest";
            this.btnTripTest.TabIndex = 13;
            this.btnTripTest.Click += new System.EventHandler(this.btnTripTest_Click);
            // 
            // btnReset
            // 
            this.btnReset.Image = global::ObleTia.Properties.Resources.ResetButton;
            this.btnReset.Location = new System.Drawing.Point(170, 348);
            this.btnReset.Size = new System.Drawing.Size(80, 50);
            this.btnReset.Text = "Reset";
            this.btnReset.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnReset.Name = "btnReset";
            this.btnReset.TabIndex = 14;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // grpTables
            // 
            this.grpTables.Controls.Add(this.cboTable);
            this.grpTables.Controls.Add(this.btnRead);
            this.grpTables.Controls.Add(this.btnWrite);
            this.grpTables.Controls.Add(this.pgTable);
            this.grpTables.Location = new System.Drawing.Point(280, 80);
            this.grpTables.Size = new System.Drawing.Size(360, 420);
            this.grpTables.Text = "Tables";
            this.grpTables.Name = "grpTables";
            this.grpTables.TabIndex = 15;
            // 
            // cboTable
            // 
            this.cboTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTable.Items.AddRange(new object[] {
            "Settings",
            "Settings B",
            "Status",
            "Factory setup",
            "Firmware"});
            this.cboTable.Location = new System.Drawing.Point(10, 22);
            this.cboTable.Size = new System.Drawing.Size(150, 21);
            this.cboTable.Name = "cboTable";
            this.cboTable.TabIndex = 16;
            // 
            // btnRead
            // 
            this.btnRead.Location = new System.Drawing.Point(170, 20);
            this.btnRead.Size = new System.Drawing.Size(85, 25);
            this.btnRead.Text = "Read";
            this.btnRead.Name = "btnRead";
            this.btnRead.TabIndex = 17;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // btnWrite
            // 
            this.btnWrite.Location = new System.Drawing.Point(265, 20);
            this.btnWrite.Size = new System.Drawing.Size(85, 25);
            this.btnWrite.Text = "Write";
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.TabIndex = 18;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            // 
            // pgTable
            // 
            this.pgTable.Location = new System.Drawing.Point(10, 55);
            this.pgTable.Size = new System.Drawing.Size(340, 355);
            this.pgTable.Name = "pgTable";
            this.pgTable.TabIndex = 19;
            // 
            // grpRecording
            // 
            this.grpRecording.Controls.Add(this.rbPrimary);
            this.grpRecording.Controls.Add(this.rbSecondary);
            this.grpRecording.Controls.Add(this.lblInterval);
            this.grpRecording.Controls.Add(this.nudInterval);
            this.grpRecording.Controls.Add(this.lblDuration);
            this.grpRecording.Controls.Add(this.nudDuration);
            this.grpRecording.Controls.Add(this.lblThreshold);
            this.grpRecording.Controls.Add(this.nudThreshold);
            this.grpRecording.Controls.Add(this.btnRecordStart);
            this.grpRecording.Controls.Add(this.btnRecordStop);
            this.grpRecording.Controls.Add(this.ledRecording);
            this.grpRecording.Controls.Add(this.lstRecording);
            this.grpRecording.Location = new System.Drawing.Point(648, 80);
            this.grpRecording.Size = new System.Drawing.Size(252, 420);
            this.grpRecording.Text = "RMS recording";
            this.grpRecording.Name = "grpRecording";
            this.grpRecording.TabIndex = 20;
            // 
            // rbPrimary
            // 
            this.rbPrimary.Checked = true;
            this.rbPrimary.Location = new System.Drawing.Point(10, 20);
            this.rbPrimary.Size = new System.Drawing.Size(110, 20);
            this.rbPrimary.TabStop = true;
            this.rbPrimary.Text = "Primary";
            this.rbPrimary.Name = "rbPrimary";
            this.rbPrimary.TabIndex = 21;
            // 
            // rbSecondary
            // 
            this.rbSecondary.Location = new System.Drawing.Point(125, 20);
            this.rbSecondary.Size = new System.Drawing.Size(110, 20);
            this.rbSecondary.Text = "Secondary";
            this.rbSecondary.Name = "rbSecondary";
            this.rbSecondary.TabIndex = 22;
            // 
            // lblInterval
            // 
            this.lblInterval.Location = new System.Drawing.Point(10, 50);
            this.lblInterval.Size = new System.Drawing.Size(110, 20);
            this.lblInterval.Text = "Interval (ms)";
            this.lblInterval.Name = "lblInterval";
            // 
            // nudInterval
            // 
            this.nudInterval.Location = new System.Drawing.Point(125, 48);
            this.nudInterval.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.nudInterval.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudInterval.Size = new System.Drawing.Size(115, 20);
            this.nudInterval.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudInterval.Name = "nudInterval";
            this.nudInterval.TabIndex = 23;
            // 
            // lblDuration
            // 
            this.lblDuration.Location = new System.Drawing.Point(10, 78);
            this.lblDuration.Size = new System.Drawing.Size(110, 20);
            this.lblDuration.Text = "Duration (s)";
            this.lblDuration.Name = "lblDuration";
            // 
            // nudDuration
            // 
            this.nudDuration.Location = new System.Drawing.Point(125, 76);
            this.nudDuration.Maximum = new decimal(new int[] {
            86400,
            0,
            0,
            0});
            this.nudDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDuration.Size = new System.Drawing.Size(115, 20);
            this.nudDuration.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudDuration.Name = "nudDuration";
            this.nudDuration.TabIndex = 24;
            // 
            // lblThreshold
            // 
            this.lblThreshold.Location = new System.Drawing.Point(10, 106);
            this.lblThreshold.Size = new System.Drawing.Size(110, 20);
            this.lblThreshold.Text = "Threshold (mA)";
            this.lblThreshold.Name = "lblThreshold";
            // 
            // nudThreshold
            // 
            this.nudThreshold.Location = new System.Drawing.Point(125, 104);
            this.nudThreshold.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudThreshold.Size = new System.Drawing.Size(115, 20);
            this.nudThreshold.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudThreshold.Name = "nudThreshold";
            this.nudThreshold.TabIndex = 25;
            // 
            // btnRecordStart
            // 
            this.btnRecordStart.Location = new System.Drawing.Point(10, 134);
            this.btnRecordStart.Size = new System.Drawing.Size(85, 25);
            this.btnRecordStart.Text = "Start";
            this.btnRecordStart.Name = "btnRecordStart";
            this.btnRecordStart.TabIndex = 26;
            this.btnRecordStart.Click += new System.EventHandler(this.btnRecordStart_Click);
            // 
            // btnRecordStop
            // 
            this.btnRecordStop.Location = new System.Drawing.Point(105, 134);
            this.btnRecordStop.Size = new System.Drawing.Size(85, 25);
            this.btnRecordStop.Text = "Stop";
            this.btnRecordStop.Name = "btnRecordStop";
            this.btnRecordStop.TabIndex = 27;
            this.btnRecordStop.Click += new System.EventHandler(this.btnRecordStop_Click);
            // 
            // ledRecording
            // 
            this.ledRecording.Location = new System.Drawing.Point(210, 136);
            this.ledRecording.Size = new System.Drawing.Size(20, 20);
            this.ledRecording.Name = "ledRecording";
            this.ledRecording.TabIndex = 28;
            // 
            // lstRecording
            // 
            this.lstRecording.Location = new System.Drawing.Point(10, 170);
            this.lstRecording.Size = new System.Drawing.Size(230, 238);
            this.lstRecording.Name = "lstRecording";
            this.lstRecording.TabIndex = 29;
            // 
            // lblCommandResult
            // 
            this.lblCommandResult.Location = new System.Drawing.Point(12, 508);
            this.lblCommandResult.Size = new System.Drawing.Size(420, 20);
            this.lblCommandResult.Name = "lblCommandResult";
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(440, 508);
            this.lblMessage.Size = new System.Drawing.Size(460, 20);
            this.lblMessage.Name = "lblMessage";
            // 
            // tmrRecording
            // 
            this.tmrRecording.Tick += new System.EventHandler(this.tmrRecording_Tick);
            // 
            // frmObleTia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(912, 536);
            this.Controls.Add(this.grpConnection);
            this.Controls.Add(this.grpCommands);
            this.Controls.Add(this.grpFrontPanel);
            this.Controls.Add(this.grpTables);
            this.Controls.Add(this.grpRecording);
            this.Controls.Add(this.lblCommandResult);
            this.Controls.Add(this.lblMessage);
            this.Name = "frmObleTia";
            this.Text = "ObleTia";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmObleTia_FormClosing);
            this.grpConnection.ResumeLayout(false);
            this.grpCommands.ResumeLayout(false);
            this.grpFrontPanel.ResumeLayout(false);
            this.grpTables.ResumeLayout(false);
            this.grpRecording.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picInterface)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.GroupBox grpConnection;
        internal System.Windows.Forms.ComboBox cboPort;
        internal System.Windows.Forms.Button btnConnect;
        internal System.Windows.Forms.Button btnDisconnect;
        internal PicBoxLedLight ledComms;
        internal System.Windows.Forms.GroupBox grpCommands;
        internal System.Windows.Forms.Button btnThresholdTest;
        internal System.Windows.Forms.Button btnTripTimeTest;
        internal System.Windows.Forms.Button btnRTStart;
        internal System.Windows.Forms.Button btnRTStop;
        internal System.Windows.Forms.GroupBox grpFrontPanel;
        internal System.Windows.Forms.PictureBox picInterface;
        internal System.Windows.Forms.Label lblTrip;
        internal PicBoxLedLight ledTrip;
        internal System.Windows.Forms.Label lblAlarm;
        internal PicBoxLedLight ledAlarm;
        internal System.Windows.Forms.Button btnTripTest;
        internal System.Windows.Forms.Button btnReset;
        internal System.Windows.Forms.GroupBox grpTables;
        internal System.Windows.Forms.ComboBox cboTable;
        internal System.Windows.Forms.Button btnRead;
        internal System.Windows.Forms.Button btnWrite;
        internal System.Windows.Forms.PropertyGrid pgTable;
        internal System.Windows.Forms.GroupBox grpRecording;
        internal System.Windows.Forms.RadioButton rbPrimary;
        internal System.Windows.Forms.RadioButton rbSecondary;
        internal System.Windows.Forms.Label lblInterval;
        internal System.Windows.Forms.NumericUpDown nudInterval;
        internal System.Windows.Forms.Label lblDuration;
        internal System.Windows.Forms.NumericUpDown nudDuration;
        internal System.Windows.Forms.Label lblThreshold;
        internal System.Windows.Forms.NumericUpDown nudThreshold;
        internal System.Windows.Forms.Button btnRecordStart;
        internal System.Windows.Forms.Button btnRecordStop;
        internal PicBoxLedLight ledRecording;
        internal System.Windows.Forms.ListBox lstRecording;
        internal System.Windows.Forms.Label lblCommandResult;
        internal System.Windows.Forms.Label lblMessage;
        internal System.Windows.Forms.Timer tmrRecording;
    }
}
