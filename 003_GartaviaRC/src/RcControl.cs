using System;

namespace Gartavia.RC
{
	using Gartavia.Radio;

	/// <summary>
	/// Representa el mando a distancia para el Gartavia
	/// </summary>
	public class RcControl
	{
		#region Commands
		private const byte CMD_GO= 0xE1; //225
		private const byte CMD_BACK= 0xE2; //226
		private const byte CMD_GO_LEFT= 0xE3; //227
		private const byte CMD_GO_RIGHT= 0xE4; //228
		private const byte CMD_BACK_LEFT= 0xE5; //229
		private const byte CMD_BACK_RIGHT= 0xE6; //230
		private const byte CMD_STOP= 0xE7; //231
		private const byte CMD_ROT_RIGHT= 0xE8; //232
		private const byte CMD_ROT_LEFT= 0xE9; //233

		private const byte CMD_LED_FRONT_ON= 0xA0; //160
		private const byte CMD_LED_BRAKE_ON= 0xA1; //161
		private const byte CMD_LED_GREEN_ON= 0xA2; //162
		private const byte CMD_LED_RED_ON= 0xA3; //163
		private const byte CMD_LED_FRONT_OFF= 0xA4; //164
		private const byte CMD_LED_BRAKE_OFF= 0xA5; //165
		private const byte CMD_LED_GREEN_OFF= 0xA6; //166
		private const byte CMD_LED_RED_OFF= 0xA7; //167

		private const byte CMD_BUZZER_ON= 0xA8; //168
		private const byte CMD_BUZZER_OFF= 0xA9; //169

		private const byte CMD_VEL= 0xB0; //176
		private const byte CMD_RAD= 0xB1; //177
		private const byte CMD_RESET= 0xB2; //178
		private const byte CMD_CANAL= 0xB3; //179
		private const byte CMD_RESET_DIST= 0xB4; //180

		private const byte CMD_FRAME_01= 0xB5; //181
		private const byte CMD_FRAME_02= 0xB6; //182
		private const byte CMD_FRAME_03= 0xB7; //183

		private const byte CMD_CAMERA_ONOFF= 0xBA; //186
		#endregion

		#region Events
		// The handlers run on the thread that calls Reload_Sensors.
		public event EventHandler BatteryLevelChanged;
		public event EventHandler DistanceChanged;
		public event EventHandler TemperatureChanged;
		public event EventHandler BrightnessChanged;
		public event EventHandler NoiseLevelChanged;
		public event EventHandler ObstacleSensorsChanged;
		public event EventHandler LineSensorsChanged;
		public event EventHandler AccelerometerAxisChanged;
		#endregion

		#region Singleton
		private static RcControl instance= null;

		/// <summary>
		/// Creating the instance is not thread-safe. Two threads calling this at the same moment
		/// could each create an instance.
		/// </summary>
		public static RcControl GetRcControl()
		{
			if (instance == null)
				instance= new RcControl();
			return instance;
		}
		#endregion

		/// <summary>
		/// RF Radio con el que se establece la comunicación por radio.
		/// </summary>
		private Radio conectionRc= Radio.GetRadio();

		#region Estados de los elementos del Gartavia
		/// <summary>
		/// Faro delantero del Gartavia.
		/// </summary>
		DigitalState frontLight= DigitalState.Off;

		/// <summary>
		/// Faro trasero del Gartavia.
		/// </summary>
		DigitalState brakeLight= DigitalState.Off;

		/// <summary>
		/// Ojo izquierdo del Gartavia.
		/// </summary>
		DigitalState topGreenLight= DigitalState.Off;

		/// <summary>
		/// Ojo derecho del Gartavia.
		/// </summary>
		DigitalState topRedLight= DigitalState.Off;

		/// <summary>
		/// Buzzer del Gartavia.
		/// </summary>
		DigitalState sound= DigitalState.Off;

		/// <summary>
		/// Nivel de batería del Gartavia.
		/// </summary>
		int batteryLevel= 0;

		/// <summary>
		/// Distancia recorrida por el Gartavia.
		/// </summary>
		decimal distance= 0;

		/// <summary>
		/// Temperatura del Gartavia.
		/// </summary>
		decimal temperature= 0;

		/// <summary>
		/// Luminosidad del Gartavia.
		/// </summary>
		int brightness= 0;

