using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gartavia.Tests
{
    /// <summary>The USB stand-in's settings file, frame log and memory dump (stubs/usb-devices).</summary>
    static class Devices
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "gartavia-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Log = Path.Combine(Dir, "usb.log");
        public static readonly string Memory = Path.Combine(Dir, "memory.bin");

        static Devices()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("USB_DEVICES_CONF", Path.Combine(Dir, "usb.conf"));
        }

        /// <summary>Robot frames: B5 obstacles 10/20, lines 1/0, light 200, distance 1*256+44;
        /// B6 side obstacles 30/40, temperature 25, battery 90, microphone 128; B7 axes 200/60/128, motor end 1.</summary>
        public static void Plug(bool dongle = true, bool robot = true, int battery = 640, int firmware = 3)
        {
            File.WriteAllLines(Path.Combine(Dir, "usb.conf"), new[] {
                "dongle=" + (dongle ? 1 : 0), "robot=" + (robot ? 1 : 0),
                "battery=" + battery, "firmware=" + firmware, "log=" + Log, "memory=" + Memory,
                "b5=10 20 1 0 200 1 44", "b6=30 40 25 90 128 0 0", "b7=200 60 128 1 0 0 0" });
            File.Delete(Log);
        }

        public static string[] LogLines()
        {
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        public static string[] Frames()
        {
            return LogLines().Where(l => l.StartsWith("frame")).ToArray();
        }
    }

    /// <summary>One thread with a message loop for every window, control and singleton the tests make.</summary>
    static class Ui
    {
        static Control marshal;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public static void Run(Action action)
        {
            Exception error = null;
            marshal.Invoke((MethodInvoker)(() => { try { action(); } catch (Exception e) { error = e; } }));
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Pumps messages until the condition holds; fails after the time given.</summary>
        public static void Until(Func<bool> condition, int milliseconds = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            Until(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
        }
    }
}

namespace Gartavia.Tests
{
    /// <summary>Intel HEX records for the programming tests.</summary>
    static class Hex
    {
        public static string Record(int type, int address, byte[] data)
        {
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            bytes.Add((byte)(-bytes.Sum(b => b) & 0xFF));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>A file of 16-byte records from address 0; returns the bytes it holds.</summary>
        public static byte[] Write(string path, int records)
        {
            var image = Enumerable.Range(0, records * 16).Select(i => (byte)(i * 7 + 1)).ToArray();
            var lines = new List<string> { Record(4, 0, new byte[2]) };
            for (int r = 0; r < records; r++)
                lines.Add(Record(0, r * 16, image.Skip(r * 16).Take(16).ToArray()));
            lines.Add(":00000001FF");
            File.WriteAllLines(path, lines);
            return image;
        }
    }
}
