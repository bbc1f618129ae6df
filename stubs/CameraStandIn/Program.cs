// CameraStandIn command line: a plain stand-in for the camera device, not the device; it keeps its
// state in memory and answers the program's HTTP and SIO requests so the program and its tests run
// without a camera. See Camera.cs.

using System;
using System.Globalization;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>Runs one stand-in camera from the command line.</summary>
    public static class Program
    {
        private const string Usage =
            "usage: CameraStandIn [--port N] [--user NAME] [--password PW] [--hwid 25|45] [--m-series] [--china-spec]";

        /// <summary>Starts a camera, prints its address, and runs until Enter (or until killed if stdin is closed).</summary>
        public static int Main(string[] args)
        {
            var options = new CameraOptions();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port": options.Port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--user": options.UserName = args[++i]; break;
                        case "--password": options.Password = args[++i]; break;
                        case "--hwid": options.Hwid = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--m-series": options.MSeries = true; break;
                        case "--china-spec": options.ChinaSpec = true; break;
                        default: throw new FormatException(args[i]);
                    }
                }
                using (var camera = new Camera(options))
                {
                    camera.Start();
                    Console.WriteLine("camera stand-in at http://127.0.0.1:{0}/ user {1}", camera.Port, options.UserName);
                    if (Console.In.ReadLine() == null)
                    {
                        // Standard input is closed: keep serving until the process is killed.
                        Thread.Sleep(Timeout.Infinite);
                    }
                }
                return 0;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException
                || e is System.Net.Sockets.SocketException)
            {
                Console.Error.WriteLine(Usage);
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
