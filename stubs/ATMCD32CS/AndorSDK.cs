// Stand-in for Andor's SDK2 wrapper (ATMCD32CS.AndorSDK) and the camera heads behind it.
// It is not the SDK and drives no device: three simulated heads live in this process, and only
// the calls that the driver makes are here. Like the native library, its state is process-wide.
using System;
using System.Threading;

namespace ATMCD32CS
{
    public class AndorSDK
    {
        public const uint DRV_SUCCESS = 20002;
        const uint DRV_NO_NEW_DATA = 20024;
        const uint DRV_TEMP_OFF = 20034;
        const uint DRV_TEMP_NOT_STABILIZED = 20035;
        const uint DRV_TEMP_STABILIZED = 20036;
        const uint DRV_TEMP_NOT_REACHED = 20037;
        const uint DRV_P1INVALID = 20066;
        const uint DRV_P2INVALID = 20067;
        const uint DRV_P3INVALID = 20068;
        const uint DRV_P4INVALID = 20069;
        const uint DRV_P5INVALID = 20070;
        const uint DRV_ACQUIRING = 20072;
        const uint DRV_IDLE = 20073;
        const uint DRV_NOT_INITIALIZED = 20075;
        const uint DRV_NOT_SUPPORTED = 20991;

        const float TemperatureStep = 5;
        const float AmbientTemperature = 20;
        const float MaximumExposure = 3600;

        public struct AndorCapabilities
        {
            public uint ulSize;
            public uint ulTriggerModes;
            public uint ulCameraType;
            public uint ulSetFunctions;
            public uint ulFeatures;
        }

        // One simulated head: what it is, then what the driver has set on it.
        class Head
        {
            public int Serial;
            public string Model;
            public int Width, Height;
            public float PixelSize;
            public AndorCapabilities Caps;
            public string[] Amps;
            public bool[] Flipped;
            public float[][] HSSpeeds;
            public int[][] BitsPerPixel;
            public float[] VSSpeeds;
            public int FastestVSSpeed;
            public int VSAmplitudes;
            public string[] PreAmpGains;
            public int MinTemperature, MaxTemperature;
            public uint FirmwareVersion, FirmwareBuild;

            public bool Initialized;
            public int Amp;
            public bool EMAdvanced;
            public bool Cooler, Stabilized;
            public int SetPoint;
            public float Temperature = AmbientTemperature;
            public bool ShutterClosed;
            public int HBin = 1, VBin = 1, HStart = 1, HEnd, VStart = 1, VEnd;
            public double ExposureTime;
            public int[] Exposing, Frame;
            public DateTime ExposureEnd;
            public bool Waitable;
            public ulong GateDelay, GateWidth;
            public uint[] OutputEnabled = new uint[3];
            public ulong[] OutputDelay = new ulong[3], OutputWidth = new ulong[3];
        }

