/*
 * Checks RcControl on channel 8 by the frames and log lines that Devices records. Each test plugs
 * the devices in, connects, compares the command and first parameter of every frame an action
 * produces with the expected hex, and disconnects at the end. Sent looks only at frames added
 * during one action, so earlier traffic such as the connect handshake never enters a comparison.
 * The sensor test also counts ObstacleSensorsChanged events and removes its handler in finally, so
 * later tests cannot change the count.
 */
using System;
using System.Linq;
using Gartavia.RC;
using Xunit;

namespace Gartavia.Tests
{
    public class RcControlTests
    {
        /// <summary>Command and first parameter byte of each frame the action sends to the robot (address 01).</summary>
        static string[] Sent(Action action)
        {
            // Frames logged before the action are counted so that Skip keeps only the new ones;
            // for the line "frame 01 BA 0A 03", characters 9 to 13 give "BA 0A".
            int before = Devices.Frames().Length;
            action();
            return Devices.Frames().Skip(before).Select(f => f.Substring(9, 5)).ToArray();
        }

        static RcControl Connected()
        {
            // A full set of devices is plugged in before connecting, so Connect(8) is asserted to
            // succeed, and a failure here stops the calling test before any frame check.
            Devices.Plug();
            var rc = RcControl.GetRcControl();
            Assert.True(rc.Connect(8));
            return rc;
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            Ui.Run(() =>
            {
                Devices.Plug(dongle: false);
                var rc = RcControl.GetRcControl();
                // With the dongle left out, Connect must report failure by returning false.
                Assert.False(rc.Connect(8));

                rc = Connected();
                // The first log line records the radio switched on for channel 8, and the next is
                // a B2 frame to address 01, sent while connecting.
                Assert.Equal("on 8 2", Devices.LogLines()[0]);
                Assert.StartsWith("frame 01 B2", Devices.LogLines()[1]);
                // The light is switched on only so that the end of the test can see Disconnect
                // reset it to Off.
                rc.FrontLightOn();
                // GartaviaActive must send exactly one frame whose command and parameter are both
                // 00, and must return true while the link is up.
                Assert.Equal(new[] { "00 00" }, Sent(() => Assert.True(rc.GartaviaActive())));

                rc.Disconnect();
                // The "off" line and an inactive robot are awaited because Disconnect is not
                // assumed to have finished when it returns.
                Ui.Until(() => Devices.LogLines().Last() == "off");
                Ui.Until(() => !rc.GartaviaActive());
                Assert.Equal(DigitalState.Off, rc.FrontLight);
            });
        }

        [Fact]
        public void Drive()
        {
            Ui.Run(() =>
            {
                var rc = Connected();
                // Speeds and angles go out in hex, so 50 is 32 and 20 is 14. Driving straight
                // sends the speed (B0) and then E1. With an angle, a B1 angle frame comes between,
                // and the go code tells the side: E4 for +20 and E3 for -20.
                Assert.Equal(new[] { "B0 32", "E1 32" }, Sent(() => rc.GoFront(50, 0)));
                Assert.Equal(new[] { "B0 32", "B1 14", "E4 14" }, Sent(() => rc.GoFront(50, 20)));
                Assert.Equal(new[] { "B0 32", "B1 14", "E3 14" }, Sent(() => rc.GoFront(50, -20)));
                // Backward mirrors forward: 40 is 28, straight gives E2, and the angle 10 (0A)
                // picks E5 when positive and E6 when negative, so the sign never appears in the
                // parameter.
                Assert.Equal(new[] { "B0 28", "E2 28" }, Sent(() => rc.GoBack(40, 0)));
                Assert.Equal(new[] { "B0 28", "B1 0A", "E5 0A" }, Sent(() => rc.GoBack(40, 10)));
                Assert.Equal(new[] { "B0 28", "B1 0A", "E6 0A" }, Sent(() => rc.GoBack(40, -10)));
                // At an angle of 60 only the speed frame is expected, with no angle frame and no
                // go frame.
                Assert.Equal(new[] { "B0 32" }, Sent(() => rc.GoFront(50, 60)));
                Assert.Equal(new[] { "B0 1E", "E9 1E" }, Sent(() => rc.TurnLeft(30)));
                Assert.Equal(new[] { "B0 1E", "E8 1E" }, Sent(() => rc.TurnRight(30)));
                // The stop's parameter 1E equals 30, the speed last sent by TurnRight(30).
                Assert.Equal(new[] { "E7 1E" }, Sent(() => rc.MovementStop()));
                Assert.Equal(new[] { "B0 3C" }, Sent(() => rc.ChangeSpeed(60)));
                // ChangeAngle(-30) sends B1 with 1E, which is 30 with the sign dropped.
                Assert.Equal(new[] { "B1 1E" }, Sent(() => rc.ChangeAngle(-30)));
                rc.Disconnect();
            });
        }

