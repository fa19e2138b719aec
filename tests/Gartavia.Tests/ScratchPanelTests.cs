/*
 * Tests the ScratchPanel inside the example ScratchHost. A ScratchPeer acts as Scratch's remote
 * sensor connection, and Devices supplies the radio and robot whose frames, log lines and memory
 * file the tests read. Host opens the window on channel 8, runs the checks, and then makes sure
 * the radio is stopped and the window disposed, even when a check fails. Connect presses the
 * panel's button and waits for a successful poll, so each test starts with Scratch attached. The
 * tests cover the buttons, sensor messages sent to Scratch, broadcasts turned into robot frames,
 * reconnection, closing, and writing the channel into firmware.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gartavia.Process;
using tordeNex;
using tordeNex.Example;
using Xunit;

namespace Gartavia.Tests
{
    public class ScratchPanelTests
    {
        /// <summary>Opens the example host on channel 8 and runs the checks on its panel.</summary>
        static void Host(Action<ScratchHost, ScratchPanel> whileOpen)
        {
            Ui.Run(() =>
            {
                var host = new ScratchHost();
                // The panel is taken from the host's field named panel, so the checks act on the
                // same instance the window shows.
                var panel = host.Field<ScratchPanel>("panel");
                try
                {
                    host.Show();
                    // The channel is set after Show and before any check, so every connect in
                    // these tests uses channel 8, seen later as "on 8 2".
                    panel.Field<NumericUpDown>("nudChannel").Value = 8;
                    whileOpen(host, panel);
                }
                finally
                {
                    // Only a running radio is disconnected, and disposal waits until it has
                    // stopped, so a test that failed mid-link does not leave the radio on for the
                    // next one.
                    if (Gartavia.Radio.Radio.GetRadio().RadioIsRunning())
                        panel.Press("btDisconnect");
                    Ui.Until(() => !Gartavia.Radio.Radio.GetRadio().RadioIsRunning());
                    host.Dispose();
                    // A host has one panel for its whole run: a closed test panel stops listening to the radio.
                    Ui.Unsubscribe(Gartavia.Radio.Radio.GetRadio(), typeof(ScratchPanel));
                }
            });
        }

        static void Connect(ScratchPanel panel, ScratchPeer scratch)
        {
            // The helper returns only after the peer has polled successfully; without a listening
            // peer, the panel closes the radio again, as ConnectsAndDisconnects shows.
            panel.Press("btConnect");
            Ui.Until(() => scratch.Poll());
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            Devices.Plug();
            Host((host, panel) =>
            {
                // With no ScratchPeer listening, pressing Connect shows exactly this message.
                // Answering OK dismisses it, and the radio that was switched on for channel 8 is
                // switched off again.
                Assert.Equal(new[] { "Communications: Open Scratch with remote sensor connections enabled, then connect again." },
                    Ui.Answer(DialogResult.OK, () => panel.Press("btConnect")));
                Ui.Until(() => Devices.LogLines().LastOrDefault() == "off");
                Assert.Equal("on 8 2", Devices.LogLines()[0]);

                using (var scratch = new ScratchPeer())
                {
                    Connect(panel, scratch);
                    // While linked, the buttons swap, with Connect disabled and Disconnect
                    // enabled; after disconnecting they swap back.
                    Assert.False(panel.Field<Button>("btConnect").Enabled);
                    Assert.True(panel.Field<Button>("btDisconnect").Enabled);
                    scratch.Send("broadcast \"go\"");
                    Ui.Until(() => Devices.Frames().Any());
                    // A user's pause: Mono's mouse-hover timer, set as the window opened, runs out and no longer holds back the panel's ticks.
                    Ui.Pump(600);
                    panel.Press("btDisconnect");
                    Ui.Until(() => Devices.LogLines().Last() == "off");
                    // The stop is the last frame: no Scratch command is sent again while the radio stops.
                    Assert.StartsWith("frame 01 E7", Devices.Frames().Last());
                    Assert.True(panel.Field<Button>("btConnect").Enabled);
                    Assert.False(panel.Field<Button>("btDisconnect").Enabled);
                }
            });
        }

        [Fact]
        public void SendsTheRobotsFramesToScratch()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Host((host, panel) =>
                {
                    Connect(panel, scratch);
                    // At least three messages are awaited because the robot's readings reach
                    // Scratch in three separate sensor-update groups, each checked whole below,
                    // including its trailing space.
                    Ui.Until(() => scratch.Poll() && scratch.Received.Count >= 3);
                    Assert.Contains("sensor-update \"Obstacle center right\" 10 \"Obstacle center left\" 20 \"Line left\" 0 \"Line right\" 1 \"Light\" 200 \"Distance\" 300 ", scratch.Received);
                    Assert.Contains("sensor-update \"Obstacle side left\" 40 \"Obstacle side right\" 30 \"Temperature\" 25 \"Battery\" 90 \"Microphone\" 128 ", scratch.Received);
                    // Axis readings are sent signed with one decimal place (+1.1, -1.0, +0.0),
                    // while the other values are whole numbers.
                    Assert.Contains("sensor-update \"X axis\" +1.1 \"Y axis\" -1.0 \"Z axis\" +0.0 \"Motor End\" 1 ", scratch.Received);

                    scratch.Send("broadcast \"stop\"");
                    Ui.Until(() => Devices.Frames().Any());
                    // After stop, the single frame must stay single: once the panel's ack field is
                    // back to 0 and the panel has run on a while, no repeat of the command may
                    // appear.
                    Ui.Until(() => panel.Field<byte>("ack") == 0);
                    Ui.Pump(300);
                    Assert.Single(Devices.Frames());
                });
        }

        [Fact]
        public void TurnsScratchMessagesIntoRobotFrames()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Host((host, panel) =>
                {
                    Connect(panel, scratch);
                    // A sensor-update only sets the parameters, and no frame is expected until a
                    // broadcast. The speed 60 then shows as 3C, the first parameter of both
                    // frames.
                    scratch.Send("sensor-update \"speed\" 60 \"radius\" 30 \"rotation\" 90 \"time\" 5 \"distance\" 20 \"axis\" wheel \"frequency\" 440");
                    Ui.Pump(150);
                    scratch.Send("broadcast \"dance\"");
                    Ui.Pump(150);
                    scratch.Send("broadcast \"go\"");
                    Ui.Until(() => Devices.Frames().Any());
                    // Although dance was broadcast before go, the first frame is the go command
                    // E1. A second frame, F1 with the same parameters, must follow, and the longer
                    // wait below allows for it.
                    Assert.Equal("frame 01 E1 3C 19 05 14 00 1E 8D", Devices.Frames()[0]);
                    Ui.Until(() => Devices.Frames().Length == 2, 3000);
                    Assert.Equal("frame 01 F1 3C 19 05 14 00 1E 8D", Devices.Frames()[1]);
                });
        }

        [Fact]
        public void ReconnectsWhenScratchDrops()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Host((host, panel) =>
                {
                    Connect(panel, scratch);
                    scratch.Drop();
                    Ui.Until(() => scratch.Poll());
                    // Dropping the peer makes the panel stop the radio and start it again on
                    // channel 8. Frame lines are filtered out so that only the on and off entries
                    // are compared.
                    Assert.Equal(new[] { "on 8 2", "off", "on 8 2" }, Devices.LogLines().Where(l => !l.StartsWith("frame")));
                    // Disconnect stays enabled, so the panel counts as linked again without a
                    // press.
                    Assert.True(panel.Field<Button>("btDisconnect").Enabled);
                });
        }

        [Fact]
        public void AsksBeforeClosingARunningRadio()
        {
            Devices.Plug();
            using (var scratch = new ScratchPeer())
                Host((host, panel) =>
                {
                    Connect(panel, scratch);
                    var question = "Communications: The radio link is still running.\r\nClose it anyway?";
                    // Closing while the link runs asks this question, whose two lines are joined
                    // by "\r\n". No keeps the host visible; Yes disposes it, and the radio is then
                    // seen switching off.
                    Assert.Equal(new[] { question }, Ui.Answer(DialogResult.No, () => host.Close()));
                    Assert.True(host.Visible);
                    Assert.Equal(new[] { question }, Ui.Answer(DialogResult.Yes, () => host.Close()));
                    Assert.True(host.IsDisposed);
                    Ui.Until(() => Devices.LogLines().Last() == "off");
                });
        }

        [Fact]
        public void ProgramsTheFirmwareWithTheChannel()
        {
            Devices.Plug();
            string hex = null, generated = null;
            DialogResult result = DialogResult.None;
            Host((host, panel) =>
            {
                // UseProgramsFirmware gives the source hex path, and chFile2 names the file the
                // panel writes with the channel in it. Channel 21 is set after opening so that it
                // differs from the 8 used elsewhere.
                hex = panel.UseProgramsFirmware("chFile1");
                generated = panel.Field<string>("chFile2");
                panel.Field<NumericUpDown>("nudChannel").Value = 21;
                Ui.WhenShown<ProgramProcessForm>(dialog => dialog.FormClosed += (s, e) => result = dialog.DialogResult,
                    () => panel.Press("btProgram"));
            });
            Assert.Equal(DialogResult.OK, result);
            var lines = File.ReadAllLines(hex);
            // The generated file's records from index 564 on must be exactly the source's two
            // records there.
            Assert.Equal(lines.Skip(564).Take(2), File.ReadAllLines(generated).Skip(564));
            // The target address is the sum of the byte counts of records 1 to 562, each read from
            // the two hex digits after the colon, so a record starting ":10" adds 16. From that
            // address, memory must hold nine zeros, the channel 21, three zeros and then FF.
            int address = lines.Skip(1).Take(562).Sum(l => Convert.ToInt32(l.Substring(1, 2), 16));
            var memory = File.ReadAllBytes(Devices.Memory);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 21, 0, 0, 0 }, memory.Skip(address).Take(13).ToArray());
            Assert.Equal(0xFF, memory[address + 13]);
        }
    }
}
