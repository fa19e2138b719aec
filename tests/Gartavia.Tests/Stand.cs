using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gartavia.Tests
{
    /// <summary>The USB stand-in's settings file, frame log and memory dump (stubs/usb-devices).</summary>
    static class Devices
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "gartavia-tests");
        public static readonly string Log = Path.Combine(Dir, "usb.log");
        public static readonly string Memory = Path.Combine(Dir, "memory.bin");

        static Devices()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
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

    /// <summary>One thread with a message loop for every window, control and singleton the tests make.
    /// A program's own Application.Run ends this loop too, so the loop starts again.</summary>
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
                while (true)
                    try { Application.Run(); } catch (Exception e) when (!(e is ThreadAbortException)) { Console.Error.WriteLine(e); }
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

        /// <summary>Removes the handlers of objects of the given type from the source's events.</summary>
        public static void Unsubscribe(object source, Type listener)
        {
            foreach (var field in source.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                var handlers = (Delegate)field.GetValue(source);
                if (handlers != null)
                    field.SetValue(source, Delegate.Combine(handlers.GetInvocationList().Where(h => !listener.IsInstanceOfType(h.Target)).ToArray()));
            }
        }

        /// <summary>Answers each message box that comes up while the action runs; returns "caption: text" of each.</summary>
        public static List<string> Answer(DialogResult answer, Action action)
        {
            var seen = new HashSet<Form>();
            var boxes = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                    if (seen.Add(box))
                    {
                        boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.DialogResult = answer;
                    }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return boxes;
        }

        /// <summary>Calls the action on the first open form of type T once it shows, while the caller's code runs.</summary>
        public static void WhenShown<T>(Action<T> whileOpen, Action run) where T : Form
        {
            Exception error = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                try { whileOpen(form); }
                catch (Exception ex) { error = ex; }
            };
            timer.Start();
            try { run(); }
            finally { timer.Dispose(); }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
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

namespace Gartavia.Tests
{
    /// <summary>Plays Scratch 1.4's part on localhost:42001: messages with a 4-byte big-endian length.</summary>
    sealed class ScratchPeer : IDisposable
    {
        readonly System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 42001);
        readonly List<byte> pending = new List<byte>();
        public readonly List<string> Received = new List<string>();
        public System.Net.Sockets.Socket Client;

        public ScratchPeer()
        {
            listener.Server.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
            listener.Start();
        }

        /// <summary>Takes a waiting connection and reads what came; true while a client is connected.</summary>
        public bool Poll()
        {
            if (listener.Pending())
                Client = listener.AcceptSocket();
            while (Client != null && Client.Available > 0)
            {
                var buffer = new byte[Client.Available];
                pending.AddRange(buffer.Take(Client.Receive(buffer)));
                while (pending.Count >= 4)
                {
                    int length = pending[0] << 24 | pending[1] << 16 | pending[2] << 8 | pending[3];
                    if (pending.Count < 4 + length) break;
                    Received.Add(System.Text.Encoding.ASCII.GetString(pending.Skip(4).Take(length).ToArray()));
                    pending.RemoveRange(0, 4 + length);
                }
            }
            return Client != null;
        }

        public void Send(string message)
        {
            var text = System.Text.Encoding.ASCII.GetBytes(message);
            Client.Send(new byte[] { 0, 0, (byte)(text.Length >> 8), (byte)text.Length }.Concat(text).ToArray());
        }

        public void Drop()
        {
            Client.Close();
            Client = null;
        }

        public void Dispose()
        {
            if (Client != null) Client.Close();
            listener.Stop();
        }
    }
}

namespace Gartavia.Tests
{
    /// <summary>The windows' controls and settings are private fields, as the designer made them.</summary>
    static class Fields
    {
        public static T Field<T>(this object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Press(this object owner, string button)
        {
            owner.Field<Button>(button).PerformClick();
        }

        /// <summary>Under the test host, Application.StartupPath is the host's folder: the firmware
        /// path is pointed at the program's own tordenex.hex. Returns that path.</summary>
        public static string UseProgramsFirmware(this object owner, string field)
        {
            string hex = Path.Combine(Path.GetDirectoryName(new Uri(owner.GetType().Assembly.CodeBase).LocalPath), "tordenex.hex");
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, hex);
            return hex;
        }
    }
}
