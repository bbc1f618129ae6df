/*
 * Sends an angle request to a camera over the inherited HttpProtocol connection and turns the
 * reply lines into a ControlAngleParameter, either on a BackgroundWorker or on the caller's
 * thread. GetCommandString builds the request path from the parameter's non-empty fields. Connect
 * sends it, ReadLine is then read until it returns an empty string, and Disconnect runs in every
 * finally block. The asynchronous path reports through exactly one of ControlAngleCompleted,
 * Cancelled or Except from the worker's completion handler, while ControlAngleSync returns the
 * result or null. Both paths parse replies the same way: each line is split into key and value on
 * "==" or ":=", the key's suffix picks the field, and the first key whose first dot-separated part
 * is "c" sets CameraNumber.
 */
namespace Angle.Network.WVHttp
{
    using System;
    using System.ComponentModel;
    using Selnevel.Common.NetWork;

    /// <summary>
    /// Control angle class
    /// </summary>
    public class ControlAngle : HttpProtocol
    {
        /// <summary>
        /// ControlAngle complete delegate
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        public delegate void ControlAngleCompletedDelegate(ControlAngleParameter controlAngleParameter);

        /// <summary>
        /// ControlAngle complete event
        /// </summary>
        public ControlAngleCompletedDelegate ControlAngleCompleted;

        /// <summary>
        /// Constructor of ControlAngle class
        /// </summary>
        /// <param name="connectionData">Connection data</param>
        public ControlAngle(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Start Control angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <returns>StartControlAngle result (true: start OK, false: start NG)</returns>
        public bool StartControlAngle(ControlAngleParameter controlAngleParameter)
        {
            // Passing null here makes the worker fall back to a new default RequestSettings when
            // it connects.
            return this.StartControlAngle(controlAngleParameter, null);
        }

        /// <summary>
        /// Start Control angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <param name="requestSetting">Request Setting</param>
        /// <returns>StartControlAngle result (true: start OK, false: start NG)</returns>
        public bool StartControlAngle(ControlAngleParameter controlAngleParameter, RequestSettings requestSetting)
        {
            // Only one request per instance may run at a time: while the previous worker is busy
            // the call returns false and the running request is left alone. WVHttpManagerForAngle
            // creates a new ControlAngle for every call, so this matters only when one instance is
            // reused.
            if ((this.backgroundWorker != null) && (this.backgroundWorker.IsBusy))
            {
                return false;
            }

            // A null parameter is rejected before any worker exists, so no callback fires for it.
            if (controlAngleParameter == null)
            {
                return false;
            }

            // A fresh worker per request keeps the DoWork and RunWorkerCompleted handlers of an
            // earlier request from being attached a second time.
            this.backgroundWorker = new BackgroundWorker();
            // Without this flag, CancelAsync on the worker throws InvalidOperationException and
            // CancellationPending never becomes true.
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.ControlAngleWorker); 
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ControlAngleWorkerCompleted);
            // The parameter and the settings travel as one object array; ControlAngleWorker reads
            // them back by position 0 and 1, so this order must match.
            object controlAngleParameterInfo = new object[] { controlAngleParameter, requestSetting };
            this.backgroundWorker.RunWorkerAsync(controlAngleParameterInfo);
            
            // True means only that the request was started; the outcome arrives later through one
            // of the delegates.
            return true;
        }

