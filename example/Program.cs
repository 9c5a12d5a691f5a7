using System;
using System.Globalization;
using System.Threading;
using ASCOM.DeviceInterface;

namespace ASCOM.SDK2
{
    /// <summary>
    /// Plays the ASCOM client's part: registers the driver as COM registration would, opens its
    /// setup dialog, or takes an exposure and prints what ImageArray holds.
    /// </summary>
    static class Program
    {
        const string Usage = "usage: register | unregister | setup | expose SECONDS [dark] [BIN]";

        [STAThread]
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            try
            {
                if (command == "register" && args.Length == 1)
                {
                    Camera.RegisterASCOM(typeof(Camera));
                    Console.WriteLine("Registered " + typeof(Camera).FullName);
                }
                else if (command == "unregister" && args.Length == 1)
                {
                    Camera.UnregisterASCOM(typeof(Camera));
                    Console.WriteLine("Unregistered " + typeof(Camera).FullName);
                }
                else if (command == "setup" && args.Length == 1)
                    new Camera().SetupDialog();
                else if (command == "expose")
                    return Expose(args);
                else
                {
                    Console.WriteLine(Usage);
                    return 2;
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static int Expose(string[] args)
        {
            double seconds = 0;
            bool dark = false;
            short bin = 1;
            bool valid = args.Length >= 2 && args.Length <= 4 && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            for (int i = 2; valid && i < args.Length; i++)
            {
                if (args[i] == "dark" && i == 2)
                    dark = true;
                else
                    valid = i == args.Length - 1 && short.TryParse(args[i], out bin);
            }
            if (!valid)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            ICameraV2 camera = new Camera();
            camera.Connected = true;
            Console.WriteLine(camera.Description);
            Console.WriteLine(camera.SensorName + ": " + camera.CameraXSize + " x " + camera.CameraYSize);
            camera.BinX = bin;
            camera.BinY = bin;
            camera.NumX = camera.CameraXSize / bin;
            camera.NumY = camera.CameraYSize / bin;
            camera.StartExposure(seconds, !dark);
            while (!camera.ImageReady)
            {
                Console.WriteLine(camera.CameraState + " " + camera.PercentCompleted + "%");
                Thread.Sleep(250);
            }

            int[,] image = (int[,])camera.ImageArray;
            int min = int.MaxValue, max = int.MinValue;
            double sum = 0;
            foreach (int value in image)
            {
                min = Math.Min(min, value);
                max = Math.Max(max, value);
                sum += value;
            }
            Console.WriteLine("Image " + image.GetLength(0) + " x " + image.GetLength(1) + ": min " + min + ", max " + max + ", mean " + (sum / image.Length).ToString("F2", CultureInfo.InvariantCulture));
            camera.Connected = false;
            return 0;
        }
    }
}
