using System;
using System.Threading;
using System.Windows.Forms;
using lib_nrf24lu1_RF;

namespace Gartavia.Radio
{
	public delegate void MessageEventHandler(object sender, MessageEventArgs e);

	/// <summary>
	/// Un buffer recibido por la radio.
	/// </summary>
	public class MessageEventArgs : EventArgs
	{
		public byte[] Data { get; private set; }

		public MessageEventArgs(byte[] data)
		{
			Data= data;
		}
	}

	/// <summary>
	/// La radio con la que se habla con el Gartavia: una única instancia sobre el dongle USB
	/// (Bzirf2Manager). Los buffers recibidos llegan en el hilo que creó la instancia.
	/// </summary>
	public class Radio
	{
		private const byte CMD_SEND_RF= 0xFF;

		private static Radio instance= null;

		/// <summary>
		/// El último buffer recibido del Gartavia.
		/// </summary>
		public static byte[] rxed_gartavia_data= new byte[64];

		/// <summary>
		/// True mientras Scratch está conectado a la radio.
		/// </summary>
		public bool scratchOn= false;

		public event MessageEventHandler MessageReceived;

		private readonly Bzirf2Manager rfManager= new Bzirf2Manager();

		private Radio()
		{
			rfManager.Read+= new NewBziRF2DataEventHandler(rfManager_Read);
		}

		public static Radio GetRadio()
		{
			if (instance == null)
				instance= new Radio();
			return instance;
		}

		public bool StartRadio(byte channel, byte dir)
		{
			return rfManager.Start(channel, dir);
		}

		/// <summary>
		/// Apaga la radio y vuelve cuando el hilo lector ha terminado, tras su lectura en curso (1 s
		/// como mucho). Un buffer ya leído espera en Invoke a este hilo: se le deja pasar. Mientras
		/// espera corren los mensajes de la ventana, también los temporizadores que el llamante no pare antes.
		/// </summary>
		public void StopRadio()
		{
			rfManager.Stop();
			while (rfManager.RFIsRunning())
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public bool RadioIsRunning()
		{
			return rfManager.RFIsRunning();
		}

		/// <summary>
		/// Envía [FF, address, data...] al Gartavia. Devuelve 0 si el dongle tomó la trama y 1 si no.
		/// </summary>
		public int SendMessage(byte address, byte[] data)
		{
			byte[] frame= new byte[data.Length + 2];
			frame[0]= CMD_SEND_RF;
			frame[1]= address;
			data.CopyTo(frame, 2);
			return SendScratchMessage(frame);
		}

		/// <summary>
		/// Envía una trama ya formada. Devuelve 0 si el dongle la tomó y 1 si no.
		/// </summary>
		public int SendScratchMessage(byte[] data)
		{
			if (rfManager.Send(data) == 0)
				return 0;
			else
				return 1;
		}

		private void rfManager_Read(NewBziRF2DataEventArgs e)
		{
			rxed_gartavia_data= e.newdata;
			if (MessageReceived != null)
				MessageReceived(this, new MessageEventArgs(e.newdata));
		}
	}
}
