// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Talks to a camera server through WV-HTTP: session, camera information, video images and camera control.
    /// </summary>
    public class WVHttpManager
    {
        #region Delegates and fields

        /// <summary>
        /// Called when camera information was read.
        /// </summary>
        /// <param name="cameraInformation">The information read.</param>
        public delegate void CameraInformationCompletedDelegate(CameraInformation cameraInformation);

        /// <summary>
        /// Called when a video image request ended.
        /// </summary>
        /// <param name="serialNumber">Serial number of the request.</param>
        /// <param name="jpegImageData">JPEG data allocated with Marshal.AllocCoTaskMem (the receiver frees it
        /// with Marshal.FreeCoTaskMem); IntPtr.Zero when the request failed.</param>
        /// <param name="jpegDataSize">Size of the JPEG data in bytes; 0 when the request failed.</param>
        public delegate void VideoImageCompletedDelegate(int serialNumber, IntPtr jpegImageData, int jpegDataSize);

        /// <summary>
        /// Connection data given to the constructor.
        /// </summary>
        protected ConnectionData connectionData;

        /// <summary>
        /// Whether the session claims camera control when it opens.
        /// </summary>
        private bool isAdmin;

        /// <summary>
        /// Current session id; empty when no session is open.
        /// </summary>
        private string sessionID = string.Empty;

        /// <summary>
        /// Serial number of the last video image request.
        /// </summary>
        private int videoImageSerialNumber;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WVHttpManager"/> class.
        /// </summary>
        /// <param name="connectionData">Camera server to talk to.</param>
        /// <param name="isAdmin">true to claim camera control when the session opens.</param>
        public WVHttpManager(ConnectionData connectionData, bool isAdmin)
        {
            this.connectionData = connectionData;
            this.isAdmin = isAdmin;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the handler run (on the worker's completion) when camera information was read.
        /// </summary>
        public CameraInformationCompletedDelegate CameraInformationCompleted { get; set; }

        /// <summary>
        /// Gets or sets the handler run (on the worker's completion) when reading camera information failed.
        /// </summary>
        public HttpProtocol.ExceptionDelegate CameraInformationExcept { get; set; }

        /// <summary>
        /// Gets or sets the handler run (on a worker thread) when a video image request ended.
        /// </summary>
        public VideoImageCompletedDelegate VideoImageCompleted { get; set; }

        /// <summary>
        /// Gets the current session id; an empty string until a session is open.
        /// </summary>
        protected string SessionID
        {
            get { return this.sessionID; }
        }

        #endregion

        #region Session

        /// <summary>
        /// Opens a session (open.cgi) and, for an administrator, claims camera control (claim.cgi). Synchronous.
        /// </summary>
        /// <returns>true on success; false when the reply has no session id.</returns>
        /// <exception cref="WebException">The request failed (e.g. 401, refused, timeout).</exception>
        public bool OpenSession()
        {
            List<string> lines = new List<string>();
            if (!new Request(this.connectionData).Send("-wvhttp-01-/open.cgi", lines))
            {
                return false;
            }

            string id = string.Empty;
            foreach (string line in lines)
            {
                string key;
                string value;
                CameraInformation.CameraOperator cameraOperator;
                if (CameraInformation.TryParseLine(line, out key, out value, out cameraOperator) && key == "s")
                {
                    id = value;
                }
            }

            if (id.Length == 0)
            {
                return false;
            }

            this.sessionID = id;
            if (this.isAdmin)
            {
                return new Request(this.connectionData).Send("-wvhttp-01-/claim.cgi?s=" + id, null);
            }

            return true;
        }

        /// <summary>
        /// Closes the open session (close.cgi). Synchronous; errors are ignored. SessionID becomes empty.
        /// </summary>
        public void CloseSession()
        {
            string id = this.sessionID;
            this.sessionID = string.Empty;
            if (id.Length == 0)
            {
                return;
            }

            this.SendDroppingError("-wvhttp-01-/close.cgi?s=" + id);
        }

        #endregion

        #region Camera information

        /// <summary>
        /// Starts reading the camera information (info.cgi) on a BackgroundWorker. The result goes to
        /// <see cref="CameraInformationCompleted"/>, an error to <see cref="CameraInformationExcept"/>.
        /// </summary>
        /// <returns>true when the request was started.</returns>
        public bool GetCameraInformation()
        {
            string command = "-wvhttp-01-/info.cgi?s=" + this.sessionID;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                List<string> lines = new List<string>();
                new Request(this.connectionData).Send(command, lines);
                args.Result = new CameraInformation(lines);
            };
            worker.RunWorkerCompleted += (sender, args) =>
            {
                // The handlers are read now, so one cleared meanwhile is not called.
                CameraInformationCompletedDelegate completed = this.CameraInformationCompleted;
                HttpProtocol.ExceptionDelegate except = this.CameraInformationExcept;
                if (args.Error != null)
                {
                    if (except != null)
                    {
                        except(args.Error);
                    }
                }
                else if (completed != null)
                {
                    completed((CameraInformation)args.Result);
                }
            };
            worker.RunWorkerAsync();
            return true;
        }

        #endregion

        #region Video image

        /// <summary>
        /// Starts reading one video image (image.cgi) on a BackgroundWorker. <see cref="VideoImageCompleted"/>
        /// is called from the worker thread, with IntPtr.Zero and 0 when the request failed.
        /// </summary>
        /// <param name="videoImageParameter">Image parameters (none used at present).</param>
        /// <returns>true when the request was started.</returns>
        public bool GetVideoImage(VideoImageParameter videoImageParameter)
        {
            int serialNumber = Interlocked.Increment(ref this.videoImageSerialNumber);
            string command = "-wvhttp-01-/image.cgi?s=" + this.sessionID;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                byte[] jpeg = null;
                try
                {
                    jpeg = new Request(this.connectionData).GetBytes(command);
                }
                catch (Exception exception)
                {
                    WVHttpManager.CloseErrorResponse(exception);
                }

                // The handler is read now, so one cleared meanwhile is not called.
                VideoImageCompletedDelegate completed = this.VideoImageCompleted;
                if (completed == null)
                {
                    return;
                }

                if (jpeg == null || jpeg.Length == 0)
                {
                    completed(serialNumber, IntPtr.Zero, 0);
                    return;
                }

                IntPtr jpegImageData = Marshal.AllocCoTaskMem(jpeg.Length);
                Marshal.Copy(jpeg, 0, jpegImageData, jpeg.Length);
                completed(serialNumber, jpegImageData, jpeg.Length);
            };
            worker.RunWorkerAsync();
            return true;
        }

        #endregion

        #region Camera control

        /// <summary>
        /// Sends the set members of the parameter to the camera (control.cgi) on a BackgroundWorker.
        /// </summary>
        /// <param name="controlCameraParameter">Settings to send.</param>
        /// <returns>true when the request was started; false when nothing is set.</returns>
        public bool ControlCamera(ControlCameraParameter controlCameraParameter)
        {
            return this.ControlCamera(false, controlCameraParameter);
        }

        /// <summary>
        /// Sends the set members of the parameter to the camera (control.cgi).
        /// </summary>
        /// <param name="isSync">true to send on the calling thread; false to send on a BackgroundWorker (errors are dropped).</param>
        /// <param name="controlCameraParameter">Settings to send.</param>
        /// <returns>Synchronous: true when the reply is 200 OK. Asynchronous: true when started.
        /// false when nothing is set or the synchronous request failed.</returns>
        public bool ControlCamera(bool isSync, ControlCameraParameter controlCameraParameter)
        {
            string query = WVHttpManager.GetControlQuery(controlCameraParameter);
            if (query.Length == 0)
            {
                return false;
            }

            string command = "-wvhttp-01-/control.cgi?s=" + this.sessionID + query;
            if (isSync)
            {
                return this.SendDroppingError(command);
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, args) => this.SendDroppingError(command);
            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Builds the "&amp;key=value" part of control.cgi from the set members of the parameter.
        /// </summary>
        /// <param name="parameter">Settings to send.</param>
        /// <returns>The query part; empty when nothing is set.</returns>
        private static string GetControlQuery(ControlCameraParameter parameter)
        {
            if (parameter == null)
            {
                return string.Empty;
            }

            string query = string.Empty;
            if (parameter.Exposure == ControlCameraParameter.ExposureMode.Auto)
            {
                query += "&c.1.exp=auto";
            }

            if (parameter.AEBrightness != int.MinValue)
            {
                query += "&c.1.ae.brightness=" + parameter.AEBrightness.ToString(CultureInfo.InvariantCulture);
            }

            switch (parameter.Focus)
            {
                case ControlCameraParameter.FocusMode.Auto: query += "&c.1.focus=auto"; break;
                case ControlCameraParameter.FocusMode.ManualFocus: query += "&c.1.focus=manual"; break;
                case ControlCameraParameter.FocusMode.Infinity: query += "&c.1.focus=infinity"; break;
                case ControlCameraParameter.FocusMode.SingleAF: query += "&c.1.focus.action=oneshot"; break;
                case ControlCameraParameter.FocusMode.FocusNear: query += "&c.1.focus.action=near"; break;
                case ControlCameraParameter.FocusMode.FocusFar: query += "&c.1.focus.action=far"; break;
                case ControlCameraParameter.FocusMode.FocusStop: query += "&c.1.focus.action=stop"; break;
            }

            switch (parameter.IS)
            {
                case ControlCameraParameter.ISType.NoIS: query += "&c.1.is=nois"; break;
                case ControlCameraParameter.ISType.OpticalIS: query += "&c.1.is=opticalis"; break;
                case ControlCameraParameter.ISType.ElectronicIS: query += "&c.1.is=electronicis"; break;
                case ControlCameraParameter.ISType.ON: query += "&c.1.is=on"; break;
            }

            switch (parameter.DayNightFocus)
            {
                case ControlCameraParameter.DayNightFocusMode.Compensation: query += "&c.1.dn.focus=compensation"; break;
                case ControlCameraParameter.DayNightFocusMode.OneShotAF: query += "&c.1.dn.focus=oneshotaf"; break;
            }

            if (parameter.DayNightFocusValue != int.MinValue)
            {
                query += "&c.1.dn.focus.value=" + parameter.DayNightFocusValue.ToString(CultureInfo.InvariantCulture);
            }

            return query;
        }

        #endregion

        /// <summary>
        /// Sends a command whose reply lines are not needed; an error is dropped.
        /// </summary>
        /// <param name="command">Path and query after the host.</param>
        /// <returns>true when the reply status is 200 OK; false when it is not or the request failed.</returns>
        private bool SendDroppingError(string command)
        {
            try
            {
                return new Request(this.connectionData).Send(command, null);
            }
            catch (Exception exception)
            {
                WVHttpManager.CloseErrorResponse(exception);
                return false;
            }
        }

        /// <summary>
        /// Closes the error reply carried by a dropped WebException so its connection is released.
        /// </summary>
        /// <param name="exception">The dropped exception.</param>
        private static void CloseErrorResponse(Exception exception)
        {
            WebException webException = exception as WebException;
            if (webException != null && webException.Response != null)
            {
                webException.Response.Close();
            }
        }

        /// <summary>
        /// One request to the camera server.
        /// </summary>
        private sealed class Request : HttpProtocol
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="connectionData">Camera server to talk to.</param>
            public Request(ConnectionData connectionData)
                : base(connectionData)
            {
            }

            /// <summary>
            /// Sends the command and reads the reply lines.
            /// </summary>
            /// <param name="command">Path and query after the host.</param>
            /// <param name="lines">Receives the reply lines; may be null.</param>
            /// <returns>true when the reply status is 200 OK.</returns>
            public bool Send(string command, List<string> lines)
            {
                try
                {
                    if (!this.Connect(commandAfterHost: command, requestSetting: new RequestSettings()))
                    {
                        return false;
                    }

                    string line;
                    while ((line = this.ReadLine()) != string.Empty)
                    {
                        if (lines != null)
                        {
                            lines.Add(line);
                        }
                    }

                    return true;
                }
                finally
                {
                    this.Disconnect();
                }
            }

            /// <summary>
            /// Sends the command and reads the reply body as bytes.
            /// </summary>
            /// <param name="command">Path and query after the host.</param>
            /// <returns>The body; null when the reply status is not 200 OK.</returns>
            public byte[] GetBytes(string command)
            {
                try
                {
                    return this.Connect(commandAfterHost: command, requestSetting: new RequestSettings()) ? this.ReadAllBytes() : null;
                }
                finally
                {
                    this.Disconnect();
                }
            }
        }
    }
}