        [Fact]
        public void LightsSoundAndCamera()
        {
            Ui.Run(() =>
            {
                var rc = Connected();
                // Only the two-character command is compared. Switching on the front, brake, top
                // green and top red lights gives A0 to A3 in that order, and switching them off
                // gives A4 to A7.
                Assert.Equal(new[] { "A0", "A1", "A2", "A3" }, Sent(() => { rc.FrontLightOn(); rc.BrakeLightOn(); rc.TopGreenLightOn(); rc.TopRedLightOn(); }).Select(f => f.Substring(0, 2)));
                Assert.Equal(new[] { DigitalState.On, DigitalState.On, DigitalState.On, DigitalState.On }, new[] { rc.FrontLight, rc.BrakeLight, rc.TopGreenLight, rc.TopRedLight });
                Assert.Equal(new[] { "A4", "A5", "A6", "A7" }, Sent(() => { rc.FrontLightOff(); rc.BrakeLightOff(); rc.TopGreenLightOff(); rc.TopRedLightOff(); }).Select(f => f.Substring(0, 2)));
                Assert.Equal(DigitalState.Off, rc.TopRedLight);
                // The frequency 100.7 is sent as 64, which is 100, so the fraction is dropped
                // rather than rounded up; the stop repeats the same 64.
                Assert.Equal(new[] { "A8 64" }, Sent(() => rc.SoundStart(100.7m)));
                Assert.Equal(DigitalState.On, rc.Sound);
                Assert.Equal(new[] { "A9 64" }, Sent(() => rc.SoundStop()));
                Assert.Equal(DigitalState.Off, rc.Sound);
                // 440 does not fit in one byte and is sent as FF, which is 255.
                Assert.Equal(new[] { "A8 FF" }, Sent(() => rc.SoundStart(440)));
                Sent(() => rc.CameraStart(10, 3));
                // Sent only runs the action here; the whole last frame is checked so that both
                // camera parameters, 10 and 3, are seen as 0A and 03.
                Assert.StartsWith("frame 01 BA 0A 03", Devices.Frames().Last());
                rc.Disconnect();
            });
        }

        [Fact]
        public void SensorsFromTheRobot()
        {
            Ui.Run(() =>
            {
                var rc = Connected();
                int obstacleEvents = 0;
                EventHandler count = (s, e) => obstacleEvents++;
                rc.ObstacleSensorsChanged += count;
                try
                {
                    // Readings arrive from the robot over time, so Reload_Sensors is called
                    // repeatedly until the distance, the battery and the X axis have all left
                    // zero.
                    Ui.Until(() => { rc.Reload_Sensors(); return rc.Distance != 0 && rc.BatteryLevel != 0 && rc.XAxisValue != 0; });
                    Assert.Equal(30.0m, rc.Distance);
                    Assert.Equal(new[] { 20, 10, 40, 30 }, new[] { rc.Obstacle_LeftCentral, rc.Obstacle_RightCentral, rc.Obstacle_LeftSide, rc.Obstacle_RightSide });
                    Assert.Equal(new[] { 0, 1, 200, 90, 50 }, new[] { rc.Line_Left, rc.Line_Right, rc.Brightness, rc.BatteryLevel, rc.NoiseLevel });
                    Assert.Equal(new[] { 25m, 200m, 60m, 128m }, new[] { rc.Temperature, rc.XAxisValue, rc.YAxisValue, rc.ZAxisValue });
                    // Two obstacle events have fired by the time the values settle. The ten
                    // further reload rounds must add none, so the event is expected only when the
                    // obstacle readings change, not on every reload.
                    Assert.Equal(2, obstacleEvents);
                    for (int i = 0; i < 10; i++)
                    {
                        Ui.Pump(40);
                        rc.Reload_Sensors();
                    }
                    Assert.Equal(2, obstacleEvents);

                    // ClearDistance sends a B4 frame and must zero Distance at once, because the
                    // next line checks it without waiting.
                    Assert.Equal(new[] { "B4" }, Sent(() => rc.ClearDistance()).Select(f => f.Substring(0, 2)));
                    Assert.Equal(0m, rc.Distance);
                }
                finally
                {
                    // Removing the handler and disconnecting in finally stops a failed assertion
                    // from leaving the link running for the next test.
                    rc.ObstacleSensorsChanged -= count;
                    rc.Disconnect();
                }
            });
        }
    }
}
