namespace tordeNex
{
    partial class ScratchPanel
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

        #region Código generado por el Diseñador de componentes

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScratchPanel));
            this.btProgram = new Gartavia.Template.Controls.GartaviaButton();
            this.gbRobot = new Gartavia.Template.Controls.GartaviaGroupBox();
            this.gbScratch = new Gartavia.Template.Controls.GartaviaGroupBox();
            this.nudChannel = new Gartavia.Template.Controls.GartaviaNumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.btDisconnect = new Gartavia.Template.Controls.GartaviaButton();
            this.btConnect = new Gartavia.Template.Controls.GartaviaButton();
            this.gbStatus = new Gartavia.Template.Controls.GartaviaGroupBox();
            this.txtInfo = new Gartavia.Template.Controls.GartaviaTextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.gbRobot.SuspendLayout();
            this.gbScratch.SuspendLayout();
            this.gbStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // btProgram
            // 
            this.btProgram.AccessibleDescription = null;
            this.btProgram.AccessibleName = null;
            resources.ApplyResources(this.btProgram, "btProgram");
            this.btProgram.BackgroundImage = null;
            this.btProgram.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.btProgram.Name = "btProgram";
            this.btProgram.UseVisualStyleBackColor = true;
            this.btProgram.Click += new System.EventHandler(this.btProgram_Click);
            // 
            // gbRobot
            // 
            this.gbRobot.AccessibleDescription = null;
            this.gbRobot.AccessibleName = null;
            resources.ApplyResources(this.gbRobot, "gbRobot");
            this.gbRobot.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.gbRobot.BackgroundImage = null;
            this.gbRobot.Controls.Add(this.btProgram);
            this.gbRobot.Name = "gbRobot";
            this.gbRobot.TabStop = false;
            // 
            // gbScratch
            // 
            this.gbScratch.AccessibleDescription = null;
            this.gbScratch.AccessibleName = null;
            resources.ApplyResources(this.gbScratch, "gbScratch");
            this.gbScratch.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.gbScratch.BackgroundImage = null;
            this.gbScratch.Controls.Add(this.nudChannel);
            this.gbScratch.Controls.Add(this.label3);
            this.gbScratch.Controls.Add(this.btDisconnect);
            this.gbScratch.Controls.Add(this.btConnect);
            this.gbScratch.Name = "gbScratch";
            this.gbScratch.TabStop = false;
            // 
            // nudChannel
            // 
            this.nudChannel.AccessibleDescription = null;
            this.nudChannel.AccessibleName = null;
            resources.ApplyResources(this.nudChannel, "nudChannel");
            this.nudChannel.BackColor = System.Drawing.Color.White;
            this.nudChannel.BackgroundImage = null;
            this.nudChannel.DecimalPlaces = 0;
            this.nudChannel.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudChannel.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudChannel.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.nudChannel.Name = "nudChannel";
            this.nudChannel.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // btDisconnect
            // 
            this.btDisconnect.AccessibleDescription = null;
            this.btDisconnect.AccessibleName = null;
            resources.ApplyResources(this.btDisconnect, "btDisconnect");
            this.btDisconnect.BackgroundImage = null;
            this.btDisconnect.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.btDisconnect.Name = "btDisconnect";
            this.btDisconnect.UseVisualStyleBackColor = true;
            this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
            // 
            // btConnect
            // 
            this.btConnect.AccessibleDescription = null;
            this.btConnect.AccessibleName = null;
            resources.ApplyResources(this.btConnect, "btConnect");
            this.btConnect.BackgroundImage = null;
            this.btConnect.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.btConnect.Name = "btConnect";
            this.btConnect.UseVisualStyleBackColor = true;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // gbStatus
            // 
            this.gbStatus.AccessibleDescription = null;
            this.gbStatus.AccessibleName = null;
            resources.ApplyResources(this.gbStatus, "gbStatus");
            this.gbStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.gbStatus.BackgroundImage = null;
            this.gbStatus.Controls.Add(this.txtInfo);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.TabStop = false;
            // 
            // txtInfo
            // 
            this.txtInfo.AccessibleDescription = null;
            this.txtInfo.AccessibleName = null;
            resources.ApplyResources(this.txtInfo, "txtInfo");
            this.txtInfo.BackgroundImage = null;
            this.txtInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtInfo.Name = "txtInfo";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ScratchPanel
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.gbStatus);
            this.Controls.Add(this.gbScratch);
            this.Controls.Add(this.gbRobot);
            this.Name = "ScratchPanel";
            this.gbRobot.ResumeLayout(false);
            this.gbRobot.PerformLayout();
            this.gbScratch.ResumeLayout(false);
            this.gbScratch.PerformLayout();
            this.gbStatus.ResumeLayout(false);
            this.gbStatus.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Private Variables

        #region Constants
        private const byte SIZE_OF_LINE = 33;
        private const int CH_LINE = 564;
        private const int CH_POSITION = 27;
        private const int FINAL_LINE = 566;
        private const int DEC_TO_CHAR = 48;
        private const int DEC_TO_HEX = 55;
        private const byte CMD_CONFIGURACION = 0xC0;
        private const byte CMD_ATTACHINFO = 0xAA;
        private const byte CMD_SEND_RF = 0xFF;
        private const byte CMD_DATA_RECEIVED = 0x01;
        private const byte CMD_WAIT_APP = 0xCF;
        private const byte CMD_FRAME_01 = 0xB5;
        private const byte CMD_FRAME_02 = 0xB6;
        private const byte CMD_FRAME_03 = 0xB7;
        private const byte CMD_FRAME_LENGTH = 9;
        private const byte CMD_SEND_LENGTH = 2;
        private const byte CMD_CONFIG_LENGTH = 12;
        private const byte CMD_POS = 8;
        private const byte CMD_DATA_0 = 1;
        private const byte SCRATCH_HEADER = 4;
        private const string SENSOR_UPDATE = "sensor-update";
        private const string BROADCAST = "broadcast";

        private const byte CMD_GO = 0xE1;
        private const byte CMD_BACK = 0xE2;
        private const byte CMD_GOLEFT = 0xE3;
        private const byte CMD_GORIGHT = 0xE4;
        private const byte CMD_BACKLEFT = 0xE5;
        private const byte CMD_BACKRIGHT = 0xE6;
        private const byte CMD_STOP = 0xE7;
        private const byte CMD_ROTATELEFT = 0xE8;
        private const byte CMD_ROTATERIGHT = 0xE9;

        private const byte CMD_FRONTLEDON = 0xA0;
        private const byte CMD_FRONTLEDOFF = 0xA4;
        private const byte CMD_GREENLEDON = 0xA2;
        private const byte CMD_GREENLEDOFF = 0xA6;
        private const byte CMD_BRAKELEDON = 0xA1;
        private const byte CMD_BRAKELEDOFF = 0xA5;
        private const byte CMD_REDLEDON = 0xA3;
        private const byte CMD_REDLEDOFF = 0xA7;
        private const byte CMD_RESET_COUNTER = 0xA8;
        private const byte CMD_BUZZERON = 0xEA;
        private const byte CMD_BUZZEROFF = 0xEB;
        private const byte CMD_WATCHDOG = 0xF1;
        private const byte CMD_VAR = 0xB0;
        #endregion

        #region UI variables
        private Gartavia.Template.Controls.GartaviaButton btProgram;
        private Gartavia.Template.Controls.GartaviaGroupBox gbRobot;
        private Gartavia.Template.Controls.GartaviaGroupBox gbScratch;
        private Gartavia.Template.Controls.GartaviaNumericUpDown nudChannel;
        private System.Windows.Forms.Label label3;
        private Gartavia.Template.Controls.GartaviaButton btDisconnect;
        private Gartavia.Template.Controls.GartaviaButton btConnect;
        private Gartavia.Template.Controls.GartaviaGroupBox gbStatus;
        private Gartavia.Template.Controls.GartaviaTextBox txtInfo;
        private System.Windows.Forms.Timer timer1;
        #endregion
        #region User variables
        private var_data status_data = new var_data();
        private byte[] Data = new byte[10];
        private byte ack = 0;

        private byte gartaviaAddress = 0x01;
        private int timercont = 0;
        private int retcont = 0;

        private byte OBS_CENTER_LEFT;
        private byte OBS_CENTER_RIGHT;
        private byte OBS_SIDE_LEFT;
        private byte OBS_SIDE_RIGHT;
        private byte SEN_LINE_RIGHT;
        private byte SEN_LINE_LEFT;
        private byte SEN_LIGHT;
        private int MOT_DISTANCE;
        private byte SEN_TEMP;
        private byte SEN_MIC;
        private byte SEN_BATT;
        private byte ACC_X;
        private byte ACC_Y;
        private byte ACC_Z;
        private byte MOT_END;
        private bool flgWd; //FLAG WATCHDOG
        private byte[] byteData = new byte[255];
        private byte[] RecvBytes = new byte[4096];

        private string chFile1 = System.Windows.Forms.Application.StartupPath + @"\tordenex.hex";
        private string chFile2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\GartaviaWorld\tordenex_ch.hex";
        private char[] bfrChksm = { '0', '0' };
        private char[] bfrCh = { '0', '0' };

        private System.Net.Sockets.Socket socket;
        private System.Net.IPEndPoint Ep;
        private string datos_sensores;
        private string respuesta;
        private int bytes;
        
        private Gartavia.Radio.Radio radio = Gartavia.Radio.Radio.GetRadio();
        #endregion
        #endregion
        #region Properties
        public override string Tittle
        {
            get { return ScratchMessages.TITTLE; }
        }

        public override string ShortTittle
        {
            get { return ScratchMessages.SHORT_TITTLE; }
        }
        #endregion
    }
}