		/// <summary>
		/// Nivel de ruido recibido por el Gartavia.
		/// </summary>
		int noiseLevel= 0;

		/// <summary>
		/// Sensor central izquierdo de obstáculos del Gartavia.
		/// </summary>
		int obstacle_LeftCentral= 0;

		/// <summary>
		/// Anterior estado del sensor central izquierdo de obstáculos del Gartavia.
		/// </summary>
		int obstacle_LeftCentralPrev= 0;

		/// <summary>
		/// Sensor lateral izquierdo de obstáculos del Gartavia.
		/// </summary>
		int obstacle_LeftSide = 0;

		/// <summary>
		/// Anterior estado del sensor lateral izquierdo de obstáculos del Gartavia.
		/// </summary>
		int obstacle_LeftSidePrev= 0;

		/// <summary>
		/// Sensor central derecho de obstáculos del Gartavia.
		/// </summary>
		int obstacle_RightCentral = 0;

		/// <summary>
		/// Anterior estado del sensor central derecho de obstáculos del Gartavia.
		/// </summary>
		int obstacle_RightCentralPrev= 0;

		/// <summary>
		/// Sensor lateral derecho de obstáculos del Gartavia.
		/// </summary>
		int obstacle_RightSide= 0;

		/// <summary>
		/// Anterior estado del sensor lateral derecho de obstáculos del Gartavia.
		/// </summary>
		int obstacle_RightSidePrev= 0;

		/// <summary>
		/// Sensor del Gartavia que detecta si existe línea a su izquierda.
		/// </summary>
		int line_Left= 0;

		/// <summary>
		/// Anterior estado del sensor del Gartavia que detecta si existe línea a su izquierda.
		/// </summary>
		int line_LeftPrev= 0;

		/// <summary>
		/// Sensor del Gartavia que detecta si existe línea a su derecha.
		/// </summary>
		int line_Right= 0;

		/// <summary>
		/// Anterior estado del sensor del Gartavia que detecta si existe línea a su derecha.
		/// </summary>
		int line_RightPrev= 0;

		/// <summary>
		/// These hold raw accelerometer bytes from frame 0xB7, with no scaling applied.
		/// </summary>
		decimal xAxisValue= 0;
		decimal yAxisValue= 0;
		decimal zAxisValue= 0;

