/*
 * Runs the whole tordeNex program through its Program.Main, found by reflection, and checks its
 * window against the devices from Devices, with a ScratchPeer in place of Scratch. Start restores
 * the thread's cultures afterwards, because the program sets them from the saved language, and
 * closes the window when the checks end, even on failure. The language choice outlives a run, so
 * the test that changes it sets it back, and tests that create folders delete them in finally. The
 * tests cover the start-up language, the channel text, the USB status, sensor streaming, Scratch
 * commands, reconnection and firmware programming.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RobotLink = Gartavia.Controller.Controller;
using Gartavia.Process;
using Xunit;
using Window = tordeNex.tordeNex;

namespace Gartavia.Tests
{
    public class TordeNexTests
    {
        /// <summary>Starts the program through Program.Main and runs the checks while its window is open.</summary>
        static void Start(Action<Window> whileOpen)
        {
            Ui.Run(() =>
            {
                // The cultures are saved first because starting in Spanish changes the thread's UI
                // culture, which would otherwise carry into later tests.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
                try
                {
                    // Main is non-public and static and is invoked with no arguments; the checks
                    // run from the callback once the window is shown.
                    Ui.WhenShown<Window>(window =>
                    {
                        // A window that a check has already disposed, such as one closed by
                        // answering Yes to the language question, is not closed again.
                        try { whileOpen(window); }
                        finally { if (!window.IsDisposed) window.Close(); }
                    }, () => typeof(Window).Assembly.GetType("tordeNex.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                    // The program has one window for its whole run: a closed test window stops listening.
                    Ui.Unsubscribe(RobotLink.GetController(), typeof(Window));
                }
            });
        }

        static void Connect(Window window, ScratchPeer scratch)
        {
            window.Press("btConnect");
            Ui.Until(() => scratch.Poll());
        }

        [Fact]
        public void StartsInTheSavedLanguageAndNamesTheChannel()
        {
            // The bundled projects folder is an absolute path at the file-system root. The test
            // puts a project there and expects the program to copy it into the user's documents at
            // start.
            string bundled = "/gartaViaPack v3/gartaVia Robot/Scratch Projects";
            string documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Scratch projects", "gartaVia Robot");
            // The documents folder must not exist beforehand, so the copy found at the end can
            // only come from this start.
            Assert.False(Directory.Exists(documents));
            Directory.CreateDirectory(Path.Combine(bundled, "robot"));
            File.WriteAllText(Path.Combine(bundled, "robot", "drive.sb"), "project");
            Devices.Plug(robot: false);
            try
            {
                Start(window =>
                {
                    Assert.True(window.Field<ToolStripMenuItem>("tsEnglish").Checked);
                    Assert.False(window.Field<ToolStripMenuItem>("tsSpanish").Checked);
                    // The connect button names the current channel and follows the channel box: 8
                    // at start and 12 after the change.
                    Assert.Equal("Connect to channel 8", window.Field<Button>("btConnect").Text);
                    window.Field<NumericUpDown>("nudChannel").Value = 12;
                    Assert.Equal("Connect to channel 12", window.Field<Button>("btConnect").Text);
                    Assert.Equal(8, window.Field<ImageList>("batteryState").Images.Count);
                    Assert.Equal(3, window.Field<ImageList>("gartaviaState").Images.Count);
                    Assert.Equal(4, window.Field<ImageList>("imagButton").Images.Count);
                });
                // After the window closes, the project must be found under Scratch
                // projects/gartaVia Robot/robot in the documents folder, with its content
                // unchanged.
                Assert.Equal("project", File.ReadAllText(Path.Combine(documents, "robot", "drive.sb")));
            }
            finally
            {
                Directory.Delete("/gartaViaPack v3", true);
                // Path.GetDirectoryName drops gartaVia Robot, so the whole Scratch projects folder
                // the program made is removed.
                if (Directory.Exists(documents)) Directory.Delete(Path.GetDirectoryName(documents), true);
            }
        }

        [Fact]
        public void ChosenLanguageIsUsedAtTheNextStart()
        {
            Devices.Plug(robot: false);
            // Choosing Spanish asks whether to close now. Answering Yes closes the window, so
            // Start's finally skips closing it.
            Start(window => Assert.Equal(new[] { "Language: The new language is used the next time the program starts. Close it now?" },
                Ui.Answer(DialogResult.Yes, () => window.Field<ToolStripMenuItem>("tsSpanish").PerformClick())));
            // The second start must come up in Spanish, which shows the choice is kept between
            // runs.
            Start(window =>
            {
                Assert.Equal("es-ES", CultureInfo.CurrentUICulture.Name);
                Assert.True(window.Field<ToolStripMenuItem>("tsSpanish").Checked);
                Assert.Equal("Conectar al canal 8", window.Field<Button>("btConnect").Text);
                Assert.Equal("Desconectar", window.Field<Button>("btDisconnect").Text);
                Assert.Equal("Desconectado", window.Field<Label>("lbConnected").Text);
                // Switching back to English, again answered Yes, restores the stored language, so
                // the third start and any later test open in English.
                Ui.Answer(DialogResult.Yes, () => window.Field<ToolStripMenuItem>("tsEnglish").PerformClick());
            });
            Start(window => Assert.True(window.Field<ToolStripMenuItem>("tsEnglish").Checked));
        }

        [Fact]
        public void FollowsTheRobotsUsbLink()
        {
            Devices.Plug(robot: false);
            Start(window =>
            {
                var connected = window.Field<Label>("lbConnected");
                var battery = window.Field<Label>("lbBattery");
                Ui.Pump(1200); // the controller, older than this window, sees the robot unplugged
                // Plugging the robot with a battery reading of 640 must change the label to
                // Connected and show 87%; a reading of 700 must show 99%.
                Devices.Plug(battery: 640);
                Ui.Until(() => connected.Text == "Connected");
                Assert.Equal("87%", battery.Text);
                Devices.Plug(battery: 700);
                Ui.Until(() => battery.Text == "99%");
                Devices.Plug(robot: false);
                Ui.Until(() => connected.Text == "Disconnected");
                // When the robot is unplugged, the battery label falls back to a dash.
                Assert.Equal("-", battery.Text);
            });
        }

        [Fact]
        public void StreamsTheRobotsSensorsToScratch()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Start(window =>
                {
                    window.Press("btConnect");
                    // The window's radio starts on channel 8 with 1 as the second number, where
                    // the panel tests log 2.
                    Assert.Equal("on 8 1", Devices.LogLines()[0]);
                    Assert.False(window.Field<Button>("btConnect").Enabled);
                    Assert.True(window.Field<Button>("btDisconnect").Enabled);
                    // The wait ends only once both a distance of 300 and an axis value of +1.2
                    // have reached Scratch, so both groups checked below have been sent.
                    Ui.Until(() => scratch.Poll() && scratch.Received.Any(m => m.Contains("\"Distance\" 300")) && scratch.Received.Any(m => m.Contains("+1.2")));
                    Assert.Contains("sensor-update \"Obstacle center left\" 20 \"Obstacle center right\" 10 \"Obstacle side left\" 40 \"Obstacle side right\" 30 \"Line right\" 1 \"Line left\" 0 \"Light\" 200 \"Distance\" 300 \"Microphone\" 128 ", scratch.Received);
                    // Here the Z axis is sent as 0.0 with no sign, unlike +1.2 and -1.1, and
                    // unlike the panel's +0.0.
                    Assert.Contains("sensor-update \"X axis\" +1.2 \"Y axis\" -1.1 \"Z axis\" 0.0 ", scratch.Received);

                    window.Press("btDisconnect");
                    // The off line is checked at once, with no wait, so the window's Disconnect is
                    // expected to stop the radio before it returns.
                    Assert.Equal("off", Devices.LogLines().Last());
                    Assert.True(window.Field<Button>("btConnect").Enabled);
                    Assert.False(window.Field<Button>("btDisconnect").Enabled);
                });
        }

        [Fact]
        public void TurnsScratchMessagesIntoRobotCommands()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Start(window =>
                {
                    Connect(window, scratch);
                    scratch.Send("sensor-update \"speed\" 60 \"radius\" 30 \"rotation\" 90 \"time\" 5 \"distance\" 20 \"axis\" wheel \"frequency\" 440");
                    // In the window, a sensor-update sends a frame by itself, to robot address 02,
                    // with command 00 followed by the parameters.
                    Ui.Until(() => Devices.Frames().Length == 1);
                    Assert.Equal("frame 02 00 3C 19 05 14 00 1E 8D", Devices.Frames()[0]);
                    scratch.Send("broadcast \"go\"");
                    // Each broadcast adds two frames: go brings the count to 3, with E1 as the
                    // third frame, and frontledon brings it to 5, with A0 as the fifth.
                    Ui.Until(() => Devices.Frames().Length == 3);
                    Assert.Equal("frame 02 E1 3C 19 05 14 00 1E 8D", Devices.Frames()[2]);
                    scratch.Send("broadcast \"frontledon\"");
                    Ui.Until(() => Devices.Frames().Length == 5);
                    Assert.StartsWith("frame 02 A0 ", Devices.Frames()[4]);
                    scratch.Send("sensor-update \"speed\" fast");
                    Ui.Until(() => Devices.Frames().Length == 6);
                    // A speed given as the word fast is sent as 32, which is 50.
                    Assert.StartsWith("frame 02 00 32 ", Devices.Frames()[5]);
                });
            // After the window has closed, the radio's last log line is off, so closing the window
            // stops the link.
            Assert.Equal("off", Devices.LogLines().Last());
        }

        [Fact]
        public void ReconnectsWhenScratchDrops()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Start(window =>
                {
                    Connect(window, scratch);
                    // The current client is kept so that the wait below can tell a fresh Scratch
                    // connection from the dropped one.
                    var first = scratch.Client;
                    scratch.Drop();
                    Ui.Until(() => scratch.Poll() && scratch.Client != first);
                    // Connect stays disabled through the reconnection, so the user does not need
                    // to press it.
                    Assert.False(window.Field<Button>("btConnect").Enabled);
                });
        }

        [Fact]
        public void WithoutScratchTheRadioIsClosedAgain()
        {
            Devices.Plug();
            Start(window =>
            {
                Assert.Equal(new[] { "Communications: Open Scratch with remote sensor connections enabled, then connect again." },
                    Ui.Answer(DialogResult.OK, () => window.Press("btConnect")));
                // The log holds exactly the radio switched on for channel 8 and switched off
                // again, with no frame between.
                Assert.Equal(new[] { "on 8 1", "off" }, Devices.LogLines());
                Assert.True(window.Field<Button>("btConnect").Enabled);
            });
        }

        [Fact]
        public void ProgramsTheFirmwareWithTheChannel()
        {
            Devices.Plug();
            string hex = null;
            string[] generated = null;
            // The program is expected to work in mOproj/Temp under the documents folder and to
            // remove that folder once programming ends.
            string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "mOproj", "Temp");
            DialogResult result = DialogResult.None;
            Start(window =>
            {
                hex = window.UseProgramsFirmware("hexFile1");
                window.Field<NumericUpDown>("nudChannel").Value = 21;
                Ui.WhenShown<ProgramProcessForm>(dialog =>
                {
                    // The generated file is read while the dialog is still shown; by the time
                    // Start returns, the Temp folder is expected to be gone.
                    generated = File.ReadAllLines(window.Field<string>("hexFile2"));
                    dialog.FormClosed += (s, e) => result = dialog.DialogResult;
                }, () => window.Press("btProgram"));
            });
            Assert.Equal(DialogResult.OK, result);
            Assert.False(Directory.Exists(temp));

            var lines = File.ReadAllLines(hex);
            // Record 725 of the source has byte count 05 and all-zero data, and the records after
            // it must match the generated file line for line.
            Assert.Equal(":0502DE0000000000001B", lines[725]);
            Assert.Equal(lines.Skip(726), generated.Skip(726));
            var memory = File.ReadAllBytes(Devices.Memory);
            // Memory is checked from address 0 by walking records 1 to 733 and adding each
            // record's byte count. Every byte they cover must be 0, except the fourth byte of
            // record 725, which must hold the channel 21.
            int address = 0;
            for (int i = 1; i < 734; i++)
            {
                int count = Convert.ToInt32(lines[i].Substring(1, 2), 16);
                for (int b = 0; b < count; b++)
                    Assert.Equal(i == 725 && b == 3 ? 21 : 0, memory[address + b]);
                address += count;
            }
        }

        [Fact]
        public void ProgrammingWithoutTheRobotSaysSo()
        {
            Devices.Plug(robot: false);
            Start(window =>
            {
                window.UseProgramsFirmware("hexFile1");
                // Without the robot, pressing Program shows this message, and no programming
                // dialog is opened.
                Assert.Equal(new[] { "Programming the robot...: Plug the robot in by USB and try again." },
                    Ui.Answer(DialogResult.OK, () => window.Press("btProgram")));
                Assert.False(Application.OpenForms.OfType<ProgramProcessForm>().Any());
            });
        }
    }
}
