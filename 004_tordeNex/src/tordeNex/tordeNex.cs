/*
 * Bridges a local TCP peer on port 42001 and a robot reached through the native lib_gartavia.dll
 * radio link, and writes a firmware hex file patched with the chosen radio channel. Connecting
 * opens the radio on the channel in nudChannel, then the socket; a receive loop hands incoming
 * text to OnAddMessage on the UI thread, which turns sensor-update pairs into set_* calls and
 * broadcast names into command_gartavia codes. Two timers share that socket: timerSensors polls
 * the robot's sensors every 50 ms and sends them back as length-prefixed sensor-update messages,
 * and timerImage refreshes status images every 500 ms and reconnects a dropped socket. The Program
 * button writes a copy of tordenex.hex with the channel digits and that record's checksum
 * rewritten and hands it to ProgramProcessForm, while battery and connection state arrive as
 * events from the shared Controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Globalization;
using System.Resources;
using Gartavia.Process;
using Gartavia.Template;
using Gartavia.Template.Controls;
using Gartavia.Controller;
using tordeNex.Properties;

namespace tordeNex
{
    public class tordeNex : Form
    {
        /// <summary>
        /// Static initializers run in textual order, so moprojMD is set before tempFolder is built
        /// from it. The constructor copies moprojPF here when this folder is missing.
        /// </summary>
        static private String moprojMD = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\mOproj";
        /// <summary>
        /// Holds hexFile2 while programming; btProgram_Click creates it and removes it again
        /// afterwards.
        /// </summary>
        static private string tempFolder = tordeNex.moprojMD + "\\Temp";
        const Byte pcAddress = 0x01;
        const Byte gartaviaAddress = 0x02;
        /// <summary>
        /// Length of the channel record read by GenerateHex: index 0, then nine hex byte pairs at
        /// indexes 1 to 18 summed by GenerateChecksum, then the two checksum characters at 19 and
        /// 20.
        /// </summary>
        const Byte SIZE_OF_LINE = 0x15;
        const Int32 CH_LINE = 726;
        /// <summary>
        /// Index within that record of the high hex digit of the channel; the low digit sits at
        /// CH_POSITION + 1.
        /// </summary>
        const Int32 CH_POSITION = 15;
        /// <summary>
        /// Last line GenerateHex copies; nothing after it reaches hexFile2.
        /// </summary>
        const Int32 FINAL_LINE = 735;
        /// <summary>
        /// Character code of '0', subtracted from or added to a digit value in Hex2Dec and Int2Hex.
        /// </summary>
        const Int32 DEC_TO_CHAR = 48;
        /// <summary>
        /// Character code of 'A' minus 10, so 10 maps to 'A' and 15 to 'F' in both directions.
        /// </summary>
        const Int32 DEC_TO_HEX = 55;
        const Byte DATA_LENGTH = 18;
        const Byte TIME_OUT = 0x00;
        const Byte CMD_CONFIGURACION = 0xC0;
        const Byte CMD_ATTACHINFO = 0xAA;
        const Byte CMD_SEND_RF = 0xFF;
        const Byte CMD_DATA_RECEIVED = 0x01;
        const Byte CMD_WAIT_APP = 0xCF;
        const Byte CMD_FRAME_01 = 0xB5;
        const Byte CMD_FRAME_02 = 0xB6;
        const Byte CMD_FRAME_03 = 0xB7;
        const Byte CMD_FRAME_LENGTH = 0x09;
        const Byte CMD_SEND_LENGTH = 0x02;
        const Byte CMD_CONFIG_LENGTH = 0x0C;
        const Byte CMD_POS = 0x08;
        const Byte CMD_DATA_0 = 0x01;
        /// <summary>
        /// Bytes in front of every outgoing message: three zero bytes and then the length byte,
        /// filled in by timerSensors_Tick.
        /// </summary>
        const Byte SCRATCH_HEADER = 0x04;
        /// <summary>
        /// OnAddMessage strips this prefix plus the one space after it before splitting the
        /// name/value pairs.
        /// </summary>
        const string SENSOR_UPDATE = "sensor-update";
        /// <summary>
        /// OnAddMessage splits the space-free input text on this word, so each piece after the
        /// first holds one broadcast.
        /// </summary>
        const string BROADCAST = "broadcast";
        /// <summary>
        /// Most codes from here on are what OnAddMessage hands to command_gartavia for a recognised
        /// broadcast name; some values repeat constants above, such as 0xC0 and 0xAA.
        /// </summary>
        const Byte CMD_GO = 0xE1;
        const Byte CMD_BACK = 0xE2;
        const Byte CMD_GOLEFT = 0xE3;
        const Byte CMD_GORIGHT = 0xE4;
        const Byte CMD_BACKLEFT = 0xE6;
        const Byte CMD_BACKRIGHT = 0xE5;
        const Byte CMD_STOP = 0xE7;
        const Byte CMD_ROTATELEFT = 0xE8;
        const Byte CMD_ROTATERIGHT = 0xE9;
        const Byte CMD_GO_SIMPLE = 0xEA;
        const Byte CMD_BACK_SIMPLE = 0xEB;
        const Byte CMD_LEFT_SIMPLE = 0xEC;
        const Byte CMD_RIGHT_SIMPLE = 0xED;
        const Byte CMD_TURN_AROUND = 0xEE;
        const Byte CMD_RESET_DIST = 0xEF;
        const Byte CMD_FRONTLEDON = 0xA0;
        const Byte CMD_FRONTLEDOFF = 0xA4;
        const Byte CMD_GREENLEDON = 0xA2;
        const Byte CMD_GREENLEDOFF = 0xA6;
        const Byte CMD_BRAKELEDON = 0xA1;
        const Byte CMD_BRAKELEDOFF = 0xA5;
        const Byte CMD_REDLEDON = 0xA3;
        const Byte CMD_REDLEDOFF = 0xA7;
        const Byte CMD_FRONTBLINK = 0xA8;
        const Byte CMD_BRAKEBLINK = 0xA9;
        const Byte CMD_GREENBLINK = 0xAA;
        const Byte CMD_REDBLINK = 0xAB;
        const Byte CMD_LEDSON = 0xAC;
        const Byte CMD_LEDSOFF = 0xAD;
        const Byte CMD_LEDSBLINK = 0xAE;
        const Byte CMD_RESET_COUNTER = 0xB1;
        /// <summary>
        /// Equals the value txbuf starts with in OnAddMessage.
        /// </summary>
        const Byte CMD_NOCOMMAND = 0x00;
        const Byte CMD_BUZZERON = 0xC0;
        const Byte CMD_BUZZEROFF = 0xC1;
        const Byte CMD_MELODYCHARGE = 0xC2;
        const Byte CMD_MELODYFAIL = 0xC3;
        const Byte CMD_LINE_FOLLOW_L = 0x91;
        const Byte CMD_LINE_FOLLOW_R = 0x92;
        const Byte CMD_ENCLOSED = 0x93;
        const Byte CMD_DEFENDER = 0x94;
        const Byte CMD_PUSH = 0x95;
        const Byte CMD_PUSH2 = 0x96;
        const Byte CMD_WATCHDOG = 0xBB;
        const Byte CMD_VAR = 0xB0;
        /// <summary>
        /// Last sensor readings from the native library, refreshed by timerSensors_Tick. A read
        /// that throws leaves this and the later fields with their earlier values, which are then
        /// sent again.
        /// </summary>
        byte OBS_CENTER_LEFT;
        byte OBS_CENTER_RIGHT;
        byte OBS_SIDE_LEFT;
        byte OBS_SIDE_RIGHT;
        byte SEN_LINE_RIGHT;
        byte SEN_LINE_LEFT;
        byte SEN_LIGHT;
        int MOT_DISTANCE;
        byte SEN_MIC;
        /// <summary>
        /// Acceleration values, rounded to one decimal after each read and formatted by AccFormat.
        /// </summary>
        float ACC_X;
        float ACC_Y;
        float ACC_Z;
        /// <summary>
        /// Used by the UI thread (timers, connect, disconnect) and by the receive callback. It
        /// stays null until ConnectSocket resolves localhost to one or two addresses, and is
        /// replaced on every reconnect.
        /// </summary>
        Socket socket;
        IPEndPoint Ep;
        string datos_sensores;
        /// <summary>
        /// Last speed, radius, time, distance and rotation axis parsed in OnAddMessage; each is
        /// passed to the native library as soon as it is set.
        /// </summary>
        var_data status_data = new var_data();
        /// <summary>
        /// Signature of OnAddMessage, so the receive callback can pass text to the UI thread
        /// through Invoke.
        /// </summary>
        delegate void AddMessage(String sNewMessage);
        delegate void ParameterDelegate(int progress);
        event AddMessage m_AddMessage;
        private String hexFile1 = Application.StartupPath + "\\tordenex.hex";
        private String moprojPF = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\gartaViaPack v3\\gartaVia Robot\\mOproj";
        /// <summary>
        /// Patched copy written by GenerateHex and deleted once the programming dialog closes.
        /// </summary>
        private String hexFile2 = tordeNex.tempFolder + "\\tordenex_ch.hex";
        private String scratchPF = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\gartaViaPack v3\\gartaVia Robot\\Scratch Projects";
        private String scratchMD = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Scratch projects\\gartaVia Robot";
        Byte[] Data = new Byte[10];
        private volatile bool gartaviaOn = false;
        /// <summary>
        /// Set when the socket connects and cleared by both disconnect methods; timerImage_Tick
        /// reads it to choose the link image.
        /// </summary>
        private volatile bool scratchOn = false;
        /// <summary>
        /// True while the radio opened by init_gartavia is held open. ConnectSocket leaves it true
        /// only once the socket also connected, so btConnect_Click can use it as the success flag.
        /// </summary>
        private volatile bool rfInitialized = false;
        List<string> glbFifo2 = new List<string>();
        string glbLastCommand = "";
        /// <summary>
        /// Send buffer reused for both sensor messages in each tick: four header bytes plus up to
        /// 276 message bytes.
        /// </summary>
        Byte[] byteData = new Byte[280];
        /// <summary>
        /// Receive buffer. One BeginReceive at a time fills it, and its bytes are turned into a
        /// string before the next receive starts.
        /// </summary>
        byte[] m_byBuff = new byte[4096];

        /// <summary>
        /// Every entry point in lib_gartavia.dll is declared Cdecl. A calling convention that doesn't
        /// match the native export unbalances the stack on return.
        /// </summary>
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void usbinit_gartavia();
        /// <summary>
        /// ConnectSocket treats a result of -1 as failure to open the radio on the given channel.
        /// </summary>
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int init_gartavia(byte channel);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void close_gartavia();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int command_gartavia(Byte command, Byte waitcommand);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_speed(int speed);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_rotation(int rotation);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_distance(Byte distance);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_time(Byte time);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_radius(Byte radius);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_frequency(int frequency);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void set_rotation_axis(Byte axis);
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_obs_side_left();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_obs_center_left();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_obs_center_right();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_obs_side_right();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_line_left();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_line_right();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_mic();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_mot_end();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte get_light();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int get_distance();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float get_accel_X();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float get_accel_Y();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float get_accel_Z();
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Byte wait_mot_end(int time);
        /// <summary>
        /// timerImage_Tick takes any value above zero as the robot being reachable.
        /// </summary>
        [DllImport("lib_gartavia.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int gartavia_active();

        /// <summary>
        /// Builds the form, opens the USB side of the native library, subscribes to Controller
        /// events and sets the initial status text and images before the user connects.
        /// </summary>
        public tordeNex()
        {
            // InitializeComponent has to run first: every control used below is created there.
            InitializeComponent();
            usbinit_gartavia();
            Controller mController = Controller.GetController();
            mController.BatteryChanged += new BatteryEventHandler(mController_BatteryChanged);
            mController.GartaviaConnected += new ControllerEventHandler(mController_GartaviaConnected);
            mController.GartaviaDisconnected += new EventHandler(mController_GartaviaDisconnected);
            m_AddMessage = new AddMessage(OnAddMessage);

            // Only these three culture names tick a language item; any other culture leaves all
            // three unticked.
            string culture = CultureInfo.CurrentCulture.ToString();
            if (culture == "en-GB")
                tsEnglish.Checked = true;
            else if (culture == "es-ES")
                tsSpanish.Checked = true;
            else if (culture == "eu-ES")
                tsBasque.Checked = true;

            btConnect.Text = ScratchMessages.CONNECT_TO_CHANNEL + nudChannel.Value.ToString();
            lbConnected.Text = ScratchMessages.DISCONNECTED;
            lbBattery.Text = "-";
            // Index 0 of both image lists is the disconnected state, the same one
            // mController_GartaviaDisconnected restores.
            pbConnected.Image = gartaviaState.Images[0];
            pbBattery.Image = batteryState.Images[0];

            // Copies the installed folder into the user's documents only when the target is
            // missing; an existing copy is left as it is.
            if ((Directory.Exists(this.moprojPF)) && (!Directory.Exists(tordeNex.moprojMD)))
                CopyDir.Copy(moprojPF, tordeNex.moprojMD);
            Thread.Sleep(100);

            if ((Directory.Exists(scratchPF)) && (!Directory.Exists(scratchMD)))
                CopyDir.Copy(scratchPF, scratchMD);

            // A background thread, so the process can exit without waiting for it; it runs
            // check_actual with the same culture as the UI thread.
            Thread thread = new Thread(new ThreadStart(check_actual));
            thread.CurrentCulture = CultureInfo.CurrentCulture;
            thread.CurrentUICulture = CultureInfo.CurrentCulture;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Starts sensor polling only when ConnectSocket left rfInitialized true, which means both
        /// radio and socket came up.
        /// </summary>
        private void btConnect_Click(object sender, EventArgs e)
        {

            ConnectSocket();
            if (rfInitialized == true)
            {
                Thread.Sleep(200);
                this.timerSensors.Enabled = true;
            }
        }

        private void btDisconnect_Click(object sender, EventArgs e)
        {
            DisconnectSocket();
        }

        private void btProgram_Click(object sender, EventArgs e)
        {

            // GenerateHex writes into tempFolder, so the folder has to exist first.
            if (!Directory.Exists(tordeNex.tempFolder))
                Directory.CreateDirectory(tordeNex.tempFolder);
            GenerateHex();
            // ShowDialog blocks until the dialog closes, so the file is still present while
            // ProgramProcessForm uses it.
            ProgramProcessForm form = new ProgramProcessForm(hexFile2);
            form.ShowDialog();
            // The file is removed before the folder because the non-recursive Directory.Delete
            // only removes an empty folder.
            if (System.IO.File.Exists(hexFile2))
                System.IO.File.Delete(hexFile2);
            if (System.IO.Directory.Exists(tordeNex.tempFolder))
                System.IO.Directory.Delete(tordeNex.tempFolder);
        }

        /// <summary>
        /// Saves the chosen culture in the settings and closes the form if the user agrees; nothing
        /// happens when that culture is already saved. tsSpanish_Click and tsBasque_Click do the
        /// same for their cultures.
        /// </summary>
        private void tsEnglish_Click(object sender, EventArgs e)
        {
            if (tordeNexSet.Default.Language != "en-GB")
            {
                tordeNexSet.Default.Language = "en-GB";
                tordeNexSet.Default.Save();
                if (DialogResult.Yes == GartaviaMessageBox.Show(ScratchMessages.CHANGE_LANGUAGE, ScratchMessages.CHANGE_LANGUAGE_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                    this.Close();
            }
        }

        private void tsSpanish_Click(object sender, EventArgs e)
        {
            if (tordeNexSet.Default.Language != "es-ES")
            {
                tordeNexSet.Default.Language = "es-ES";
                tordeNexSet.Default.Save();
                if (DialogResult.Yes == GartaviaMessageBox.Show(ScratchMessages.CHANGE_LANGUAGE, ScratchMessages.CHANGE_LANGUAGE_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                    this.Close();
            }
        }

        private void tsBasque_Click(object sender, EventArgs e)
        {
            if (tordeNexSet.Default.Language != "eu-ES")
            {
                tordeNexSet.Default.Language = "eu-ES";
                tordeNexSet.Default.Save();
                if (DialogResult.Yes == GartaviaMessageBox.Show(ScratchMessages.CHANGE_LANGUAGE, ScratchMessages.CHANGE_LANGUAGE_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                    this.Close();
            }
        }

        /// <summary>
        /// Keeps the button text in step with the channel ConnectSocket will read.
        /// </summary>
        private void nudChannel_ValueChanged(object sender, EventArgs e)
        {
            btConnect.Text = ScratchMessages.CONNECT_TO_CHANNEL + nudChannel.Value.ToString();
        }

        /// <summary>
        /// Closes radio and socket; DisconnectSocket catches the failure when no socket was ever
        /// created.
        /// </summary>
        private void tordeNex_FormClosing(object sender, FormClosingEventArgs e)
        {
            DisconnectSocket();

        }

        /// <summary>
        /// Runs every 500 ms on the UI thread while enabled. Besides refreshing the robot and link
        /// images it reopens a dropped socket: DisconnectSocketOnly leaves this timer and the radio
        /// running, and ConnectSocket turns the timer off if the socket connection throws.
        /// </summary>
        private void timerImage_Tick(object sender, EventArgs e)
        {
            if (gartavia_active() > 0)
            {
                this.pbGartaviaImage.Image = Resources.gartaViaConnected;
                if (scratchOn)
                    this.pbConnection.Image = Resources.Connection;
            }
            else
            {
                this.pbGartaviaImage.Image = Resources.gartaViaDisconnected1;
                this.pbConnection.Image = Resources.NotConnection;
            }
            // Socket.Connected reflects the state at the last operation, so a drop shows here
            // after a failed send or after OnRecievedData closed the socket on a zero-length read.
            if (!socket.Connected)
            {
                DisconnectSocketOnly();
                // Sleeps on the UI thread, so the form doesn't respond for that second; then runs
                // the whole connect path, init_gartavia included.
                Thread.Sleep(1000);
                ConnectSocket();
            }
        }

        /// <summary>
        /// Every 50 ms, reads all sensors through the native library and sends two messages on the
        /// socket: one with obstacle, line, light, distance and microphone values, one with the
        /// three acceleration axes.
        /// </summary>
        private void timerSensors_Tick(object sender, EventArgs e)
        {
            if (!socket.Connected)
                return;
            try
            {

                OBS_CENTER_LEFT = get_obs_center_left();
                OBS_CENTER_RIGHT = get_obs_center_right();
                OBS_SIDE_LEFT = get_obs_side_left();
                OBS_SIDE_RIGHT = get_obs_side_right();
                SEN_LINE_RIGHT = get_line_right();
                SEN_LINE_LEFT = get_line_left();
                SEN_LIGHT = get_light();
                MOT_DISTANCE = get_distance();
                SEN_MIC = get_mic();
                ACC_X = get_accel_X();
                ACC_Y = get_accel_Y();
                ACC_Z = get_accel_Z();
            }
            catch
            {
            }
            // Rounded to one decimal through Decimal before formatting; for example 1.26 becomes
            // 1.3.
            ACC_X = (float)Math.Round((Decimal)ACC_X, 1);
            ACC_Y = (float)Math.Round((Decimal)ACC_Y, 1);
            ACC_Z = (float)Math.Round((Decimal)ACC_Z, 1);
            // Each pair is a quoted name from ScratchMessages followed by its number, separated by
            // spaces and ending with a space; byte values print as plain integers.
            this.datos_sensores = "sensor-update \"" + ScratchMessages.OBSTACLE_CENTER_LEFT + "\" " + OBS_CENTER_LEFT + " \"" + ScratchMessages.OBSTACLE_CENTER_RIGHT + "\" " + OBS_CENTER_RIGHT + " \"" + ScratchMessages.OBSTACLE_SIDE_LEFT + "\" " + OBS_SIDE_LEFT + " \"" + ScratchMessages.OBSTACLE_SIDE_RIGHT + "\" " + OBS_SIDE_RIGHT + " \"" + ScratchMessages.LINE_RIGHT + "\" " + SEN_LINE_RIGHT + " \"" + ScratchMessages.LINE_LEFT + "\" " + SEN_LINE_LEFT + " \"" + ScratchMessages.LIGHT + "\" " + SEN_LIGHT + " \"" + ScratchMessages.DISTANCE + "\" " + MOT_DISTANCE + " \"" + ScratchMessages.MICROCPHONE + "\" " + SEN_MIC + " ";
            byteData[0] = 0;
            byteData[1] = 0;
            byteData[2] = 0;
            // Three zero bytes then the length cast to a byte, so the length can only reach 255
            // and the text must stay under 256 characters; with ASCII the byte count equals the
            // character count.
            byteData[3] = (byte)datos_sensores.Length;
            Encoding.ASCII.GetBytes(datos_sensores).CopyTo(byteData, SCRATCH_HEADER);
            // A failed send is ignored here; the resulting socket.Connected state is left to
            // timerImage_Tick.
            try
            {
                socket.Send(byteData, datos_sensores.Length + SCRATCH_HEADER, SocketFlags.None);
            }
            catch
            {
                ;
            }
            // AccFormat gives each axis an explicit sign and a '.' separator, e.g. -0.5 becomes
            // "-0.5" and 1.2 becomes "+1.2".
            this.datos_sensores = "sensor-update \"" + ScratchMessages.X_AXIS + "\" " + AccFormat(ACC_X) + " \"" + ScratchMessages.Y_AXIS + "\" " + AccFormat(ACC_Y) + " \"" + ScratchMessages.Z_AXIS + "\" " + AccFormat(ACC_Z) + " ";
            
            byteData[0] = 0;
            byteData[1] = 0;
            byteData[2] = 0;
            byteData[3] = (byte)datos_sensores.Length;
            Encoding.ASCII.GetBytes(datos_sensores).CopyTo(byteData, SCRATCH_HEADER);
            this.datos_sensores = datos_sensores.Replace(",", ".");
            try
            {
                socket.Send(byteData, datos_sensores.Length + SCRATCH_HEADER, SocketFlags.None);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Opens the radio on the channel from nudChannel, then connects a TCP socket to localhost
        /// port 42001 and starts the receive loop. Both have to succeed: if the socket doesn't come
        /// up the radio is closed again and rfInitialized is reset. Exceptions outside the inner
        /// try, such as from the native call, land in the outer catch and show START_ERROR.
        /// </summary>
        private void ConnectSocket()
        {
            // Convert.ToByte is enough because nudChannel is limited to 0 through 125.
            Byte channel = Convert.ToByte(nudChannel.Value);
            try
            {
                int result = init_gartavia(channel);
                if (result != -1)
                {
                    rfInitialized = true;
                    try
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry("localhost");
                        // With one address it is used; with two, the second one is used. The
                        // socket is created for IPv4 either way.
                        if (hostEntry.AddressList.Length == 1)
                        {
                            Ep = new IPEndPoint(hostEntry.AddressList[0], 42001);
                            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            socket.Connect(Ep);
                        }
                        else
                            if (hostEntry.AddressList.Length == 2)
                            {
                                Ep = new IPEndPoint(hostEntry.AddressList[1], 42001);
                                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                socket.Connect(Ep);
                            }

                        // The receive loop is armed right after connecting; SetupRecieveCallback
                        // itself returns if the socket isn't connected.
                        SetupRecieveCallback(socket);
                    }
                    catch (Exception ex)
                    {
                        // Socket errors, including a refused connection when nothing listens on
                        // the port, end here and turn the reconnect timer off.
                        Console.WriteLine("Error: " + ex);
                        this.timerImage.Enabled = false;
                    }
                    // With no address tried (a host entry of other than one or two addresses on the
                    // first connect) there is no socket: the radio is closed again then too.
                    if (socket != null && socket.Connected)
                    {
                        // While connected, the channel, connect and programming controls are
                        // locked, so the channel can't change while the link is open.
                        btProgram.Enabled = false;
                        btConnect.Enabled = false;
                        btDisconnect.Enabled = true;
                        nudChannel.Enabled = false;
                        this.timerImage.Enabled = true;
                        pbScratchImage.Image = Resources.ScratchConnected;
                        scratchOn = true;
                    }
                    else
                    {
                        MessageBox.Show(ScratchMessages.OPEN_SCRATCH, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        close_gartavia();
                        rfInitialized = false;
                    }
                }
                else
                {
                    rfInitialized = false;
                    MessageBox.Show(ScratchMessages.START_ERROR, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch
            {
                MessageBox.Show(ScratchMessages.START_ERROR, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Closes radio and socket and resets the controls to the disconnected state. The
        /// half-second pause runs on the calling thread before anything is closed.
        /// </summary>
        private void DisconnectSocket()
        {
            Thread.Sleep(500);
            // The radio link is closed only if it is open, so a second call never reaches
            // close_gartavia again.
            if (rfInitialized == true)
            {
                close_gartavia();
                rfInitialized = false;
            }
            try
            {
                // With no socket yet, as when the form closes before any connect, this throws and
                // the catch only logs it, so the controls below are still reset.
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
            }

            this.timerImage.Enabled = false;
            btDisconnect.Enabled = false;
            nudChannel.Enabled = true;
            btConnect.Enabled = true;
            btProgram.Enabled = true;
            pbConnection.Image = Resources.NotConnection;
            pbScratchImage.Image = Resources.ScratchDisconnected;
            pbGartaviaImage.Image = Resources.gartaViaDisconnected1;
            scratchOn = false;
        }

        /// <summary>
        /// Closes only the socket after a drop and leaves the radio, rfInitialized and timerImage
        /// as they are, so timerImage_Tick keeps running and can call ConnectSocket again.
        /// </summary>
        private void DisconnectSocketOnly()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
            }
            btDisconnect.Enabled = false;
            nudChannel.Enabled = true;
            btConnect.Enabled = true;
            btProgram.Enabled = true;
            pbConnection.Image = Resources.NotConnection;
            pbScratchImage.Image = Resources.ScratchDisconnected;
            pbGartaviaImage.Image = Resources.gartaViaDisconnected1;
            scratchOn = false;
        }

        /// <summary>
        /// Formats a value with one decimal, a '.' separator whatever the current culture, and a
        /// leading '+' or '-'; zero gets no sign and gives "0.0". For -2.3, whole is 2, fraction
        /// rounds to 0.3, its text is "0.3" or "0,3" by culture, the digit after the separator is
        /// appended to give "2.3", and the sign makes it "-2.3".
        /// </summary>
        private string AccFormat(float accValue)
        {
            double whole = Math.Floor(Math.Abs(accValue));
            double fraction = Math.Round(Math.Abs(accValue) - whole, 1);
            string text = whole.ToString("F0");
            string fractionText = fraction.ToString("F1");
            // Splitting on either separator is what keeps the output independent of the current
            // culture.
            if (fractionText.Contains(","))
                text = text + "." + fractionText.Split(',')[1];
            else if (fractionText.Contains("."))
                text = text + "." + fractionText.Split('.')[1];
            if (accValue > 0.0)
                text = "+" + text;
            else if (accValue < 0.0)
                text = "-" + text;
            return text;
        }

        /// <summary>
        /// Copies hexFile1 to hexFile2 line by line, replacing the two channel digits in line
        /// CH_LINE and recomputing that record's checksum; the other lines are copied unchanged. If
        /// hexFile1 ends early, ReadLine returns null and WriteLine writes an empty line in its
        /// place.
        /// </summary>
        private void GenerateHex()
        {
            string line;
            char[] record = new char[SIZE_OF_LINE];
            StreamReader streamReader = new StreamReader(this.hexFile1);
            StreamWriter streamWriter = new StreamWriter(this.hexFile2);
            for (int index = 1; index < CH_LINE; ++index)
            {
                line = streamReader.ReadLine();
                streamWriter.WriteLine(line);
            }
            // The channel as two uppercase hex digits, e.g. 8 gives "08" and 125 gives "7D";
            // uppercase matters because Hex2Dec reads only '0' to '9' and 'A' to 'F'.
            char[] channel = string.Format("{0:X2}", decimal.ToByte(nudChannel.Value)).ToCharArray(0, 2);
            // ReadBlock takes exactly the SIZE_OF_LINE characters of the channel record and leaves
            // its line break unread. The next ReadLine therefore returns the rest of that line, and
            // WriteLine puts the break back.
            streamReader.ReadBlock(record, 0, SIZE_OF_LINE);
            // Indexes CH_POSITION and CH_POSITION + 1 hold the channel byte. Any change to them
            // alters the record's byte sum, so the checksum in the last two characters has to be
            // rewritten after them.
            record[CH_POSITION] = channel[0];
            record[CH_POSITION + 1] = channel[1];
            char[] checksum = this.GenerateChecksum(record);
            record[SIZE_OF_LINE - 2] = checksum[0];
            record[SIZE_OF_LINE - 1] = checksum[1];
            streamWriter.Write(record);
            // This loop has to start right after the ReadBlock. Its first ReadLine finishes line
            // CH_LINE, so it counts from CH_LINE to copy every line through FINAL_LINE.
            for (int index = CH_LINE; index <= FINAL_LINE; ++index)
            {
                line = streamReader.ReadLine();
                streamWriter.WriteLine(line);
            }
            streamWriter.Close();
            streamReader.Close();
        }

        /// <summary>
        /// Sums the nine byte values in characters 1 to 18 of the record, each built from a high
        /// and a low hex digit, and returns the two's complement of the sum's low byte as two hex
        /// digits. The index advances twice per pass, in the body and in the loop header, so it
        /// visits the pairs (1,2), (3,4) up to (17,18). Example: a sum of 499 leaves 243 modulo
        /// 256, and 256 - 243 = 13 is written as "0D".
        /// </summary>
        private char[] GenerateChecksum(char[] line)
        {
            int high = 0;
            int low = 0;
            int sum = 0;
            for (int index = 1; index < SIZE_OF_LINE - 3; ++index)
            {
                high = this.Hex2Dec(line[index]);
                low = this.Hex2Dec(line[++index]);
                sum = sum + high * 16 + low;
            }
            // When the low byte of the sum is 0 this passes 256, which Int2Hex folds to "00".
            return this.Int2Hex(256 - sum % 256);
        }

        /// <summary>
        /// Writes a value from 0 to 256 as two uppercase hex digits. 256 gives a high digit of 16,
        /// folded to 0 so the result is "00"; 13 gives high 0 and low 13, that is '0' and 'D'.
        /// </summary>
        private char[] Int2Hex(int number)
        {
            char[] digits = new char[2]
            {
                '0',
                '0'
            };
            int high = number / 16;
            int low = number - high * 16;
            if (high == 16)
                high = 0;
            if (high > 9)
                digits[0] = Convert.ToChar(high + DEC_TO_HEX);
            else
                digits[0] = Convert.ToChar(high + DEC_TO_CHAR);
            if (low == 16)
                low = 0;
            if (low > 9)
                digits[1] = Convert.ToChar(low + DEC_TO_HEX);
            else
                digits[1] = Convert.ToChar(low + DEC_TO_CHAR);
            return digits;
        }

        /// <summary>
        /// Converts one hex digit to 0 to 15: '7' gives 55 - 48 = 7 and 'C' gives 67 - 55 = 12.
        /// Lowercase letters and any other character give 0.
        /// </summary>
        private int Hex2Dec(char number)
        {
            int value = 0;
            if (number >= '0' && number <= '9')
                value = number - DEC_TO_CHAR;
            else if (number >= 'A' && number <= 'F')
                value = number - DEC_TO_HEX;
            return value;
        }

        /// <summary>
        /// Shows the robot as connected with its battery level. A level of 0 uses image 1; any
        /// other level picks index level / 20 + 2, so 1 to 19 gives 2, 45 gives 4 and 100 gives 7,
        /// the last of the eight images in batteryState.
        /// </summary>
        private void mController_GartaviaConnected(object sender, ControllerEventArgs e)
        {
            pbConnected.Image = this.gartaviaState.Images[1];
            lbConnected.Text = ScratchMessages.CONNECTED;
            lbBattery.Text = e.Battery + "%";
            if (e.Battery == 0)
                pbBattery.Image = batteryState.Images[1];
            else
                pbBattery.Image = batteryState.Images[e.Battery / 20 + 2];
        }

        /// <summary>
        /// Returns the status label and both images to index 0 and the battery text to "-", as the
        /// constructor sets them.
        /// </summary>
        private void mController_GartaviaDisconnected(object sender, EventArgs e)
        {
            pbConnected.Image = gartaviaState.Images[0];
            lbConnected.Text = ScratchMessages.DISCONNECTED;
            pbBattery.Image = batteryState.Images[0];
            lbBattery.Text = "-";
        }

        /// <summary>
        /// Same mapping from level to image as mController_GartaviaConnected.
        /// </summary>
        private void mController_BatteryChanged(object sender, BatteryEventArgs e)
        {
            lbBattery.Text = e.Battery + "%";
            if (e.Battery == 0)
                pbBattery.Image = batteryState.Images[1];
            else
                pbBattery.Image = batteryState.Images[e.Battery / 20 + 2];
        }

        /// <summary>
        /// Starts one asynchronous read into m_byBuff, passing the socket as state so
        /// OnRecievedData finishes the read on the socket it was started on. OnRecievedData calls
        /// this again after each non-empty read, which keeps one read pending per socket.
        /// </summary>
        public void SetupRecieveCallback(Socket sock)
        {
            if (!sock.Connected)
                return;
            try
            {
                AsyncCallback recieveCallback = new AsyncCallback(OnRecievedData);
                sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveCallback, sock);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Setup Recieve Callback failed!");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a read completes. The data is decoded as ASCII and
        /// handed to OnAddMessage through Invoke, which blocks until the UI thread has processed
        /// it; only then is the next read started, so m_byBuff isn't refilled while in use. A
        /// zero-length read means the peer closed the link: the socket is shut down and no new read
        /// is armed, which timerImage_Tick then sees as a drop.
        /// </summary>
        public void OnRecievedData(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;
            // Tests the field, which after a reconnect may already hold a newer socket, not the
            // socket this read belongs to.
            if (!this.socket.Connected)
                return;
            // Any exception, including one thrown by OnAddMessage and passed back through Invoke,
            // is swallowed here and ends the read loop for this socket.
            try
            {
                int length = socket.EndReceive(ar);
                if (length > 0)
                {
                    string sNewMessage = System.Text.Encoding.ASCII.GetString(m_byBuff, 0, length);
                    Invoke(m_AddMessage, sNewMessage);
                    //Start listening to the data asynchronously again. 
                    SetupRecieveCallback(socket);
                }
                else
                {
                    Console.WriteLine("Client {0}, disconnected", socket.RemoteEndPoint);
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Parses one block of received text in two passes on the UI thread. The first pass handles
        /// a block starting with sensor-update: quotes are removed and the rest splits on spaces
        /// into name/value pairs, each known name setting a parameter through the native library.
        /// The second pass removes all spaces, splits on the word broadcast and maps each quoted
        /// broadcast name to a code for command_gartavia.
        /// </summary>
        public void OnAddMessage(String sMessage)
        {
            // Drops the three zero header bytes and then the length byte, so a block starting with
            // one message begins with its text; the "\0\0\0" removal also applies anywhere later
            // in the block.
            string message = sMessage.Replace("\0\0\0","");
            message = message.Remove(0, 1);
            if (message.StartsWith(SENSOR_UPDATE))
            {
                // Example: sensor-update "a" 80 "b" 5, with a and b equal to SPEED_VAR and
                // TIME_VAR, becomes the words a, 80, b, 5; j visits the values at 1 and 3 and
                // words[j - 1] is the name. A name containing a space would split into two words
                // and shift every pair after it.
                string[] words = message.Remove(0, SENSOR_UPDATE.Length + 1).Replace("\"", "").Split(' ');
                for (int j = 1; j < words.Length; j=j+2)
                {
                    if (words[j - 1].CompareTo(ScratchMessages.SPEED_VAR) == 0)
                    {
                        try{
                        // Convert.ToByte rejects values above 255, negatives and decimals; those
                        // fall back to 50, while 101 to 255 are clamped to 100. The finally sends
                        // whichever value results: "150" sends 100 and "300" sends 50.
                        status_data.speed = Convert.ToByte(words[j]);
                        if (status_data.speed > 100)
                            status_data.speed = 100;
                        }catch(Exception exp){
                        status_data.speed =50;	
                        }finally{
                        set_speed(status_data.speed);
                        }
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.RADIUS_VAR) == 0)
                    {
                        try{
                        // An unparseable radius falls back to 100, the same value as the clamp.
                        status_data.radius = Convert.ToByte(words[j]);
                        if (status_data.radius > 100)
                            status_data.radius = 100;
                        }catch(Exception exp){
                        status_data.radius = 100;
                        }finally{
                        set_radius(status_data.radius);
                        }
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.ROTATION_VAR) == 0)
                    {
                        // No local catch: a value Convert.ToInt32 can't parse throws out of
                        // OnAddMessage before any later pair is handled.
                        set_rotation(Convert.ToInt32(words[j]));
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.TIME_VAR) == 0)
                    {
                        try{
                        // Time and distance take any byte value and fall back to 255 when parsing
                        // fails.
                        status_data.time = Convert.ToByte(words[j]);
                        }catch(Exception exp){
                        status_data.time = 255;
                        }finally{
                        set_time(status_data.time);
                        }
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.DISTANCE_VAR) == 0)
                    {
                        try{
                        status_data.distance = Convert.ToByte(words[j]);
                        }catch(Exception exp){
                        status_data.distance = 255;
                        }finally{
                        set_distance(status_data.distance);
                        }
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.ROTATIONAXIS_VAR) == 0)
                    {
                        // Only an exact match with ScratchMessages.WHEEL selects axis 0; every
                        // other value selects 1.
                        if (words[j].CompareTo(ScratchMessages.WHEEL) == 0)
                            status_data.rotation_axis = 0;
                        else
                            status_data.rotation_axis = 1;
                        set_rotation_axis(status_data.rotation_axis);
                    }
                    else if (words[j - 1].CompareTo(ScratchMessages.FREQ_VAR) == 0)
                    {
                        set_frequency(Convert.ToInt32(words[j]));
                    }
                }
            }


            // Works on the raw block again, not on the text trimmed above. With every space
            // removed, a broadcast name in ScratchMessages that contains a space can't match.
            sMessage = sMessage.Replace("\0\0\0", "");
            sMessage = sMessage.Replace(" ", "");
            // Piece 0 is whatever precedes the first broadcast, so the loop starts at 1; with no
            // broadcast in the block there is one piece and the loop doesn't run.
            string[] msgBox = Regex.Split(sMessage, BROADCAST);
            // Only index 2 is used. It starts at 0 and isn't reset between pieces, so a piece with
            // no known name resends the previous piece's code.
            Byte[] txbuf = new Byte[10]; 
            
                for (int j = 1; j < msgBox.Length; j++)
                {
                    // The first matching name wins; quoting both ends makes each test match a
                    // whole quoted name rather than part of a longer one.
                    if (msgBox[j].Contains("\"" + ScratchMessages.STR_MESSAGE + "\""))
                        txbuf[2] = CMD_GO;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.STOP_MESSAGE + "\""))
                        txbuf[2] = CMD_STOP;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BACK_MESSAGE + "\""))
                        txbuf[2] = CMD_BACK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.GOLEFT_MESSAGE + "\""))
                        txbuf[2] = CMD_GOLEFT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.GORIGHT_MESSAGE + "\""))
                        txbuf[2] = CMD_GORIGHT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BACKLEFT_MESSAGE + "\""))
                        txbuf[2] = CMD_BACKLEFT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BACKRIGHT_MESSAGE + "\""))
                        txbuf[2] = CMD_BACKRIGHT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.ROTATELEFT_MESSAGE + "\""))
                        txbuf[2] = CMD_ROTATELEFT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.ROTATERIGHT_MESSAGE + "\""))
                        txbuf[2] = CMD_ROTATERIGHT;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.SIMPLEGO_MESSAGE + "\""))
                        txbuf[2] = CMD_GO_SIMPLE;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.SIMPLEBACK_MESSAGE + "\""))
                        txbuf[2] = CMD_BACK_SIMPLE;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.SIMPLELEFT_MESSAGE + "\""))
                        txbuf[2] = CMD_LEFT_SIMPLE;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.SIMPLERIGHT_MESSAGE + "\""))
                        txbuf[2] = CMD_RIGHT_SIMPLE;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.TURNAROUND_MESSAGE + "\""))
                        txbuf[2] = CMD_TURN_AROUND;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.RESETDISTANCE_MESSAGE + "\""))
                        txbuf[2] = CMD_RESET_DIST;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.FRONTLEDON_MESSAGE + "\""))
                        txbuf[2] = CMD_FRONTLEDON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.FRONTLEDOFF_MESSAGE + "\""))
                        txbuf[2] = CMD_FRONTLEDOFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BRAKELEDOFF_MESSAGE + "\""))
                        txbuf[2] = CMD_BRAKELEDOFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BRAKELEDON_MESSAGE + "\""))
                        txbuf[2] = CMD_BRAKELEDON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.GREENLEDON_MESSAGE + "\""))
                        txbuf[2] = CMD_GREENLEDON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.GREENLEDOFF_MESSAGE + "\""))
                        txbuf[2] = CMD_GREENLEDOFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.REDLEDON_MESSAGE + "\""))
                        txbuf[2] = CMD_REDLEDON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.REDLEDOFF_MESSAGE + "\""))
                        txbuf[2] = CMD_REDLEDOFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.FRONTLEDBLINK_MESSAGE + "\""))
                        txbuf[2] = CMD_FRONTBLINK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BRAKELEDBLINK_MESSAGE + "\""))
                        txbuf[2] = CMD_BRAKEBLINK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.GREENLEDBLINK_MESSAGE + "\""))
                        txbuf[2] = CMD_GREENBLINK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.REDLEDBLINK_MESSAGE + "\""))
                        txbuf[2] = CMD_REDBLINK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.LEDSON_MESSAGE + "\""))
                        txbuf[2] = CMD_LEDSON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.LEDSOFF_MESSAGE + "\""))
                        txbuf[2] = CMD_LEDSOFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.LEDSBLINK_MESSAGE + "\""))
                        txbuf[2] = CMD_LEDSBLINK;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BUZZERON_MESSAGE + "\""))
                        txbuf[2] = CMD_BUZZERON;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.BUZZEROFF_MESSAGE + "\""))
                        txbuf[2] = CMD_BUZZEROFF;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.RESETCOUNTER_MESSAGE + "\""))
                        txbuf[2] = CMD_RESET_COUNTER;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.MELODYCHARGE_MESSAGE + "\""))
                        txbuf[2] = CMD_MELODYCHARGE;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.MELODYFAIL_MESSAGE + "\""))
                        txbuf[2] = CMD_MELODYFAIL;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.LINEFOLLOWLEFT_MESSAGE + "\""))
                        txbuf[2] = CMD_LINE_FOLLOW_L;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.LINEFOLLOWRIGHT_MESSAGE + "\""))
                        txbuf[2] = CMD_LINE_FOLLOW_R;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.ENCLOSED_MESSAGE + "\""))
                        txbuf[2] = CMD_ENCLOSED;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.DEFENDER_MESSAGE + "\""))
                        txbuf[2] = CMD_DEFENDER;
                    else if (msgBox[j].Contains("\"" + ScratchMessages.PUSH_MESSAGE + "\""))
                        txbuf[2] = CMD_PUSH;

                   // Sends once per broadcast piece, with 0 as the wait argument.
                   command_gartavia(txbuf[2], 0);
                }
            // After the loop the last code is sent again; when the block held no broadcast this
            // sends 0.
            command_gartavia(txbuf[2], 0);
        }

        /// <summary>
        /// Body of the background thread started by the constructor; it returns at once, so that
        /// thread ends straight away.
        /// </summary>
        private void check_actual()
        {

        }

        /// <summary>
        /// Disposes the designer container, which owns the timers and image lists created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: creates every control, applies localized resources from the
        /// form's resource file, wires the click, value-changed, tick and closing handlers, and
        /// sets timerSensors to 50 ms and timerImage to 500 ms; neither timer is enabled here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(tordeNex));
            this.btConnect = new Gartavia.Template.Controls.GartaviaButton();
            this.btDisconnect = new Gartavia.Template.Controls.GartaviaButton();
            this.nudChannel = new Gartavia.Template.Controls.GartaviaNumericUpDown();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsEnglish = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSpanish = new System.Windows.Forms.ToolStripMenuItem();
            this.tsBasque = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lbConnected = new System.Windows.Forms.Label();
            this.lbBattery = new System.Windows.Forms.Label();
            this.batteryState = new System.Windows.Forms.ImageList(this.components);
            this.gartaviaState = new System.Windows.Forms.ImageList(this.components);
            this.imagButton = new System.Windows.Forms.ImageList(this.components);
            this.pbBattery = new System.Windows.Forms.PictureBox();
            this.pbConnected = new System.Windows.Forms.PictureBox();
            this.pbGartaviaImage = new System.Windows.Forms.PictureBox();
            this.pbScratchImage = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.pbConnection = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btProgram = new Gartavia.Template.Controls.GartaviaButton();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            this.timerSensors = new System.Windows.Forms.Timer(this.components);
            this.timerImage = new System.Windows.Forms.Timer(this.components);
            this.lbVersion = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbBattery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnected)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGartaviaImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbScratchImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
            this.SuspendLayout();
            this.btConnect.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btConnect.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            resources.ApplyResources(this.btConnect, "btConnect");
            this.btConnect.ForeColor = System.Drawing.Color.Black;
            this.btConnect.Name = "btConnect";
            this.btConnect.UseVisualStyleBackColor = false;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            this.btDisconnect.BackColor = System.Drawing.SystemColors.ButtonFace;
            resources.ApplyResources(this.btDisconnect, "btDisconnect");
            this.btDisconnect.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.btDisconnect.ForeColor = System.Drawing.Color.Black;
            this.btDisconnect.Name = "btDisconnect";
            this.btDisconnect.UseVisualStyleBackColor = false;
            this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
            this.nudChannel.BackColor = System.Drawing.Color.White;
            this.nudChannel.DecimalPlaces = 0;
            resources.ApplyResources(this.nudChannel, "nudChannel");
            this.nudChannel.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudChannel.Maximum = new decimal(new int[] {
            125,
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
            8,
            0,
            0,
            0});
            this.nudChannel.ValueChanged += new System.EventHandler(this.nudChannel_ValueChanged);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            this.languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsEnglish,
            this.tsSpanish,
            this.tsBasque});
            this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            resources.ApplyResources(this.languageToolStripMenuItem, "languageToolStripMenuItem");
            this.tsEnglish.Name = "tsEnglish";
            resources.ApplyResources(this.tsEnglish, "tsEnglish");
            this.tsEnglish.Click += new System.EventHandler(this.tsEnglish_Click);
            this.tsSpanish.Name = "tsSpanish";
            resources.ApplyResources(this.tsSpanish, "tsSpanish");
            this.tsSpanish.Click += new System.EventHandler(this.tsSpanish_Click);
            this.tsBasque.Name = "tsBasque";
            resources.ApplyResources(this.tsBasque, "tsBasque");
            this.tsBasque.Click += new System.EventHandler(this.tsBasque_Click);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.openFileDialog1.FileName = "openFileDialog1";
            resources.ApplyResources(this.lbConnected, "lbConnected");
            this.lbConnected.BackColor = System.Drawing.SystemColors.Menu;
            this.lbConnected.Name = "lbConnected";
            resources.ApplyResources(this.lbBattery, "lbBattery");
            this.lbBattery.BackColor = System.Drawing.SystemColors.Menu;
            this.lbBattery.Name = "lbBattery";
            this.batteryState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("batteryState.ImageStream")));
            this.batteryState.TransparentColor = System.Drawing.Color.Transparent;
            this.batteryState.Images.SetKeyName(0, "batteryState0.png");
            this.batteryState.Images.SetKeyName(1, "batteryState1.png");
            this.batteryState.Images.SetKeyName(2, "batteryState2.png");
            this.batteryState.Images.SetKeyName(3, "batteryState3.png");
            this.batteryState.Images.SetKeyName(4, "batteryState4.png");
            this.batteryState.Images.SetKeyName(5, "batteryState5.png");
            this.batteryState.Images.SetKeyName(6, "batteryState6.png");
            this.batteryState.Images.SetKeyName(7, "batteryState7.png");
            this.gartaviaState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("gartaviaState.ImageStream")));
            this.gartaviaState.TransparentColor = System.Drawing.Color.Transparent;
            this.gartaviaState.Images.SetKeyName(0, "gartaviaDisconnected.png");
            this.gartaviaState.Images.SetKeyName(1, "gartaviaConnected.png");
            this.gartaviaState.Images.SetKeyName(2, "gartaviaInProgramming.png");
            this.imagButton.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imagButton.ImageStream")));
            this.imagButton.TransparentColor = System.Drawing.Color.Transparent;
            this.imagButton.Images.SetKeyName(0, "buttonClick.png");
            this.imagButton.Images.SetKeyName(1, "buttonDisabled.png");
            this.imagButton.Images.SetKeyName(2, "buttonNormal.png");
            this.imagButton.Images.SetKeyName(3, "buttonOver.png");
            resources.ApplyResources(this.pbBattery, "pbBattery");
            this.pbBattery.Name = "pbBattery";
            this.pbBattery.TabStop = false;
            resources.ApplyResources(this.pbConnected, "pbConnected");
            this.pbConnected.Name = "pbConnected";
            this.pbConnected.TabStop = false;
            this.pbGartaviaImage.Image = global::tordeNex.Properties.Resources.gartaViaDisconnected1;
            resources.ApplyResources(this.pbGartaviaImage, "pbGartaviaImage");
            this.pbGartaviaImage.Name = "pbGartaviaImage";
            this.pbGartaviaImage.TabStop = false;
            this.pbScratchImage.Image = global::tordeNex.Properties.Resources.ScratchDisconnected;
            resources.ApplyResources(this.pbScratchImage, "pbScratchImage");
            this.pbScratchImage.Name = "pbScratchImage";
            this.pbScratchImage.TabStop = false;
            this.pictureBox3.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            this.pictureBox6.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.pictureBox6, "pictureBox6");
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.TabStop = false;
            this.pbConnection.Image = global::tordeNex.Properties.Resources.NotConnection;
            resources.ApplyResources(this.pbConnection, "pbConnection");
            this.pbConnection.Name = "pbConnection";
            this.pbConnection.TabStop = false;
            this.pictureBox4.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabStop = false;
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.btProgram.BackColor = System.Drawing.SystemColors.ButtonFace;
            resources.ApplyResources(this.btProgram, "btProgram");
            this.btProgram.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.btProgram.ForeColor = System.Drawing.Color.Black;
            this.btProgram.Name = "btProgram";
            this.btProgram.UseVisualStyleBackColor = false;
            this.btProgram.Click += new System.EventHandler(this.btProgram_Click);
            this.pictureBox7.BackColor = System.Drawing.SystemColors.Menu;
            resources.ApplyResources(this.pictureBox7, "pictureBox7");
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.TabStop = false;
            this.timerSensors.Interval = 50;
            this.timerSensors.Tick += new System.EventHandler(this.timerSensors_Tick);
            this.timerImage.Interval = 500;
            this.timerImage.Tick += new System.EventHandler(this.timerImage_Tick);
            resources.ApplyResources(this.lbVersion, "lbVersion");
            this.lbVersion.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lbVersion.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lbVersion.Name = "lbVersion";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lbVersion);
            this.Controls.Add(this.pbBattery);
            this.Controls.Add(this.pbConnected);
            this.Controls.Add(this.lbBattery);
            this.Controls.Add(this.lbConnected);
            this.Controls.Add(this.pbGartaviaImage);
            this.Controls.Add(this.pbScratchImage);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox6);
            this.Controls.Add(this.pbConnection);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.nudChannel);
            this.Controls.Add(this.btProgram);
            this.Controls.Add(this.btDisconnect);
            this.Controls.Add(this.btConnect);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.pictureBox7);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "tordeNex";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.tordeNex_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbBattery)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnected)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGartaviaImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbScratchImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Owns the timers and image lists; Dispose releases them through it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Gartavia.Template.Controls.GartaviaButton btConnect;
        private Gartavia.Template.Controls.GartaviaButton btDisconnect;
        private Gartavia.Template.Controls.GartaviaButton btProgram;
        /// <summary>
        /// Limited to 0 to 125 with a default of 8; its value is the radio channel for
        /// init_gartavia and the two hex digits GenerateHex writes.
        /// </summary>
        private Gartavia.Template.Controls.GartaviaNumericUpDown nudChannel;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem languageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsEnglish;
        private System.Windows.Forms.ToolStripMenuItem tsSpanish;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pbScratchImage;
        private System.Windows.Forms.PictureBox pbGartaviaImage;
        private System.Windows.Forms.PictureBox pbConnection;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lbConnected;
        private System.Windows.Forms.Label lbBattery;
        /// <summary>
        /// Eight images: 0 when no robot is connected, 1 for an empty battery, 2 to 7 chosen from
        /// the level.
        /// </summary>
        private System.Windows.Forms.ImageList batteryState;
        /// <summary>
        /// Index 0 is shown while disconnected and 1 while connected.
        /// </summary>
        private System.Windows.Forms.ImageList gartaviaState;
        private System.Windows.Forms.PictureBox pbConnected;
        private System.Windows.Forms.PictureBox pbBattery;
        private System.Windows.Forms.PictureBox pictureBox7;
        private System.Windows.Forms.ImageList imagButton;
        private System.Windows.Forms.ToolStripMenuItem tsBasque;
        /// <summary>
        /// Enabled by btConnect_Click after a successful connect; the disconnect methods here leave
        /// it running, and its Tick returns while the socket isn't connected.
        /// </summary>
        private System.Windows.Forms.Timer timerSensors;
        /// <summary>
        /// Enabled by ConnectSocket on success, disabled by DisconnectSocket and on a socket error
        /// in ConnectSocket.
        /// </summary>
        private System.Windows.Forms.Timer timerImage;
        private System.Windows.Forms.Label lbVersion;
    }
}
