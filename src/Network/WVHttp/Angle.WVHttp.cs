namespace Angle.Network.WVHttp
{

    using Selnevel.Common.NetWork;
    using Selnevel.Common.NetWork.WVHttp;

    /// <summary>
    /// Angle using WV-HTTP protocol manager class
    /// </summary>
    public class WVHttpManagerForAngle : WVHttpManager
    {
        /// <summary>
        /// Connection data
        /// </summary>
        private ConnectionDataForAngle currentConnectionData;

        /// <summary>
        /// Gets or sets ControlAngle delegate
        /// </summary>
        public ControlAngle.ControlAngleCompletedDelegate ControlAngleCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ControlAngle caneceled event for BackgroundWorker
        /// </summary>
        public HttpProtocol.CancelDelegate ControlAngleCancelled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ControlAngle exception event for BackgroundWorker.
        /// </summary>
        public HttpProtocol.ExceptionDelegate ControlAngleExcept
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ControlDiagnose delegate
        /// </summary>
        public ControlDiagnose.ControlDiagnoseCompletedDelegate ControlDiagnoseCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ControlDiagnose exception event for BackgroundWorker.
        /// </summary>
        public HttpProtocol.ExceptionDelegate ControlDiagnoseExcept
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets StartPlatformReset delegate
        /// </summary>
        public ResetPlatform.ResetPlatformCompletedDelegate ResetPlatformCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ResetPlatform exception event for BackgroundWorker.
        /// </summary>
        public HttpProtocol.ExceptionDelegate ResetPlatformExcept
        {
            get;
            set;
        }

        /// <summary>
        /// Connection data of currnet using camera.
        /// </summary>
        public ConnectionDataForAngle CurrentConnectionData
        {
            get { return currentConnectionData; }
        }

        /// <summary>
        /// Save registry flag.
        /// </summary>
        public bool IsSaveRegistry;
        
        /// <summary>
        /// Constructor of WVHttpManagerForAngle class.
        /// </summary>
        /// <param name="connectionData">Connection data</param>
        public WVHttpManagerForAngle(ConnectionDataForAngle connectionData)
            : base(connectionData, true)
        {
            // The typed connection data is kept for CurrentConnectionData, and the same object is
            // also handed to the base manager.
            currentConnectionData = connectionData;
        }

        /// <summary>
        /// Control Angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <returns>ControlAngle result (true: start OK, false: start NG)</returns>
        public bool ControlAngle(ControlAngleParameter controlAngleParameter)
        {
           
            return ControlAngle(controlAngleParameter, null);
        }

        /// <summary>
        /// Control Angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <param name="requestSetting">Request setting</param>
        /// <returns>ControlAngle result (true: start OK, false: start NG)</returns>
        public bool ControlAngle(ControlAngleParameter controlAngleParameter, RequestSettings requestSetting)
        {
            // Each call makes a new ControlAngle, so the busy check in StartControlAngle never
            // sees an earlier request and calls made here can overlap.
            ControlAngle controlAngle = new ControlAngle(this.connectionData);

            if (controlAngleParameter != null)
            {
                // The manager's current session ID overwrites any SessionID the caller set,
                // changing the caller's object.
                controlAngleParameter.SessionID = base.SessionID;
            }

            // Callbacks are copied as they are when the call starts; later changes to these
            // properties do not affect requests already started.
            controlAngle.ControlAngleCompleted = this.ControlAngleCompleted;
            controlAngle.Cancelled = this.ControlAngleCancelled;
            controlAngle.Except = this.ControlAngleExcept;
            return controlAngle.StartControlAngle(controlAngleParameter, requestSetting);
        }

        /// <summary>
        /// Control Angle sync.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <returns>ControlAngle result</returns>
        public ControlAngleParameter ControlAngleSync(ControlAngleParameter controlAngleParameter)
        {
            return ControlAngleSync(controlAngleParameter, null);
        }

        /// <summary>
        /// Control Angle sync.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <param name="requestSetting">Request setting</param>
        /// <returns>ControlAngle result</returns>
        public ControlAngleParameter ControlAngleSync(ControlAngleParameter controlAngleParameter, RequestSettings requestSetting)
        {
            ControlAngle controlAngle = new ControlAngle(this.connectionData);

            if (controlAngleParameter != null)
            {
                // The caller's SessionID is replaced with the manager's session before the request
                // is sent.
                controlAngleParameter.SessionID = base.SessionID;
            }

            return controlAngle.ControlAngleSync(controlAngleParameter, requestSetting);
        }

        /// <summary>
        /// Control Diagnose.
        /// </summary>
        /// <returns>ControlDiagnose result (true: start OK, false: start NG)</returns>
        public bool ControlDiagnose()
        {
            return this.ControlDiagnose(null);
        }

        /// <summary>
        /// Control Diagnose.
        /// </summary>
        /// <param name="requestSetting">Request Setting</param>
        /// <returns>ControlDiagnose result (true: start OK, false: start NG)</returns>
        public bool ControlDiagnose(RequestSettings requestSetting)
        {
            // A new instance per call, so diagnose requests are not serialized here.
            ControlDiagnose controlDiagnose = new ControlDiagnose(this.connectionData);

            // Cancellation has no handler wired here, so a cancelled diagnose runs no callback.
            controlDiagnose.ControlDiagnoseCompleted = this.ControlDiagnoseCompleted;
            controlDiagnose.Except = this.ControlDiagnoseExcept;

            return controlDiagnose.StartControlDiagnose(requestSetting);
        }

        /// <summary>
        /// StartPlatformReset.
        /// </summary>
        /// <param name="cameraID">Camera ID</param>
        /// <returns>StartPlatformReset result (true: start OK, false: start NG)</returns>
        public bool ResetPlatform(int cameraID)
        {
            return this.ResetPlatform(cameraID, null);
        }

        /// <summary>
        /// StartPlatformReset.
        /// </summary>
        /// <param name="cameraID">Camera ID</param>
        /// <param name="requestSetting">Request setting</param>
        /// <returns>StartPlatformReset result (true: start OK, false: start NG)</returns>
        public bool ResetPlatform(int cameraID, RequestSettings requestSetting)
        {
            ResetPlatform resetPlatform = new ResetPlatform(this.connectionData);

            // Only the completion and error callbacks exist for reset, because its worker cannot
            // be cancelled.
            resetPlatform.ResetPlatformCompleted = this.ResetPlatformCompleted;
            resetPlatform.Except = this.ResetPlatformExcept;

            return resetPlatform.StartResetPlatform(cameraID, requestSetting);

        }
    }
}
