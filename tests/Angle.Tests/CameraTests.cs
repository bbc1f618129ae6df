using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Angle.Network;
using Angle.Network.WVHttp;
using CameraStandIn;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Xunit;

namespace Angle.Tests
{
    /// <summary>
    /// The program's camera exchanges, through its own classes, against the camera stand-in on 127.0.0.1.
    /// </summary>
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Port 0 asks for any free port. The port actually used is read back from camera.Port
        /// after Start.
        /// </summary>
        private readonly Camera camera = new Camera(new CameraOptions { Port = 0 });
        private readonly WVHttpManagerForAngle manager;

        /// <summary>
        /// Start must come before camera.Port is read, because the port is only known once the
        /// camera is serving.
        /// </summary>
        public CameraTests()
        {
            this.camera.Start();
            this.manager = new WVHttpManagerForAngle(Connection(this.camera.Port, "camera"));
        }

        /// <summary>
        /// Runs after every test and stops the camera. This is also done when a test has already
        /// called Stop, as the reboot test does.
        /// </summary>
        public void Dispose()
        {
            this.camera.Dispose();
        }

        /// <summary>Connection data as ConnectWindow builds it.</summary>
        internal static ConnectionDataForAngle Connection(int port, string password)
        {
            ConnectionDataForAngle data = new ConnectionDataForAngle();
            data.SetHostNameWithPortNumber("127.0.0.1", port.ToString());
            data.UserName = "root";
            data.Password = password;
            data.ConnectType = ConnectionData.ConnectionType.HTTP;
            return data;
        }

        /// <summary>Starts an asynchronous call off any synchronization context and waits for its callback.</summary>
        internal static T Await<T>(Action<Action<T>> start)
        {
            // The callback passed to start is SetResult. A second callback would throw inside the
            // callback, because a TaskCompletionSource completes only once.
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            // Task.Run keeps the start off any synchronization context. Wait only waits for start
            // to return, not for the callback.
            Task.Run(() => start(done.SetResult)).Wait();
            // Waits up to 10 s for the callback, and fails the test with "no callback" if it does
            // not come.
            Assert.True(done.Task.Wait(10000), "no callback");
            return done.Task.Result;
        }

        private object[] Info(string[] names, Type[] types, out CameraInformation.CameraOperator[] operators)
        {
            CameraInformation info = Await<CameraInformation>(done =>
            {
                // The completion callback is set before GetCameraInformation starts, so the result
                // cannot arrive before anyone is listening.
                this.manager.CameraInformationCompleted = i => done(i);
                this.manager.GetCameraInformation();
            });
            // Each name is matched with the type at the same index. operators is filled in the
            // same order.
            return info.GetLastCameraInformationArray(names, types, out operators);
        }

        /// <summary>
        /// Shortcut for a single name read as a string.
        /// </summary>
        private object Info(string name)
        {
            CameraInformation.CameraOperator[] operators;
            return this.Info(new[] { name }, new[] { typeof(string) }, out operators)[0];
        }

        /// <summary>
        /// A session with the right password succeeds and control shows "enabled". A wrong password
        /// makes OpenSession throw a WebException carrying HTTP 401.
        /// </summary>
        [Fact]
        public void SessionOpensWithThePasswordAndTheWrongOneGives401()
        {
            Assert.True(this.manager.OpenSession());
            Assert.Equal("enabled", this.Info("s.control"));

            WVHttpManagerForAngle wrong = new WVHttpManagerForAngle(Connection(this.camera.Port, "wrong"));
            WebException error = Assert.Throws<WebException>(() => wrong.OpenSession());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
        }

