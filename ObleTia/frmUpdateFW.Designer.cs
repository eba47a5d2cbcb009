namespace ObleTia
{
    partial class frmUpdateFW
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
            this.lblPort = new System.Windows.Forms.Label();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.lblFile = new System.Windows.Forms.Label();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.ledUpdate = new ObleTia.PicBoxLedLight();
            this.prgUpdate = new System.Windows.Forms.ProgressBar();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(12, 15);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(60, 20);
            this.lblPort.Text = "Port";
            // 
            // cboPort
            // 
            this.cboPort.Location = new System.Drawing.Point(80, 12);
            this.cboPort.Name = "cboPort";
            this.cboPort.Size = new System.Drawing.Size(200, 21);
            this.cboPort.TabIndex = 0;
            // 
            // lblFile
            // 
            this.lblFile.Location = new System.Drawing.Point(12, 45);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(60, 20);
            this.lblFile.Text = "Firmware";
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(80, 42);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(300, 20);
            this.txtFile.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(390, 40);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(80, 25);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(80, 72);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(80, 25);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // ledUpdate
            // 
            this.ledUpdate.Location = new System.Drawing.Point(170, 74);
            this.ledUpdate.Name = "ledUpdate";
            this.ledUpdate.Size = new System.Drawing.Size(20, 20);
            // 
            // prgUpdate
            // 
            this.prgUpdate.Location = new System.Drawing.Point(200, 74);
            this.prgUpdate.Name = "prgUpdate";
            this.prgUpdate.Size = new System.Drawing.Size(270, 20);
            this.prgUpdate.TabIndex = 4;
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(12, 106);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(458, 200);
            this.txtLog.TabIndex = 5;
            // 
            // frmUpdateFW
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 318);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.cboPort);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.ledUpdate);
            this.Controls.Add(this.prgUpdate);
            this.Controls.Add(this.txtLog);
            this.Name = "frmUpdateFW";
            this.Text = "ObleTia firmware update";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmUpdateFW_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.Label lblPort;
        internal System.Windows.Forms.ComboBox cboPort;
        internal System.Windows.Forms.Label lblFile;
        internal System.Windows.Forms.TextBox txtFile;
        internal System.Windows.Forms.Button btnBrowse;
        internal System.Windows.Forms.Button btnUpdate;
        internal PicBoxLedLight ledUpdate;
        internal System.Windows.Forms.ProgressBar prgUpdate;
        internal System.Windows.Forms.TextBox txtLog;
    }
}
