using System;
using System.Windows.Forms;
using lib_prog_normerel;

namespace Gartavia.Controller
{
    public delegate void BatteryEventHandler(object sender, BatteryEventArgs e);

    public delegate void ControllerEventHandler(object sender, ControllerEventArgs e);

    public class BatteryEventArgs : EventArgs
    {
        public int Battery { get; private set; }

        public BatteryEventArgs(int battery)
        {
            Battery = battery;
        }
    }

    public class ControllerEventArgs : EventArgs
    {
        public int Battery { get; private set; }

        public ControllerEventArgs(int battery)
        {
            Battery = battery;
        }
    }

    /// <summary>
    /// Watches the robot's USB link: once a second it asks the bootloader for the battery
    /// (progmow2.UpdateBatFirm) and raises GartaviaConnected when the robot appears,
    /// BatteryChanged when its battery changes and GartaviaDisconnected when it goes. The timer
    /// runs on the thread that first asks for the controller, so the events are raised there.
    /// </summary>
    public class Controller
    {
        private const int POLL_INTERVAL = 1000;

        private static Controller instance = null;

        private readonly progmow2 robot = new progmow2();
        private readonly Timer timer = new Timer();
        private bool connected = false;
        private int battery = 0;

        public event BatteryEventHandler BatteryChanged;
        public event ControllerEventHandler GartaviaConnected;
        public event EventHandler GartaviaDisconnected;

        private Controller()
        {
            timer.Interval = POLL_INTERVAL;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        public static Controller GetController()
        {
            if (instance == null)
                instance = new Controller();
            return instance;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (robot.UpdateBatFirm())
            {
                int level = robot.get_mOwBat();
                if (!connected)
                {
                    connected = true;
                    battery = level;
                    if (GartaviaConnected != null)
                        GartaviaConnected(this, new ControllerEventArgs(level));
                }
                else if (level != battery)
                {
                    battery = level;
                    if (BatteryChanged != null)
                        BatteryChanged(this, new BatteryEventArgs(level));
                }
            }
            else if (connected)
            {
                connected = false;
                if (GartaviaDisconnected != null)
                    GartaviaDisconnected(this, EventArgs.Empty);
            }
        }
    }
}