        /// <summary>
        /// The callback gets a serial, an unmanaged pointer and a size. The test copies the bytes
        /// out and then frees the buffer with FreeCoTaskMem, taking ownership of it.
        /// </summary>
        [Fact]
        public void VideoImageHandsTheJpegToTheCallback()
        {
            this.manager.OpenSession();
            byte[] jpeg = Await<byte[]>(done =>
            {
                this.manager.VideoImageCompleted = (serial, data, size) =>
                {
                    byte[] bytes = new byte[size];
                    Marshal.Copy(data, bytes, 0, size);
                    Marshal.FreeCoTaskMem(data);
                    done(bytes);
                };
                this.manager.GetVideoImage(new VideoImageParameter());
            });
            // FF D8 and FF D9 are the JPEG start-of-image and end-of-image markers.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
            Assert.Equal(new byte[] { 0xFF, 0xD9 }, new[] { jpeg[jpeg.Length - 2], jpeg[jpeg.Length - 1] });
        }

        /// <summary>
        /// Pan is moved to 1200 first so that its operator changes. A name the camera does not know
        /// gives null. So does s.hardware when it is asked for as an int, because its value is
        /// "StandIn".
        /// </summary>
        [Fact]
        public void CameraInformationGivesTypedValuesNullsAndOperators()
        {
            this.manager.OpenSession();
            this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "1200" });

            CameraInformation.CameraOperator[] operators;
            object[] values = this.Info(
                new[] { "s.hardware", "c.1.pan", "c.1.tilt", "c.1.ae.brightness.list", "c.1.no.such", "s.hardware" },
                new[] { typeof(string), typeof(int), typeof(int), typeof(int[]), typeof(string), typeof(int) },
                out operators);

            Assert.Equal("StandIn", values[0]);
            Assert.Equal(1200, values[1]);
            // The pan that was just set shows ADMIN, while the untouched tilt still shows Camera.
            Assert.Equal(CameraInformation.CameraOperator.ADMIN, operators[1]);
            Assert.Equal(0, values[2]);
            Assert.Equal(CameraInformation.CameraOperator.Camera, operators[2]);
            Assert.Equal(new[] { -8, -6, -4, -2, 0, 2, 4, 6, 8 }, values[3]);
            Assert.Null(values[4]);
            Assert.Null(values[5]);
        }

        /// <summary>
        /// A word such as "right" comes back unchanged with CameraNumber 1. A pan of 99999 comes
        /// back as 17000, while a tilt of -100 stays as it is.
        /// </summary>
        [Fact]
        public void ControlAngleMovesByWordAndByNumberAndRefusesNullAndBusyStarts()
        {
            this.manager.OpenSession();
            ControlAngleParameter word = this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "right" });
            Assert.Equal("right", word.Pan);
            Assert.Equal(1, word.CameraNumber);

            ControlAngleParameter numbers = this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "99999", Tilt = "-100" });
            Assert.Equal("17000", numbers.Pan);
            Assert.Equal("-100", numbers.Tilt);

            ControlAngleParameter zoom = Await<ControlAngleParameter>(done =>
            {
                this.manager.ControlAngleCompleted = p => done(p);
                // The asynchronous form returns true at once and gives its result through
                // ControlAngleCompleted.
                Assert.True(this.manager.ControlAngle(new ControlAngleParameter { Zoom = "3000" }));
            });
            Assert.Equal("3000", zoom.Zoom);

            // A null parameter gives null from the sync form and false from the async form.
            Assert.Null(this.manager.ControlAngleSync(null));
            Assert.False(this.manager.ControlAngle(null));
            // A separate ControlAngle is used so its busy state is its own. A second start while
            // the first is still running is refused.
            ControlAngle controlAngle = new ControlAngle(Connection(this.camera.Port, "camera"));
            Assert.True(controlAngle.StartControlAngle(new ControlAngleParameter { Pan = "0" }));
            Assert.False(controlAngle.StartControlAngle(new ControlAngleParameter { Pan = "0" }));
        }

        [Fact]
        public void DiagnoseCountsMovesAndGivesCelsius()
        {
            this.manager.OpenSession();
            this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "100", Rotate = "100" });
            this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "left" });
            this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "stop" });

            ControlDiagnoseParameter diagnose = Await<ControlDiagnoseParameter>(done =>
            {
                this.manager.ControlDiagnoseCompleted = p => done(p);
                this.manager.ControlDiagnose();
            });
            Assert.Equal(2, diagnose.PanCount);
            Assert.Equal(0, diagnose.TiltCount);
            Assert.Equal(1, diagnose.RotateCount);
            Assert.Equal(27, diagnose.TemperatureDegreeCelsius);
        }

        [Fact]
        public void ResetPlatformBringsTheCameraHome()
        {
            this.manager.OpenSession();
            // Pan 5000 and zoom 1000 are set so the reset has something to undo.
            this.manager.ControlAngleSync(new ControlAngleParameter { Pan = "5000", Zoom = "1000" });

            Await<bool>(done =>
            {
                this.manager.ResetPlatformCompleted = () => done(true);
                this.manager.ResetPlatform(1);
            });
            CameraInformation.CameraOperator[] operators;
            object[] values = this.Info(new[] { "c.1.pan", "c.1.zoom" }, new[] { typeof(int), typeof(int) }, out operators);
            // After the reset the camera reports pan 0 and zoom 6000, and the operator is back to
            // Camera.
            Assert.Equal(new object[] { 0, 6000 }, values);
            Assert.Equal(CameraInformation.CameraOperator.Camera, operators[0]);
        }

        /// <summary>
        /// Exposure and brightness are read back as strings. A parameter with nothing set makes
        /// ControlCamera return false.
        /// </summary>
        [Fact]
        public void ExposureAutoAndBrightnessReachTheCamera()
        {
            this.manager.OpenSession();
            Assert.True(this.manager.ControlCamera(true, new ControlCameraParameter { Exposure = ControlCameraParameter.ExposureMode.Auto }));
            Assert.True(this.manager.ControlCamera(true, new ControlCameraParameter { AEBrightness = 4 }));
            Assert.Equal("auto", this.Info("c.1.exp"));
            Assert.Equal("4", this.Info("c.1.ae.brightness"));
            Assert.False(this.manager.ControlCamera(true, new ControlCameraParameter()));
        }

        [Fact]
        public void FocusModesAndActionsReachTheCamera()
        {
            this.manager.OpenSession();
            Assert.True(this.manager.ControlCamera(true, new ControlCameraParameter { Focus = ControlCameraParameter.FocusMode.ManualFocus }));
            Assert.True(this.manager.ControlCamera(true, new ControlCameraParameter { Focus = ControlCameraParameter.FocusMode.FocusFar }));
            Assert.Equal("manual", this.Info("c.1.focus"));
            Assert.Equal("far", this.Info("c.1.focus.action"));

            // This ControlCamera overload, without the bool, lets the change land later. SpinUntil
            // therefore polls the information for up to 10 s.
            Assert.True(this.manager.ControlCamera(new ControlCameraParameter { Focus = ControlCameraParameter.FocusMode.Infinity }));
            Assert.True(SpinWait.SpinUntil(() => "infinity".Equals(this.Info("c.1.focus")), 10000));
        }

        [Fact]
        public void ImageStabiliserReachesTheCamera()
        {
            this.manager.OpenSession();
            Assert.True(this.manager.ControlCamera(true, new ControlCameraParameter { IS = ControlCameraParameter.ISType.ElectronicIS }));
            // The value is read as text and parsed into ISType, ignoring case.
            Assert.Equal(ControlCameraParameter.ISType.ElectronicIS, Enum.Parse(typeof(ControlCameraParameter.ISType), (string)this.Info("c.1.is"), true));
        }

        /// <summary>
        /// With the camera listening, reboot returns true. After Stop nothing answers, and reboot
        /// returns false instead of throwing.
        /// </summary>
        [Fact]
        public void RebootAnswersTrueAndFalseWithNothingListening()
        {
            ControlCgiBin controlCgiBin = new ControlCgiBin(Connection(this.camera.Port, "camera"));
            Assert.True(controlCgiBin.RebootCameraServer());
            this.camera.Stop();
            Assert.False(controlCgiBin.RebootCameraServer());
        }
    }
}
