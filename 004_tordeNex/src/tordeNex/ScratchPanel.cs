/*
 * Bridges a program listening on TCP port 42001 on the local machine and a robot reached through
 * the radio object. Each timer tick reads length-prefixed text messages from the socket, and
 * procesa_Respuesta turns them into 10-byte radio commands in Data. Radio frames arrive through
 * bziRFReadEvent, which decodes sensor frames into "sensor-update" text and writes it back to the
 * socket. The ack counter ties these together: each radio send raises it, a matching radio
 * acknowledgement lowers it, and the timer holds off new socket reads while it is non-zero.
 * GenerateHex separately writes a copy of a hex file with the selected channel patched in, for the
 * programming dialog.
 */
using System.Windows.Forms;
using Gartavia.Template.Controls;
using Gartavia.Radio;
using Gartavia.Template;
using System.Net.Sockets;
using Gartavia.Process;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;



namespace tordeNex
{
    public partial class ScratchPanel : SharePanel
    {
        /// <summary>
        /// Builds the controls, then subscribes bziRFReadEvent to the radio's MessageReceived so
        /// every radio buffer is parsed for sensor frames and acknowledgements. The program button
        /// starts enabled because no connection exists yet.
        /// </summary>
        public ScratchPanel()
        {
            InitializeComponent();
            radio.MessageReceived += new MessageEventHandler(bziRFReadEvent);
            btProgram.Enabled = true;
        }

