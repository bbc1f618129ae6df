using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using Angle.Network.WVHttp;
using Angle.Tools;
using Selnevel.Common.Tools;
using Microsoft.Win32;

namespace Angle
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// message box delegate
        /// </summary>
        /// <param name="msgCode">message code</param>
        /// <param name="errorInfo">error information</param>
        /// <returns>message box result</returns>
        private delegate MessageBoxResult ShowMessageBoxDelegate(AngleMessageManager.MessageCode msgCode, string errorInfo);

        /// <summary>
        /// app name
        /// </summary>
        private const string APP_NAME = "Angle";

        /// <summary>
        /// accept the dangerous connection 
        /// </summary>
        public bool IsSSLChecked = false;

        /// <summary>
        /// hash of the certificate the user accepted
        /// </summary>
        private string acceptedCertificateHash = null;

        /// <summary>
        /// exclusive start control
        /// </summary>
        ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// <summary>
        /// WHttp manager
        /// </summary>
        public WVHttpManagerForAngle WVHttpMan { get; set; }
        /// <summary>
        /// message box
        /// </summary>
        public AngleMessageManager MyMessageBox { get; set; }

        /// <summary>
        /// show message event
        /// </summary>
        private ShowMessageBoxDelegate ShowMessageEvent;
        
        /// <summary>
        /// disconnect event
        /// </summary>
        public MainWindow.DisconnectCameraDelegate2 DisconnectEvent;

        /// <summary>
        /// disconnect message flag
        /// </summary>
        bool isDisconnectMessage = false;
  
        /// <summary>
        /// camera move message flag
        /// </summary>
        bool isCameraMoveMessage = false;

        /// <summary>
        /// resume timer
        /// </summary>
        DispatcherTimer resumeTimer = new DispatcherTimer();

        /// <summary>
        /// IS state
        /// </summary>
        public int ISState = -1;

        /// <summary>
        /// dose the camera flip?
        /// </summary>
        public bool IsImageFlip = false;

        /// <summary>
        /// dose the camera have digital zoom?
        /// </summary>
        public bool IsDigitalZoomUsed = false;

        /// <summary>
        /// dose the camera support M mode?
        /// </summary>
        public bool IsMSeries = false;

        /// <summary>
        /// dose the camera support China spec?
        /// </summary>
        public bool IsChinaSpecVersion = false;

        /// <summary>
        /// dose the camera support daynight one shot AF?
        /// </summary>
        public bool IsDaynightOneShotAF = false;

        /// <summary>
        /// SetForegroundWindow
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Initializes a new instance of the App class.
        /// </summary>
        public App()
        {
            // A zero interval makes the one-shot timer tick at the dispatcher's first opportunity
            // after Start.
            this.resumeTimer.Interval = TimeSpan.FromMilliseconds(0.0);
            this.resumeTimer.Tick += new EventHandler(ResumeTimerEvent);

            this.MyMessageBox = new AngleMessageManager();
            //start the exclusive process
            this.exclusiveStartControl.MutexName = App.APP_NAME;
            // Start fails when another copy already holds the mutex. In that case none of the
            // handlers below are registered.
            if (this.exclusiveStartControl.Start())
            {
                //initialize the system events
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                //initialize the HTTP
                ServicePointManager.DefaultConnectionLimit = 16;
                // This callback applies process-wide to every HTTPS request made through
                // ServicePointManager, not only camera connections.
                ServicePointManager.ServerCertificateValidationCallback = this.OnRemoteCertificateValidationCallback;
                //from proxy setting "DIRECT"change to "none"
                WebRequest.DefaultWebProxy = null;

                //initialize the show message event
                this.ShowMessageEvent += new ShowMessageBoxDelegate(this.MyMessageBox.Show);
            }            
            else
            {
                //get the previous process
                Process proc = App.GetPreviousProcess();
                if (null != proc)
                {
                    // The other copy may have no main window yet, and then the handle is zero.
                    if (IntPtr.Zero != proc.MainWindowHandle)
                    {
                        //move the windows to top
                        App.SetForegroundWindow(proc.MainWindowHandle);
                    }
                }
                // Ends this second copy right away, so it never shows a window.
                this.Shutdown();
            }
        }

        /// <summary>
        /// Get previous process
        /// </summary>
        /// <returns>previous process</returns>
        private static Process GetPreviousProcess()
        {
            // previos process
            Process preProcess = null;

            // current process
            Process currentProc = Process.GetCurrentProcess();

            // process list with the same name
            Process[] procList = Process.GetProcessesByName(currentProc.ProcessName);
            foreach (Process proc in procList) 
            {
                //not current process AND same session (another user's process cannot be read) AND file name is same
                if ((proc.Id != currentProc.Id) && (proc.SessionId == currentProc.SessionId) && (string.Compare(proc.MainModule.FileName, currentProc.MainModule.FileName) == 0))
                {
                    preProcess = proc;
                    break;
                }
            }

            // Returns null when no other copy of the same executable is running.
            return preProcess;
        }

        /// <summary>
        /// Exit event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //the shutdown process for PC's status
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

            //exclusive end
            this.exclusiveStartControl.End();
        }

        /// <summary>
        /// system events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    //display resume
                    if (this.isDisconnectMessage)
                    {
                        // Messages are shown only if a suspend actually disconnected the camera.
                        // The timer moves them out of the power event and onto the UI thread.
                        this.resumeTimer.Start();
                    }                    
                    break;

                case PowerModes.Suspend:
                    //display suspend
                    {
                        // With no manager set there is nothing to disconnect, so both flags stay
                        // false and the next resume shows nothing.
                        if (null != this.WVHttpMan)
                        {
                            object[] disconnectArgs = new object[1];
                            // The power event can arrive off the UI thread, so the disconnect runs
                            // on the dispatcher. The call can write its result back into disconnectArgs[0].
                            this.Dispatcher.Invoke(
                                this.DisconnectEvent,   //MainWindow.DisconnectCameraDelegate2
                                disconnectArgs);
                            // Anything other than a bool left in disconnectArgs[0] counts as "no
                            // direction-change message".
                            this.isCameraMoveMessage = (disconnectArgs[0] is bool) ? (bool)disconnectArgs[0] : false;
                            this.isDisconnectMessage = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// resume timer event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ResumeTimerEvent(object sender, EventArgs e)
        {
            // Stop first, so the timer cannot tick again while the message boxes below run their
            // own message loops.
            this.resumeTimer.Stop();
            if (MainWindow != null)
            {
                this.MainWindow.IsEnabled = false;
                this.MainWindow.IsEnabled = true;
            }

            //display the message
            this.MyMessageBox.Show(AngleMessageManager.MessageCode.Information_Disconnect);

            if (this.isCameraMoveMessage)
            {
                if (this.IsMSeries)
                {
                    this.MyMessageBox.Show(AngleMessageManager.MessageCode.Information_ChangedCameraDirection);
                }
                else
                {
                    this.MyMessageBox.Show(AngleMessageManager.MessageCode.Information_ChangedCameraDirectionForHD);
                }
            }

            if (this.MainWindow != null)
            {
                this.MainWindow.IsEnabled = false;
                this.MainWindow.IsEnabled = true;
            }
            // Clear both flags so a later resume without a new suspend-time disconnect shows
            // nothing.
            this.isDisconnectMessage = false;
            this.isCameraMoveMessage = false;
        }

        /// <summary>
        /// Dispatcher unhandled exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string infoMsgError;
            if (this.MainWindow != null)
            {
                // Disabling the window blocks further input while the error is shown and shutdown
                // proceeds.
                this.MainWindow.IsEnabled = false;
            }

            //check the exception
            if (e.Exception is System.OutOfMemoryException)
            {
                // Out-of-memory errors pass no detail text, so no exception string is built for
                // them.
                infoMsgError = string.Empty;
                this.Dispatcher.Invoke(
                    this.ShowMessageEvent, 
                    AngleMessageManager.MessageCode.Error_OutOfMemory, 
                    infoMsgError);
            }
            else
            {
                infoMsgError = string.Empty;
                this.Dispatcher.Invoke(
                    this.ShowMessageEvent, 
                    AngleMessageManager.MessageCode.Error_Other, 
                    e.Exception.ToString());
            }

            //end the application
            this.Shutdown();

            // Marking the exception handled stops WPF's default crash handling. The app then ends
            // through Shutdown instead.
            e.Handled = true;
        }

        /// <summary>
        /// check the cartificate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool OnRemoteCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            bool isChecked = false;

            if (SslPolicyErrors.None == sslPolicyErrors)
            {
                isChecked = true;
            }
            else
            {
                string certificateHash = (null != certificate) ? certificate.GetCertHashString() : null;

                // An exception for a bad certificate covers only the exact certificate the user
                // accepted, matched by hash in any letter case. A camera presenting a different
                // certificate prompts again, even when IsSSLChecked is already true. A null
                // certificate never matches.
                if (this.IsSSLChecked
                    && null != certificateHash
                    && string.Equals(certificateHash, this.acceptedCertificateHash, StringComparison.OrdinalIgnoreCase))
                {
                    //accept the dangerous connection
                    isChecked = true;
                }
                else
                {
                    string infoMsgError = string.Empty;
                    // The validation callback can run off the UI thread, so the prompt is
                    // marshalled to the dispatcher, and this call blocks until the user answers.
                    object res = this.Dispatcher.Invoke(
                        this.ShowMessageEvent, 
                        AngleMessageManager.MessageCode.Error_ConnectionDestinationNotSafe,
                        infoMsgError);
                    this.IsSSLChecked = (MessageBoxResult.Yes == (MessageBoxResult)res);
                    // Declining clears the stored hash, so an earlier acceptance does not survive
                    // a "No".
                    this.acceptedCertificateHash = this.IsSSLChecked ? certificateHash : null;
                    isChecked = this.IsSSLChecked;
                }
            }

            return isChecked;
        }
    }
}
