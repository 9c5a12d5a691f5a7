using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

using ASCOM;
using ASCOM.Astrometry;
using ASCOM.Astrometry.AstroUtils;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;

using ATMCD32CS;

namespace ASCOM.SDK2
{
    //
    // Your driver's DeviceID is ASCOM.SDK2.Camera
    //
    // The Guid attribute sets the CLSID for ASCOM.Camera.SDK2
    // The ClassInterface/None attribute prevents an empty interface called
    // _Camera from being created and used as the [default] interface
    //
    [Guid("d380d503-915c-4788-a374-2d7e0679b66a")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Camera : ICameraV2
    {
        /// <summary>
        /// Key under which the driver registers with the ASCOM Profile, and the key under which
        /// ReadProfile and WriteProfile store every setting.
        /// </summary>
        internal static string driverID="ASCOM.SDK2.Camera";
        /// <summary>
        /// Returned by Description, used as the prefix of DriverInfo and passed to Profile.Register
        /// as the name shown for this driver.
        /// </summary>
        private static string driverDescription="Andor CCD/EMCCD (SDK2)";

        /// <summary>
        /// One SDK wrapper per driver instance. Every hardware call goes through it, including the
        /// calls made from the exposure worker thread.
        /// </summary>
        AndorSDK sdk2=new AndorSDK();
        /// <summary>
        /// Capability structure fetched when Connected is set true. The Can* properties test bits
        /// in it, so their answers only reflect the hardware after a connect has filled it.
        /// </summary>
        ATMCD32CS.AndorSDK.AndorCapabilities caps;
        /// <summary>
        /// Set to DateTime.UtcNow by StartExposure; LastExposureStartTime formats it and
        /// PercentCompleted measures elapsed time from it. It holds MinValue until the first
        /// exposure.
        /// </summary>
        DateTime exposureStart=System.DateTime.MinValue;

        /// <summary>
        /// True only after Initialize returned DRV_SUCCESS. The disconnect path clears it before
        /// any SDK call there can fail.
        /// </summary>
        private bool connectedState;
        private Util utilities;
        private AstroUtils astroUtilities;
        /// <summary>
        /// Private variable to hold the trace logger object (creates a diagnostic log file with information that you specify)
        /// </summary>
        public static TraceLogger tl;
        /// <summary>
        /// Seed for both ref arguments of GetPixelSize. That call's return code is not checked, so
        /// these seeds are what PixelSizeX and PixelSizeY report whenever the call does not write
        /// its arguments.
        /// </summary>
        private const double pixelSize = 6.45;
        /// <summary>
        /// Created on each successful connect by InitialiseROI. BinX/Y, StartX/Y, NumX/Y and the
        /// download size all read it, so those members need a connected camera; before that the
        /// field is null.
        /// </summary>
        private ROIManager roiManager;
        /// <summary>
        /// Duration in seconds requested by the last StartExposure. It is reported by
        /// LastExposureDuration and is the divisor in PercentCompleted.
        /// </summary>
        private double cameraLastExposureDuration = 0.0;
        /// <summary>
        /// Set by AbortExposure and cleared by StartExposure just before StartAcquisition. The
        /// worker reads it after WaitForAcquisition returns to decide between going idle and
        /// downloading or reporting an error.
        /// </summary>
        private bool acquisitionAborted = false;

        /// <summary>
        /// Written by StartExposure on the caller's thread and by ExposeThread on the worker
        /// thread. CameraState reports whichever value was written last.
        /// </summary>
        CameraStates cameraState = CameraStates.cameraIdle;
        /// <summary>
        /// Indexed by the camera type.
        /// </summary>
        List<string> CameraList = new List<string> { "Andor PDA", "Andor iXon", "Andor ICCD", "Andor EMCCD", "Andor CCD", "Andor iStar", "Andor Video", "Andor iDus", "Andor Newton", "Andor Surcam", "Andor USB ICCD", "Andor Luca", "Reserved", "Andor iKon", "Andor InGaAs", "Andor iVac", "Unprogrammed Camera", "Andor Clara", "Andor USB iStar", "Andor Simcam", "Andor Neo", "Andor iXon Ultra", "Andor sCMOS", "Andor iVac CCD", "Andor Aspen", "Andor Ascent", "Andor Alta", "Andor AltaF", "Andor iKon-XL", "Andor Onyx", "Andor iStar-sCMOS", "Andor iKon-L" };

        #region Constructor and Setup

        /// <summary>
        /// Backing values for the EM gain settings. Their setters push to the camera through the
        /// Update* methods, which act only when the current readout mode or hardware allows it, so
        /// a stored value can differ from what the camera uses.
        /// </summary>
        bool _EMGainSwitch = false;
        bool _HighGainEnabled = false;
        int _EMGainDacSetting = 0;
        /// <summary>
        /// High-capacity setting passed to SetHighCapacity whenever CanSetHighGainCapacity is true.
        /// </summary>
        int highGainCapacity = 0;
        bool _BaselineClampSwitch = false;
        bool _SensorCompensationSwitch = false;

        /// <summary>
        /// Last state written through the CoolerOn setter. It is not read back from the camera, and
        /// it changes only after the SDK call succeeds.
        /// </summary>
        bool coolerStatus = false;

        /// <summary>
        /// Last pre-amp gain index accepted by the camera. It stays unchanged when CanSetPreAmpGain
        /// is false, because the setter then does nothing.
        /// </summary>
        short mGain;

        /// <summary>
        /// Starts at 5, matching the "5" default ReadProfile uses for the gate mode. That is the
        /// position of "DDG" in the GateModes list.
        /// </summary>
        short currentGateMode = 5;

        /// <summary>
        /// Index into VerticalClockVoltages, updated only after SetVSAmplitude succeeds.
        /// </summary>
        short currentVCV = 0;

        /// <summary>
        /// Profile value names. Each one is read in ReadProfile and written in WriteProfile under
        /// driverID, so renaming one leaves the value stored under the old name unread.
        /// </summary>
        string readoutModeProfileName = "ReadoutMode";
        string verticalShiftSpeedProfileName = "VSSpeed";
        string shutterModeProfileName = "Shutter";
        string triggerModeProfileName = "TriggerMode";
        string shutterOpeningProfileName = "ShutterOpeningTimeMs";
        string shutterClosingProfileName = "ShutterClosingTimeMs";
        string verticalClockVoltageProfileName = "VerticalClockVoltage";
        string gainProfileName = "PreAmpGain";
        string emGainDacProfileName = "EmGainDac";
        string emGainEnabledProfileName = "EmGainEnabled";
        string highGainCapacityName = "HighCapacity";
        string sensorPortProfileName = "SensorPort";
        string baselineClampEnabledProfileName = "BaselineClampEnabled";
        string sensorCompensationEnabledProfileName = "SensorCompensationEnabled";
        string gateModeProfileName = "GateMode";
        string mcpGainDacProfileName = "MCPGain";
        string insertionDelayProfileName = "InsertionDelay";
        string intelligateEnabledProfileName = "Intelligate";
        string outputAEnabledProfileName = "OutputAEnabled";
        string outputBEnabledProfileName = "OutputBEnabled";
        string outputCEnabledProfileName = "OutputCEnabled";
        string gateDelayProfileName = "GateDelay";
        string gateWidthProfileName = "GateWidth";
        string outputADelayProfileName = "OutputADelay";
        string outputAWidthProfileName = "OutputAWidth";
        string outputBDelayProfileName = "OutputBDelay";
        string outputBWidthProfileName = "OutputBWidth";
        string outputCDelayProfileName = "OutputCDelay";
        string outputCWidthProfileName = "OutputCWidth";

        /// <summary>
        /// Position in the InsertionDelays list, not the SDK code.
        /// </summary>
        short currentInsertionDelay = 0;

        bool _Intelligate = false;

        int _MCPGain = 0;

        /// <summary>
        /// Last requested set point. It is kept as a double but sent to the SDK as an int.
        /// </summary>
        double temperatureSetPoint = 0;

        /// <summary>
        /// Flat buffer of ROI NumberPixels values, replaced on every download by
        /// GetImageFromCamera. Rows of NumX follow one another, as GetOffsetInAndorArray expects.
        /// </summary>
        public int[] lastImage;
        /// <summary>
        /// Cleared by StartExposure and set by the worker only after a successful download.
        /// ImageArray, ImageArrayVariant, LastExposureDuration and LastExposureStartTime throw
        /// while it is false.
        /// </summary>
        bool mImageReady = false;
        /// <summary>
        /// Set by the ReadoutMode setter from IsReadoutFlippedByAmplifier. When true,
        /// GetOffsetInAndorArray mirrors each row horizontally.
        /// </summary>
        bool IsFlippedByAmplifier = false;

        /// <summary>
        /// Position in the SensorPorts list, not the SDK port code.
        /// </summary>
        short currentSensorPort = 0;
        /// <summary>
        /// Thread running ExposeThread for the current exposure; the thread sets it back to null
        /// when it finishes.
        /// </summary>
        Thread worker;

        /// <summary>
        /// Position in readoutModeSettings. EMGainAvailableInCurrentMode reads that list at this
        /// index.
        /// </summary>
        short currentReadoutMode = 0;

        /// <summary>
        /// SDK camera index used by Initialize, so a change only takes effect on the next connect.
        /// CameraSelection changes it temporarily and restores it.
        /// </summary>
        int cameraIndex = 0;

        /// <summary>
        /// One tuple per readout mode, parallel to the ReadoutModes list: amplifier, AD channel, HS
        /// speed index, bit depth, and whether EM gain applies. Each read of ReadoutModes rebuilds
        /// it.
        /// </summary>
        List<Tuple<int, int, int, int, bool>> readoutModeSettings = new List<Tuple<int, int, int, int, bool>>();

        short currentVSSpeed = 0;

        /// <summary>
        /// Position in the TriggerModes list; the SDK code is looked up in triggerModeSettings.
        /// </summary>
        short currentTriggerMode = 0;
        /// <summary>
        /// SDK trigger codes parallel to the labels from TriggerModes, rebuilt on every read of
        /// that property.
        /// </summary>
        List<int> triggerModeSettings = new List<int>();

        /// <summary>
        /// SDK shutter modes parallel to ShutterModes, with -1 for a camera without a shutter.
        /// Connecting fills it, because SetShutterForAcquisition indexes it by ShutterMode.
        /// </summary>
        List<int> shutterModeSettings = new List<int>();

        /// <summary>
        /// SDK port codes parallel to SensorPorts; code 4 stands for the "All Ports" entry.
        /// </summary>
        List<int> sensorPortSettings = new List<int>();

        /// <summary>
        /// SDK gate mode codes parallel to GateModes; each code equals its position.
        /// </summary>
        List<int> gateModeSettings = new List<int>();

        /// <summary>
        /// SDK insertion delay codes parallel to InsertionDelays.
        /// </summary>
        List<int> insertionDelaySettings = new List<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera"/> class.
        /// Must be public for COM registration.
        /// </summary>

        public Camera()
        {
            // tl is static, so each new Camera replaces the logger used by every instance. Logs go
            // to an ASCOMLOG folder under the user's Personal folder.
            tl = new TraceLogger(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ASCOMLOG", "SDK2");
            // With Enabled false, the many LogMessage calls in this class write nothing until
            // logging is switched on.
            tl.Enabled = false;
            tl.LogMessage("Camera", "Starting initialisation");

            connectedState = false; // Initialise connected to false
            utilities = new Util(); //Initialise util object
            astroUtilities = new AstroUtils(); // Initialise astro-utilities object

            tl.LogMessage("Camera", "Completed initialisation");
        }

        #endregion

        //
        // PUBLIC COM INTERFACE ICameraV2 IMPLEMENTATION
        //

        #region Common properties and methods.

        /// <summary>
        /// Launches a configuration dialog box for the driver.  The call will not return until the user clicks OK
        /// or cancel manually.
        /// </summary>
        public void SetupDialog()
        {
            // The dialog receives this camera so it can read and change its properties while open;
            // the using block disposes it on every exit path.
            using(SetupDialogForm F = new SetupDialogForm())
            {
                F.SetCamera(this);
                // Only OK writes the current property values to the Profile; Cancel leaves the
                // stored settings as they were.
                if(F.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    WriteProfile(); // Persist device configuration values to the ASCOM Profile store
                // Detaches the camera before the form is disposed.
                F.UnsetCamera();
            }
        }

        /// <summary>
        /// Always returns a new empty list, because this driver defines no custom actions.
        /// </summary>
        public ArrayList SupportedActions
        {
            get
            {
                tl.LogMessage("SupportedActions Get", "Returning empty arraylist");
                return new ArrayList();
            }
        }

        /// <summary>
        /// Every action name is rejected with ActionNotImplementedException, consistent with the
        /// empty SupportedActions list.
        /// </summary>
        public string Action(string actionName, string actionParameters)
        {
            // Throw a not implemented exception
            throw new ActionNotImplementedException("Action " + actionName + " is not implemented by this driver");
        }

        public void CommandBlind(string command, bool raw)
        {
            CheckConnected("CommandBlind");
            this.CommandString(command, raw);
            throw new ASCOM.MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            CheckConnected("CommandBool");
            CommandString(command, raw);
            throw new ASCOM.MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            // When not connected, callers get NotConnectedException; otherwise
            // MethodNotImplementedException.
            CheckConnected("CommandString");
            throw new ASCOM.MethodNotImplementedException("CommandString");
        }

        /// <summary>
        /// Releases the logger and utility objects but does not disconnect or shut down the SDK.
        /// Because tl is static and set to null here, no Camera instance can log again until a new
        /// Camera is constructed, so this must be the last call.
        /// </summary>
        public void Dispose()
        {
            // Clean up the trace logger and util objects
            tl.Enabled = false;
            tl.Dispose();
            tl = null;
            utilities.Dispose();
            utilities = null;
            astroUtilities.Dispose();
            astroUtilities = null;
        }

        /// <summary>
        /// Getting reports connectedState. Setting to true initialises the SDK, fetches caps,
        /// replays the Profile and builds the ROI; setting to false switches off the cooler, closes
        /// the shutter and shuts down the SDK.
        /// </summary>
        public bool Connected
        {
            get
            {
                tl.LogMessage("Connected Get", IsConnected.ToString());
                return IsConnected;
            }
            set
            {
                tl.LogMessage("Connected Set", value.ToString());
                // Setting the current state again does nothing, so a second connect does not
                // reinitialise the camera or replay the Profile.
                if (value == IsConnected)
                    return;

                if (value)
                {
                    tl.LogMessage("Connected Set", "Connecting to camera ");

                    // Selects the camera at cameraIndex and initialises the SDK; only the result
                    // of the final SDK Initialize is checked.
                    uint res = this.Initialize();

                    // A failed Initialize leaves the driver disconnected. The capability query
                    // below still runs, and it throws if that query fails too.
                    connectedState = res == AndorSDK.DRV_SUCCESS;
                    // GetCapabilities expects the structure size in ulSize before it fills the
                    // rest.
                    caps.ulSize = 48;
                    // caps must be filled before ReadProfile, because the Can* checks inside the
                    // replayed setters read it.
                    this.ProcessRetCode(this.sdk2.GetCapabilities(ref caps), "Cannot get capabilities");

                    if (connectedState)
                    {
                        // Pushes every stored setting to the camera. ReadoutMode comes first
                        // inside it, so the EM gain setters can read the current mode's settings.
                        ReadProfile();
                        // Read only for its side effect of filling shutterModeSettings. Without
                        // it, the first StartExposure would index an empty list and throw
                        // ArgumentOutOfRangeException.
                        var dummy = ShutterModes;
                        // Built last, so every connect starts from a full-detector, unbinned
                        // region.
                        InitialiseROI();
                    }
                }
                else if (!value)
                {
                    connectedState = false;
                    tl.LogMessage("Connected Set", "Disconnecting from camera ");
                    // On disconnect, the cooler is switched off and the shutter is set to mode 2,
                    // the same mode dark frames use, before the SDK is shut down. connectedState
                    // is already false, and the SDK is shut down even if these fail.
                    try
                    {
                        // Goes through the property, so coolerStatus stays in step, and a failing
                        // CoolerOFF still reaches ShutDown through the finally.
                        CoolerOn = false;
                        sdk2.SetShutter(1, 2, 27, 27);
                    }
                    finally
                    {
                        sdk2.ShutDown();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier region with one covering the detector size from GetDetector,
        /// passing 0, 0 and 1, 1 with it. Subframe and binning set before a reconnect are therefore
        /// not kept.
        /// </summary>
        private void InitialiseROI()
        {
            roiManager = new ROIManager(sdk2, 0, 0, CameraXSize, CameraYSize, 1, 1);
        }

        public string Description
        {
            get
            {
                tl.LogMessage("Description Get", driverDescription);
                return driverDescription;
            }
        }

        public string DriverInfo
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverInfo = driverDescription + " Version: " + String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverInfo Get", driverInfo);
                return driverInfo;
            }
        }

        /// <summary>
        /// Same two version parts as DriverInfo without the description, for example "1.2".
        /// </summary>
        public string DriverVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverVersion = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverVersion Get", driverVersion);
                return driverVersion;
            }
        }

        /// <summary>
        /// Always 2, matching the ICameraV2 interface the class implements.
        /// </summary>
        public short InterfaceVersion
        {
            // set by the driver wizard
            get
            {
                tl.LogMessage("InterfaceVersion Get", "2");
                return Convert.ToInt16("2");
            }
        }

        public string Name
        {
            get
            {
                string name = "Ascom Driver for Andor CCD Cameras";
                tl.LogMessage("Name Get", name);
                return name;
            }
        }
        #endregion

        #region ICamera Implementation

        /// <summary>
        /// The flag is set before the SDK abort, so the worker, which wakes from
        /// WaitForAcquisition, already sees it and goes idle without downloading. The return code
        /// of AbortAcquisition is ignored.
        /// </summary>
        public void AbortExposure()
        {
            acquisitionAborted = true;
            sdk2.AbortAcquisition();
        }

        public short BayerOffsetX
        {
            get
            {
                tl.LogMessage("BayerOffsetX Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("BayerOffsetX", false);
            }
        }

        public short BayerOffsetY
        {
            get
            {
                tl.LogMessage("BayerOffsetY Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("BayerOffsetY", false);
            }
        }

        /// <summary>
        /// Valid values run from 1 to MaxBinX (8): 0 and 9 are both rejected with
        /// InvalidValueException, and 4 is passed on to the ROI manager.
        /// </summary>
        public short BinX
        {
            get
            {
                short binX = roiManager.BinX;
                tl.LogMessage("BinX Get", binX.ToString());
                return binX;
            }
            set
            {
                tl.LogMessage("BinX Set", value.ToString());
                if (value <= 0) throw new InvalidValueException("BinX", value.ToString(), "Value below 0 set");
                if (value > MaxBinX) throw new InvalidValueException("BinX", value.ToString(), "Greater than Max value of " + MaxBinX.ToString());

                roiManager.BinX = value;
            }
        }

        /// <summary>
        /// Same range rule as BinX, checked against MaxBinY.
        /// </summary>
        public short BinY
        {
            get
            {
                short binY = roiManager.BinY;
                tl.LogMessage("BinY Get", binY.ToString());
                return binY;
            }
            set
            {
                tl.LogMessage("BinY Set", value.ToString());
                if (value <= 0) throw new InvalidValueException("BinY", value.ToString(), "Value below 0 set");
                if (value > MaxBinY) throw new InvalidValueException("BinY", value.ToString(), "Greater than Max value of " + MaxBinY.ToString());

                roiManager.BinY = value;
            }
        }

        /// <summary>
        /// The SDK return code is ignored, so the value is whatever GetTemperatureF wrote, or 0 if
        /// it wrote nothing.
        /// </summary>
        public double CCDTemperature
        {
            get
            {
                tl.LogMessage("CCDTemperature Get Get", "Not implemented");
                float temp = 0;
                sdk2.GetTemperatureF(ref temp);
                return temp;
            }
        }

        /// <summary>
        /// Central check for SDK results: any code other than DRV_SUCCESS becomes a DriverException
        /// whose message ends with "returned error code" and the number. ExposeThread relies on
        /// that exception type to catch failures on the worker thread.
        /// </summary>
        private void ProcessRetCode(uint ret,string message)
        {
            if(ret!=AndorSDK.DRV_SUCCESS)
            {
                throw new DriverException(message+" returned error code "+ret);
            }
        }

        public CameraStates CameraState
        {
            get
            {
                tl.LogMessage("CameraState Get", cameraState.ToString());
                return cameraState;
            }
        }

        /// <summary>
        /// Asks the SDK for the detector size on every read and returns the width; a failed query
        /// throws DriverException.
        /// </summary>
        public int CameraXSize
        {
            get
            {
                int w = 0, h = 0;
                ProcessRetCode(this.sdk2.GetDetector(ref w, ref h), "Cannot get sensor dimensions");
                tl.LogMessage("CameraXSize Get", w.ToString());
                return w;
            }
        }

        /// <summary>
        /// Same query as CameraXSize, returning the height.
        /// </summary>
        public int CameraYSize
        {
            get
            {
                int w = 0, h = 0;
                ProcessRetCode(this.sdk2.GetDetector(ref w, ref h), "Cannot get sensor dimensions");
                return h;
            }
        }

        /// <summary>
        /// Fixed true; AbortExposure and StopExposure both call AbortAcquisition.
        /// </summary>
        public bool CanAbortExposure
        {
            get
            {
                bool canAbortExposure = true;
                tl.LogMessage("CanAbortExposure Get", canAbortExposure.ToString());
                return canAbortExposure;
            }
        }

        /// <summary>
        /// Fixed true; BinX and BinY are validated and stored independently.
        /// </summary>
        public bool CanAsymmetricBin
        {
            get
            {
                bool canAsymmetricBin = true;
                tl.LogMessage("CanAsymmetricBin Get", canAsymmetricBin.ToString());
                return canAsymmetricBin;
            }
        }

        public bool CanFastReadout
        {
            get
            {
                bool canFastReadout = false;
                tl.LogMessage("CanFastReadout Get", canFastReadout.ToString());
                return canFastReadout;
            }
        }

        public bool CanGetCoolerPower
        {
            get
            {
                bool canGetCoolerPower = true;
                tl.LogMessage("CanGetCoolerPower Get", canGetCoolerPower.ToString());
                return canGetCoolerPower;
            }
        }

        public bool CanPulseGuide
        {
            get
            {
                bool canPulseGuide = false;
                tl.LogMessage("CanPulseGuide Get", canPulseGuide.ToString());
                return canPulseGuide;
            }
        }

        public bool CanSetCCDTemperature
        {
            get
            {
                // Tests the bit with value 4 in ulSetFunctions. SetCCDTemperature throws
                // InvalidOperationException when this is false.
                bool canSetCCDTemperature = (caps.ulSetFunctions & 4) != 0;
                tl.LogMessage("CanSetCCDTemperature Get", canSetCCDTemperature.ToString());
                return canSetCCDTemperature;
            }
        }

        /// <summary>
        /// Tests the bit with value 16 in ulSetFunctions.
        /// </summary>
        public bool CanEnableEMGain
        {
            get
            {
                return (caps.ulSetFunctions & 16)!=0;
            }
        }

        /// <summary>
        /// Camera type 14 is always reported as unable; any other type depends on the bit with
        /// value 1 in ulSetFunctions. ReadProfile and the VerticalShiftSpeed setter both skip the
        /// SDK when this is false.
        /// </summary>
        public bool CanSetVSSpeed
        {
            get
            {
                if (caps.ulCameraType == 14)
                    return false;
                return (caps.ulSetFunctions & 1) != 0;
            }
        }

        /// <summary>
        /// Tests the bit with value 64 in ulSetFunctions; when it is false, the
        /// VerticalClockVoltage setter does nothing.
        /// </summary>
        public bool CanSetVSAmplitude
        {
            get
            {
                return (caps.ulSetFunctions & 64) != 0;
            }
        }

        /// <summary>
        /// The setter applies at once through UpdateEMGain; switching off sends gain 1, not the
        /// stored DAC value.
        /// </summary>
        public bool EMGainSwitch
        {
            get
            {
                return _EMGainSwitch;
            }
            set
            {
                _EMGainSwitch = value;
                UpdateEMGain();
            }
        }

        /// <summary>
        /// Sent through SetEMAdvanced as 1 or 0, and only when the current readout mode allows EM
        /// gain. ReadProfile always resets it to false on connect.
        /// </summary>
        public bool HighGainEnabled
        {
            get
            {
                return _HighGainEnabled;
            }
            set
            {
                _HighGainEnabled = value;
                UpdateEMAdvanced();
            }
        }

        /// <summary>
        /// Stored always, but reaches the camera only while EMGainSwitch is on and the current mode
        /// allows EM gain.
        /// </summary>
        public int EMGainDacSetting
        {
            get
            {
                return _EMGainDacSetting;
            }
            set
            {
                _EMGainDacSetting = value;
                UpdateEMGain();
            }
        }

        /// <summary>
        /// Queries the amplifier count on every read: with more than one amplifier the answer is
        /// false whatever caps says; otherwise it tests the bit with value 128 in ulSetFunctions.
        /// </summary>
        public bool CanSetHighGainCapacity
        {
            get
            {
                int result = 0;
                ProcessRetCode(sdk2.GetNumberAmp(ref result), "Cannot get number amp");
                if (result > 1)
                    return false;
                return (caps.ulSetFunctions & 128) != 0;
            }
        }

        /// <summary>
        /// The setter stores the value, then sends it to SetHighCapacity only when
        /// CanSetHighGainCapacity is true.
        /// </summary>
        public int HighGainCapacity
        {
            get
            {
                return highGainCapacity;
            }
            set
            {
                highGainCapacity = value;
                UpdateHighGainCapacity();
            }
        }

        /// <summary>
        /// Tests the bit with value 32 in ulSetFunctions.
        /// </summary>
        public bool CanEnableBaselineClamp
        {
            get
            {
                return (caps.ulSetFunctions & 32) != 0;
            }
        }

        /// <summary>
        /// Tests the bit with value 1073741824 (2^30) in ulFeatures.
        /// </summary>
        public bool CanEnableSensorCompensation
        {
            get
            {
                return (caps.ulFeatures & 1073741824) != 0;
            }
        }

        /// <summary>
        /// Tests the bit with value 536870912 (2^29) in ulFeatures.
        /// </summary>
        public bool CanSetSensorPort
        {
            get
            {
                return (caps.ulFeatures & 536870912) != 0;
            }
        }

        /// <summary>
        /// True only for camera type 28. It decides both how ReadoutModes enumerates modes and
        /// whether the ReadoutMode setter calls SetBitsPerPixel.
        /// </summary>
        public bool CanSetBitsPerPixel
        {
            get
            {
                return (caps.ulCameraType == 28);
            }
        }

        /// <summary>
        /// The value is stored even when unsupported, so WriteProfile saves it, but the SDK is
        /// called only when CanEnableBaselineClamp is true.
        /// </summary>
        public bool BaselineClampSwitch
        {
            get
            {
                return _BaselineClampSwitch;
            }
            set
            {
                _BaselineClampSwitch = value;
                if (CanEnableBaselineClamp)
                    ProcessRetCode(sdk2.SetBaselineClamp(_BaselineClampSwitch ? 1 : 0), "Cannot enable Baseline Clamp");
            }
        }

        /// <summary>
        /// Same pattern as BaselineClampSwitch, gated by CanEnableSensorCompensation.
        /// </summary>
        public bool SensorCompensationSwitch
        {
            get
            {
                return _SensorCompensationSwitch;
            }
            set
            {
                _SensorCompensationSwitch = value;
                if (CanEnableSensorCompensation)
                    ProcessRetCode(sdk2.EnableSensorCompensation(_SensorCompensationSwitch ? 1 : 0), "Cannot enable Sensor Compensation");
            }
        }

        /// <summary>
        /// Returns a tuple of <c>Item1=Low Threshold</c>, <c>Item2=High Threshold</c>.
        /// Presently this function only supports using the first low/high threshold pair.
        /// </summary>
        /// <returns></returns>
        /// <value>Tuple of threshold range</value>
        public Tuple<int,int> EMGainRange
        {
            // The initial 0 and 1 are overwritten by the SDK; if it fails, DriverException is
            // thrown instead.
            get
            {
                int low = 0, high = 1;
                ProcessRetCode(sdk2.GetEMGainRange(ref low, ref high), "GetEMGainRange failed.");
                return Tuple.Create(low, high);
            }
        }

        /// <summary>
        /// Example: with the switch on and DAC 200 it sends 200, and with the switch off it sends
        /// 1. EMGainAvailableInCurrentMode indexes readoutModeSettings, so a readout mode must
        /// already be set, as ReadProfile ensures.
        /// </summary>
        void UpdateEMGain()
        {
            if(EMGainAvailableInCurrentMode)
                ProcessRetCode(sdk2.SetEMCCDGain(EMGainSwitch ? EMGainDacSetting : 1), "Cannot set EM Gain");
        }

        /// <summary>
        /// Same gating as UpdateEMGain, sending 1 or 0 to SetEMAdvanced.
        /// </summary>
        void UpdateEMAdvanced()
        {
            if (EMGainAvailableInCurrentMode)
                ProcessRetCode(sdk2.SetEMAdvanced(HighGainEnabled ? 1 : 0), "Cannot set EM Advanced");
        }

        /// <summary>
        /// Reads CanSetHighGainCapacity, so every update also queries the amplifier count.
        /// </summary>
        void UpdateHighGainCapacity()
        {
            if (CanSetHighGainCapacity)
                ProcessRetCode(sdk2.SetHighCapacity(HighGainCapacity), "Cannot set HighCapacity");
        }

        /// <summary>
        /// Fixed true; StopExposure behaves like AbortExposure.
        /// </summary>
        public bool CanStopExposure
        {
            get
            {
                bool canStopExposure = true;
                tl.LogMessage("CanStopExposure Get", canStopExposure.ToString());
                return canStopExposure;
            }
        }

        /// <summary>
        /// The getter returns the cached state. The setter switches the cooler on or off and
        /// records the state only if the SDK accepts the call.
        /// </summary>
        public bool CoolerOn
        {
            get
            {
                tl.LogMessage("CoolerOn Get Get", coolerStatus.ToString());
                return coolerStatus;
            }
            set
            {
                tl.LogMessage("CoolerOn Set", value.ToString());
                if (value)
                    ProcessRetCode(sdk2.CoolerON(),"Cannot set CoolerON");
                else
                    ProcessRetCode(sdk2.CoolerOFF(),"Cannot set CoolerOFF");
                coolerStatus = value;
            }
        }

        /// <summary>
        /// Derived from the return code of GetTemperatureF, not from a measured power. Codes 20034
        /// and 20036 give 0, 20035 gives 50, 20037 gives 100, and any other code gives 0.
        /// </summary>
        public double CoolerPower
        {
            get
            {
                float temperature=0;
                switch (sdk2.GetTemperatureF(ref temperature))
                {
                    case 20034: return 0;
                    case 20035: return 50;
                    case 20036: return 0;
                    case 20037: return 100;
                }
                return 0;
            }
        }

        public double ElectronsPerADU
        {
            get
            {
                tl.LogMessage("ElectronsPerADU Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("ElectronsPerADU", false);
            }
        }

        /// <summary>
        /// Queried from the SDK on each read and widened from float.
        /// </summary>
        public double ExposureMax
        {
            get
            {
                float maxExposure=0;
                ProcessRetCode(this.sdk2.GetMaximumExposure(ref maxExposure),"Cannot get maximum exposure");
                return maxExposure;
            }
        }

        /// <summary>
        /// Fixed 0.00001 s; StartExposure itself only rejects negative durations.
        /// </summary>
        public double ExposureMin
        {
            get
            {
                double exposureMin = 0.00001;
                tl.LogMessage("ExposureMin Get", exposureMin.ToString());
                return exposureMin;
            }
        }

        /// <summary>
        /// Fixed 0.00001 s, independent of what the SDK reports.
        /// </summary>
        public double ExposureResolution
        {
            get
            {
                double exposureResolution = 0.00001;
                tl.LogMessage("ExposureResolution Get", exposureResolution.ToString());
                return exposureResolution;
            }
        }

        public bool FastReadout
        {
            get
            {
                tl.LogMessage("FastReadout Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("FastReadout", false);
            }
            set
            {
                tl.LogMessage("FastReadout Set", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("FastReadout", false);
            }
        }

        public double FullWellCapacity
        {
            get
            {
                tl.LogMessage("FullWellCapacity Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("FullWellCapacity", false);
            }
        }

        /// <summary>
        /// Tests the bit with value 512 in ulSetFunctions; the Gain setter ignores values while
        /// this is false.
        /// </summary>
        public bool CanSetPreAmpGain
        {
            get
            {
                return (caps.ulSetFunctions & 512) != 0;
            }
        }

        /// <summary>
        /// The value is a pre-amp gain index into the Gains list. When the camera cannot set
        /// pre-amp gain, the assignment is silently dropped and mGain keeps its old value.
        /// </summary>
        public short Gain
        {
            get
            {
                tl.LogMessage("Gain Get", mGain.ToString());
                return mGain;
            }
            set
            {
                if (CanSetPreAmpGain)
                {
                    tl.LogMessage("Gain Set", value.ToString());
                    ProcessRetCode(sdk2.SetPreAmpGain(value), "Cannot set preampgain");
                    mGain = value;
                }
            }
        }

        public short GainMax
        {
            get
            {
                tl.LogMessage("GainMax Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("GainMax", false);
            }
        }

        public short GainMin
        {
            get
            {
                tl.LogMessage("GainMin Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("GainMin", false);
            }
        }

        /// <summary>
        /// One label per pre-amp gain index, so position i in the list matches Gain value i. Each
        /// label is read with a buffer length of 10.
        /// </summary>
        public ArrayList Gains
        {
            get
            {
                int ngain = 0;
                ProcessRetCode(this.sdk2.GetNumberPreAmpGains(ref ngain), "Unable to get number preampgains");

                ArrayList gainstr = new ArrayList();
                for (int i = 0; i < ngain; i++)
                {
                    string s = "";
                    ProcessRetCode(sdk2.GetPreAmpGainText(i, ref s, 10), "Cannot get preampgain text");
                    gainstr.Add(s);
                }
                return gainstr;
            }
        }

        /// <summary>
        /// Tests only the bit with value 8 in ulFeatures, while ShutterModes also accepts the bit
        /// with value 16, so shutter modes can be offered while this reports false.
        /// </summary>
        public bool HasShutter
        {
            get
            {
                bool hasShutter = (caps.ulFeatures & 8) == 8;
                tl.LogMessage("HasShutter Get", hasShutter.ToString());
                return hasShutter;
            }
        }

        public double HeatSinkTemperature
        {
            get
            {
                tl.LogMessage("HeatSinkTemperature Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("HeatSinkTemperature", false);
            }
        }

        /// <summary>
        /// Allocates a new buffer sized to the current ROI's pixel count and returns the raw SDK
        /// code, so ExposeThread can pass it to ProcessRetCode.
        /// </summary>
        public uint GetImageFromCamera()
        {
            lastImage = new int[(int)roiManager.NumberPixels];
            return sdk2.GetMostRecentImage(lastImage, roiManager.NumberPixels);
        }

        /// <summary>
        /// Builds a fresh NumX by NumY array on each read from lastImage, so later ROI changes
        /// alter how the stored buffer is read.
        /// </summary>
        public object ImageArray
        {
            get
            {
                if (!ImageReady)
                {
                    tl.LogMessage("ImageArray Get", "Throwing InvalidOperationException because of a call to ImageArray before the first image has been taken!");
                    throw new System.InvalidOperationException("Call to ImageArray before the first image has been taken!");
                }
                tl.LogMessage("ImageArray Get", "Start");

                int[,] ret = new int[NumX, NumY];

                //camera returns 1 dimensional array antialiased
                for (int x = 0; x < ret.GetLength(0); x++)
                {
                    for (int y = 0; y < ret.GetLength(1); y++)
                    {
                        // Reads the pixel at column x, row y of the flat buffer, mirrored when the
                        // amplifier flips the readout.
                        ret[x, y] = lastImage[GetOffsetInAndorArray(x, y)];
                    }
                }

                tl.LogMessage("ImageArray Get", "End");
                return ret;
            }
        }

        /// <summary>
        /// Row-major offset. Example: with NumX = 4, pixel (1, 2) is at 2*4+1 = 9; when flipped, x
        /// becomes 3-1 = 2, giving 10.
        /// </summary>
        private int GetOffsetInAndorArray(int x, int y)
        {
            return (y * NumX) + (IsFlippedByAmplifier ? ((NumX - 1) - x) : x);
        }

        /// <summary>
        /// Same mapping as ImageArray, but each int is boxed into an object element.
        /// </summary>
        public object ImageArrayVariant
        {
            get
            {
                if (!ImageReady)
                {
                    tl.LogMessage("ImageArrayVariant Get", "Throwing InvalidOperationException because of a call to ImageArrayVariant before the first image has been taken!");
                    throw new System.InvalidOperationException("Call to ImageArrayVariant before the first image has been taken!");
                }

                tl.LogMessage("ImageArrayVariant Get", "Start");

                object[,] ret = new object[NumX, NumY];

                //camera returns 1 dimensional array antialiased
                for (int x = 0; x < ret.GetLength(0); x++)
                {
                    for (int y = 0; y < ret.GetLength(1); y++)
                    {
                        ret[x, y] = lastImage[GetOffsetInAndorArray(x, y)];
                    }
                }

                tl.LogMessage("ImageArrayVariant Get", "End");
                return ret;
            }
        }

        /// <summary>
        /// Reflects mImageReady, which only the worker sets to true after a successful download.
        /// </summary>
        public bool ImageReady
        {
            get
            {
                return mImageReady;
            }
        }

        public bool IsPulseGuiding
        {
            get
            {
                tl.LogMessage("IsPulseGuiding Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("IsPulseGuiding", false);
            }
        }

        /// <summary>
        /// Returns the requested duration, not a measured one, and only once an image is ready.
        /// </summary>
        public double LastExposureDuration
        {
            get
            {
                if (!ImageReady)
                {
                    tl.LogMessage("LastExposureDuration Get", "Throwing InvalidOperationException because of a call to LastExposureDuration before the first image has been taken!");
                    throw new System.InvalidOperationException("Call to LastExposureDuration before the first image has been taken!");
                }
                tl.LogMessage("LastExposureDuration Get", cameraLastExposureDuration.ToString());
                return cameraLastExposureDuration;
            }
        }

        /// <summary>
        /// Throws until an image is ready, so an aborted or failed exposure leaves it unavailable.
        /// </summary>
        public string LastExposureStartTime
        {
            get
            {
                if (!ImageReady)
                {
                    tl.LogMessage("LastExposureStartTime Get", "Throwing InvalidOperationException because of a call to LastExposureStartTime before the first image has been taken!");
                    throw new System.InvalidOperationException("Call to LastExposureStartTime before the first image has been taken!");
                }
                // UTC, to the second.
                string exposureStartString = exposureStart.ToString("yyyy-MM-ddTHH:mm:ss");
                tl.LogMessage("LastExposureStartTime Get", exposureStartString);
                return exposureStartString;
            }
        }

        /// <summary>
        /// Fixed at 65535 whatever the readout mode's bit depth.
        /// </summary>
        public int MaxADU
        {
            get
            {
                tl.LogMessage("MaxADU Get", "65535");
                return 65535;
            }
        }

        /// <summary>
        /// Fixed at 8; the BinX setter rejects anything above it.
        /// </summary>
        public short MaxBinX
        {
            get
            {
                tl.LogMessage("MaxBinX Get", "8");
                return 8;
            }
        }

        /// <summary>
        /// Fixed at 8; the BinY setter rejects anything above it.
        /// </summary>
        public short MaxBinY
        {
            get
            {
                tl.LogMessage("MaxBinY Get", "8");
                return 8;
            }
        }

        /// <summary>
        /// Delegates to the ROI manager in both directions; the new width is used at the next
        /// StartExposure, when SetROI runs.
        /// </summary>
        public int NumX
        {
            get
            {
                return roiManager.NumX;
            }
            set
            {
                tl.LogMessage("NumX Set", value.ToString());
                roiManager.NumX = value;
            }
        }

        /// <summary>
        /// Same delegation as NumX, for the height.
        /// </summary>
        public int NumY
        {
            get
            {
                return roiManager.NumY;
            }
            set
            {
                tl.LogMessage("NumY Set", value.ToString());
                roiManager.NumY = value;
            }
        }

        /// <summary>
        /// Elapsed seconds since exposureStart divided by the requested duration, times 100,
        /// clamped to 0..100 and truncated. Example: 10 s requested and 2.5 s elapsed gives 25.
        /// Past the end, during download, it stays at 100. A zero duration divides a positive time
        /// by zero, giving infinity, which clamps to 100.
        /// </summary>
        public short PercentCompleted
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                double totalExposed = now.Subtract(exposureStart).TotalMilliseconds / 1000;
                double percent = (totalExposed / cameraLastExposureDuration) * 100.0;
                if (percent < 0.0)
                    percent = 0.0;
                if (percent > 100.0)
                    percent = 100.0;
                tl.LogMessage("PercentCompleted Get", percent.ToString());
                return (short)percent;
            }
        }

        /// <summary>
        /// Starts from pixelSize and lets GetPixelSize overwrite it; the return code is ignored.
        /// </summary>
        public double PixelSizeX
        {
            get
            {
                float xSize = (float)pixelSize;
                float ySize = (float)pixelSize;
                sdk2.GetPixelSize(ref xSize, ref ySize);
                tl.LogMessage("PixelSizeX Get", xSize.ToString());
                return xSize;
            }
        }

        /// <summary>
        /// Same query as PixelSizeX, reporting the y value.
        /// </summary>
        public double PixelSizeY
        {
            get
            {
                float xSize = (float)pixelSize;
                float ySize = (float)pixelSize;
                sdk2.GetPixelSize(ref xSize, ref ySize);
                tl.LogMessage("PixelSizeY Get", ySize.ToString());
                return ySize;
            }
        }

        /// <summary>
        /// Always throws, matching CanPulseGuide returning false.
        /// </summary>
        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            tl.LogMessage("PulseGuide", "Not implemented");
            throw new ASCOM.MethodNotImplementedException("PulseGuide");
        }

        /// <summary>
        /// The getter returns the stored index. The setter rebuilds the mode list, then applies
        /// amplifier, AD channel and HS speed in that order; bits per pixel is applied only on
        /// cameras that allow it.
        /// </summary>
        public short ReadoutMode
        {
            get
            {
                tl.LogMessage("ReadoutMode Get", currentReadoutMode.ToString());
                return currentReadoutMode;
            }
            set
            {
                tl.LogMessage("ReadoutMode Set", "Not implemented");
                // Rebuilds readoutModeSettings, so value is a position in the list ReadoutModes
                // returns now. An index out of range throws ArgumentOutOfRangeException before any
                // SDK call.
                var dummy = ReadoutModes; // Ensure the settings are loaded
                var settings = readoutModeSettings[value]; // Load selected settings
                // Set camera parameters (ADC mode)
                ProcessRetCode(sdk2.SetOutputAmplifier(settings.Item1), "Cannot set Readoutmode");
                ProcessRetCode(sdk2.SetADChannel(settings.Item2), "Cannot set Readoutmode");
                // The HS speed index belongs to the amplifier just selected, so the amplifier is
                // passed again.
                ProcessRetCode(sdk2.SetHSSpeed(settings.Item1, settings.Item3), "Cannot set Readoutmode");
                // Set bits per pixel for Neo cameras
                if (CanSetBitsPerPixel)
                    ProcessRetCode(sdk2.SetBitsPerPixel(settings.Item4), "Cannot set Readoutmode");
                // Find if image is flipped for this mode
                int flippedByAmplifier = 0;
                // Flip state is queried for the chosen amplifier. ImageArray depends on it to map
                // pixels the right way round.
                ProcessRetCode(sdk2.IsReadoutFlippedByAmplifier(settings.Item1, ref flippedByAmplifier), "Cannot get isflipped");
                IsFlippedByAmplifier = flippedByAmplifier == 1;
                // Save new mode
                currentReadoutMode = value;
            }
        }
        
        /// <summary>
        /// Only Initialize reads it, so a new index takes effect on the next connect.
        /// </summary>
        public int CameraIndex
        {
            get
            {
                return cameraIndex;
            }
            set
            {
                cameraIndex = value;
            }
        }

        /// <summary>
        /// Reads the EM flag of the current mode's tuple. It needs readoutModeSettings already
        /// built, which the ReadoutMode setter guarantees, and it throws
        /// ArgumentOutOfRangeException otherwise.
        /// </summary>
        public bool EMGainAvailableInCurrentMode
        {
            get
            {
                return readoutModeSettings[ReadoutMode].Item5;
            }
        }

        /// <summary>
        /// Number of cameras the SDK reports; CameraSelection loops up to it.
        /// </summary>
        public int AvailableCameras
        {
            get
            {
                int plugged_in_cams = 0;
                ProcessRetCode(sdk2.GetAvailableCameras(ref plugged_in_cams), "Cannot get number of Andor cameras");
                return plugged_in_cams;
            }
        }

        /// <summary>
        /// Example: camera type 21 with serial 1234 gives "Andor iXon Ultra: X-01234".
        /// </summary>
        private string GetCameraString()
        {
            // The CameraList index is the camera type.
            uint cameraType = this.CameraType;

            return CameraList[(int)cameraType]+": "+GetSerialNumberString();
        }

        /// <summary>
        /// The prefix depends only on the camera type: types 15, 17 and 23 give "DR-", 18 "ICCD-",
        /// 11 "DL-", 24 to 27 "APG-", 21 "X-", and any other type "CCD-".
        /// </summary>
        private string GetSerialNumberString()
        {
            string modelCode;
            // Model is stored in serial number!
            switch (this.CameraType)
            {
                case 15:
                case 17:
                case 23:
                    modelCode = "DR-";
                    break;
                case 18:
                    modelCode = "ICCD-";
                    break;
                case 11:
                    modelCode = "DL-";
                    break;
                case 24:
                case 25:
                case 26:
                case 27:
                    modelCode = "APG-";
                    break;
                case 21:
                    modelCode = "X-";
                    break;
                default:
                    modelCode = "CCD-";
                    break;
            }
            // Assume that serial number is 5 digits
            return modelCode + this.SerialNumber.ToString("D5");
        }

        /// <summary>
        /// Looks up the SDK handle for cameraIndex, makes it current and initialises it. Only the
        /// Initialize result is returned; the handle lookup and selection results are ignored.
        /// </summary>
        private uint Initialize()
        {
            int handle = 0;
            sdk2.GetCameraHandle(cameraIndex, ref handle);
            sdk2.SetCurrentCamera(handle);
            return sdk2.Initialize("");
        }

        /// <summary>
        /// Serial of the SDK's current camera; a failed query throws DriverException.
        /// </summary>
        private int SerialNumber
        {
            get
            {
                int serialNumber = 0;
                ProcessRetCode(sdk2.GetCameraSerialNumber(ref serialNumber), "Cannot get serial number");
                return serialNumber;
            }
        }

        /// <summary>
        /// Uses a fresh local structure instead of the cached caps, so it reports the camera
        /// currently selected in the SDK, as CameraSelection needs after switching cameras.
        /// </summary>
        private uint CameraType
        {
            get
            {
                AndorSDK.AndorCapabilities caps = new AndorSDK.AndorCapabilities();
                caps.ulSize = 48;
                sdk2.GetCapabilities(ref caps);
                return caps.ulCameraType;
            }
        }

        /// <summary>
        /// Selects and initialises each camera in turn to read its type and serial. Afterwards
        /// cameraIndex is restored, but the SDK's current camera remains the last one listed.
        /// </summary>
        public ArrayList CameraSelection
        {
            get
            {
                int currentIndex = cameraIndex;

                ArrayList ret = new ArrayList();
                // AvailableCameras is queried again on each pass of the loop.
                for (int i = 0; i < this.AvailableCameras; i++)
                {
                    cameraIndex = i;
                    Initialize();
                    ret.Add(GetCameraString());
                }

                cameraIndex = currentIndex;
                return ret;
            }
        }

        /// <summary>
        /// Enumerates amplifier, then AD channel, then HS speed, adding one label and one tuple per
        /// combination. Example: 2 amplifiers, 1 channel and 3 speeds give 6 modes. Labels look
        /// like "10MHz &lt;amplifier&gt; 16-bit ", with a trailing space.
        /// </summary>
        public ArrayList ReadoutModes
        {
            get
            {
                ArrayList ret = new ArrayList();

                // Replaced on every read, so tuples always line up with the labels returned in
                // this call.
                readoutModeSettings = new List<Tuple<int,int,int,int,bool>>();

                int numAmp = 0;
                ProcessRetCode(sdk2.GetNumberAmp(ref numAmp), "Cannot get number amp");
                for (int amp = 0; amp < numAmp; amp++)
                {
                    string desc = "";
                    ProcessRetCode(sdk2.GetAmpDesc(amp, ref desc, 30), "Cannot get amp description");

                    int noADChannel = 0;
                    // The channel count is queried again for each amplifier.
                    ProcessRetCode(sdk2.GetNumberADChannels(ref noADChannel), "Cannot Get Number of AD Channels");
                    for (int adChan = 0; adChan < noADChannel; adChan++)
                    {
                        int bits = 0;
                        ProcessRetCode(sdk2.GetBitDepth(adChan, ref bits), "Cannot Get Bit Depth");
                        int numSpeeds = 0;
                        ProcessRetCode(sdk2.GetNumberHSSpeeds(adChan, amp, ref numSpeeds), "Cannot Get Number of HSSpeeds");

                        for (int speed = 0; speed < numSpeeds; speed++)
                        {
                            float hsspeed = 0;
                            ProcessRetCode(sdk2.GetHSSpeed(adChan, amp, speed, ref hsspeed), "Cannot get HSSpeed");
                            if (CanSetBitsPerPixel)
                            {
                                // Tries up to three bits-per-pixel options and keeps only those
                                // the SDK accepts. Each accepted option overwrites bits and adds
                                // its own mode, always with the EM flag false.
                                for (int bitsPPixel = 0; bitsPPixel < 3; bitsPPixel++)
                                    if (sdk2.GetBitsPerPixel(numSpeeds - speed - 1, bitsPPixel, ref bits) == AndorSDK.DRV_SUCCESS)
                                    {
                                        readoutModeSettings.Add(Tuple.Create(amp, adChan, speed, bits, false));
                                        string descr = hsspeed.ToString() + "MHz " + desc + " " + bits.ToString() + "-bit ";
                                        ret.Add(descr);
                                    }
                            }
                            else
                            {
                                // EM gain is marked available only when the amplifier description
                                // is exactly "Electron Multiplying".
                                readoutModeSettings.Add(Tuple.Create(amp, adChan, speed, bits, (desc == "Electron Multiplying")));
                                string descr = hsspeed.ToString() + "MHz " + desc + " " + bits.ToString() + "-bit ";
                                ret.Add(descr);
                            }
                        }
                    }
                }

                tl.LogMessage("ReadoutModes Get", ret.Count + " modes");

                return ret;
            }
        }

        /// <summary>
        /// The setter does nothing when CanSetVSSpeed is false. Otherwise a too-large index is
        /// clamped to the last speed: with 5 speeds, 7 becomes 4.
        /// </summary>
        public short VerticalShiftSpeed
        {
            get
            {
                return currentVSSpeed;
            }
            set
            {
                if (CanSetVSSpeed)
                {
                    int speeds = 0;
                    ProcessRetCode(sdk2.GetNumberVSSpeeds(ref speeds), "Cannot get number VSSpeeds");
                    if (value >= speeds)
                        value = (short)(speeds - 1);
                    ProcessRetCode(sdk2.SetVSSpeed(value), "Cannot set VSSpeed");
                    currentVSSpeed = value;
                }
            }
        }

        /// <summary>
        /// Labels are speeds followed by " us". Indices below the fastest recommended one are
        /// wrapped in brackets; with a recommended index of 2, entries 0 and 1 are bracketed.
        /// </summary>
        public ArrayList VerticalShiftSpeeds
        {
            get
            {
                int speeds = 0;
                ProcessRetCode(sdk2.GetNumberVSSpeeds(ref speeds), "Cannot get number VSSpeeds");

                int fastestRecommended = GetFastestRecommendedShiftSpeed();

                ArrayList ret = new ArrayList();
                for (int i = 0; i < speeds; i++)
                {
                    float speed = 0;
                    ProcessRetCode(sdk2.GetVSSpeed(i, ref speed), "Cannot get VSSpeed " + i);
                    string speedStr = speed.ToString() + " us";
                    if (fastestRecommended > i)
                        speedStr = "[" + speedStr + "]";
                    ret.Add(speedStr);
                }
                return ret;
            }
        }

        /// <summary>
        /// Sent to SetVSAmplitude and stored only when CanSetVSAmplitude is true; otherwise the
        /// assignment is dropped.
        /// </summary>
        public short VerticalClockVoltage
        {
            get
            {
                return currentVCV;
            }
            set
            {
                if (CanSetVSAmplitude)
                {
                    ProcessRetCode(sdk2.SetVSAmplitude(value), "Cannot set clock voltage");
                    currentVCV = value;
                }
            }
        }

        /// <summary>
        /// Index 0 is labelled "Normal" and later indices "+1", "+2" and so on, matching the values
        /// the VerticalClockVoltage setter sends.
        /// </summary>
        public ArrayList VerticalClockVoltages
        {
            get
            {
                int amps = 0;
                ProcessRetCode(sdk2.GetNumberVSAmplitudes(ref amps), "Cannot get number clock voltages");

                ArrayList ret = new ArrayList();
                for (int i = 0; i < amps; i++)
                {
                    string sr = "+" + i;
                    if (i == 0)
                        sr = "Normal";
                    ret.Add(sr);
                }
                return ret;
            }
        }

        /// <summary>
        /// Rebuilds the list, then maps the position to an SDK code. Example: with only Internal
        /// and External Exposure available, position 1 sends code 7.
        /// </summary>
        public short TriggerMode
        {
            get
            {
                return currentTriggerMode;
            }
            set
            {
                var dummy=TriggerModes;
                ProcessRetCode(sdk2.SetTriggerMode(triggerModeSettings[value]), "Cannot set trigger mode");
                currentTriggerMode = value;
            }
        }

        /// <summary>
        /// Internal (code 0) is always offered. The bits with values 2 and 32 in ulTriggerModes add
        /// External (1) and External Exposure (7), in that order.
        /// </summary>
        public ArrayList TriggerModes
        {
            get
            {
                ArrayList ret = new ArrayList();
                triggerModeSettings = new List<int>();
                ret.Add("Internal");
                triggerModeSettings.Add(0);
                if ((caps.ulTriggerModes & 2)!=0)
                {
                    ret.Add("External");
                    triggerModeSettings.Add(1);
                }
                if ((caps.ulTriggerModes & 32) != 0)
                {
                    ret.Add("External Exposure");
                    triggerModeSettings.Add(7);
                }
                return ret;
            }
        }

        /// <summary>
        /// A plain index into shutterModeSettings. Setting it makes no SDK call; it is applied at
        /// the next StartExposure.
        /// </summary>
        public short ShutterMode
        {
            get; set;
        }

        /// <summary>
        /// Three modes, with codes 0, 1 and 2, when either the bit with value 8 or the bit with
        /// value 16 is set in ulFeatures; otherwise a single "No Shutter" entry with code -1.
        /// </summary>
        public ArrayList ShutterModes
        {
            get
            {
                ArrayList ret = new ArrayList();
                shutterModeSettings = new List<int>();
                if (((caps.ulFeatures & 8) != 0) || ((caps.ulFeatures & 16) != 0))
                {
                    ret.Add("Fully Auto");
                    shutterModeSettings.Add(0);
                    ret.Add("Permanently Open");
                    shutterModeSettings.Add(1);
                    ret.Add("Permanently Closed");
                    shutterModeSettings.Add(2);
                }
                else
                {
                    ret.Add("No Shutter");
                    shutterModeSettings.Add(-1);
                }
                return ret;
            }
        }

        /// <summary>
        /// Ignored unless CanSetSensorPort. Position 0, code 4, selects port mode 1; any other
        /// position selects mode 0 and then that port code. Example: position 3 selects code 2.
        /// </summary>
        public short SensorPort
        {
            get
            {
                return currentSensorPort;
            }
            set
            {
                if (CanSetSensorPort)
                {
                    var dummy = SensorPorts;
                    if (sensorPortSettings[value] >= 4)
                    {
                        ProcessRetCode(sdk2.SetSensorPortMode(1), "Cannot set sensor port");
                    }
                    else
                    {
                        ProcessRetCode(sdk2.SetSensorPortMode(0), "Cannot set sensor port");
                        ProcessRetCode(sdk2.SelectSensorPort(sensorPortSettings[value]), "Cannot set sensor port");
                    }
                    currentSensorPort = value;
                }
            }
        }

        /// <summary>
        /// Fixed list whose codes are not in position order: "All Ports" maps to 4 and the four
        /// corners to 0 to 3.
        /// </summary>
        public ArrayList SensorPorts
        {
            get
            {
                ArrayList ret = new ArrayList();
                sensorPortSettings = new List<int>();
                ret.Add("All Ports");
                sensorPortSettings.Add(4);
                ret.Add("Bottom Left");
                sensorPortSettings.Add(0);
                ret.Add("Bottom Right");
                sensorPortSettings.Add(1);
                ret.Add("Top Left");
                sensorPortSettings.Add(2);
                ret.Add("Top Right");
                sensorPortSettings.Add(3);
                return ret;
            }
        }

        /// <summary>
        /// Rebuilds the list and sends the code at that position. The setter does not check
        /// CanSetGateMode; ReadProfile only calls it on cameras where that is true.
        /// </summary>
        public short GateMode
        {
            get
            {
                return currentGateMode;
            }
            set
            {
                var dummy = GateModes;
                ProcessRetCode(sdk2.SetGateMode(gateModeSettings[value]), "Cannot set gate mode");
                currentGateMode = value;
            }
        }

        public ArrayList GateModes
        {
            get
            {
                ArrayList ret = new ArrayList();
                gateModeSettings = new List<int>();
                ret.Add("Fire AND Gate");
                gateModeSettings.Add(0);
                ret.Add("Fire Only");
                gateModeSettings.Add(1);
                ret.Add("Gate Only");
                gateModeSettings.Add(2);
                ret.Add("CW ON");
                gateModeSettings.Add(3);
                ret.Add("CW OFF");
                gateModeSettings.Add(4);
                ret.Add("DDG");
                gateModeSettings.Add(5);
                return ret;
            }
        }

        /// <summary>
        /// True only for camera type 18; it gates every gate, MCP and output setting in ReadProfile
        /// and WriteProfile.
        /// </summary>
        public bool CanSetGateMode
        {
            get
            {
                return caps.ulCameraType == 18;
            }
        }

        /// <summary>
        /// Same list-then-index pattern as GateMode, sending code 0 or 1.
        /// </summary>
        public short InsertionDelay
        {
            get
            {
                return currentInsertionDelay;
            }
            set
            {
                var dummy = InsertionDelays;
                ProcessRetCode(sdk2.SetDDGInsertionDelay(insertionDelaySettings[value]), "Cannot set insertion delay");
                currentInsertionDelay = value;
            }
        }

        public ArrayList InsertionDelays
        {
            get
            {
                ArrayList ret = new ArrayList();
                insertionDelaySettings = new List<int>();
                ret.Add("Normal");
                insertionDelaySettings.Add(0);
                ret.Add("Ultra Fast");
                insertionDelaySettings.Add(1);
                return ret;
            }
        }

        /// <summary>
        /// Stored first and then sent as 1 or 0, so a failed SDK call still leaves the new value
        /// stored.
        /// </summary>
        public bool Intelligate
        {
            get
            {
                return _Intelligate;
            }
            set
            {
                _Intelligate = value;
                ProcessRetCode(sdk2.SetDDGIntelligate(_Intelligate ? 1 : 0), "Cannot enable Intelligate");
            }
        }

        /// <summary>
        /// Stored first and then sent, so a failed SDK call still leaves the new value stored.
        /// </summary>
        public int MCPGain
        {
            get
            {
                return _MCPGain;
            }
            set
            {
                _MCPGain = value;
                ProcessRetCode(sdk2.SetDDGGain(_MCPGain), "Cannot set MCP Gain");
            }
        }

        /// <summary>
        /// Read live from the SDK, not cached, so WriteProfile saves what the camera currently
        /// holds.
        /// </summary>
        public Tuple<ulong,ulong> GateTime
        {
            get
            {
                ulong delay = 0, width = 0;
                ProcessRetCode(sdk2.GetDDGGateTime(ref delay, ref width), "Cannot get Gate Times");
                return Tuple.Create(delay, width);
            }
            set
            {
                ProcessRetCode(sdk2.SetDDGGateTime(value.Item1, value.Item2), "Cannot set Gate Times");
            }
        }
        /// <summary>
        /// Output 0. The setter raises the width to at least 2000 and passes the delay through, so
        /// (100, 500) is sent as (100, 2000).
        /// </summary>
        public Tuple<ulong,ulong> OutputA
        {
            get
            {
                ulong delay = 0, width = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputTime(0, ref delay, ref width), "Cannot get Output A Times");
                return Tuple.Create(delay, width);
            }
            set
            {
                ulong delay = value.Item1 > 0 ? value.Item1 : 0;
                ulong width = value.Item2 > 2000 ? value.Item2 : 2000;
                ProcessRetCode(sdk2.SetDDGExternalOutputTime(0, delay, width), "Cannot set Output A Times");
            }
        }
        /// <summary>
        /// Same rules as OutputA, for output 1.
        /// </summary>
        public Tuple<ulong, ulong> OutputB
        {
            get
            {
                ulong delay = 0, width = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputTime(1, ref delay, ref width), "Cannot get Output B Times");
                return Tuple.Create(delay, width);
            }
            set
            {
                ulong delay = value.Item1 > 0 ? value.Item1 : 0;
                ulong width = value.Item2 > 2000 ? value.Item2 : 2000;
                ProcessRetCode(sdk2.SetDDGExternalOutputTime(1, delay, width), "Cannot set Output B Times");
            }
        }
        /// <summary>
        /// Same rules as OutputA, for output 2.
        /// </summary>
        public Tuple<ulong, ulong> OutputC
        {
            get
            {
                ulong delay = 0, width = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputTime(2, ref delay, ref width), "Cannot get Output C Times");
                return Tuple.Create(delay, width);
            }
            set
            {
                ulong delay = value.Item1 > 0 ? value.Item1 : 0;
                ulong width = value.Item2 > 2000 ? value.Item2 : 2000;
                ProcessRetCode(sdk2.SetDDGExternalOutputTime(2, delay, width), "Cannot set Output C Times");
            }
        }
        /// <summary>
        /// Read live from the SDK; any non-zero state counts as enabled.
        /// </summary>
        public bool OutputAEnabled
        {
            get
            {
                uint state = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputEnabled(0, ref state), "Cannot get Output A state");
                tl.LogMessage("GetDDGExternalOutputEnabled", state > 0 ? "True" : "False");
                return state != 0;
            }
            set
            {
                tl.LogMessage("SetDDGExternalOutputEnabled", value.ToString());
                ProcessRetCode(sdk2.SetDDGExternalOutputEnabled(0, (uint)(value ? 1 : 0)), "Cannot set Output A state");
            }
        }
        /// <summary>
        /// Same as OutputAEnabled, for output 1, without logging.
        /// </summary>
        public bool OutputBEnabled
        {
            get
            {
                uint state = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputEnabled(1, ref state), "Cannot get Output B state");
                return state != 0;
            }
            set
            {
                ProcessRetCode(sdk2.SetDDGExternalOutputEnabled(1, (uint)(value ? 1 : 0)), "Cannot set Output B state");
            }
        }
        /// <summary>
        /// Same as OutputAEnabled, for output 2, without logging.
        /// </summary>
        public bool OutputCEnabled
        {
            get
            {
                uint state = 0;
                ProcessRetCode(sdk2.GetDDGExternalOutputEnabled(2, ref state), "Cannot get Output C state");
                return state != 0;
            }
            set
            {
                ProcessRetCode(sdk2.SetDDGExternalOutputEnabled(2, (uint)(value ? 1 : 0)), "Cannot set Output C state");
            }
        }

        /// <summary>
        /// Returns only the index; the speed value the SDK also reports is discarded.
        /// </summary>
        private int GetFastestRecommendedShiftSpeed()
        {
            int fastestRecommendedVSIndex = 0;
            float fastestRecommendedVSSpeed = 0;
            ProcessRetCode(sdk2.GetFastestRecommendedVSSpeed(ref fastestRecommendedVSIndex, ref fastestRecommendedVSSpeed), "Cannot get fastest recommended shift speed");
            return fastestRecommendedVSIndex;
        }

        /// <summary>
        /// Head model string from the SDK; a failure throws DriverException.
        /// </summary>
        public string SensorName
        {
            get
            {
                string name = "";
                ProcessRetCode(sdk2.GetHeadModel(ref name), "Error getting head model");
                tl.LogMessage("SensorName Get", name);
                return name;
            }
        }

        /// <summary>
        /// Always reported as monochrome, which matches BayerOffsetX and BayerOffsetY throwing.
        /// </summary>
        public SensorType SensorType
        {
            get
            {
                return SensorType.Monochrome;
            }
        }

        /// <summary>
        /// The getter returns the last set point, not a reading. Both getter and setter throw
        /// InvalidOperationException when CanSetCCDTemperature is false. The cast truncates toward
        /// zero: -20.7 is sent as -20.
        /// </summary>
        public double SetCCDTemperature
        {
            get
            {
                if (!CanSetCCDTemperature)
                    throw new InvalidOperationException("SetCCDTemperature");
                return temperatureSetPoint;
            }
            set
            {
                if (!CanSetCCDTemperature)
                    throw new InvalidOperationException("SetCCDTemperature");
                temperatureSetPoint = value;
                ProcessRetCode(sdk2.SetTemperature((int)temperatureSetPoint), "cannot set temperature");
            }
        }

        /// <summary>
        /// If any SDK step throws, no worker is started and cameraState is not changed. Because
        /// mImageReady is cleared late, a failure before StartAcquisition leaves the previous image
        /// readable.
        /// </summary>
        public void StartExposure(double Duration, bool Light)
        {
            tl.LogMessage("StartExposure", Duration.ToString() + " " + Light.ToString());
            // Negative durations are rejected; zero is accepted.
            if (Duration < 0.0) throw new InvalidValueException("StartExposure", Duration.ToString(), "0.0 upwards");

            // Set readout  shutter depending of whether Light or Dark frame
            SetShutterForAcquisition(Light);

            // The start time is recorded before the ROI and exposure time are set, so
            // LastExposureStartTime includes that setup time.
            cameraLastExposureDuration = Duration;
            exposureStart = DateTime.UtcNow;
            ProcessRetCode(roiManager.SetROI(), "Unable to set ROI!");
            ProcessRetCode(sdk2.SetExposureTime((float)Duration), "Could not set exposure time");
            acquisitionAborted = false;
            mImageReady = false;
            ProcessRetCode(sdk2.StartAcquisition(), "Could not start acquisition");
            // The state is set before the worker starts, so it cannot overwrite the worker's idle.
            cameraState = CameraStates.cameraExposing;
            // The static thread method receives this camera as its argument and works on its
            // fields directly.
            worker = new Thread(new ParameterizedThreadStart(ExposeThread));
            worker.Start(this);
        }

        /// <summary>
        /// Blocks in WaitForAcquisition until the exposure ends or is aborted, then either goes
        /// idle, or downloads the image and goes idle. Only DriverException is caught here.
        /// </summary>
        static void ExposeThread(object param)
        {
            Camera camera = param as Camera;
            try
            {
                camera.ProcessRetCode(camera.sdk2.WaitForAcquisition(), "Error waiting for acquisition to complete");
                if(camera.acquisitionAborted)
                    camera.cameraState = CameraStates.cameraIdle;
                else
                {
                    // Download state is visible while GetMostRecentImage runs. mImageReady becomes
                    // true only after that call succeeds.
                    camera.cameraState = CameraStates.cameraDownload;
                    camera.ProcessRetCode(camera.GetImageFromCamera(), "Failed to get image from camera");
                    camera.mImageReady = true;
                    camera.cameraState = CameraStates.cameraIdle;
                }
            }
            catch (DriverException ex)
            {
                // A failed wait or download is not thrown on the worker thread: it ends in idle
                // after an abort, else in the error state, without an image.
                tl.LogMessage("ExposeThread", ex.Message);
                camera.cameraState = camera.acquisitionAborted ? CameraStates.cameraIdle : CameraStates.cameraError;
            }
            // Cleared on every path that reaches the end, including after a caught
            // DriverException.
            camera.worker = null;
        }

        /// <summary>
        /// Mode -1 skips the SDK entirely. A light frame uses the selected mode, and a dark frame
        /// always uses mode 2. Closing time is passed before opening time.
        /// </summary>
        void SetShutterForAcquisition(bool Light)
        {
            int mode = shutterModeSettings[ShutterMode];
            if (mode != -1)
                if (Light)
                    ProcessRetCode(sdk2.SetShutter(1, mode, ShutterClosingTimeMs, ShutterOpeningTimeMs), "Setting shutter failed");
                else
                    ProcessRetCode(sdk2.SetShutter(1, 2, ShutterClosingTimeMs, ShutterOpeningTimeMs), "Closing shutter failed");
        }

        /// <summary>
        /// Delegates to the ROI manager; the value reaches the camera at the next StartExposure.
        /// </summary>
        public int StartX
        {
            get
            {
                int startX = roiManager.StartX;
                tl.LogMessage("StartX Get", startX.ToString());
                return startX;
            }
            set
            {
                tl.LogMessage("StartX Set", value.ToString());
                roiManager.StartX = value;
            }
        }

        /// <summary>
        /// Same delegation as StartX, for the row offset.
        /// </summary>
        public int StartY
        {
            get
            {
                int startY = roiManager.StartY;
                tl.LogMessage("StartY Get", startY.ToString());
                return startY;
            }
            set
            {
                tl.LogMessage("StartY Set", value.ToString());
                roiManager.StartY = value;
            }
        }

        /// <summary>
        /// Same as AbortExposure, so a stopped exposure ends idle with no image rather than
        /// downloading what was collected.
        /// </summary>
        public void StopExposure()
        {
            AbortExposure();
        }

        #endregion

        #region Private properties and methods
        // here are some useful properties and methods that can be used as required
        // to help with driver development

        #region ASCOM Registration

        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered. 
        // 
        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            // DeviceType must be set before Register or Unregister so the entry is filed under
            // cameras.
            using (var P = new ASCOM.Utilities.Profile())
            {
                P.DeviceType = "Camera";
                if (bRegister)
                {
                    P.Register(driverID, driverDescription);
                }
                else
                {
                    P.Unregister(driverID);
                }
            }
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is successfully built.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During setup, when the installer registers the assembly for COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually register a driver with ASCOM.
        /// </remarks>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            // Called by COM registration; the type argument is not used.
            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is unregistered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is cleaned or prior to rebuilding.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During uninstall, when the installer unregisters the assembly from COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually unregister a driver from ASCOM.
        /// </remarks>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            // Called by COM unregistration; the type argument is not used.
            RegUnregASCOM(false);
        }

        #endregion

        /// <summary>
        /// Returns true if there is a valid connection to the driver hardware
        /// </summary>
        private bool IsConnected
        {
            get
            {
                return connectedState;
            }
        }

        /// <summary>
        /// Use this function to throw an exception if we aren't connected to the hardware
        /// </summary>
        /// <param name="message"></param>
        private void CheckConnected(string message)
        {
            // Throws NotConnectedException carrying the caller's name; the Command* methods use
            // it.
            if (!IsConnected)
            {
                throw new NotConnectedException(message);
            }
        }

        /// <summary>
        /// Read the device configuration from the ASCOM Profile store
        /// </summary>
        internal void ReadProfile()
        {
            // The order matters: ReadoutMode is set first because the EM gain setters check the
            // current mode. Missing values use defaults, some taken from the camera itself. A
            // stored string that Convert cannot parse throws and stops the replay part-way.
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Camera";
                ReadoutMode = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, readoutModeProfileName, string.Empty, "0"));
                // Not stored in the Profile; it is always reset to false on connect.
                HighGainEnabled = false;
                // Reset first so the stored value is only used when the camera can set VS speed;
                // the default is the fastest recommended index.
                VerticalShiftSpeed = 0;
                if (CanSetVSSpeed)
                    VerticalShiftSpeed = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, verticalShiftSpeedProfileName, string.Empty, GetFastestRecommendedShiftSpeed().ToString()));
                ShutterMode = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, shutterModeProfileName, string.Empty, "0"));
                TriggerMode = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, triggerModeProfileName, string.Empty, "0"));
                VerticalClockVoltage = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, verticalClockVoltageProfileName, string.Empty, "0"));
                // Without stored values, the shutter times default to the camera's minimum times,
                // or to 40 when that query fails.
                ShutterOpeningTimeMs = Convert.ToInt32(driverProfile.GetValue(Camera.driverID, shutterOpeningProfileName, string.Empty, GetMinShutterOpeningTime().ToString()));
                ShutterClosingTimeMs = Convert.ToInt32(driverProfile.GetValue(Camera.driverID, shutterClosingProfileName, string.Empty, GetMinShutterClosingTime().ToString()));
                Gain = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, gainProfileName, string.Empty, "0"));
                EMGainDacSetting = Convert.ToInt32(driverProfile.GetValue(Camera.driverID, emGainDacProfileName, string.Empty, "0"));
                EMGainSwitch = Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, emGainEnabledProfileName, string.Empty, "False"));
                HighGainCapacity = Convert.ToInt32(driverProfile.GetValue(Camera.driverID, highGainCapacityName, string.Empty, "0"));
                SensorPort = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, sensorPortProfileName, string.Empty, "0"));
                // Baseline clamp and sensor compensation default to enabled.
                BaselineClampSwitch=Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, baselineClampEnabledProfileName, string.Empty, "True"));
                SensorCompensationSwitch=Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, sensorCompensationEnabledProfileName, string.Empty, "True"));
                if (CanSetGateMode)
                {
                    GateMode = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, gateModeProfileName, string.Empty, "5"));
                    MCPGain = Convert.ToInt32(driverProfile.GetValue(Camera.driverID, mcpGainDacProfileName, string.Empty, "0"));
                    InsertionDelay = Convert.ToInt16(driverProfile.GetValue(Camera.driverID, insertionDelayProfileName, string.Empty, "0"));
                    Intelligate = Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, intelligateEnabledProfileName, string.Empty, "True"));
                    // Gate delay and width default to 0 and are sent as one pair.
                    ulong delay=Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, gateDelayProfileName, string.Empty, "0"));
                    ulong width= Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, gateWidthProfileName, string.Empty, "0"));
                    GateTime = Tuple.Create(delay, width);
                    OutputAEnabled = Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, outputAEnabledProfileName, string.Empty, "False"));
                    // The getter reads the state back from the camera, so output timings are
                    // restored only if the camera reports the output as enabled.
                    if (OutputAEnabled)
                    {
                        delay = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputADelayProfileName, string.Empty, "0"));
                        width = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputAWidthProfileName, string.Empty, "2000"));
                        if (delay < 0) delay = 0;
                        // The 2000 floor matches the one OutputA applies, so a stored width below
                        // it is raised.
                        if (width < 2000) width = 2000;
                        OutputA = Tuple.Create(delay, width);
                    }
                    OutputBEnabled = Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, outputBEnabledProfileName, string.Empty, "False"));
                    if (OutputBEnabled)
                    {
                        delay = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputBDelayProfileName, string.Empty, "0"));
                        width = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputBWidthProfileName, string.Empty, "2000"));
                        if (delay < 0) delay = 0;
                        if (width < 2000) width = 2000;
                        OutputB = Tuple.Create(delay, width);
                    }
                    OutputCEnabled = Convert.ToBoolean(driverProfile.GetValue(Camera.driverID, outputCEnabledProfileName, string.Empty, "False"));
                    if (OutputCEnabled)
                    {
                        delay = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputCDelayProfileName, string.Empty, "0"));
                        width = Convert.ToUInt64(driverProfile.GetValue(Camera.driverID, outputCWidthProfileName, string.Empty, "2000"));
                        if (delay < 0) delay = 0;
                        if (width < 2000) width = 2000;
                        OutputC = Tuple.Create(delay, width);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the camera's minimum closing time, or 40 when GetShutterMinTimes fails.
        /// </summary>
        public int GetMinShutterClosingTime()
        {
            int minClosingTime = 0;
            int minOpeningTime = 0;
            if (sdk2.GetShutterMinTimes(ref minClosingTime, ref minOpeningTime) == AndorSDK.DRV_SUCCESS)
                return minClosingTime;
            else
                return 40;
        }

        /// <summary>
        /// Returns the camera's minimum opening time, or 40 when GetShutterMinTimes fails.
        /// </summary>
        public int GetMinShutterOpeningTime()
        {
            int minClosingTime = 0;
            int minOpeningTime = 0;
            if (sdk2.GetShutterMinTimes(ref minClosingTime, ref minOpeningTime) == AndorSDK.DRV_SUCCESS)
                return minOpeningTime;
            else
                return 40;
        }

        /// <summary>
        /// Write the device configuration to the  ASCOM  Profile store
        /// </summary>
        internal void WriteProfile()
        {
            // Saves the current property values. Gate and output values are read live from the
            // camera, and output timings are written even for disabled outputs, although
            // ReadProfile only applies them to enabled ones.
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Camera";
                driverProfile.WriteValue(Camera.driverID, readoutModeProfileName, ReadoutMode.ToString());
                driverProfile.WriteValue(Camera.driverID, verticalShiftSpeedProfileName, VerticalShiftSpeed.ToString());
                driverProfile.WriteValue(Camera.driverID, shutterModeProfileName, ShutterMode.ToString());
                driverProfile.WriteValue(Camera.driverID, triggerModeProfileName, TriggerMode.ToString());
                driverProfile.WriteValue(Camera.driverID, verticalClockVoltageProfileName, VerticalClockVoltage.ToString());
                driverProfile.WriteValue(Camera.driverID, shutterClosingProfileName, ShutterClosingTimeMs.ToString());
                driverProfile.WriteValue(Camera.driverID, shutterOpeningProfileName, ShutterOpeningTimeMs.ToString());
                driverProfile.WriteValue(Camera.driverID, gainProfileName, Gain.ToString());
                driverProfile.WriteValue(Camera.driverID, emGainEnabledProfileName, EMGainSwitch.ToString());
                driverProfile.WriteValue(Camera.driverID, emGainDacProfileName, EMGainDacSetting.ToString());
                driverProfile.WriteValue(Camera.driverID, highGainCapacityName, HighGainCapacity.ToString());
                driverProfile.WriteValue(Camera.driverID, sensorPortProfileName, SensorPort.ToString());
                driverProfile.WriteValue(Camera.driverID, baselineClampEnabledProfileName, BaselineClampSwitch.ToString());
                driverProfile.WriteValue(Camera.driverID, sensorCompensationEnabledProfileName, SensorCompensationSwitch.ToString());
                if (CanSetGateMode)
                {
                    driverProfile.WriteValue(Camera.driverID, gateModeProfileName, GateMode.ToString());
                    driverProfile.WriteValue(Camera.driverID, mcpGainDacProfileName, MCPGain.ToString());
                    driverProfile.WriteValue(Camera.driverID, insertionDelayProfileName, InsertionDelay.ToString());
                    driverProfile.WriteValue(Camera.driverID, intelligateEnabledProfileName, Intelligate.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputAEnabledProfileName, OutputAEnabled.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputBEnabledProfileName, OutputBEnabled.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputCEnabledProfileName, OutputCEnabled.ToString());
                    driverProfile.WriteValue(Camera.driverID, gateDelayProfileName, GateTime.Item1.ToString());
                    driverProfile.WriteValue(Camera.driverID, gateWidthProfileName, GateTime.Item2.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputADelayProfileName, OutputA.Item1.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputAWidthProfileName, OutputA.Item2.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputBDelayProfileName, OutputB.Item1.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputBWidthProfileName, OutputB.Item2.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputCDelayProfileName, OutputC.Item1.ToString());
                    driverProfile.WriteValue(Camera.driverID, outputCWidthProfileName, OutputC.Item2.ToString());
                }
            }
        }

        public string Information
        {
            get { return "Andor Camera"; }
        }

        /// <summary>
        /// DLL version and revision joined by a dot; version 2 with revision 104 gives "2.104".
        /// </summary>
        private string GetSDKVersion()
        {
            uint eprom = 0;
            uint coffile = 0;
            uint vxdrev = 0;
            uint vxdver = 0;
            uint dllrev = 0;
            uint dllver = 0;

            ProcessRetCode(sdk2.GetSoftwareVersion(ref eprom, ref coffile, ref vxdrev, ref vxdver, ref dllrev, ref dllver), "Cannot get software information");
            return dllver+"."+dllrev;
        }

        /// <summary>
        /// Same head-model query as SensorName, without logging.
        /// </summary>
        private string GetCameraModel()
        {
            string headModel = "";
            ProcessRetCode(sdk2.GetHeadModel(ref headModel), "Cannot get head model");
            return headModel;
        }

        /// <summary>
        /// Firmware version and build joined by a dot; the other hardware values are read and
        /// discarded.
        /// </summary>
        private string GetFirmwareVersion()
        {
            uint cpld = 0;
            uint pcb = 0;
            uint decode = 0;
            uint dummy1 = 0;
            uint firmwareVersion = 0;
            uint firmwareBuild = 0;

            ProcessRetCode(sdk2.GetHardwareVersion(ref cpld, ref pcb, ref decode, ref dummy1, ref firmwareVersion, ref firmwareBuild), "Cannot get firmware version");
            return firmwareVersion + "." + firmwareBuild;
        }

        /// <summary>
        /// A plain value, defaulted in ReadProfile from the camera minimum and sent to the SDK only
        /// when SetShutterForAcquisition runs.
        /// </summary>
        public int ShutterOpeningTimeMs
        {
            get; set;
        }

        /// <summary>
        /// Same as ShutterOpeningTimeMs, for the closing time.
        /// </summary>
        public int ShutterClosingTimeMs
        {
            get; set;
        }

        /// <summary>
        /// Four labelled lines; the last has no trailing newline. Any failing SDK query throws
        /// DriverException before the text is returned.
        /// </summary>
        internal string GetInformation()
        {
            StringBuilder info = new StringBuilder();
            info.AppendLine("Camera Model : " + GetCameraModel());
            info.AppendLine("Camera Serial : " + GetSerialNumberString());
            info.AppendLine("SDK Version : " + GetSDKVersion());
            info.Append("Firmware Version : " + GetFirmwareVersion());
            return info.ToString();
        }

        #endregion
    }
}
