/*
 * Requests the camera's diagnostic readings on a BackgroundWorker and reports them as a
 * ControlDiagnoseParameter through the completion delegates. StartControlDiagnose starts the
 * worker. ControlDiagnoseWorker sends the fixed diagnose path through the inherited Connect, reads
 * lines until ReadLine returns an empty string and calls Disconnect in its finally block.
 * ControlDiagnoseWorkerCompleted then calls one of Cancelled, Except or ControlDiagnoseCompleted.
 * There is no synchronous variant.
 */
namespace Angle.Network.WVHttp
{
    using System;
    using System.ComponentModel;
    using Selnevel.Common.NetWork;

    /// <summary>
    /// Control diagnose class
    /// </summary>
    public class ControlDiagnose : HttpProtocol
    {
        /// <summary>
        /// Control diagnose delegate
        /// </summary>
        /// <param name="controlDiagnoseParameter">Control diagnose parameter</param>
        public delegate void ControlDiagnoseCompletedDelegate(ControlDiagnoseParameter controlDiagnoseParameter);

        /// <summary>
        /// Control diagnose event
        /// </summary>
        public ControlDiagnoseCompletedDelegate ControlDiagnoseCompleted;

        /// <summary>
        /// Constructor of ControlDiagnose class
        /// </summary>
        /// <param name="connectionData">Connection data</param>
        public ControlDiagnose(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Start Control diagnose.
        /// </summary>
        /// <returns>StartControlDiagnose result (true: start OK, false: start NG)</returns>
        public bool StartControlDiagnose()
        {
            // A null setting makes the worker connect with a new default RequestSettings.
            return this.StartControlDiagnose(null);
        }

        /// <summary>
        /// Start Control diagnose.
        /// </summary>
        /// <param name="requestSetting">requestSetting</param>
        /// <returns>StartControlDiagnose result (true: start OK, false: start NG)</returns>
        public bool StartControlDiagnose(RequestSettings requestSetting)
        {
            // While an earlier request on this instance is still running, the call returns false
            // and nothing is queued.
            if ((this.backgroundWorker != null) && (this.backgroundWorker.IsBusy))
            {
                return false;
            }

            // A new worker per request keeps handlers from attaching twice; cancellation support
            // is what lets CancellationPending become true in the loop below.
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.ControlDiagnoseWorker);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ControlDiagnoseWorkerCompleted);
            // The settings object is the whole worker argument, read back with an as cast in
            // ControlDiagnoseWorker.
            this.backgroundWorker.RunWorkerAsync(requestSetting);

            // True means only that the request started; readings or errors come through the
            // delegates.
            return true;
        }

        /// <summary>
        /// Control diagnose worker
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ControlDiagnoseWorker(object sender, DoWorkEventArgs args)
        {
            RequestSettings requestSetting = args.Argument as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                // Connect camera by command
                if (this.Connect("-wvhttp-01-/diagnose.cgi", requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    // Readings missing from the reply stay at int.MinValue, which the
                    // ControlDiagnoseParameter constructor sets.
                    ControlDiagnoseParameter controlDiagnoseParameterData = new ControlDiagnoseParameter();
                    string str = string.Empty;
                    string[] splitChar = { "==", ":=" };

                    // Get control diagnose resutl response data
                    while (string.Empty != (str = this.ReadLine()))
                    {
                        // Cancel if specified
                        if (worker.CancellationPending)
                        {
                            // Leaving Result unset here sends the completion handler down the
                            // Cancelled branch.
                            args.Cancel = true;
                            break;
                        }

                        // Analyze return value of data record
                        string[] readData = str.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                        // Lines that do not split on == or := into exactly two parts are skipped.
                        // Keys are tested by suffix in the order temperature, pan.count,
                        // tilt.count, rotate.count, zoom.count, and only the first match is
                        // stored.
                        if (readData.Length == 2)
                        {
                            // Set data
                            if (readData[0].EndsWith("temperature"))
                            {
                                // For a line ending temperature==300 this stores 300, and
                                // TemperatureDegreeCelsius then reports 27. A non-numeric value
                                // makes int.Parse throw, which reaches Except unless cancellation
                                // is pending.
                                controlDiagnoseParameterData.Temperature = int.Parse(readData[1]);
                            }
                            else if (readData[0].EndsWith("pan.count"))
                            {
                                controlDiagnoseParameterData.PanCount = int.Parse(readData[1]);
                            }
                            else if (readData[0].EndsWith("tilt.count"))
                            {
                                controlDiagnoseParameterData.TiltCount = int.Parse(readData[1]);
                            }
                            else if (readData[0].EndsWith("rotate.count"))
                            {
                                controlDiagnoseParameterData.RotateCount = int.Parse(readData[1]);
                            }
                            else if (readData[0].EndsWith("zoom.count"))
                            {
                                controlDiagnoseParameterData.ZoomCount = int.Parse(readData[1]);
                            }
                        }
                    }

                    // Left unset when Connect returns false, so ControlDiagnoseCompleted then
                    // receives null.
                    args.Result = controlDiagnoseParameterData;
                }
            }
            catch (Exception e)
            {
                // An exception while cancellation is pending is reported through Cancelled rather
                // than Except.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    // Rethrowing lets BackgroundWorker hand the exception to the completion
                    // handler as args.Error.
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
        /// Control diagnose worker completed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="args">Do work event arguments</param>
        private void ControlDiagnoseWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args != null)
            {
                // Cancelled and Error are tested before Result, since reading Result of a
                // cancelled or failed worker throws; an unset delegate is skipped.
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
                else if (null != this.ControlDiagnoseCompleted)
                {
                    // The as cast yields null when the worker left Result unset.
                    this.ControlDiagnoseCompleted(args.Result as ControlDiagnoseParameter);
                }
            }
        }
    }
}