		#region Getters de estados
		/// <summary>
		/// Obtiene el estado de la luz delantera del Gartavia.
		/// </summary>
		public DigitalState FrontLight
		{
			get { return frontLight; }
		}
		/// <summary>
		/// Obtiene el estado de la luz trasera del Gartavia.
		/// </summary>
		public DigitalState BrakeLight
		{
			get
			{
				return brakeLight;
			}
		}
		/// <summary>
		/// Obtiene el estado de ojo izquierdo del Gartavia.
		/// </summary>
		public DigitalState TopGreenLight
		{
			get
			{
				return topGreenLight;
			}
		}
		/// <summary>
		/// Obtiene el estado de ojo derecho del Gartavia.
		/// </summary>
		public DigitalState TopRedLight
		{
			get
			{
				return topRedLight;
			}
		}
		/// <summary>
		/// Obtiene el estado del sonido del Gartavia.
		/// </summary>
		public DigitalState Sound
		{
			get
			{
				return sound;
			}
		}
		/// <summary>
		/// Obtiene el nievel de batería del Gartavia.
		/// </summary>
		public int BatteryLevel
		{
			get
			{
				return batteryLevel;
			}
		}
		/// <summary>
		/// Obtiene la distancia recorrida por el Gartavia.
		/// </summary>
		public decimal Distance
		{
			get
			{
				return distance;
			}
		}
		/// <summary>
		/// Obtiene el nivel de temperatura del Gartavia.
		/// </summary>
		public decimal Temperature
		{
			get
			{
				return temperature;
			}
		}
		/// <summary>
		/// Obtiene el nivel de luminosidad del Gartavia.
		/// </summary>
		public int Brightness
		{
			get
			{
				return brightness;
			}
		}
		/// <summary>
		/// Obtiene el nivel de ruido del Gartavia.
		/// </summary>
		public int NoiseLevel
		{
			get
			{
				return noiseLevel;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor central izquierdo de obstáculos.
		/// </summary>
		public int Obstacle_LeftCentral
		{
			get
			{
				return obstacle_LeftCentral;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor lateral izquierdo de obstáculos.
		/// </summary>
		public int Obstacle_LeftSide
		{
			get
			{
				return obstacle_LeftSide;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor central derecho de obstáculos.
		/// </summary>
		public int Obstacle_RightCentral
		{
			get
			{
				return obstacle_RightCentral;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor lateral derecho de obstáculos.
		/// </summary>
		public int Obstacle_RightSide
		{
			get
			{
				return obstacle_RightSide;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor de línea izquierdo.
		/// </summary>
		public int Line_Left
		{
			get
			{
				return line_Left;
			}
		}
		/// <summary>
		/// Obtiene el valor del sensor de línea derecho.
		/// </summary>
		public int Line_Right
		{
			get
			{
				return line_Right;
			}
		}
		/// <summary>
		/// Obtiene el valor del eje X del acelerómetro.
		/// </summary>
		public decimal XAxisValue
		{
			get
			{
				return xAxisValue;
			}
		}
		/// <summary>
		/// Obtiene el valor del eje Y del acelerómetro.
		/// </summary>
		public decimal YAxisValue
		{
			get
			{
				return yAxisValue;
			}
		}
		/// <summary>
		/// Obtiene el valor del eje Z del acelerómetro.
		/// </summary>
		public decimal ZAxisValue
		{
			get
			{
				return zAxisValue;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Direción asignada al Gartavia.
		/// </summary>
		readonly byte Gartavia_add= 0x01;

		/// <summary>
		/// Dirección asignada al RcControl.
		/// </summary>
		readonly byte Rfusb_add= 0x02;

		/// <summary>
		/// One shared buffer serves every command. Each method overwrites only the bytes it needs,
		/// so bytes left over from an earlier command are sent along. For example, a stop sent
		/// after a speed command still carries the old speed in Data[1]. Nothing locks it, so calls
		/// from two threads can mix their bytes.
		/// </summary>
		byte[] Data= new byte[10];

		private RcControl()
		{
		}

		/// <summary>
		/// Da a todos los estados valores nulos.
		/// </summary>
		private void ResetStatus()
		{
			frontLight= DigitalState.Off;
			brakeLight= DigitalState.Off;
			topGreenLight= DigitalState.Off;
			topRedLight= DigitalState.Off;
			sound= DigitalState.Off;
			batteryLevel= 0;
			distance= 0;
			temperature= 0;
			brightness= 0;
			noiseLevel= 0;
			obstacle_LeftCentral= 0;
			obstacle_LeftSide= 0;
			obstacle_RightCentral= 0;
			obstacle_RightSide= 0;
			line_Left= 0;
			line_Right= 0;
			xAxisValue= 0;
			yAxisValue= 0;
			zAxisValue= 0;
		}
			
		/// <summary>
		/// Mira si el Gartavia está activo.
		/// </summary>
		public bool GartaviaActive()
		{
			// A frame with no command (all zero), so the check repeats none of the last command's
			// bytes.
			int response= conectionRc.SendMessage(Gartavia_add, new byte[Data.Length]);
			if (response == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Recibe los valores de los sensores enviados por el Gartavia i los guarda para mostrarlos.
		/// </summary>
		public void Reload_Sensors()
		{
			// Byte 8 of the received buffer says which frame this is. Only one group of fields is
			// refreshed per call, and the others keep their last values.
			if (Radio.rxed_gartavia_data[8] == CMD_FRAME_01) //frame_01 son sensores sobre fondo
			{
				obstacle_RightCentral = Radio.rxed_gartavia_data[1];
				obstacle_LeftCentral = Radio.rxed_gartavia_data[2];
				line_Right = Radio.rxed_gartavia_data[3];
				line_Left = Radio.rxed_gartavia_data[4];
				brightness = Radio.rxed_gartavia_data[5];
				// Distance arrives as two bytes, high then low, in tenths. Example: bytes 0x01 and
				// 0x2C give (1*256 + 44)*0.1 = 30.0.
				distance = System.Convert.ToDecimal((Radio.rxed_gartavia_data[6]*256 + Radio.rxed_gartavia_data[7])*0.1);
			}
			else
				if (Radio.rxed_gartavia_data[8] == CMD_FRAME_02) //frame_02 son sensores de plano superior
				{
					obstacle_RightSide = Radio.rxed_gartavia_data[1];
					obstacle_LeftSide = Radio.rxed_gartavia_data[2];
					temperature = Radio.rxed_gartavia_data[3];
					batteryLevel = Radio.rxed_gartavia_data[4];
					// The raw byte 0..255 is scaled to 0..100 with integer division, so it
					// truncates. Example: 128 gives 12800/255 = 50. The multiply comes first so
					// small values are not lost to zero.
					noiseLevel = 100 * Radio.rxed_gartavia_data[5] / 255;
				}
				else
					if (Radio.rxed_gartavia_data[8] == CMD_FRAME_03) //frame_03 valores acelerómetro
					{
						xAxisValue = Radio.rxed_gartavia_data[1];
						yAxisValue = Radio.rxed_gartavia_data[2];
						zAxisValue = Radio.rxed_gartavia_data[3];
					}

			// These six events fire on every call, even when the frame did not touch their fields,
			// so a handler must not assume its value changed.
			if (BrightnessChanged != null)
				BrightnessChanged(this, new EventArgs());
			if (DistanceChanged != null)
				DistanceChanged(this, new EventArgs());
			if (TemperatureChanged != null)
				TemperatureChanged(this, new EventArgs());
			if (BatteryLevelChanged != null)
				BatteryLevelChanged(this, new EventArgs());
			if (NoiseLevelChanged != null)
				NoiseLevelChanged(this, new EventArgs());
			if (AccelerometerAxisChanged != null)
				AccelerometerAxisChanged(this, new EventArgs());
			// Obstacle and line events fire only on a real change. The previous values are stored
			// before raising, so a handler that calls back here sees no change and does not fire
			// again.
			if ((obstacle_RightCentral!=obstacle_RightCentralPrev)||(obstacle_LeftCentral!=obstacle_LeftCentralPrev)||(obstacle_RightSide!=obstacle_RightSidePrev)||(obstacle_LeftSide!=obstacle_LeftSidePrev))
			{
				obstacle_RightCentralPrev=obstacle_RightCentral;
				obstacle_LeftCentralPrev=obstacle_LeftCentral;
				obstacle_RightSidePrev=obstacle_RightSide;
				obstacle_LeftSidePrev=obstacle_LeftSide;
				if (ObstacleSensorsChanged!= null)
					ObstacleSensorsChanged(this, new EventArgs());
			}

			if(line_Right!=line_RightPrev || line_Left!=line_LeftPrev)
			{
				line_RightPrev=line_Right;
				line_LeftPrev=line_Left;
				if (LineSensorsChanged != null)
					LineSensorsChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Establece la conexión por radio con el Gartavia en el canal indicado.
		/// </summary>
		/// <returns>Una vez realizado el connect, el Gartavia hace un reset automáticamente.</returns>
		public bool Connect(int channel)
		{
			// There is a fixed 200 ms pause before the radio state is checked. Connect returns
			// true only if the radio was stopped, started on the channel and then reported
			// running. If the radio is already running it returns false without changing anything.
			System.Threading.Thread.Sleep(200);
			if (!conectionRc.RadioIsRunning())
			{
				try
				{
					if (conectionRc.StartRadio((byte)channel, Rfusb_add))
					{
						if (conectionRc.RadioIsRunning())
						{
							// A reset is sent right after the link comes up. Its reply is not
							// checked, so true only means the radio started.
							Data[0] = CMD_RESET;
							conectionRc.SendMessage(Gartavia_add, Data);
							return true;
						}
					}
				}
				catch(Exception)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Apaga la antena del RfControl.
		/// </summary>
		public void Disconnect()
		{
			// The 1 s wait after stopping comes before the local state is cleared. The
			// previous-value fields used for obstacle and line are not reset, so after
			// reconnecting the first change is judged against the old readings.
			conectionRc.StopRadio();
			System.Threading.Thread.Sleep(1000);
			ResetStatus();
		}

		/// <summary>
		/// Cambia el canal del Gartavia.
		/// </summary>
		public bool ChangeChannel(int channel)
		{
			Data[0]= CMD_CANAL;
			Data[1]= (byte)channel;
			// Only a result of 1 counts as failure; every other result gives true. GartaviaActive, by
			// contrast, treats only 0 as success.
			if (conectionRc.SendMessage(Gartavia_add, Data) == 1)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Mueve el Gartavia con la velocidad y el ángulo asignado hacia delante.
		/// </summary>
		public void GoFront(int speed, int angle)
		{
			Data[0]= CMD_VEL;
			// The cast keeps only the low 8 bits. A speed above 255 or below 0 wraps; for example,
			// 300 becomes 44.
			Data[1]= (byte)speed;
			conectionRc.SendMessage(Gartavia_add, Data);
			// Angles above 40 or below -40 match no branch. In that case only the speed is sent,
			// and the robot keeps its previous movement command.
			if(angle == 0)
			{
				Data[0]= CMD_GO;
				conectionRc.SendMessage(Gartavia_add, Data);
			}

			else if(angle<=40 && angle>0)
			{
				Data[0]= CMD_RAD;
				Data[1]= (byte)angle;
				conectionRc.SendMessage(Gartavia_add, Data);
				// The 50 ms wait separates the radius command from the direction command that
				// follows it.
				System.Threading.Thread.Sleep(50);
				Data[0]= CMD_GO_RIGHT;
				conectionRc.SendMessage(Gartavia_add, Data);
			}

			else if(angle>=-40 && angle<0)
			{
				Data[0]= CMD_RAD ;
				// The radius byte is always positive, and the sign picks the command: positive
				// gives right, negative gives left.
				Data[1]= (byte)(angle * (-1));
				conectionRc.SendMessage(Gartavia_add, Data);
				System.Threading.Thread.Sleep(50);
				Data[0] = CMD_GO_LEFT;
				conectionRc.SendMessage(Gartavia_add, Data);
			}
		}

		/// <summary>
		/// Mueve hacia a tras la velocidad y el ángulo asignado el Gartavia.
		/// </summary>
		public void GoBack(int speed, int angle)
		{
			Data[0]= CMD_VEL;
			Data[1]= (byte)speed;
			conectionRc.SendMessage(Gartavia_add, Data);
			if(angle == 0)
			{
				Data[0] = CMD_BACK;
				conectionRc.SendMessage(Gartavia_add, Data);
			}

			else if(angle<=40 && angle>0)
			{	
				Data[0]= CMD_RAD;
				Data[1]= (byte)angle;
				conectionRc.SendMessage(Gartavia_add, Data);
				System.Threading.Thread.Sleep(50);
				Data[0]= CMD_BACK_LEFT;
				conectionRc.SendMessage(Gartavia_add, Data);
			}

			else if(angle>=-40 && angle<0)
			{
				Data[0]= CMD_RAD;
				Data[1]= (byte)(angle*(-1));
				conectionRc.SendMessage(Gartavia_add, Data);
				System.Threading.Thread.Sleep(50);
				Data[0]= CMD_BACK_RIGHT;
				conectionRc.SendMessage(Gartavia_add, Data);
			}
		}

		/// <summary>
		/// El Gartavia se para.
		/// </summary>
		public void MovementStop()
		{
			Data[0]= CMD_STOP;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// El Gartavia gira hacia la izquierda a la velocidad indicada.
		/// </summary>
		public void TurnLeft(int speed)
		{
			Data[0]= CMD_VEL;
			Data[1]= (byte)speed;
			conectionRc.SendMessage(Gartavia_add, Data);
			Data[0]= CMD_ROT_LEFT;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// El Gartavia gira hacia la derecha a la velocidad indicada.
		/// </summary>
		public void TurnRight(int speed)
		{
			Data[0]= CMD_VEL;
			Data[1]= (byte)speed;
			conectionRc.SendMessage(Gartavia_add, Data);
			Data[0]= CMD_ROT_RIGHT;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// Borra la distancia recorrida por el Gartavia (variable).
		/// </summary>
		public void ClearDistance()
		{
			// The local distance is cleared and announced before the reset is sent, so listeners
			// see 0 even if the message fails. A frame received later still overwrites it.
			distance= 0;
			if (DistanceChanged!= null)
				DistanceChanged(this, new EventArgs());

			Data[0]= CMD_RESET_DIST;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// Cambia la velocidad del Gartavia.
		/// </summary>
		public void ChangeSpeed(int speed)
		{
			Data[0]= CMD_VEL;
			Data[1]= (byte)speed;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// Cambia el ángulo de giro del Gartavia; el signo no cuenta.
		/// </summary>
		public void ChangeAngle(int angle)
		{
			Data[0]= CMD_RAD;
			if (angle < 0)
				Data[1]= (byte)(angle * (-1));
			else
				Data[1]= (byte)angle;
			conectionRc.SendMessage(Gartavia_add, Data);
		}

		/// <summary>
		/// Enciende el led frontal del Gartavia.
		/// </summary>
		public void FrontLightOn()
		{
			Data[0]= CMD_LED_FRONT_ON;
			conectionRc.SendMessage(Gartavia_add, Data);
			// The local state is set no matter what SendMessage returns, so it shows what was
			// asked for, not what the robot confirmed.
			frontLight= DigitalState.On;
		}

		/// <summary>
		/// Apaga el led frontal del Gartavia.
		/// </summary>
		public void FrontLightOff()
		{
			Data[0]= CMD_LED_FRONT_OFF;
			conectionRc.SendMessage(Gartavia_add, Data);
			frontLight= DigitalState.Off;
		}

		/// <summary>
		/// Enciende el led trasero del Gartavia.
		/// </summary>
		public void BrakeLightOn()
		{
			Data[0]= CMD_LED_BRAKE_ON;
			conectionRc.SendMessage(Gartavia_add, Data);
			brakeLight= DigitalState.On;
		}

		/// <summary>
		/// Apaga el led trasero del Gartavia.
		/// </summary>
		public void BrakeLightOff()
		{
			Data[0]= CMD_LED_BRAKE_OFF;
			conectionRc.SendMessage(Gartavia_add, Data);
			brakeLight= DigitalState.Off;
		}

		/// <summary>
		/// Enciende el led verde de la parte superior del Gartavia.
		/// </summary>
		public void TopGreenLightOn()
		{
			Data[0]= CMD_LED_GREEN_ON;
			conectionRc.SendMessage(Gartavia_add, Data);
			topGreenLight= DigitalState.On;
		}

		/// <summary>
		/// Apaga el led verde de la parte superior del Gartavia.
		/// </summary>
		public void TopGreenLightOff()
		{
			Data[0]= CMD_LED_GREEN_OFF;
			conectionRc.SendMessage(Gartavia_add, Data);
			topGreenLight= DigitalState.Off;
		}

		/// <summary>
		/// Enciende el led rojo de la parte superior del Gartavia.
		/// </summary>
		public void TopRedLightOn()
		{
			Data[0]= CMD_LED_RED_ON;
			conectionRc.SendMessage(Gartavia_add, Data);
			topRedLight= DigitalState.On;
		}

		/// <summary>
		/// Apaga el led rojo de la parte superior del Gartavia.
		/// </summary>
		public void TopRedLightOff()
		{
			Data[0]= CMD_LED_RED_OFF;
			conectionRc.SendMessage(Gartavia_add, Data);
			topRedLight= DigitalState.Off;
		}

		/// <summary>
		/// Enciende el buzzer a la frecuencia indicada.
		/// </summary>
		public void SoundStart(decimal frecuency)
		{
			Data[0]= CMD_BUZZER_ON;
			// The byte holds 0..255: a frequency outside is sent as the nearest end, and fractions
			// are truncated. For example, 100.7 is sent as 100 and 440 as 255.
			Data[1]= (byte)Math.Min(Math.Max(frecuency, 0), 255);
			conectionRc.SendMessage(Gartavia_add, Data);
			sound= DigitalState.On;
		}

		/// <summary>
		/// Apaga el buzzer del Gartavia.
		/// </summary>
		public void SoundStop()
		{
			Data[0]= CMD_BUZZER_OFF;
			conectionRc.SendMessage(Gartavia_add, Data);
			sound= DigitalState.Off;
		}

		/// <summary>
		/// Marca el sonido del Gartavia como apagado.
		/// </summary>
		public void SoundBeep(decimal frecuency)
		{
			// This only marks the sound as off locally; nothing is sent to the robot.
			sound = DigitalState.Off;
		}
		
		/// <summary>
		/// Hace una captura de video en el Gartavia en el canal indicado y durante el tiempo indicado.
		/// </summary>
		public void CameraStart(decimal time, decimal channel)
		{
			Data[0]= CMD_CAMERA_ONOFF;
			// Both the time and the channel are cast from decimal to byte, so either throws when
			// outside 0..255.
			Data[1]= (byte)time;
			Data[2]= (byte)channel;
			conectionRc.SendMessage(Gartavia_add, Data);
		}
	}
}