        /// <summary>
        /// Control angle worker
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ControlAngleWorker(object sender, DoWorkEventArgs args)
        {
            // Unpacks the array built in StartControlAngle; a null requestSetting stays null here
            // and is replaced by a default RequestSettings at Connect.
            object[] argumentList = args.Argument as object[];
            ControlAngleParameter controlAngleParameter = argumentList[0] as ControlAngleParameter;
            RequestSettings requestSettings = argumentList[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                // Connect camera by command
                if (this.Connect(this.GetCommandString(controlAngleParameter), requestSettings == null ? new RequestSettings() : requestSettings))
                {
                    // A new object collects the reply, so any field the camera does not return
                    // keeps the constructor defaults: empty strings and CameraNumber int.MinValue.
                    ControlAngleParameter controlAngleParameterData = new ControlAngleParameter();
                    string str = string.Empty;
                    // Either separator ends the key, so a line such as c.1.pan==1234 or
                    // c.1.pan:=1234 yields the key c.1.pan and the value 1234.
                    string[] splitChar = { "==", ":=" };

                    // Get control angle resutl response data
                    while (string.Empty != (str = this.ReadLine()))
                    {
                        // Cancel if specified
                        if (worker.CancellationPending)
                        {
                            // Setting Cancel without a Result makes the completion handler see
                            // Cancelled and call the Cancelled delegate instead of
                            // ControlAngleCompleted.
                            args.Cancel = true;
                            break;
                        }

                        // Analyze return value of data record
                        string[] readData = str.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                        // Lines that do not split into exactly two parts are ignored. Keys are
                        // tested by suffix in the order pan, tilt, rotate, zoom, so one line sets
                        // at most one of these fields, and a later line with the same suffix
                        // overwrites an earlier value.
                        if (readData.Length == 2)
                        {
                            // Pan value analysis
                            if (readData[0].EndsWith("pan"))
                            {
                                controlAngleParameterData.Pan = readData[1];
                            }
                            else if (readData[0].EndsWith("tilt"))
                            {
                                controlAngleParameterData.Tilt = readData[1];
                            }
                            else if (readData[0].EndsWith("rotate"))
                            {
                                controlAngleParameterData.Rotate = readData[1];
                            }
                            else if (readData[0].EndsWith("zoom"))
                            {
                                controlAngleParameterData.Zoom = readData[1];
                            }

                            // Analyze camera numuber
                            if (controlAngleParameterData.CameraNumber == int.MinValue)
                            {
                                // CameraNumber is only set while it still holds the int.MinValue
                                // sentinel, so the first qualifying key wins; for c.1.pan the
                                // parts are c, 1 and pan, giving CameraNumber 1.
                                string[] keyParts = readData[0].Split(new char[] { '.' });
                                if ((keyParts.Length >= 2) && (keyParts[0].CompareTo("c") == 0))
                                {
                                    // A non-numeric second part, as in c.x.pan, makes int.Parse
                                    // throw, which ends the read and goes to the catch below.
                                    controlAngleParameterData.CameraNumber = int.Parse(keyParts[1]);
                                }
                            }
                        }
                    }

                    // When Connect returns false this line is skipped and Result stays null, so
                    // ControlAngleCompleted is then called with null.
                    args.Result = controlAngleParameterData;
                }
            }
            catch (Exception e)
            {
                // An exception raised while cancellation is pending is reported as a cancel, not
                // as an error.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    // Rethrowing lets BackgroundWorker place the exception in
                    // RunWorkerCompletedEventArgs.Error, which leads to the Except delegate.
                    throw e;
                }
            }
            finally
            {
                // Disconnect
                this.Disconnect();
            }
        }

        /// <summary>
        /// Control angle worker completed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ControlAngleWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // BackgroundWorker raises RunWorkerCompleted on the synchronization context captured
            // by RunWorkerAsync, such as a UI thread, so the delegates run there.
            if (args != null)
            {
                // Cancelled and Error are checked before Result because reading Result of a
                // cancelled or failed worker throws; only one delegate is called, and an unset
                // delegate is skipped.
                if (args.Cancelled)
                {
                    if (null != this.Cancelled)
                    {
                        this.Cancelled();
                    }
                }
                else if (args.Error != null)
                {
                    if (null != this.Except)
                    {
                        this.Except(args.Error);
                    }
                }
                else if (null != this.ControlAngleCompleted)
                {
                    // The as cast passes null when the worker set no Result, as after a failed
                    // Connect.
                    this.ControlAngleCompleted(args.Result as ControlAngleParameter);
                }
            }
        }


        /// <summary>
        /// Exec Control angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <returns>Control angle result (null: NG, not null: OK)</returns>
        public ControlAngleParameter ControlAngleSync(ControlAngleParameter controlAngleParameter)
        {
            return this.ControlAngleSync(controlAngleParameter, null);
        }

        /// <summary>
        /// Exec Control angle.
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <param name="requestSetting">Request Setting</param>
        /// <returns>Control angle result (null: NG, not null: OK)</returns>
        public ControlAngleParameter ControlAngleSync(ControlAngleParameter controlAngleParameter, RequestSettings requestSetting)
        {
            // Stays null for a null parameter, a failed Connect or any exception, which is how
            // callers tell failure from success.
            ControlAngleParameter controlAngleResult = null;
            if (controlAngleParameter != null)
            {
                // Unlike the worker, this path never checks cancellation and turns every
                // exception, including a FormatException from int.Parse, into a null result.
                try
                {
                    // Connect camera by command
                    if (this.Connect(this.GetCommandString(controlAngleParameter), requestSetting == null ? new RequestSettings() : requestSetting)) 
                    {
                        // Parsing mirrors ControlAngleWorker: lines split on == or :=, fields
                        // matched by key suffix, and the first key starting with c. sets
                        // CameraNumber.
                        controlAngleResult = new ControlAngleParameter();
                        string str = string.Empty;
                        string[] splitChar = { "==", ":=" };

                        // Get control angle resutl response data
                        while (string.Empty != (str = this.ReadLine()))
                        {
                            // Analyze return value of data record
                            string[] readData = str.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                            if (readData.Length == 2)
                            {
                                // Pan value analysis
                                if (readData[0].EndsWith("pan"))
                                {
                                    controlAngleResult.Pan = readData[1];
                                }
                                else if (readData[0].EndsWith("tilt"))
                                {
                                    controlAngleResult.Tilt = readData[1];
                                }
                                else if (readData[0].EndsWith("rotate"))
                                {
                                    controlAngleResult.Rotate = readData[1];
                                }
                                else if (readData[0].EndsWith("zoom"))
                                {
                                    controlAngleResult.Zoom = readData[1];
                                }

                                // Analyze camera numuber
                                if (controlAngleResult.CameraNumber == int.MinValue)
                                {
                                    string[] keyParts = readData[0].Split(new char[] { '.' });
                                    if ((keyParts.Length >= 2) && (keyParts[0].CompareTo("c") == 0))
                                    {
                                        controlAngleResult.CameraNumber = int.Parse(keyParts[1]);
                                    }
                                }
                            }
                        }
                    }
                }
                catch 
                {
                    controlAngleResult = null;
                }
                finally
                {
                    // Disconnect
                    this.Disconnect();
                }
            }

            return controlAngleResult;
        }

        /// <summary>
        /// Get command string from control angle parameter
        /// </summary>
        /// <param name="controlAngleParameter">Control angle parameter</param>
        /// <returns>Command string</returns>
        private string GetCommandString(ControlAngleParameter controlAngleParameter)
        {
            // Every command begins with this fixed path and the question mark even when nothing
            // follows, so an all-empty parameter yields a path ending in ?.
            string command = "-wvhttp-01-/angle.cgi?";
            // Decides whether an & separator is needed before the next name=value pair.
            bool firstParameter = true;

            if (controlAngleParameter != null)
            {
                // Set session number
                if (!string.IsNullOrEmpty(controlAngleParameter.SessionID))
                {
                    // The session ID always goes first as s=...; through WVHttpManagerForAngle it
                    // is the manager's SessionID.
                    command = command + "s" + "=" + controlAngleParameter.SessionID;
                    firstParameter = false;
                }

                // Set pan
                if (!string.IsNullOrEmpty(controlAngleParameter.Pan))
                {
                    if (!firstParameter)
                    {
                        command = command + "&";
                    }
                    firstParameter = false;
                    // Values are appended as they are, in the fixed order s, pan, tilt, rotate,
                    // zoom, and null or empty ones are left out.
                    command = command + "pan" + "=" + controlAngleParameter.Pan;
                }

                // Set Tilt
                if (!string.IsNullOrEmpty(controlAngleParameter.Tilt))
                {
                    if (!firstParameter)
                    {
                        command = command + "&";
                    }
                    firstParameter = false;
                    command = command + "tilt" + "=" + controlAngleParameter.Tilt;
                }

                // Set Rotate
                if (!string.IsNullOrEmpty(controlAngleParameter.Rotate))
                {
                    if (!firstParameter)
                    {
                        command = command + "&";
                    }
                    firstParameter = false;
                    command = command + "rotate" + "=" + controlAngleParameter.Rotate;
                }

                // Set zoom
                if (!string.IsNullOrEmpty(controlAngleParameter.Zoom))
                {
                    if (!firstParameter)
                    {
                        command = command + "&";
                    }
                    firstParameter = false;
                    command = command + "zoom" + "=" + controlAngleParameter.Zoom;
                }
            }

            // Example: SessionID A1, Pan 100, empty Tilt and Rotate, Zoom 50 gives
            // -wvhttp-01-/angle.cgi?s=A1&pan=100&zoom=50.
            return command;
        }
    }
}