        static readonly Head[] heads =
        {
            // An EMCCD.
            new Head
            {
                Serial = 10234, Model = "EMCCD-512", Width = 512, Height = 512, HEnd = 512, VEnd = 512, PixelSize = 16,
                Caps = new AndorCapabilities { ulCameraType = 3, ulTriggerModes = 1 | 2 | 32, ulSetFunctions = 1 | 4 | 16 | 32 | 64 | 512, ulFeatures = 8 },
                Amps = new[] { "Electron Multiplying", "Conventional" }, Flipped = new[] { false, true },
                HSSpeeds = new[] { new float[] { 17, 10, 5, 1 }, new float[] { 3, 1, 0.08f } },
                VSSpeeds = new[] { 0.3f, 0.5f, 0.9f, 1.7f, 3.3f }, FastestVSSpeed = 2, VSAmplitudes = 5,
                PreAmpGains = new[] { "1x", "2x", "4x" }, MinTemperature = -80, MaxTemperature = 20,
                FirmwareVersion = 3, FirmwareBuild = 12
            },
            // An ICCD, gated by its digital delay generator.
            new Head
            {
                Serial = 20417, Model = "ICCD-1024", Width = 1024, Height = 1024, HEnd = 1024, VEnd = 1024, PixelSize = 13,
                Caps = new AndorCapabilities { ulCameraType = 18, ulTriggerModes = 1 | 2, ulSetFunctions = 1 },
                Amps = new[] { "Conventional" }, Flipped = new[] { false },
                HSSpeeds = new[] { new float[] { 5, 3, 1 } },
                VSSpeeds = new[] { 1f, 2f, 4f },
                PreAmpGains = new[] { "1x" },
                FirmwareVersion = 2, FirmwareBuild = 7
            },
            // A CCD with bits per pixel, sensor ports and sensor compensation.
            new Head
            {
                Serial = 30581, Model = "CCD-1024", Width = 1024, Height = 1024, HEnd = 1024, VEnd = 1024, PixelSize = 13.5f,
                Caps = new AndorCapabilities { ulCameraType = 28, ulTriggerModes = 1 | 32, ulSetFunctions = 1 | 4 | 128 | 512, ulFeatures = 8 | 536870912 | 1073741824 },
                Amps = new[] { "Conventional" }, Flipped = new[] { false },
                HSSpeeds = new[] { new float[] { 5, 1, 0.1f } },
                BitsPerPixel = new[] { new[] { 12, 16 }, new[] { 16 }, new[] { 16, 18 } },
                VSSpeeds = new[] { 2.25f, 4.25f, 8.25f },
                PreAmpGains = new[] { "1x", "2x", "4x" }, MinTemperature = -100, MaxTemperature = 20,
                FirmwareVersion = 4, FirmwareBuild = 3
            }
        };

        static Head Cur = heads[0];
        static readonly object sync = new object();

        // The code for a call on the current head: not initialised, not a call this head takes,
        // or a parameter out of range.
        static uint Check(bool supported, bool valid, uint invalid = DRV_P1INVALID)
        {
            if (!Cur.Initialized)
                return DRV_NOT_INITIALIZED;
            if (!supported)
                return DRV_NOT_SUPPORTED;
            return valid ? DRV_SUCCESS : invalid;
        }

        static bool Has(uint flags, uint bit)
        {
            return (flags & bit) != 0;
        }

        static bool InRange(long value, long count)
        {
            return value >= 0 && value < count;
        }

        // A text as the SDK hands it back: at most length characters.
        static string Truncate(string text, int length)
        {
            return text.Substring(0, Math.Min(length, text.Length));
        }

        // The EM gain range widens from 300 to 1000 with advanced EM gain on.
        static int EMGainHigh
        {
            get { return Cur.EMAdvanced ? 1000 : 300; }
        }

        static bool IsGated
        {
            get { return Cur.Caps.ulCameraType == 18; }
        }

        #region Cameras

        public uint GetAvailableCameras(ref int totalCameras)
        {
            totalCameras = heads.Length;
            return DRV_SUCCESS;
        }

        public uint GetCameraHandle(int cameraIndex, ref int cameraHandle)
        {
            if (!InRange(cameraIndex, heads.Length))
                return DRV_P1INVALID;
            cameraHandle = 100 + cameraIndex;
            return DRV_SUCCESS;
        }

        public uint SetCurrentCamera(int cameraHandle)
        {
            if (!InRange(cameraHandle - 100, heads.Length))
                return DRV_P1INVALID;
            Cur = heads[cameraHandle - 100];
            return DRV_SUCCESS;
        }

        public uint Initialize(string dir)
        {
            Cur.Initialized = true;
            return DRV_SUCCESS;
        }

        public uint ShutDown()
        {
            lock (sync)
            {
                Cur.Initialized = false;
                Cur.Exposing = null;
                Monitor.PulseAll(sync);
            }
            return DRV_SUCCESS;
        }

        public uint GetCapabilities(ref AndorCapabilities caps)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
            {
                uint size = caps.ulSize;
                caps = Cur.Caps;
                caps.ulSize = size;
            }
            return ret;
        }

