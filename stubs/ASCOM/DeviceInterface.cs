// Stand-in for the ASCOM Platform: the camera interface and enums that src/ names.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public enum CameraStates
    {
        cameraIdle = 0,
        cameraExposing = 2,
        cameraDownload = 4,
        cameraError = 5
    }

    // The driver names no direction.
    public enum GuideDirections
    {
    }

    public enum SensorType
    {
        Monochrome = 0
    }

    public interface ICameraV2
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void Dispose();
        void SetupDialog();

        void AbortExposure();
        short BayerOffsetX { get; }
        short BayerOffsetY { get; }
        short BinX { get; set; }
        short BinY { get; set; }
        CameraStates CameraState { get; }
        int CameraXSize { get; }
        int CameraYSize { get; }
        bool CanAbortExposure { get; }
        bool CanAsymmetricBin { get; }
        bool CanFastReadout { get; }
        bool CanGetCoolerPower { get; }
        bool CanPulseGuide { get; }
        bool CanSetCCDTemperature { get; }
        bool CanStopExposure { get; }
        double CCDTemperature { get; }
        bool CoolerOn { get; set; }
        double CoolerPower { get; }
        double ElectronsPerADU { get; }
        double ExposureMax { get; }
        double ExposureMin { get; }
        double ExposureResolution { get; }
        bool FastReadout { get; set; }
        double FullWellCapacity { get; }
        short Gain { get; set; }
        short GainMax { get; }
        short GainMin { get; }
        ArrayList Gains { get; }
        bool HasShutter { get; }
        double HeatSinkTemperature { get; }
        object ImageArray { get; }
        object ImageArrayVariant { get; }
        bool ImageReady { get; }
        bool IsPulseGuiding { get; }
        double LastExposureDuration { get; }
        string LastExposureStartTime { get; }
        int MaxADU { get; }
        short MaxBinX { get; }
        short MaxBinY { get; }
        int NumX { get; set; }
        int NumY { get; set; }
        short PercentCompleted { get; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        void PulseGuide(GuideDirections Direction, int Duration);
        short ReadoutMode { get; set; }
        ArrayList ReadoutModes { get; }
        string SensorName { get; }
        SensorType SensorType { get; }
        double SetCCDTemperature { get; set; }
        void StartExposure(double Duration, bool Light);
        int StartX { get; set; }
        int StartY { get; set; }
        void StopExposure();
    }
}
