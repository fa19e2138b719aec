using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Gartavia.RC;

namespace Gartavia.RC.Example
{
	/// <summary>
	/// Example: uses RcControl as a remote control does. Connects on the channel given (8 by
	/// default), drives, turns the lights and the buzzer on and off, reads the sensors and
	/// disconnects. The radio's frames arrive on this thread's message loop, so waits pump it.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			int channel= args.Length > 0 ? int.Parse(args[0]) : 8;
			RcControl rc= RcControl.GetRcControl();
			if (!rc.Connect(channel))
			{
				Console.WriteLine("No radio dongle on channel " + channel + ".");
				return 1;
			}
			Console.WriteLine("Connected on channel " + channel + ".");

			rc.GoFront(50, 0);
			rc.GoFront(50, 20);
			rc.GoBack(40, -20);
			rc.TurnLeft(30);
			rc.MovementStop();
			rc.FrontLightOn();
			rc.SoundStart(100);
			Wait(500);
			rc.SoundStop();
			rc.FrontLightOff();

			for (int i= 0; i < 10; i++)
			{
				Wait(100);
				rc.Reload_Sensors();
			}
			Console.WriteLine("Obstacles: " + rc.Obstacle_LeftSide + " " + rc.Obstacle_LeftCentral + " " + rc.Obstacle_RightCentral + " " + rc.Obstacle_RightSide);
			Console.WriteLine("Lines: " + rc.Line_Left + " " + rc.Line_Right + ", light " + rc.Brightness + ", noise " + rc.NoiseLevel + "%");
			Console.WriteLine("Distance " + rc.Distance + ", temperature " + rc.Temperature + ", battery " + rc.BatteryLevel);
			Console.WriteLine("Axes: " + rc.XAxisValue + " " + rc.YAxisValue + " " + rc.ZAxisValue);

			rc.Disconnect();
			Console.WriteLine("Disconnected.");
			return 0;
		}

		static void Wait(int milliseconds)
		{
			Stopwatch watch= Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
