/*
 * Runs xUnit tests that drive the ASCOM Camera driver through its public properties and methods,
 * each test using one of three cameras picked by index. The constructor clears the driver's
 * profile entry, so stored settings from one test never reach the next. Connect sets CameraIndex
 * before Connected, since the index picks the camera that is opened. WaitFor polls for an exposure
 * to finish within a time limit, and AssertImage recomputes every binned pixel from the sensor
 * formula to check both image arrays. Several tests call WriteProfile, disconnect and reconnect to
 * check which values come back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Xunit;

// Camera.tl is static and the SDK's state is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCOM.SDK2.Tests
{
    // Camera 0 is the EMCCD, camera 1 the ICCD and camera 2 the CCD of the Andor stand-in.
    public class CameraTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and removes
        /// whatever an earlier test registered or stored with WriteProfile.
        /// </summary>
        public CameraTests()
        {
            // Each test starts from an empty profile.
            Camera.UnregisterASCOM(typeof(Camera));
        }

        /// <summary>
        /// CameraIndex must be set before Connected, because the sizes and names the tests check
        /// afterwards belong to the camera chosen by the index.
        /// </summary>
        static Camera Connect(int index)
        {
            Camera camera = new Camera();
            camera.CameraIndex = index;
            camera.Connected = true;
            return camera;
        }

        static void WaitFor(Func<bool> done)
        {
            // The limit is ten seconds of wall-clock time from the first call, so a 0.25 s
            // exposure finishes well inside it, and a state that never arrives fails the test with
            // the message instead of hanging it.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // Sleeping 20 ms between checks keeps the loop from spinning while the exposure
                // completes in the background.
                Thread.Sleep(20);
            }
        }

        // Checks ImageArray and ImageArrayVariant against the stand-in's sensor: each detector pixel
        // (x, y), counted from 1, reads 100 + round(seconds × (x + 2y)), and a bin is their sum.
        static void AssertImage(Camera camera, double seconds)
        {
            // The casts fix the expected types: ImageArray must be an int[,] and ImageArrayVariant
            // an object[,], and any other type throws InvalidCastException.
            int[,] image = (int[,])camera.ImageArray;
            object[,] variant = (object[,])camera.ImageArrayVariant;
            // Dimension 0 runs along x and dimension 1 along y, so both arrays are indexed
            // [column, row].
            Assert.Equal(camera.NumX, image.GetLength(0));
            Assert.Equal(camera.NumY, image.GetLength(1));
            for (int i = 0; i < camera.NumX; i++)
            {
                for (int j = 0; j < camera.NumY; j++)
                {
                    int expected = 0;
                    // StartX and StartY count binned pixels, so output pixel i covers detector
                    // columns (StartX + i)·BinX + 1 to (StartX + i + 1)·BinX. Example: BinX = 2,
                    // StartX = 5 and i = 0 give columns 11 and 12; BinY = 3, StartY = 4 and j = 0
                    // give rows 13 to 15. At 0.25 s, pixel (11, 13) reads 100 + round(0.25·37) =
                    // 109.
                    for (int x = (camera.StartX + i) * camera.BinX + 1; x <= (camera.StartX + i + 1) * camera.BinX; x++)
                        for (int y = (camera.StartY + j) * camera.BinY + 1; y <= (camera.StartY + j + 1) * camera.BinY; y++)
                            expected += 100 + (int)Math.Round(seconds * (x + 2 * y));
                    Assert.Equal(expected, image[i, j]);
                    // Boxing expected makes Assert.Equal compare two boxed ints, so a variant
                    // element holding a long or a double would not match.
                    Assert.Equal((object)expected, variant[i, j]);
                }
            }
        }

        /// <summary>
        /// The last argument is the default value, and the registration test expects null back once
        /// the driver is unregistered.
        /// </summary>
        static string RegisteredDescription()
        {
            // Profile is disposable, so the using block releases it even when GetValue throws.
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Camera";
                return profile.GetValue(Camera.driverID, "", string.Empty, null);
            }
        }

        [Fact]
        public void RegisteringPutsTheDriverIntoTheProfileAndUnregisteringTakesItOut()
        {
            // Unregistering straight after the check also leaves the profile empty, which is the
            // same state the constructor sets up.
            Camera.RegisterASCOM(typeof(Camera));
            Assert.Equal("Andor CCD/EMCCD (SDK2)", RegisteredDescription());
            Camera.UnregisterASCOM(typeof(Camera));
            Assert.Null(RegisteredDescription());
        }

        [Fact]
        public void ConnectingOpensTheCameraOnceAndDisconnectingSwitchesTheCoolerOff()
        {
            Camera camera = new Camera();
            Assert.False(camera.Connected);
            // A command sent before connecting must fail with NotConnectedException rather than
            // with a general error.
            Assert.Throws<NotConnectedException>(() => camera.CommandString("x", false));
            camera.Connected = true;
            Assert.True(camera.Connected);
            // A new Camera with no index set opens the 512 × 512 sensor, which is camera 0's.
            Assert.Equal(512, camera.CameraXSize);
            Assert.Equal(512, camera.CameraYSize);
            // A second connect reads no profile, so the mode chosen since stays.
            camera.ReadoutMode = 1;
            camera.Connected = true;
            Assert.Equal(1, camera.ReadoutMode);

            camera.CoolerOn = true;
            camera.Connected = false;
            Assert.False(camera.Connected);
            // Disconnecting is expected to switch the cooler off, so CoolerOn reads false
            // afterwards.
            Assert.False(camera.CoolerOn);
            // With the cooler on, a far set point would draw full power.
            camera.Connected = true;
            camera.SetCCDTemperature = -80;
            // Zero power at a far set point shows that the reconnect left the cooler off.
            Assert.Equal(0, camera.CoolerPower);
            camera.Connected = false;
        }

        [Fact]
        public void SettingsWrittenToTheProfileAreBackOnTheNextConnect()
        {
            // Without stored values: the fastest recommended shift speed and the SDK's shutter times.
            Camera camera = Connect(0);
            // Index 2 is 0.9 us, the first entry without brackets in the list checked by
            // VerticalShiftSpeedsAndClockVoltages.
            Assert.Equal(2, camera.VerticalShiftSpeed);
            Assert.Equal(15, camera.ShutterOpeningTimeMs);
            Assert.Equal(10, camera.ShutterClosingTimeMs);

            camera.ReadoutMode = 4;
            camera.VerticalShiftSpeed = 3;
            camera.VerticalClockVoltage = 2;
            camera.Gain = 1;
            camera.TriggerMode = 1;
            camera.ShutterMode = 1;
            camera.ShutterOpeningTimeMs = 30;
            camera.EMGainDacSetting = 250;
            camera.EMGainSwitch = true;
            camera.BaselineClampSwitch = false;
            // Only WriteProfile stores these values; the disconnect that follows does not, as the
            // gating test shows with values changed after its write.
            camera.WriteProfile();
            camera.Connected = false;

            camera = Connect(0);
            // The expected numbers follow the order of the properties on the right.
            // ShutterClosingTimeMs was never set, so it stays at its default of 10.
            Assert.Equal(new[] { 4, 3, 2, 1, 1, 1, 30, 10, 250 }, new[] { camera.ReadoutMode, camera.VerticalShiftSpeed, camera.VerticalClockVoltage, camera.Gain, camera.TriggerMode, camera.ShutterMode, camera.ShutterOpeningTimeMs, camera.ShutterClosingTimeMs, camera.EMGainDacSetting });
            Assert.True(camera.EMGainSwitch);
            Assert.False(camera.BaselineClampSwitch);
            camera.Connected = false;
        }

        [Fact]
        public void ALightAndADarkExposureOfABinnedSubframeHoldTheSensorsValues()
        {
            Camera camera = Connect(0);
            // No exposure has run yet, so reading the image is an invalid operation, and a
            // negative duration is refused with InvalidValueException.
            Assert.Throws<InvalidOperationException>(() => camera.ImageArray);
            Assert.Throws<InvalidValueException>(() => camera.StartExposure(-1, true));

            camera.BinX = 2;
            camera.BinY = 3;
            camera.StartX = 5;
            camera.StartY = 4;
            camera.NumX = 10;
            // A subframe of 10 × 6 binned pixels starting at (5, 4) covers detector columns 11 to
            // 30 and rows 13 to 30.
            camera.NumY = 6;
            // Local time is put off UTC, so a start time in local time shows.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Asia/Tokyo is nine hours ahead of UTC with no daylight saving, so a start time
            // written in local time would fall outside the range checked below.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // TimeZoneInfo caches the local zone, so the cache must be cleared for the new TZ to
            // take effect.
            TimeZoneInfo.ClearCachedData();
            // This is captured before the exposure starts, and the range below allows one second
            // earlier because the start time string has no fractions of a second.
            DateTime before = DateTime.UtcNow;
            camera.StartExposure(0.25, true);
            Assert.Equal(CameraStates.cameraExposing, camera.CameraState);
            Assert.False(camera.ImageReady);
            WaitFor(() => camera.ImageReady);
            Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
            AssertImage(camera, 0.25);
            Assert.Equal(0.25, camera.LastExposureDuration);
            // The format has no zone suffix, so the parsed value is a plain DateTime that can be
            // compared directly with the UTC bounds.
            DateTime start = DateTime.ParseExact(camera.LastExposureStartTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(start, before.AddSeconds(-1), DateTime.UtcNow);
            // Restoring TZ and clearing the cache again keeps the changed zone out of later tests.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();

            // A dark frame is taken with the shutter closed: no light, as in no time.
            camera.StartExposure(0.25, false);
            WaitFor(() => camera.ImageReady);
            // With zero seconds, every detector pixel is expected to read 100, so each 2 × 3 bin
            // reads 600.
            AssertImage(camera, 0);
            camera.Connected = false;
        }

        [Fact]
        public void AnAbortedExposureReturnsToIdleWithoutAnImage()
        {
            Camera camera = Connect(0);
            // Both ways of ending an exposure early go through the same steps, one pass each.
            foreach (Action stop in new Action[] { camera.AbortExposure, camera.StopExposure })
            {
                // A 30 s exposure cannot finish within the 100 ms wait, so stop() is called while
                // the camera is still exposing.
                camera.StartExposure(30, true);
                Thread.Sleep(100);
                stop();
                WaitFor(() => camera.CameraState == CameraStates.cameraIdle);
                Assert.False(camera.ImageReady);
                // No image was kept, so ImageArray throws just as it did before the first
                // exposure.
                Assert.Throws<InvalidOperationException>(() => camera.ImageArray);
            }
            // A disconnect in mid-exposure ends it in the error state.
            camera.StartExposure(30, true);
            camera.Connected = false;
            // WaitFor is used because the test allows the error state to arrive after the
            // Connected setter returns.
            WaitFor(() => camera.CameraState == CameraStates.cameraError);
            Assert.False(camera.ImageReady);
        }

        [Fact]
        public void BinningIsOneToEightAndASubframeOutsideTheSensorFailsAtStartExposure()
        {
            Camera camera = Connect(0);
            Assert.Throws<InvalidValueException>(() => camera.BinX = 0);
            Assert.Throws<InvalidValueException>(() => camera.BinX = 9);
            Assert.Throws<InvalidValueException>(() => camera.BinY = 0);
            Assert.Throws<InvalidValueException>(() => camera.BinY = 9);
            camera.BinX = 8;
            camera.BinY = 8;
            // The whole frame's NumX and NumY at 8 × 8 reach far past the sensor.
            Assert.Throws<DriverException>(() => camera.StartExposure(0.25, true));
            // At 8 × 8, 64 binned pixels span the 512-pixel sensor exactly, so a frame from (0, 0)
            // fits, but StartY = 1 ends at row (1 + 64)·8 = 520, past the edge.
            camera.NumX = 64;
            camera.NumY = 64;
            camera.StartY = 1;
            // The binning and subframe setters accept these values; only StartExposure checks the
            // frame against the sensor and throws DriverException.
            Assert.Throws<DriverException>(() => camera.StartExposure(0.25, true));
            camera.StartY = 0;
            camera.StartExposure(0.25, true);
            WaitFor(() => camera.ImageReady);
            AssertImage(camera, 0.25);
            camera.Connected = false;
        }

        [Fact]
        public void ReadoutModesListEachAmplifierAndSpeedAndAFlippedAmplifierIsNotMirrored()
        {
            Camera camera = Connect(0);
            // Seven modes are listed, four EM speeds and then three conventional ones, fastest
            // first. Each name keeps its trailing space, so the comparison includes it.
            Assert.Equal(new[] { "17MHz Electron Multiplying 16-bit ", "10MHz Electron Multiplying 16-bit ", "5MHz Electron Multiplying 16-bit ", "1MHz Electron Multiplying 16-bit ", "3MHz Conventional 16-bit ", "1MHz Conventional 16-bit ", "0.08MHz Conventional 16-bit " }, camera.ReadoutModes.Cast<string>());
            // Index 7 is one past the last mode, and the test expects ArgumentOutOfRangeException
            // here rather than an ASCOM exception.
            Assert.Throws<ArgumentOutOfRangeException>(() => camera.ReadoutMode = 7);
            // Mode 5 is a conventional mode, yet the image must still match AssertImage's formula
            // in the same orientation as in an EM mode.
            camera.ReadoutMode = 5;
            Assert.Equal(5, camera.ReadoutMode);
            camera.StartX = 3;
            camera.StartY = 2;
            camera.NumX = 7;
            camera.NumY = 4;
            camera.StartExposure(0.25, true);
            WaitFor(() => camera.ImageReady);
            AssertImage(camera, 0.25);
            camera.Connected = false;
        }

        [Fact]
        public void TheCoolerBringsTheSensorToTheSetPoint()
        {
            Camera camera = Connect(0);
            camera.CoolerOn = true;
            Assert.True(camera.CoolerOn);
            camera.SetCCDTemperature = -20.7;
            Assert.Equal(-20.7, camera.SetCCDTemperature);
            // Each reading moves the sensor a step toward -20, the set point as sent: full power
            // while short of it, half on reaching it, none once it is stable.
            double power;
            int readings = 0;
            // The loop reads CoolerPower until it leaves 100, and the test fails on the twentieth
            // full-power reading.
            while ((power = camera.CoolerPower) == 100)
                Assert.True(++readings < 20);
            Assert.Equal(50, power);
            // The value -20 shows the set point was truncated toward zero, since rounding -20.7
            // would give -21.
            Assert.Equal(-20, camera.CCDTemperature);
            Assert.Equal(0, camera.CoolerPower);
            // -150 is outside what the camera accepts and is refused with DriverException.
            Assert.Throws<DriverException>(() => camera.SetCCDTemperature = -150);
            camera.CoolerOn = false;
            // Switching the cooler off changes the next reading to -15 directly, with no
            // intermediate readings.
            Assert.Equal(-15, camera.CCDTemperature);
            camera.Connected = false;

            camera = Connect(1);
            // Camera 1 has no temperature control: setting a set point is an invalid operation,
            // and switching the cooler on is refused.
            Assert.False(camera.CanSetCCDTemperature);
            Assert.Throws<InvalidOperationException>(() => camera.SetCCDTemperature = -20);
            Assert.Throws<DriverException>(() => camera.CoolerOn = true);
            camera.Connected = false;
        }

        [Fact]
        public void GainsEMGainAndHighCapacityReachOnlyTheCamerasAndModesThatHaveThem()
        {
            Camera camera = Connect(0);
            Assert.Equal(new[] { "1x", "2x", "4x" }, camera.Gains.Cast<string>());
            camera.Gain = 2;
            Assert.Equal(2, camera.Gain);
            // Gains has three entries, indices 0 to 2, so 3 is refused.
            Assert.Throws<DriverException>(() => camera.Gain = 3);

            // EM gain is sent with the switch on, in an EM mode, and must lie in EMGainRange,
            // which high gain widens.
            Assert.Equal(Tuple.Create(0, 300), camera.EMGainRange);
            // The setter stores 500 without a check, and the range is only tested when the switch
            // is turned on.
            camera.EMGainDacSetting = 500;
            Assert.Throws<DriverException>(() => camera.EMGainSwitch = true);
            camera.HighGainEnabled = true;
            Assert.Equal(Tuple.Create(0, 1000), camera.EMGainRange);
            camera.EMGainSwitch = true;
            camera.ReadoutMode = 4;
            // In conventional mode 4, 5000 is accepted and read back even though it is far above
            // 1000.
            camera.EMGainDacSetting = 5000;
            Assert.Equal(5000, camera.EMGainDacSetting);
            // With two amplifiers high capacity is only stored.
            camera.HighGainCapacity = 2;
            Assert.Equal(2, camera.HighGainCapacity);
            camera.Connected = false;

            camera = Connect(2);
            // Camera 2 has only conventional modes, so even reading EMGainRange throws.
            Assert.Throws<DriverException>(() => camera.EMGainRange);
            camera.HighGainCapacity = 1;
            // Camera 2 accepts high capacity 1 but refuses 2.
            Assert.Throws<DriverException>(() => camera.HighGainCapacity = 2);
            camera.Connected = false;

            // Without pre-amp gain control the gain is dropped.
            camera = Connect(1);
            camera.Gain = 2;
            // Setting the gain does not throw, but it reads back as 0.
            Assert.Equal(0, camera.Gain);
            camera.Connected = false;
        }

        [Fact]
        public void VerticalShiftSpeedsAndClockVoltages()
        {
            Camera camera = Connect(0);
            Assert.Equal(new[] { "[0.3 us]", "[0.5 us]", "0.9 us", "1.7 us", "3.3 us" }, camera.VerticalShiftSpeeds.Cast<string>());
            camera.VerticalShiftSpeed = 9;
            // A value above the range is clamped to the last index, 4, while a negative value
            // throws.
            Assert.Equal(4, camera.VerticalShiftSpeed);
            Assert.Throws<DriverException>(() => camera.VerticalShiftSpeed = -1);
            Assert.Equal(new[] { "Normal", "+1", "+2", "+3", "+4" }, camera.VerticalClockVoltages.Cast<string>());
            camera.VerticalClockVoltage = 3;
            Assert.Equal(3, camera.VerticalClockVoltage);
            Assert.Throws<DriverException>(() => camera.VerticalClockVoltage = 5);
            camera.Connected = false;

            camera = Connect(2);
            Assert.Empty(camera.VerticalClockVoltages);
            camera.VerticalClockVoltage = 3;
            // Camera 2 lists no clock voltages, so the setting is ignored and reads back as 0.
            Assert.Equal(0, camera.VerticalClockVoltage);
            camera.Connected = false;
        }

        [Fact]
        public void TriggerAndShutterModesFollowTheCamerasCapabilities()
        {
            Camera camera = Connect(0);
            Assert.Equal(new[] { "Internal", "External", "External Exposure" }, camera.TriggerModes.Cast<string>());
            // Index 2 is External Exposure, which camera 1 below does not have.
            camera.TriggerMode = 2;
            Assert.Equal(2, camera.TriggerMode);
            Assert.Equal(new[] { "Fully Auto", "Permanently Open", "Permanently Closed" }, camera.ShutterModes.Cast<string>());
            // A permanently closed shutter darkens a light frame.
            camera.ShutterMode = 2;
            camera.NumX = 4;
            camera.NumY = 4;
            camera.StartExposure(0.25, true);
            WaitFor(() => camera.ImageReady);
            AssertImage(camera, 0);
            camera.ShutterMode = 0;
            // The setter accepts a negative closing time, and it is only refused when
            // StartExposure sends the shutter settings.
            camera.ShutterClosingTimeMs = -1;
            Assert.Throws<DriverException>(() => camera.StartExposure(0.25, true));
            camera.Connected = false;

            camera = Connect(1);
            Assert.Equal(new[] { "Internal", "External" }, camera.TriggerModes.Cast<string>());
            Assert.Throws<ArgumentOutOfRangeException>(() => camera.TriggerMode = 2);
            Assert.Equal(new[] { "No Shutter" }, camera.ShutterModes.Cast<string>());
            // Camera 1 has no shutter, and its opening and closing times read 40 ms instead of
            // camera 0's 15 and 10.
            Assert.Equal(40, camera.ShutterOpeningTimeMs);
            Assert.Equal(40, camera.ShutterClosingTimeMs);
            // Without a shutter, even a dark frame sees light.
            camera.NumX = 4;
            camera.NumY = 4;
            camera.StartExposure(0.25, false);
            WaitFor(() => camera.ImageReady);
            AssertImage(camera, 0.25);
            camera.Connected = false;
        }

        [Fact]
        public void Camera2HasSensorPortsCompensationAndBitsPerPixelModes()
        {
            Camera camera = Connect(2);
            Assert.Equal(new[] { "5MHz Conventional 16-bit ", "5MHz Conventional 18-bit ", "1MHz Conventional 16-bit ", "0.1MHz Conventional 12-bit ", "0.1MHz Conventional 16-bit " }, camera.ReadoutModes.Cast<string>());
            // Modes 1 and 3 are the 18-bit and 12-bit ones, so both bit depths can be selected.
            camera.ReadoutMode = 1;
            camera.ReadoutMode = 3;
            Assert.Equal(new[] { "All Ports", "Bottom Left", "Bottom Right", "Top Left", "Top Right" }, camera.SensorPorts.Cast<string>());
            // Ports 0 and 4 are All Ports and Top Right, the two ends of the list.
            camera.SensorPort = 0;
            camera.SensorPort = 4;
            Assert.Equal(4, camera.SensorPort);
            camera.SensorCompensationSwitch = false;
            // Without a baseline clamp the switch is only stored.
            camera.BaselineClampSwitch = false;
            Assert.False(camera.BaselineClampSwitch);
            camera.Connected = false;

            camera = Connect(0);
            camera.SensorPort = 2;
            // Camera 0 offers no port choice, so the setting is ignored and reads back as 0.
            Assert.Equal(0, camera.SensorPort);
            camera.BaselineClampSwitch = false;
            camera.SensorCompensationSwitch = false;
            Assert.False(camera.SensorCompensationSwitch);
            camera.Connected = false;
        }

        [Fact]
        public void Camera1GatesThroughItsDelayGeneratorAndKeepsItInTheProfile()
        {
            Camera camera = Connect(1);
            Assert.True(camera.CanSetGateMode);
            // The default gate mode is the entry named DDG.
            Assert.Equal("DDG", camera.GateModes[camera.GateMode]);
            camera.GateMode = 2;
            Assert.Equal(new[] { "Normal", "Ultra Fast" }, camera.InsertionDelays.Cast<string>());
            camera.InsertionDelay = 1;
            camera.Intelligate = false;
            // An MCP gain of 4096 is refused, while 1000 is accepted.
            Assert.Throws<DriverException>(() => camera.MCPGain = 4096);
            camera.MCPGain = 1000;
            camera.GateTime = Tuple.Create(100UL, 3000UL);
            Assert.Equal(Tuple.Create(100UL, 3000UL), camera.GateTime);
            camera.OutputA = Tuple.Create(10UL, 500UL);
            // The second value comes back as 2000, not the 500 that was sent, while GateTime and
            // OutputB return exactly what was set.
            Assert.Equal(Tuple.Create(10UL, 2000UL), camera.OutputA);
            camera.OutputAEnabled = true;
            camera.OutputB = Tuple.Create(20UL, 2500UL);
            Assert.Equal(Tuple.Create(20UL, 2500UL), camera.OutputB);
            camera.OutputCEnabled = true;
            Assert.True(camera.OutputCEnabled);
            // OutputC is switched back off before the write, so it is stored as off.
            camera.OutputCEnabled = false;
            camera.WriteProfile();

            // What changes after the write is replaced by the profile on the next connect.
            camera.GateMode = 0;
            camera.OutputA = Tuple.Create(99UL, 9999UL);
            camera.OutputAEnabled = false;
            camera.Connected = false;
            camera = Connect(1);
            // Gate mode, insertion delay and MCP gain come back as written, not with the 0 gate
            // mode set after the write.
            Assert.Equal(new[] { 2, 1, 1000 }, new[] { camera.GateMode, camera.InsertionDelay, camera.MCPGain });
            Assert.False(camera.Intelligate);
            Assert.True(camera.OutputAEnabled);
            // OutputA returns the adjusted 2000 stored by the write, not the 99 and 9999 set
            // afterwards.
            Assert.Equal(Tuple.Create(10UL, 2000UL), camera.OutputA);
            Assert.Equal(Tuple.Create(100UL, 3000UL), camera.GateTime);
            camera.Connected = false;

            camera = Connect(0);
            Assert.False(camera.CanSetGateMode);
            // Camera 0 has no gate, so even reading GateTime throws DriverException.
            Assert.Throws<DriverException>(() => camera.GateTime);
            camera.Connected = false;
        }

        [Fact]
        public void CameraSelectionListsTheCamerasAndCameraIndexPicksTheOneConnected()
        {
            Camera camera = new Camera();
            // CameraSelection can be read before connecting, and each entry ends with the camera's
            // serial, which matches what GetInformation shows for camera 0.
            Assert.Equal(new[] { "Andor EMCCD: CCD-10234", "Andor USB iStar: ICCD-20417", "Andor iKon-XL: CCD-30581" }, camera.CameraSelection.Cast<string>());
            camera.CameraIndex = 2;
            camera.Connected = true;
            // Index 2 opens the 1024-pixel sensor instead of camera 0's 512.
            Assert.Equal("CCD-1024", camera.SensorName);
            Assert.Equal(1024, camera.CameraXSize);
            camera.Connected = false;
        }

        [Fact]
        public void TheDriverDescribesItselfAndTheCamera()
        {
            Camera camera = Connect(0);
            Assert.Equal("Andor CCD/EMCCD (SDK2)", camera.Description);
            // DriverInfo is Description and DriverVersion joined by " Version: ".
            Assert.Equal("Andor CCD/EMCCD (SDK2) Version: 1.0", camera.DriverInfo);
            Assert.Equal("1.0", camera.DriverVersion);
            Assert.Equal(2, camera.InterfaceVersion);
            Assert.Equal("Ascom Driver for Andor CCD Cameras", camera.Name);
            Assert.Equal("EMCCD-512", camera.SensorName);
            Assert.Equal(SensorType.Monochrome, camera.SensorType);
            Assert.Equal(16, camera.PixelSizeX);
            Assert.Equal(16, camera.PixelSizeY);
            // The four "label : value" lines are joined with Environment.NewLine, so the expected
            // text follows the platform's line ending.
            Assert.Equal(string.Join(Environment.NewLine, "Camera Model : EMCCD-512", "Camera Serial : CCD-10234", "SDK Version : 2.104", "Firmware Version : 3.12"), camera.GetInformation());
            // An unimplemented property throws PropertyNotImplementedException, and its message
            // names both the property and the accessor.
            Assert.Equal("Property BayerOffsetY get is not implemented", Assert.Throws<PropertyNotImplementedException>(() => camera.BayerOffsetY).Message);
            camera.Connected = false;
        }
    }
}
