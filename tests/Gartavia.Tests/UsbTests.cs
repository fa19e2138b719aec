/*
 * Tests for Bzirf2Manager and progmow2, run against whatever Devices.Plug attaches: a dongle, a
 * robot, a battery reading and a firmware number. Afterwards the tests read Devices' log lines,
 * sent frames and memory file to check what reached the device. Manager tests run inside Ui.Run
 * and use Ui.Until to wait for asynchronous results. Bootloader tests check the battery level,
 * programming and verifying a file that Hex.Write builds, and the progress value that marks
 * success or failure.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using lib_nrf24lu1_RF;
using lib_prog_normerel;
using Xunit;

namespace Gartavia.Tests
{
    public class DongleTests
    {
        [Fact]
        public void StartSendReadAndStop()
        {
            Devices.Plug();
            Ui.Run(() =>
            {
                var manager = new Bzirf2Manager();
                var frames = new List<byte[]>();
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                bool onUiThread = true;
                // The &= makes the flag sticky, so a single Read event raised off the UI thread
                // fails the check at 34.
                manager.Read += e => { frames.Add(e.newdata); onUiThread &= Thread.CurrentThread.ManagedThreadId == uiThread; };

                // Send returns 3 whenever the radio is not running, both here and after Stop; it
                // returns 0 while the radio runs.
                Assert.Equal(3, manager.Send(new byte[] { 0xFF, 0x01, 0xE1 }));
                Assert.True(manager.Start(8, 2));
                // A second Start while the radio is running is refused.
                Assert.False(manager.Start(8, 2));
                Assert.Equal("on 8 2", Devices.LogLines().Last());
                Assert.Equal(0, manager.Send(new byte[] { 0xFF, 0x01, 0xE1, 0x32 }));
                // The recorded frame lacks the leading 0xFF, so FF 01 E1 32 is logged as 01 E1 32.
                Assert.Equal("frame 01 E1 32", Devices.Frames().Last());

                // Waits for at least three frames that start with 0x01 and at least one that
                // starts with 0xFF.
                Ui.Until(() => frames.Count(f => f[0] == 0x01) >= 3 && frames.Any(f => f[0] == 0xFF));
                Assert.True(onUiThread);
                Assert.Contains(frames, f => f[0] == 0xFF && f[1] == 0x00);
                var b5 = frames.First(f => f[0] == 0x01 && f[8] == 0xB5);
                Assert.Equal(new byte[] { 1, 10, 20, 1, 0, 200, 1, 44, 0xB5 }, b5.Take(9).ToArray());
                Assert.Contains(frames, f => f[0] == 0x01 && f[8] == 0xB7 && f[1] == 200);

                Assert.True(manager.Stop());
                // Stop returns at once, but RFIsRunning only turns false later, so the test waits
                // for it.
                Ui.Until(() => !manager.RFIsRunning());
                Assert.Equal("off", Devices.LogLines().Last());
                Assert.Equal(3, manager.Send(new byte[] { 0xFF, 0x01, 0xE1 }));
            });
        }

        [Fact]
        public void UnpluggingTheDongleFailsSendsAndEndsTheRadio()
        {
            Devices.Plug();
            Ui.Run(() =>
            {
                var manager = new Bzirf2Manager();
                Assert.True(manager.Start(8, 2));
                Devices.Plug(dongle: false);
                // Once the dongle is gone, Send reports a nonzero failure code, and the radio then
                // stops by itself.
                Assert.NotEqual(0, manager.Send(new byte[] { 0xFF, 0x01, 0xE1 }));
                Ui.Until(() => !manager.RFIsRunning());
            });
        }

        [Fact]
        public void StartWithoutDongleFails()
        {
            Devices.Plug(dongle: false);
            Ui.Run(() => Assert.False(new Bzirf2Manager().Start(8, 2)));
            // A failed Start writes nothing to the device log.
            Assert.Empty(Devices.LogLines());
        }
    }

    public class BootloaderTests
    {
        /// <summary>
        /// Tracing 640: 640*660/1024 is 412 in integer math, 412-370 is 42, and 42*100/48 is 87.
        /// </summary>
        [Theory]
        [InlineData(640, 87)]       // (640*660/1024 - 370) * 100 / 48
        [InlineData(0xFF00, 100)]   // the full marker
        [InlineData(700, 99)]       // a computed level caps at 99
        [InlineData(500, 0)]        // below the minimum
        public void BatteryAndFirmware(int reading, int percent)
        {
            Devices.Plug(battery: reading, firmware: 7);
            var robot = new progmow2();
            Assert.True(robot.UpdateBatFirm());
            Assert.Equal(percent, robot.get_mOwBat());
            Assert.Equal(7, robot.get_mOwFirm());
        }

        [Fact]
        public void NoRobotNoBattery()
        {
            Devices.Plug(robot: false);
            Assert.False(new progmow2().UpdateBatFirm());
        }

        /// <summary>A programmer that found the robot on USB and records the progress it reports.</summary>
        static progmow2 AttachedRobot(List<int> progress)
        {
            var robot = new progmow2();
            robot.Progress += (s, e) => progress.Add(e.Progress);
            // The programming tests only proceed after UpdateBatFirm succeeds on this instance.
            Assert.True(robot.UpdateBatFirm());
            return robot;
        }

        [Theory]
        [InlineData(40)]
        [InlineData(1)]     // all data at address 0
        public void ProgramsAndVerifiesAHexFile(int records)
        {
            Devices.Plug();
            string path = Path.Combine(Devices.Dir, "good.hex");
            byte[] image = Hex.Write(path, records);
            var progress = new List<int>();
            var robot = AttachedRobot(progress);

            Assert.True(robot.ProgGartavia(path));

            // A successful run ends its progress reports with 101, and a failed run ends with 105.
            Assert.Equal(101, progress.Last());
            Assert.Contains(64, progress);
            // Only the prefix of the memory file the length of the returned image is compared.
            Assert.Equal(image, File.ReadAllBytes(Devices.Memory).Take(image.Length).ToArray());
        }

        [Theory]
        [InlineData("checksum")]
        [InlineData("empty line")]
        public void ABadHexFileFails(string fault)
        {
            Devices.Plug();
            string path = Path.Combine(Devices.Dir, "bad.hex");
            Hex.Write(path, 4);
            var lines = File.ReadAllLines(path).ToList();
            // Setting the last two hex digits of the third line to 00 breaks its checksum, while
            // the other case inserts a blank line before it.
            if (fault == "checksum")
                lines[2] = lines[2].Substring(0, lines[2].Length - 2) + "00";
            else
                lines.Insert(2, "");
            File.WriteAllLines(path, lines);
            var progress = new List<int>();
            var robot = AttachedRobot(progress);

            Assert.False(robot.ProgGartavia(path));
            Assert.Equal(105, progress.Last());
        }
    }
}
