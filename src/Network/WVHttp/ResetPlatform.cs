namespace Angle.Network.WVHttp
{
    using System;
    using System.ComponentModel;
    using Selnevel.Common.NetWork;

    /// <summary>
    /// ResetPlatform class
    /// </summary>
    public class ResetPlatform : HttpProtocol
    {
        /// <summary>
        /// ResetPlatform complete delegate
        /// </summary>
        public delegate void ResetPlatformCompletedDelegate();

        /// <summary>
        /// ResetPlatform complete event
        /// </summary>
        public ResetPlatformCompletedDelegate ResetPlatformCompleted;

        /// <summary>
        /// Constructor  of ResetPlatform class
        /// </summary>
        /// <param name="connectionData">Connection data</param>
        public ResetPlatform(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Start ResetPlatform
        /// </summary>
        /// <param name="cameraID">Camera ID</param>
        /// <returns>StartPlatformReset result (true: start OK, false: start NG)</returns>
        public bool StartResetPlatform(int cameraID)
        {
            return this.StartResetPlatform(cameraID, null);
        }

        /// <summary>
        /// Start ResetPlatform
        /// </summary>
        /// <param name="cameraID">Camera ID</param>
        /// <param name="requestSetting">Request Setting</param>
        /// <returns>StartPlatformReset result (true: start OK, false: start NG)</returns>
        public bool StartResetPlatform(int cameraID, RequestSettings requestSetting)
        {
            // A reset while an earlier one is still running on this instance is refused.
            if ((this.backgroundWorker != null) && (this.backgroundWorker.IsBusy))
            {
                return false;
            }

            // Cancellation is not enabled for this worker, so a reset cannot be cancelled and the
            // completion handler does not check for it.
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.ResetPlatformWorker);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ResetPlatformWorkerCompleted);
            // Packed as one array because RunWorkerAsync takes a single argument; the worker reads
            // index 0 as the camera ID and index 1 as the settings.
            object cameraIDSetInfo = new object[] { cameraID, requestSetting };
            this.backgroundWorker.RunWorkerAsync(cameraIDSetInfo);

            return true;
        }

        /// <summary>
        /// ResetPlatform worker
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ResetPlatformWorker(object sender, DoWorkEventArgs args)
        {
            object[] argumentList = args.Argument as object[];

            // int.MinValue means no camera ID was given, and then the command is sent without a
            // camera_id parameter.
            int cameraID = int.MinValue;
            if ((argumentList != null)
                && (argumentList[0] is int))
            {
                cameraID = (int)argumentList[0];
            }
            RequestSettings requestSettings = argumentList[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                String command = @"-wvhttp-01-/PlatformReset";
                // Any other value, negative ones included, is sent as is, for example
                // "-wvhttp-01-/PlatformReset?camera_id=2".
                if (cameraID != int.MinValue)
                {
                    command = command + "?" + "camera_id=" + cameraID.ToString();
                }

                // Connect camera by command
                if (Connect(command, requestSettings == null ? new RequestSettings() : requestSettings))
                {
                    // The reply body is read to the end and discarded; only whether the request
                    // succeeds matters.
                    ReadAll();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Disconnect
                this.Disconnect();
            }
        }

        /// <summary>
        /// ResetPlatform worker completed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ResetPlatformWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Completion is reported only when there was no error; an error goes to Except
            // instead.
            if (args != null)
            {
                if (args.Error != null)
                {
                    if (null != this.Except)
                    {
                        this.Except(args.Error);
                    }
                }
                else if (null != this.ResetPlatformCompleted)
                {
                    this.ResetPlatformCompleted();
                }
            }
        }

    }
}
