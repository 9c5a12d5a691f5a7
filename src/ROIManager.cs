using ATMCD32CS;

namespace ASCOM.SDK2
{
    /// <summary>
    /// Keeps the region of interest as ASCOM counts it, in binned pixels from 0, and sends it to
    /// the SDK in 1-based unbinned pixels.
    /// </summary>
    public class ROIManager
    {
        AndorSDK sdk2;

        public ROIManager(AndorSDK sdk, int startX, int startY, int numX, int numY, short binX, short binY)
        {
            sdk2 = sdk;
            StartX = startX;
            StartY = startY;
            NumX = numX;
            NumY = numY;
            BinX = binX;
            BinY = binY;
        }

        public int StartX { get; set; }

        public int StartY { get; set; }

        public int NumX { get; set; }

        public int NumY { get; set; }

        public short BinX { get; set; }

        public short BinY { get; set; }

        public uint NumberPixels
        {
            get
            {
                return (uint)(NumX * NumY);
            }
        }

        /// <summary>
        /// Sends the region with SetImage and returns the SDK's code. For example, StartX 2, NumX
        /// 3 at BinX 2 covers pixels 5 to 10.
        /// </summary>
        public uint SetROI()
        {
            int hstart = StartX * BinX + 1;
            int vstart = StartY * BinY + 1;
            int hend = hstart + NumX * BinX - 1;
            int vend = vstart + NumY * BinY - 1;
            Camera.tl.LogMessage("SetROI", BinX + "x" + BinY + " " + hstart + "-" + hend + ", " + vstart + "-" + vend);
            return sdk2.SetImage(BinX, BinY, hstart, hend, vstart, vend);
        }
    }
}