        public uint GetHeadModel(ref string name)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                name = Cur.Model;
            return ret;
        }

        public uint GetCameraSerialNumber(ref int number)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                number = Cur.Serial;
            return ret;
        }

        public uint GetDetector(ref int xpixels, ref int ypixels)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
            {
                xpixels = Cur.Width;
                ypixels = Cur.Height;
            }
            return ret;
        }

        public uint GetPixelSize(ref float xSize, ref float ySize)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                xSize = ySize = Cur.PixelSize;
            return ret;
        }

        public uint GetSoftwareVersion(ref uint eprom, ref uint coffile, ref uint vxdrev, ref uint vxdver, ref uint dllrev, ref uint dllver)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
            {
                eprom = coffile = vxdrev = vxdver = 0;
                dllver = 2;
                dllrev = 104;
            }
            return ret;
        }

        public uint GetHardwareVersion(ref uint cpld, ref uint pcb, ref uint decode, ref uint dummy1, ref uint firmwareVersion, ref uint firmwareBuild)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
            {
                cpld = pcb = decode = dummy1 = 1;
                firmwareVersion = Cur.FirmwareVersion;
                firmwareBuild = Cur.FirmwareBuild;
            }
            return ret;
        }

        #endregion

        #region Readout

        public uint GetNumberAmp(ref int amp)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                amp = Cur.Amps.Length;
            return ret;
        }

        public uint GetAmpDesc(int index, ref string name, int length)
        {
            uint ret = Check(true, InRange(index, Cur.Amps.Length));
            if (ret == DRV_SUCCESS)
                name = Truncate(Cur.Amps[index], length);
            return ret;
        }

        public uint SetOutputAmplifier(int type)
        {
            uint ret = Check(true, InRange(type, Cur.Amps.Length));
            if (ret == DRV_SUCCESS)
                Cur.Amp = type;
            return ret;
        }

        public uint IsReadoutFlippedByAmplifier(int amplifier, ref int flipped)
        {
            uint ret = Check(true, InRange(amplifier, Cur.Amps.Length));
            if (ret == DRV_SUCCESS)
                flipped = Cur.Flipped[amplifier] ? 1 : 0;
            return ret;
        }

        // Every head has one 16-bit AD channel.
        public uint GetNumberADChannels(ref int channels)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                channels = 1;
            return ret;
        }

        public uint GetBitDepth(int channel, ref int depth)
        {
            uint ret = Check(true, channel == 0);
            if (ret == DRV_SUCCESS)
                depth = 16;
            return ret;
        }

        public uint SetADChannel(int channel)
        {
            return Check(true, channel == 0);
        }

        public uint GetNumberHSSpeeds(int channel, int type, ref int speeds)
        {
            uint ret = Check(true, channel == 0 && InRange(type, Cur.Amps.Length));
            if (ret == DRV_SUCCESS)
                speeds = Cur.HSSpeeds[type].Length;
            return ret;
        }

        public uint GetHSSpeed(int channel, int type, int index, ref float speed)
        {
            uint ret = Check(true, channel == 0 && InRange(type, Cur.Amps.Length) && InRange(index, Cur.HSSpeeds[type].Length));
            if (ret == DRV_SUCCESS)
                speed = Cur.HSSpeeds[type][index];
            return ret;
        }

        public uint SetHSSpeed(int type, int index)
        {
            return Check(true, InRange(type, Cur.Amps.Length) && InRange(index, Cur.HSSpeeds[type].Length));
        }

        public uint GetBitsPerPixel(int readoutIndex, int index, ref int value)
        {
            bool supported = Cur.BitsPerPixel != null;
            uint ret = Check(supported, supported && InRange(readoutIndex, Cur.BitsPerPixel.Length));
            if (ret == DRV_SUCCESS && !InRange(index, Cur.BitsPerPixel[readoutIndex].Length))
                ret = DRV_P2INVALID;
            if (ret == DRV_SUCCESS)
                value = Cur.BitsPerPixel[readoutIndex][index];
            return ret;
        }

        public uint SetBitsPerPixel(int value)
        {
            bool supported = Cur.BitsPerPixel != null;
            return Check(supported, supported && Array.Exists(Cur.BitsPerPixel, bits => Array.IndexOf(bits, value) >= 0));
        }

        public uint GetNumberVSSpeeds(ref int speeds)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                speeds = Cur.VSSpeeds.Length;
            return ret;
        }

        public uint GetVSSpeed(int index, ref float speed)
        {
            uint ret = Check(true, InRange(index, Cur.VSSpeeds.Length));
            if (ret == DRV_SUCCESS)
                speed = Cur.VSSpeeds[index];
            return ret;
        }

        public uint SetVSSpeed(int index)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 1), InRange(index, Cur.VSSpeeds.Length));
        }

        public uint GetFastestRecommendedVSSpeed(ref int index, ref float speed)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
            {
                index = Cur.FastestVSSpeed;
                speed = Cur.VSSpeeds[index];
            }
            return ret;
        }

        public uint GetNumberVSAmplitudes(ref int number)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                number = Cur.VSAmplitudes;
            return ret;
        }

        public uint SetVSAmplitude(int index)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 64), InRange(index, Cur.VSAmplitudes));
        }

        public uint GetNumberPreAmpGains(ref int noGains)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                noGains = Cur.PreAmpGains.Length;
            return ret;
        }

        public uint GetPreAmpGainText(int index, ref string name, int length)
        {
            uint ret = Check(true, InRange(index, Cur.PreAmpGains.Length));
            if (ret == DRV_SUCCESS)
                name = Truncate(Cur.PreAmpGains[index], length);
            return ret;
        }

        public uint SetPreAmpGain(int index)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 512), InRange(index, Cur.PreAmpGains.Length));
        }

        public uint GetEMGainRange(ref int low, ref int high)
        {
            uint ret = Check(Has(Cur.Caps.ulSetFunctions, 16), true);
            if (ret == DRV_SUCCESS)
            {
                low = 0;
                high = EMGainHigh;
            }
            return ret;
        }

        public uint SetEMCCDGain(int gain)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 16), gain >= 0 && gain <= EMGainHigh);
        }

        public uint SetEMAdvanced(int state)
        {
            uint ret = Check(Has(Cur.Caps.ulSetFunctions, 16), state == 0 || state == 1);
            if (ret == DRV_SUCCESS)
                Cur.EMAdvanced = state == 1;
            return ret;
        }

        public uint SetHighCapacity(int state)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 128), state == 0 || state == 1);
        }

        public uint SetBaselineClamp(int state)
        {
            return Check(Has(Cur.Caps.ulSetFunctions, 32), state == 0 || state == 1);
        }

        public uint EnableSensorCompensation(int mode)
        {
            return Check(Has(Cur.Caps.ulFeatures, 1073741824), mode == 0 || mode == 1);
        }

        public uint SetSensorPortMode(int mode)
        {
            return Check(Has(Cur.Caps.ulFeatures, 536870912), mode == 0 || mode == 1);
        }

        public uint SelectSensorPort(int port)
        {
            return Check(Has(Cur.Caps.ulFeatures, 536870912), InRange(port, 4));
        }

        public uint SetTriggerMode(int mode)
        {
            return Check(true, mode == 0 || (mode == 1 && Has(Cur.Caps.ulTriggerModes, 2)) || (mode == 7 && Has(Cur.Caps.ulTriggerModes, 32)));
        }

        #endregion

        #region Shutter and temperature

        public uint SetShutter(int type, int mode, int closingTime, int openingTime)
        {
            uint ret = Check(Has(Cur.Caps.ulFeatures, 8), InRange(mode, 3), DRV_P2INVALID);
            if (ret == DRV_SUCCESS && closingTime < 0)
                ret = DRV_P3INVALID;
            if (ret == DRV_SUCCESS && openingTime < 0)
                ret = DRV_P4INVALID;
            if (ret == DRV_SUCCESS)
                Cur.ShutterClosed = mode == 2;
            return ret;
        }

        public uint GetShutterMinTimes(ref int minClosingTime, ref int minOpeningTime)
        {
            uint ret = Check(Has(Cur.Caps.ulFeatures, 8), true);
            if (ret == DRV_SUCCESS)
            {
                minClosingTime = 10;
                minOpeningTime = 15;
            }
            return ret;
        }

        public uint CoolerON()
        {
            uint ret = Check(Has(Cur.Caps.ulSetFunctions, 4), true);
            if (ret == DRV_SUCCESS)
            {
                Cur.Cooler = true;
                Cur.Stabilized = false;
            }
            return ret;
        }

        public uint CoolerOFF()
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                Cur.Cooler = false;
            return ret;
        }

        public uint SetTemperature(int temperature)
        {
            uint ret = Check(Has(Cur.Caps.ulSetFunctions, 4), temperature >= Cur.MinTemperature && temperature <= Cur.MaxTemperature);
            if (ret == DRV_SUCCESS)
            {
                Cur.SetPoint = temperature;
                Cur.Stabilized = false;
            }
            return ret;
        }

        // Each reading moves the sensor one step toward the set point, or toward ambient with the
        // cooler off.
        public uint GetTemperatureF(ref float temperature)
        {
            uint ret = Check(true, true);
            if (ret != DRV_SUCCESS)
                return ret;
            Head h = Cur;
            float target = h.Cooler ? h.SetPoint : AmbientTemperature;
            if (Math.Abs(target - h.Temperature) <= TemperatureStep)
                h.Temperature = target;
            else
                h.Temperature += Math.Sign(target - h.Temperature) * TemperatureStep;
            temperature = h.Temperature;
            if (!h.Cooler)
                return DRV_TEMP_OFF;
            if (h.Temperature != target)
                return DRV_TEMP_NOT_REACHED;
            ret = h.Stabilized ? DRV_TEMP_STABILIZED : DRV_TEMP_NOT_STABILIZED;
            h.Stabilized = true;
            return ret;
        }

        #endregion

        #region Acquisition

        public uint GetMaximumExposure(ref float maxExp)
        {
            uint ret = Check(true, true);
            if (ret == DRV_SUCCESS)
                maxExp = MaximumExposure;
            return ret;
        }

        public uint SetExposureTime(float time)
        {
            uint ret = Check(true, time >= 0 && time <= MaximumExposure);
            if (ret == DRV_SUCCESS)
                Cur.ExposureTime = time;
            return ret;
        }

        // The region is in 1-based detector pixels, inclusive, and holds a whole number of bins.
        public uint SetImage(int hbin, int vbin, int hstart, int hend, int vstart, int vend)
        {
            uint ret = Check(true, hbin >= 1, DRV_P1INVALID);
            if (ret == DRV_SUCCESS && vbin < 1)
                ret = DRV_P2INVALID;
            if (ret == DRV_SUCCESS && (hstart < 1 || hend > Cur.Width || hend < hstart || (hend - hstart + 1) % hbin != 0))
                ret = DRV_P3INVALID;
            if (ret == DRV_SUCCESS && (vstart < 1 || vend > Cur.Height || vend < vstart || (vend - vstart + 1) % vbin != 0))
                ret = DRV_P5INVALID;
            if (ret == DRV_SUCCESS)
            {
                Cur.HBin = hbin;
                Cur.VBin = vbin;
                Cur.HStart = hstart;
                Cur.HEnd = hend;
                Cur.VStart = vstart;
                Cur.VEnd = vend;
            }
            return ret;
        }

        public uint StartAcquisition()
        {
            lock (sync)
            {
                uint ret = Check(true, !Acquiring(Cur), DRV_ACQUIRING);
                if (ret == DRV_SUCCESS)
                {
                    Cur.Frame = null;
                    Cur.Exposing = Expose(Cur);
                    Cur.ExposureEnd = DateTime.Now.AddSeconds(Cur.ExposureTime);
                    Cur.Waitable = true;
                }
                return ret;
            }
        }

        // Blocks until the exposure has run its time, or has been aborted and left no frame.
        public uint WaitForAcquisition()
        {
            lock (sync)
            {
                Head h = Cur;
                uint ret = Check(true, h.Waitable, DRV_NO_NEW_DATA);
                if (ret != DRV_SUCCESS)
                    return ret;
                while (h.Initialized && Acquiring(h))
                    Monitor.Wait(sync, Math.Max(1, (int)Math.Ceiling((h.ExposureEnd - DateTime.Now).TotalMilliseconds)));
                h.Waitable = false;
                return h.Frame != null ? DRV_SUCCESS : DRV_NO_NEW_DATA;
            }
        }

        public uint AbortAcquisition()
        {
            lock (sync)
            {
                uint ret = Check(true, Acquiring(Cur), DRV_IDLE);
                if (ret == DRV_SUCCESS)
                {
                    Cur.Exposing = null;
                    Monitor.PulseAll(sync);
                }
                return ret;
            }
        }

        public uint GetMostRecentImage(int[] arr, uint size)
        {
            lock (sync)
            {
                Acquiring(Cur);
                uint ret = Check(true, Cur.Frame != null, DRV_NO_NEW_DATA);
                if (ret == DRV_SUCCESS && (size != Cur.Frame.Length || arr.Length < size))
                    ret = DRV_P2INVALID;
                if (ret == DRV_SUCCESS)
                    Array.Copy(Cur.Frame, arr, size);
                return ret;
            }
        }

        // Hands a frame whose time has run over to Frame; true while one is still exposing.
        static bool Acquiring(Head h)
        {
            if (h.Exposing != null && DateTime.Now >= h.ExposureEnd)
            {
                h.Frame = h.Exposing;
                h.Exposing = null;
            }
            return h.Exposing != null;
        }

        // Each detector pixel (x, y) reads 100, plus round(seconds × (x + 2y)) with the shutter
        // open; a bin is the sum of its pixels. A flipped amplifier mirrors each row.
        static int[] Expose(Head h)
        {
            int width = (h.HEnd - h.HStart + 1) / h.HBin;
            int rows = (h.VEnd - h.VStart + 1) / h.VBin;
            int[] frame = new int[width * rows];
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int sum = 0;
                    for (int x = h.HStart + i * h.HBin; x < h.HStart + (i + 1) * h.HBin; x++)
                        for (int y = h.VStart + j * h.VBin; y < h.VStart + (j + 1) * h.VBin; y++)
                            sum += 100 + (h.ShutterClosed ? 0 : (int)Math.Round(h.ExposureTime * (x + 2 * y)));
                    frame[j * width + (h.Flipped[h.Amp] ? width - 1 - i : i)] = sum;
                }
            }
            return frame;
        }

        #endregion

        #region Gating

        public uint SetGateMode(int gatemode)
        {
            return Check(IsGated, InRange(gatemode, 6));
        }

        public uint SetDDGInsertionDelay(int state)
        {
            return Check(IsGated, state == 0 || state == 1);
        }

        public uint SetDDGIntelligate(int state)
        {
            return Check(IsGated, state == 0 || state == 1);
        }

        public uint SetDDGGain(int gain)
        {
            return Check(IsGated, gain >= 0 && gain <= 4095);
        }

        public uint GetDDGGateTime(ref ulong delay, ref ulong width)
        {
            uint ret = Check(IsGated, true);
            if (ret == DRV_SUCCESS)
            {
                delay = Cur.GateDelay;
                width = Cur.GateWidth;
            }
            return ret;
        }

        public uint SetDDGGateTime(ulong delay, ulong width)
        {
            uint ret = Check(IsGated, true);
            if (ret == DRV_SUCCESS)
            {
                Cur.GateDelay = delay;
                Cur.GateWidth = width;
            }
            return ret;
        }

        public uint GetDDGExternalOutputEnabled(uint index, ref uint state)
        {
            uint ret = Check(IsGated, index < 3);
            if (ret == DRV_SUCCESS)
                state = Cur.OutputEnabled[index];
            return ret;
        }

        public uint SetDDGExternalOutputEnabled(uint index, uint state)
        {
            uint ret = Check(IsGated, index < 3);
            if (ret == DRV_SUCCESS && state > 1)
                ret = DRV_P2INVALID;
            if (ret == DRV_SUCCESS)
                Cur.OutputEnabled[index] = state;
            return ret;
        }

        public uint GetDDGExternalOutputTime(uint index, ref ulong delay, ref ulong width)
        {
            uint ret = Check(IsGated, index < 3);
            if (ret == DRV_SUCCESS)
            {
                delay = Cur.OutputDelay[index];
                width = Cur.OutputWidth[index];
            }
            return ret;
        }

        public uint SetDDGExternalOutputTime(uint index, ulong delay, ulong width)
        {
            uint ret = Check(IsGated, index < 3);
            if (ret == DRV_SUCCESS)
            {
                Cur.OutputDelay[index] = delay;
                Cur.OutputWidth[index] = width;
            }
            return ret;
        }

        #endregion
    }
}