        /// <summary>
        /// Returns true at once when the radio is not running. Otherwise it asks the user and
        /// returns false on No. On Yes it stops the timer and the radio and closes the socket,
        /// returning false only if the shutdown throws.
        /// </summary>
        public override bool CloseBox()
        {
            if (radio.RadioIsRunning())
            {
                if (System.Windows.Forms.DialogResult.Yes == GartaviaMessageBox.Show(ScratchMessages.WARNING_CLOSE + "\r\n" + ScratchMessages.CONTINUE, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                {
                    timer1.Enabled = false;
                    // The timer is disabled before the radio stops, so no tick can send a watchdog
                    // frame in between.
                    radio.StopRadio();
                    try
                    {
                        this.socket.Shutdown(SocketShutdown.Both);
                        this.socket.Close();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return true;

                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Walks the radio buffer one record at a time; the first byte of each record sets how far
        /// p moves. A 0x01 record spans CMD_FRAME_LENGTH bytes, and its byte at offset CMD_POS
        /// picks one of three sensor layouts. Every decoded layout becomes one "sensor-update"
        /// string that is sent on the socket at once, so the socket must already be connected.
        /// </summary>
        private void bziRFReadEvent(object sender, MessageEventArgs e)
        {
            byte[] buffer = e.Data;
            int p = 0;
            // The loop stops one byte before the end, so buffer[p + 1] is always in range for the
            // two-byte records below.
            for(p = 0; p < buffer.Length - 1; ){
                if (buffer[p] == CMD_DATA_RECEIVED)
                {
                    // A sensor record cut off by the end of the buffer is dropped, together with
                    // anything after it.
                    if (p + CMD_FRAME_LENGTH > buffer.Length) break;
                    if (buffer[p+CMD_POS] == CMD_FRAME_01)
                    {
                        OBS_CENTER_RIGHT = buffer[p+CMD_DATA_0];
                        OBS_CENTER_LEFT = buffer[p+CMD_DATA_0 + 1];
                        SEN_LINE_RIGHT = buffer[p+CMD_DATA_0 + 2];
                        SEN_LINE_LEFT = buffer[p+CMD_DATA_0 + 3];
                        SEN_LIGHT = buffer[p+CMD_DATA_0 + 4];
                        // Distance is a big-endian 16-bit value; bytes 0x01 and 0x2C give 1 * 256
                        // + 44 = 300.
                        MOT_DISTANCE = (buffer[p+CMD_DATA_0 + 5] * 256) + buffer[p+CMD_DATA_0 + 6];
                        datos_sensores = "sensor-update \"" + ScratchMessages.OBSTACLE_CENTER_RIGHT + "\" " + OBS_CENTER_RIGHT +
                                        " \"" + ScratchMessages.OBSTACLE_CENTER_LEFT + "\" " + OBS_CENTER_LEFT +
                                        " \"" + ScratchMessages.LINE_LEFT + "\" " + SEN_LINE_LEFT +
                                        " \"" + ScratchMessages.LINE_RIGHT + "\" " + SEN_LINE_RIGHT +
                                        " \"" + ScratchMessages.LIGHT + "\" " + SEN_LIGHT +
                                        " \"" + ScratchMessages.DISTANCE + "\" " + MOT_DISTANCE + " ";
                        // The four-byte header carries the text length in the last byte only. The
                        // length must therefore stay at or below 255, and the text must fit in
                        // byteData after the header: 251 characters at most.
                        byteData[0] = 0x00;
                        byteData[1] = 0x00;
                        byteData[2] = 0x00;
                        byteData[3] = (byte)datos_sensores.Length;
                        ASCIIEncoding.ASCII.GetBytes(datos_sensores).CopyTo(byteData, SCRATCH_HEADER);
                        // Only header plus text is sent; bytes left in byteData from a longer
                        // earlier message lie past the count and are not sent.
                        socket.Send(byteData, datos_sensores.Length + SCRATCH_HEADER, SocketFlags.None);
                    }
                    else if (buffer[p + CMD_POS] == CMD_FRAME_02)
                    {
                        OBS_SIDE_RIGHT = buffer[p + CMD_DATA_0];
                        OBS_SIDE_LEFT = buffer[p + CMD_DATA_0 + 1];
                        SEN_TEMP = buffer[p + CMD_DATA_0 + 2];
                        SEN_BATT = buffer[p + CMD_DATA_0 + 3];
                        SEN_MIC = buffer[p + CMD_DATA_0 + 4];
                        datos_sensores = "sensor-update \"" + ScratchMessages.OBSTACLE_SIDE_LEFT + "\" " + OBS_SIDE_LEFT +
                                        " \"" + ScratchMessages.OBSTACLE_SIDE_RIGHT + "\" " + OBS_SIDE_RIGHT +
                                        " \"" + ScratchMessages.TEMPERATURE + "\" " + SEN_TEMP +
                                        " \"" + ScratchMessages.BATTERY + "\" " + SEN_BATT +
                                        " \"" + ScratchMessages.MICROCPHONE + "\" " + SEN_MIC + " ";
                        byteData[0] = 0x00;
                        byteData[1] = 0x00;
                        byteData[2] = 0x00;
                        byteData[3] = (byte)datos_sensores.Length;
                        ASCIIEncoding.ASCII.GetBytes(datos_sensores).CopyTo(byteData, SCRATCH_HEADER);
                        socket.Send(byteData, datos_sensores.Length + SCRATCH_HEADER, SocketFlags.None);
                    }
                    else if (buffer[p + CMD_POS] == CMD_FRAME_03)
                    {
                        ACC_X = buffer[p + CMD_DATA_0];
                        ACC_Y = buffer[p + CMD_DATA_0 + 1];
                        ACC_Z = buffer[p + CMD_DATA_0 + 2];
                        // Each axis byte is centred on 128 and scaled by 0.016: a byte of 150
                        // gives 22 * 0.016 = 0.352, and a byte of 60 gives -68 * 0.016 = -1.088.
                        decimal AccelX_num = ((decimal)ACC_X - 128) * 0.016M, AccelY_num = ((decimal)ACC_Y - 128) * 0.016M, AccelZ_num = ((decimal)ACC_Z - 128) * 0.016M;
                        string m_acelx, m_acely, m_acelz;
                        decimal m_decimalx, m_decimaly, m_decimalz;

                        // Generar cadenas de número negativo
                        if (AccelX_num < 0) m_acelx = "-";
                        else m_acelx = "+";
                        if (AccelY_num < 0) m_acely = "-";
                        else m_acely = "+";
                        if (AccelZ_num < 0) m_acelz = "-";
                        else m_acelz = "+";

                        
                        // Sacar la parte fraccionaria
                        m_decimalx = Math.Abs((AccelX_num - (int)AccelX_num) * 10);    // Dividirla entre 10 (1 decimal)
                        AccelX_num = Math.Abs((int)AccelX_num);  // El entero en valor absoluto
                        m_decimalx = (int)m_decimalx;   // Sacar el entero de la fracción
                        m_decimaly = Math.Abs((AccelY_num - (int)AccelY_num) * 10);    // Dividirla entre 10 (1 decimal)
                        AccelY_num = Math.Abs((int)AccelY_num);  // El entero en valor absoluto
                        m_decimaly = (int)m_decimaly;   // Sacar el entero de la fracción
                        m_decimalz = Math.Abs((AccelZ_num - (int)AccelZ_num) * 10);    // Dividirla entre 10 (1 decimal)
                        AccelZ_num = Math.Abs((int)AccelZ_num);  // El entero en valor absoluto
                        m_decimalz = (int)m_decimalz;   // Sacar el entero de la fracción
                        MOT_END = buffer[p + CMD_DATA_0 + 3];
                        
                        datos_sensores = "sensor-update \"" + ScratchMessages.X_AXIS + "\" " + m_acelx + AccelX_num + "." + m_decimalx + " " +
                                        "\"" + ScratchMessages.Y_AXIS + "\" " + m_acely + AccelY_num + "." + m_decimaly + " " +
                                        "\"" + ScratchMessages.Z_AXIS + "\" " + m_acelz + AccelZ_num + "." + m_decimalz +
                                        " \"Motor End\" " + MOT_END + " ";
                        byteData[0] = 0x00;
                        byteData[1] = 0x00;
                        byteData[2] = 0x00;
                        byteData[3] = (byte)datos_sensores.Length;
                        ASCIIEncoding.ASCII.GetBytes(datos_sensores).CopyTo(byteData, SCRATCH_HEADER);
                        socket.Send(byteData, datos_sensores.Length + SCRATCH_HEADER, SocketFlags.None);
                    }
                    // A record is consumed whole even when its type byte matched none of the three
                    // layouts.
                    p += CMD_FRAME_LENGTH;
                }
                //RESULTADOS DE COMANDOS RECIBIDOS RF
                else if (buffer[p] == CMD_SEND_RF) //Debe ser FF:BYTE ANTES BB <CMD>:ACK
                {
                    // A zero after 0xFF is taken as a positive acknowledgement and cancels one
                    // pending send counted in ack. Any other value only skips the two bytes.
                    if (buffer[p + 1] == 0x00)
                    {
                        this.ack--;
                    }
                    p += CMD_SEND_LENGTH;
                }
                else if (buffer[p] == CMD_ATTACHINFO) p += CMD_SEND_LENGTH;
                else
                {
                    // Bytes that start no known record are skipped one at a time, so the parser
                    // can find the next record after noise.
                    if (buffer[p] == CMD_CONFIGURACION) p += CMD_CONFIG_LENGTH;
                    else p++;
                }
            }
        }


        private void btConnect_Click(object sender, EventArgs e)
        {
            ConnectSocket();
        }

       private void btDisconnect_Click(object sender, EventArgs e)
        {
            DisconnectSocket();
        }


        /// <summary>
        /// Runs only while connected, since Connect enables the timer and Disconnect and CloseBox
        /// disable it. Each tick reconnects a dropped socket, reads or replays socket messages,
        /// forces a reconnect after too many replays, and sends a watchdog frame every fifth quiet
        /// tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            int j = 0;
            timercont++;
            // Set on every tick. A successful broadcast send in procesa_Respuesta clears it, which
            // suppresses the watchdog for the rest of that same tick.
            flgWd = true;
            // A dropped socket is handled by a full reconnect: the radio is stopped and restarted
            // on the same channel after a one-second pause.
            if (socket.Connected == false)
            {
                DisconnectSocket();
                Thread.Sleep(1000);
                ConnectSocket();
            }
            else
            {
                // New socket data is read only when no radio send is waiting for acknowledgement;
                // otherwise it stays queued in the socket.
                if ((socket.Connected) && (socket.Available > 0) && ack == 0)
                {
                    try
                    {
                        bytes = socket.Receive(RecvBytes, RecvBytes.Length, SocketFlags.None);
                    }
                    catch (Exception)
                    {
                        System.Windows.Forms.MessageBox.Show("Connection Error - Closing connection");
                        DisconnectSocket();
                    }

                    // A receive that fills all 4096 bytes of RecvBytes is not parsed at all.
                    while (bytes > j && bytes != 4096)
                    {
                        // Bytes j+2 and j+3 hold a big-endian length, and the text starts at j+4.
                        // A header of 00 00 00 0C means 12 characters, so j moves on by 16.
                        respuesta = Encoding.ASCII.GetString(RecvBytes, j + SCRATCH_HEADER, RecvBytes[j + 4 - 2] * 256 + RecvBytes[j + 4 - 1]);
                        txtInfo.AppendText(System.Environment.NewLine + respuesta);
                        procesa_Respuesta(respuesta);
                        j += respuesta.Length + SCRATCH_HEADER;

                    }
                }
                else if (ack != 0)
                {
                    // When sends are still unacknowledged, the previous RecvBytes content is
                    // parsed again with the old byte count. Its commands are rebuilt and sent
                    // again, and each is logged with "-- RET".
                    while (bytes > j && bytes != 4096)
                    {
                        respuesta = Encoding.ASCII.GetString(RecvBytes, j + SCRATCH_HEADER, RecvBytes[j + 4 - 2] * 256 + RecvBytes[j + 4 - 1]);
                        txtInfo.AppendText(System.Environment.NewLine + respuesta + " -- RET");
                        procesa_Respuesta(respuesta);
                        j += respuesta.Length + SCRATCH_HEADER;
                    }
                    // The pending count is dropped after the replay, and retcont counts how many
                    // replays have happened.
                    this.ack = 0;
                    this.retcont++;

                }
                // retcont is reset only here. After more than 10 replays, with or without
                // acknowledgements in between, the connection is rebuilt.
                if (retcont > 10)
                {
                    ack = 0; retcont = 0;
                    DisconnectSocket();
                    Thread.Sleep(1100);
                    ConnectSocket();

                }
                else if (flgWd && timercont >= 5)
                {
                    // Data is shared with procesa_Respuesta and DisconnectSocket. A watchdog frame
                    // reuses it with the current status_data values in bytes 3 to 9.
                    timercont = 0;
                    Data[2] = CMD_WATCHDOG;
                    if (this.radio.RadioIsRunning() && (Data[2] != 0))
                    {
                        Data[0] = CMD_SEND_RF;
                        Data[1] = this.gartaviaAddress;

                        Data[3] = this.status_data.speed;
                        Data[4] = this.status_data.rotation;
                        Data[5] = this.status_data.time;
                        Data[6] = this.status_data.distance;
                        Data[7] = this.status_data.rotation_axis;
                        Data[8] = this.status_data.radius;
                        Data[9] = this.status_data.frequency;
                        // ack is raised before the send, so an acknowledgement that arrives
                        // quickly through bziRFReadEvent still finds the count in place.
                        this.ack++;
                        // A return value of 1 from SendScratchMessage is treated as failure and
                        // ends the connection.
                        if (1 == this.radio.SendScratchMessage(Data))
                        {
                            timer1.Enabled = false;
                            GartaviaMessageBox.Show(ScratchMessages.START_ERROR, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            DisconnectSocket();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the patched hex file first, because the programming dialog is given the path of
        /// that output file. The button is disabled while a connection is open.
        /// </summary>
        private void btProgram_Click(object sender, EventArgs e)
        {
            GenerateHex();
            ProgramProcessForm pForm = new ProgramProcessForm(this.chFile2);
            pForm.ShowDialog();
        }

       #region Functions
       #region Socket
        /// <summary>
        /// Does nothing while the radio already runs. It starts the radio on the chosen channel,
        /// then opens the TCP socket. The UI switches to the connected state only if both succeed;
        /// a failed socket stops the radio again.
        /// </summary>
        private void ConnectSocket()
       {
           if (!radio.RadioIsRunning())
           {
               // nudChannel is limited to 0 to 100 with no decimals, so the conversion to byte
               // always fits.
               byte canal = System.Convert.ToByte(nudChannel.Value);
               byte direccion = 2;

               if (radio.StartRadio(canal, direccion))
               {
                   try
                   {
                       System.Net.IPHostEntry Iphe = System.Net.Dns.GetHostEntry("localhost");
                       // With one local address the first is used, and with two the second. For
                       // any other count no socket is created, and the check below falls into the
                       // warning branch unless an earlier socket still reports Connected.
                       if (Iphe.AddressList.Length == 1)
                       {
                           Ep = new System.Net.IPEndPoint(Iphe.AddressList[0], 42001);
                           socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream,
                           System.Net.Sockets.ProtocolType.Tcp);
                           this.socket.Connect(Ep);
                       }
                       else if (Iphe.AddressList.Length == 2)
                       {
                           Ep = new System.Net.IPEndPoint(Iphe.AddressList[1], 42001);
                           socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream,
                           System.Net.Sockets.ProtocolType.Tcp);
                           this.socket.Connect(Ep);
                       }
                   }
                   catch (Exception e)
                   {
                       Console.WriteLine("Error: " + e);
                       radio.scratchOn = false;
                   }
                   // A connect exception is only logged above; this check decides success.
                   if (this.socket != null && this.socket.Connected)
                   {
                       btProgram.Enabled = false;
                       btConnect.Enabled = false;
                       btDisconnect.Enabled = true;
                       nudChannel.Enabled = false;
                       timer1.Enabled = true;
                       txtInfo.Enabled = true;

                       radio.scratchOn = true;

                   }
                   else
                   {
                       GartaviaMessageBox.Show(ScratchMessages.OPEN_SCRATCH, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                       radio.StopRadio();
                       radio.scratchOn = false;
                   }

               }
               else
               {
                   GartaviaMessageBox.Show(ScratchMessages.START_ERROR, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
           }
       }

        /// <summary>
        /// Sends a stop command while the radio still runs, then stops the radio, closes the socket
        /// and restores the disconnected UI. Socket errors, including a socket never created, are
        /// written to the console and do not stop the UI reset.
        /// </summary>
        private void DisconnectSocket()
        {
            timer1.Enabled = false;
            if (radio.RadioIsRunning())
            {
                // Data[2] was just set to a non-zero value, so the inner condition holds whenever
                // the radio is running.
                this.Data[2] = CMD_STOP;
                if (this.radio.RadioIsRunning() && (this.Data[2] != 0))
                {
                    this.Data[0] = CMD_SEND_RF;
                    this.Data[1] = this.gartaviaAddress;

                    this.Data[3] = this.status_data.speed;
                    this.Data[4] = this.status_data.rotation;
                    this.Data[5] = this.status_data.time;
                    this.Data[6] = this.status_data.distance;
                    this.Data[7] = this.status_data.rotation_axis;
                    this.Data[8] = this.status_data.radius;
                    this.Data[9] = this.status_data.frequency;
                    this.ack++;
                    radio.SendScratchMessage(this.Data);
                }
                // The 200 ms pause sits between handing the stop command to the radio and stopping
                // the radio.
                Thread.Sleep(200);
                this.radio.StopRadio();
            }
            try
            {
                this.socket.Shutdown(SocketShutdown.Both);
                this.socket.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }

            timer1.Enabled = false;
            btDisconnect.Enabled = false;
            nudChannel.Enabled = true;
            btConnect.Enabled = true;
            btProgram.Enabled = true;
            txtInfo.Enabled = false;
            radio.scratchOn = false;
        }
        #endregion

       /// <summary>
       /// Handles one socket message. "sensor-update" updates status_data, whose fields fill bytes
       /// 3 to 9 of every later radio command. "broadcast" maps a message name to a command byte
       /// and sends it at once. Any other text is ignored.
       /// </summary>
       private void procesa_Respuesta(string r)
       {
           string res;
           string[] DataMessage;
           string aux;
           int i;

           if (r.StartsWith(SENSOR_UPDATE))
           {
               // The prefix and the following space are removed, then every quote. For example,
               // sensor-update "a" 5 "b" 7 becomes a 5 b 7, which is read as name/value pairs. The
               // pairing holds only when names and values contain no spaces.
               aux = r.Remove( 0, SENSOR_UPDATE.Length + 1);
               res = aux.Replace("\"", "");
               DataMessage = res.Split(' ');
               // Each even index is a name and the next index its value. A trailing name with no
               // value is skipped.
               for (i = 1; i < DataMessage.Length; i += 2)
               {
                      if (DataMessage[i - 1].CompareTo(ScratchMessages.SPEED_VAR) == 0)
                      {
                          // Values above 100 are capped at 100. Text that is not a byte (negative,
                          // above 255, not a number) throws and also gives 100.
                          try { status_data.speed = Convert.ToByte(DataMessage[i]); if (status_data.speed > 100) status_data.speed = 100; }
                          catch (Exception ex)
                          {
                              status_data.speed = 100;
                          }
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.RADIUS_VAR) == 0)
                      {
                          try { status_data.radius = Convert.ToByte(DataMessage[i]); if (status_data.radius > 100) status_data.radius = 100; }
                          catch (Exception ex)
                          {
                              status_data.radius = 100;
                          }
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.ROTATION_VAR) == 0)
                      {
                          try
                          {
                              // Rotation is divided by 3.6 and capped at 100: 180 gives 50, and
                              // 360 or more gives 100. Negative or non-numeric input gives 100
                              // through the catch.
                              double j = Convert.ToInt32(DataMessage[i]);
                              j = j / 3.6;
                              if (j > 100) j = 100; 
                              status_data.rotation = Convert.ToByte(j);
                          }
                          catch (Exception ex)
                          {
                              status_data.rotation = 100;
                          }
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.TIME_VAR) == 0)
                      {
                          try
                          {
                              // Time and distance take any value from 0 to 255. Invalid text gives
                              // 0xFF.
                              status_data.time = Convert.ToByte(DataMessage[i]);
                          }
                          catch (Exception ex)
                          {
                              status_data.time = 0xFF;
                          }
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.DISTANCE_VAR) == 0)
                      {
                          try
                          {
                              status_data.distance = Convert.ToByte(DataMessage[i]);
                          }
                          catch (Exception ex)
                          {
                              status_data.distance = 0xFF ;
                          }
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.ROTATIONAXIS_VAR) == 0)
                      {
                          // Only an exact match with ScratchMessages.WHEEL gives 0; every other
                          // value gives 1.
                          if (DataMessage[i].CompareTo(ScratchMessages.WHEEL) == 0) status_data.rotation_axis = 0;
                          else status_data.rotation_axis = 1;
                      }
                      else if (DataMessage[i - 1].CompareTo(ScratchMessages.FREQ_VAR) == 0)
                      {
                          try
                          {
                              double k = Convert.ToInt32(DataMessage[i]);
                              // Computes 4000000 / (64 * value) - 1, clamped to 0 to 255. A value
                              // of 1000 gives 62.5 - 1 = 61.5, which ToByte rounds to 62. A value
                              // of 0 divides by zero into infinity and is clamped to 255.
                              k = 4000000 / (64 * k) - 1;
                              if (k > 0xFF) k = 0xFF; if (k < 0) k = 0;
                              status_data.frequency = Convert.ToByte(k);
                          }
                          catch (Exception ex)
                          {
                              status_data.frequency = 0xFF;
                          }
                      }
                }

           }
           else if (r.StartsWith(BROADCAST))
           {
               // Strips "broadcast " and the surrounding quotes, then looks for an exact,
               // case-sensitive match.
               aux = r.Remove(0, BROADCAST.Length + 1);
               res = aux.Trim('"');

               Data[0] = CMD_SEND_RF;
               Data[1] = 0x01;
               // A zero in Data[2] means no message matched, and the check below then sends
               // nothing.
               Data[2] = 0x00;

               if (res.CompareTo(ScratchMessages.STR_MESSAGE) == 0) Data[2] = CMD_GO;
               else if (res.CompareTo(ScratchMessages.STOP_MESSAGE) == 0) Data[2] = CMD_STOP;
               else if (res.CompareTo(ScratchMessages.BACK_MESSAGE) == 0) Data[2] = CMD_BACK;
               else if (res.CompareTo(ScratchMessages.GOLEFT_MESSAGE) == 0) Data[2] = CMD_GOLEFT;
               else if (res.CompareTo(ScratchMessages.GORIGHT_MESSAGE) == 0) Data[2] = CMD_GORIGHT;
               else if (res.CompareTo(ScratchMessages.BACKLEFT_MESSAGE) == 0) Data[2] = CMD_BACKLEFT;
               else if (res.CompareTo(ScratchMessages.BACKRIGHT_MESSAGE) == 0) Data[2] = CMD_BACKRIGHT;
               else if (res.CompareTo(ScratchMessages.ROTATELEFT_MESSAGE) == 0) Data[2] = CMD_ROTATELEFT;
               else if (res.CompareTo(ScratchMessages.ROTATERIGHT_MESSAGE) == 0) Data[2] = CMD_ROTATERIGHT;
               else if (res.CompareTo(ScratchMessages.FRONTLEDON_MESSAGE) == 0) Data[2] = CMD_FRONTLEDON;
               else if (res.CompareTo(ScratchMessages.FRONTLEDOFF_MESSAGE) == 0) Data[2] = CMD_FRONTLEDOFF;
               else if (res.CompareTo(ScratchMessages.BRAKELEDOFF_MESSAGE) == 0) Data[2] = CMD_BRAKELEDOFF;
               else if (res.CompareTo(ScratchMessages.BRAKELEDON_MESSAGE) == 0) Data[2] = CMD_BRAKELEDON;
               else if (res.CompareTo(ScratchMessages.GREENLEDON_MESSAGE) == 0) Data[2] = CMD_GREENLEDON;
               else if (res.CompareTo(ScratchMessages.GREENLEDOFF_MESSAGE) == 0) Data[2] = CMD_GREENLEDOFF;
               else if (res.CompareTo(ScratchMessages.REDLEDON_MESSAGE) == 0) Data[2] = CMD_REDLEDON;
               else if (res.CompareTo(ScratchMessages.REDLEDOFF_MESSAGE) == 0) Data[2] = CMD_REDLEDOFF;
               else if (res.CompareTo(ScratchMessages.BUZZERON_MESSAGE) == 0) Data[2] = CMD_BUZZERON;
               else if (res.CompareTo(ScratchMessages.BUZZEROFF_MESSAGE) == 0) Data[2] = CMD_BUZZEROFF;
               else if (res.CompareTo(ScratchMessages.RESETCOUNTER_MESSAGE) == 0) Data[2] = CMD_RESET_COUNTER;

               // Bytes 3 to 9 carry the latest values stored by sensor-update messages, so those
               // must arrive first to affect the command.
               if (this.radio.RadioIsRunning() && (Data[2] != 0))
               {
                   Data[0] = CMD_SEND_RF;
                   Data[1] = this.gartaviaAddress;

                   Data[3] = this.status_data.speed;
                   Data[4] = this.status_data.rotation;
                   Data[5] = this.status_data.time;
                   Data[6] = this.status_data.distance;
                   Data[7] = this.status_data.rotation_axis;
                   Data[8] = this.status_data.radius;
                   Data[9] = this.status_data.frequency;
                   this.ack++;
                   if (1 == this.radio.SendScratchMessage(Data))
                   {
                       timer1.Enabled = false;
                       GartaviaMessageBox.Show(ScratchMessages.START_ERROR, ScratchMessages.COMMUNICATIONS, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                       DisconnectSocket();
                   }
                   else
                   {
                       // A successful command restarts the watchdog count, so watchdog frames go
                       // out only after five ticks with no other command.
                       this.flgWd = false;
                       this.timercont = 0;
                   }
               }
           }
       }
       #region hex generation for update
       private void GenerateHex()
       {
           string line;
           char[] reading = new char[SIZE_OF_LINE];
           char[] channel = { '0', '0' };
           StreamReader ReadProgram = new StreamReader(chFile1);
           StreamWriter WriteProgram = new StreamWriter(chFile2);

           for (int x = 1; x < CH_LINE; x++)
           {
               line = ReadProgram.ReadLine();
               WriteProgram.WriteLine(line);
           }
           // The channel is written as two hex digits: 25 becomes "19" and 100 becomes "64".
           string bfrC = string.Format("{0:X2}", decimal.ToByte(nudChannel.Value));
           channel = bfrC.ToCharArray(0, 2);
           // Reads the next 33 characters as raw characters rather than as a line, so the line
           // break after them stays in the reader.
           ReadProgram.ReadBlock(reading, 0, SIZE_OF_LINE);

           reading[CH_POSITION] = channel[0];
           reading[CH_POSITION + 1] = channel[1];

           bfrChksm = GenerateChecksum(reading);

           reading[SIZE_OF_LINE - 2] = bfrChksm[0];
           reading[SIZE_OF_LINE - 1] = bfrChksm[1];

           WriteProgram.Write(reading);
           for (int x = CH_LINE; x <= FINAL_LINE; x++)
           {
               line = ReadProgram.ReadLine();
               WriteProgram.WriteLine(line);
           }
           WriteProgram.Close();
           ReadProgram.Close();
       }
       /// <summary>
       /// Splits 0 to 256 into two hex characters: 200 gives high 12 and low 8, which is "C8".
       /// Digits above 9 are offset so that 10 gives 'A'.
       /// </summary>
       private char[] Int2Hex(int number)
       {
           char[] digits = { '0', '0' };
           int high = number / 16;
           int low = number - (high * 16);
           // A value of 256 gives high 16, which becomes 0, so a checksum of 256 is written as
           // "00".
           if (high == 16) high = 0;
           if (high > 9)
               digits[0] = Convert.ToChar(high + DEC_TO_HEX);
           else
               digits[0] = Convert.ToChar(high + DEC_TO_CHAR);

           if (low == 16) low = 0;
           if (low > 9)
               digits[1] = Convert.ToChar(low + DEC_TO_HEX);
           else
               digits[1] = Convert.ToChar(low + DEC_TO_CHAR);
           return digits;
       }
       /// <summary>
       /// Maps '0' to '9' and upper-case 'A' to 'F' to their values; 'B' (66) minus 55 gives 11.
       /// Any other character, including lower case, counts as 0.
       /// </summary>
       private int Hex2Dec(char number)
       {
           int decimoPi = 0;
           if ((number >= '0') && (number <= '9'))
               decimoPi = number - DEC_TO_CHAR;
           else if ((number >= 'A') && (number <= 'F'))
               decimoPi = number - DEC_TO_HEX;
           return decimoPi;
       }
       /// <summary>
       /// Reads characters 1 to 30 as 15 hex byte pairs, skipping the first character and the two
       /// checksum characters. It returns the two's-complement of their sum modulo 256.
       /// </summary>
       private char[] GenerateChecksum(char[] line)
       {
           int chrHi = 0;
           int chrLo = 0;
           int checksum = 0;
           char[] chksm = { '0', '0' };
           for (int x = 1; x < SIZE_OF_LINE - 3; x = x + 2)
           {
               chrHi = Hex2Dec(line[x]);
               chrLo = Hex2Dec(line[x + 1]);

               checksum += chrHi * 16 + chrLo;
           }
           checksum = checksum % 256;
           // For pairs summing to 0x1F4 (500), 500 % 256 = 244 and 256 - 244 = 12, which gives
           // "0C". A sum that is a multiple of 256 gives 256, which Int2Hex turns into "00".
           checksum = 256 - checksum;
           chksm = Int2Hex(checksum);
           return chksm;
       }
       #endregion
       #endregion
       #region Delegates
       private delegate void ParameterDelegate(int progress);
       #endregion

    }
}
