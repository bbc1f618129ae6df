using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Angle.Control;
using Angle.Network;
using Angle.Network.WVHttp;
using Angle.Tools;

namespace Angle
{
    /// <summary>
    /// The start window: hosts the controls, opens the other windows and drives the camera session.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Delegates and types

        /// <summary>
        /// Disconnects the camera (SelectWindow).
        /// </summary>
        public delegate void DisconnectCameraDelegate1();

        /// <summary>
        /// Disconnects the camera and tells whether its direction changed during the session (App, on suspend).
        /// </summary>
        /// <param name="isCameraDirectionChanged">true when pan, tilt or rotate differ from their values at connect</param>
        public delegate void DisconnectCameraDelegate2(ref bool isCameraDirectionChanged);

        /// <summary>
        /// Camera series, from the camera's hardware ID.
        /// </summary>
        public enum CameraSeries
        {
            /// <summary>
            /// Unknown series.
            /// </summary>
            None,

            /// <summary>
            /// HWID 25 series.
            /// </summary>
            HWID25Series,

            /// <summary>
            /// HWID 45 series.
            /// </summary>
            HWID45Series
        }

        #endregion

        #region Camera information names

        /// <summary>
        /// Camera information read once after connecting.
        /// </summary>
        private string[] cameraFunctionParameters =
        {   "s.hwid", "s.hardware", "s.spec", "c.1.dn.focus", "c.1.is", "c.1.pan.limit.max", "c.1.tilt.limit.max",
            "c.1.rotate.limit.max", "c.1.zoom.limit.max", "c.1.zoom.d", "c.1.focus.list" };

        /// <summary>
        /// Types of cameraFunctionParameters, by index.
        /// </summary>
        private Type[] cameraFunctionParametersType =
        {   typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int),
            typeof(int), typeof(int), typeof(int), typeof(string) };

        /// <summary>
        /// Camera direction: pan, tilt and rotate.
        /// </summary>
        private string[] cameraDirectionParameters = { "c.1.pan", "c.1.tilt", "c.1.rotate" };

        /// <summary>
        /// Types of cameraDirectionParameters.
        /// </summary>
        private Type[] cameraDirectionParametersType = { typeof(int), typeof(int), typeof(int) };

        #endregion

        /// <summary>
        /// The camera list window; one instance, hidden when closed.
        /// </summary>
        private SelectWindow selectWindow = null;

        /// <summary>
        /// true until the first camera information of a session has arrived.
        /// </summary>
        private bool isFirstCameraInformation = true;

        /// <summary>
        /// Camera direction at the first camera information of the session (null: not connected).
        /// </summary>
        private object[] firstCameraDirection = null;

        /// <summary>
        /// Camera direction at the last camera information of the session.
        /// </summary>
        private object[] lastCameraDirection = null;

        /// <summary>
        /// Initializes a new instance of the MainWindow class and joins the controls.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode(this);

            // SelectWindow only hides when closed, so the application ends with this window.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            ((App)Application.Current).MyMessageBox.Caption = (string)this.FindResource("Other_ApplicationName");
            ((App)Application.Current).DisconnectEvent = this.DisconnectCamera;

            OperatePTRControl operatePTR = this.Control_OperatePTRControl;
            operatePTR.ResizeScreen = this.ResizeScreen;
            operatePTR.SetDisplayImageSize = this.SetDisplayImageSize;
            operatePTR.SetPTRZControlEnableForClickMove = this.SetPTRZControlEnableForClickMove;

            CameraAngleControl cameraAngle = this.Control_CameraAngleControl;
            cameraAngle.SetDigitalZoomUsed = operatePTR.ResetDigitalZoomUsed;
            cameraAngle.SetCameraSetup = operatePTR.ResetMountState;
            cameraAngle.SetISState = this.SetISState;
            cameraAngle.Control_Button_PanPlus.PreviewMouseLeftButtonDown += operatePTR.Control_Button_PanPlus_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_PanMinus.PreviewMouseLeftButtonDown += operatePTR.Control_Button_PanMinus_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_PanPlus.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Pan_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_PanMinus.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Pan_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_TiltPlus.PreviewMouseLeftButtonDown += operatePTR.Control_Button_TiltPlus_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_TiltMinus.PreviewMouseLeftButtonDown += operatePTR.Control_Button_TiltMinus_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_TiltPlus.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Tilt_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_TiltMinus.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Tilt_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_RotateRight.PreviewMouseLeftButtonDown += operatePTR.Control_Button_RotateRight_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_RotateLeft.PreviewMouseLeftButtonDown += operatePTR.Control_Button_RotateLeft_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_RotateRight.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Rotate_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_RotateLeft.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Rotate_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_ZoomTele.PreviewMouseLeftButtonDown += operatePTR.Control_Button_ZoomTele_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_ZoomWide.PreviewMouseLeftButtonDown += operatePTR.Control_Button_ZoomWide_PreviewMouseLeftButtonDown;
            cameraAngle.Control_Button_ZoomTele.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Zoom_PreviewMouseLeftButtonUp;
            cameraAngle.Control_Button_ZoomWide.PreviewMouseLeftButtonUp += operatePTR.Control_Button_Zoom_PreviewMouseLeftButtonUp;

            this.Control_ControlAssistControl.SetControlAssistVisibility = operatePTR.SetControlAssistVisibility;
            this.Control_ControlAssistControl.SetControlButtonVisibility = operatePTR.SetControlButtonVisibility;
            this.Control_ControlAssistControl.Control_Button_CorrectControlAssist.Click += this.Control_Button_CorrectControlAssist_Click;
        }

        #region Window events

        /// <summary>
        /// Warns when the .NET Framework is too old.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!CheckDotNetFrameworkVersion.IsInstalled3_5SP1Later())
            {
                ((App)Application.Current).MyMessageBox.Show(AngleMessageManager.MessageCode.Warning_NotInstalledDotNetFramework3_5);
            }
        }

        /// <summary>
        /// Ends the camera session when the window (and so the application) closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.DisconnectCamera();
        }

        /// <summary>
        /// The mouse wheel over the video zooms.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.Control_OperatePTRControl.IsMouseOver)
            {
                this.Control_OperatePTRControl.Control_Slider_ZoomControl_PreviewMouseWheel(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region Menu events

        /// <summary>
        /// Connects to a camera typed in ConnectWindow.
        /// </summary>
        private void Control_MenuItem_Connect_Click(object sender, RoutedEventArgs e)
        {
            if (new ConnectWindow() { Owner = this }.ShowDialog() == true)
            {
                this.ConnectCamera();
            }
        }

        /// <summary>
        /// Shows the camera list window.
        /// </summary>
        private void Control_MenuItem_SelectCamera_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectWindow == null)
            {
                this.selectWindow = new SelectWindow() { Owner = this };
                this.selectWindow.ConnectEvent = this.ConnectCamera;
                this.selectWindow.DisconnectEvent = this.DisconnectCamera;
            }
            this.selectWindow.Show();
            this.selectWindow.Activate();
        }

        /// <summary>
        /// Disconnects the camera.
        /// </summary>
        private void Control_MenuItem_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            this.DisconnectCamera();
        }

        /// <summary>
        /// Reads, shows and saves the day/night focus setting.
        /// </summary>
        private void Control_MenuItem_DayNightFocus_Click(object sender, RoutedEventArgs e)
        {
            DayNightFocusWindow dayNightFocusWindow = new DayNightFocusWindow() { Owner = this };
            dayNightFocusWindow.SaveDaynightFocusSetting = this.SaveDaynightFocusSetting;

            this.Control_OperatePTRControl.IsSettingDayNightFocus = true;
            if (dayNightFocusWindow.InitializeSetting())
            {
                dayNightFocusWindow.SetControlStatus();
                dayNightFocusWindow.ShowDialog();
            }
            else
            {
                ((App)Application.Current).MyMessageBox.Show(AngleMessageManager.MessageCode.Warning_CouldNotConnect);
            }
            this.Control_OperatePTRControl.IsSettingDayNightFocus = false;
        }

        /// <summary>
        /// Ends the application.
        /// </summary>
        private void Control_MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the message list.
        /// </summary>
        private void Control_MenuItem_MessageDebug_Click(object sender, RoutedEventArgs e)
        {
            new MessageDebugWindow() { Owner = this }.Show();
        }

        /// <summary>
        /// Shows the version.
        /// </summary>
        private void Control_MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow() { Owner = this }.ShowDialog();
        }

        #endregion

        #region Connect and disconnect

        /// <summary>
        /// Opens the session of App.WVHttpMan (set by ConnectWindow or SelectWindow) off the UI thread.
        /// </summary>
        private void ConnectCamera()
        {
            App app = (App)Application.Current;
            if (app.WVHttpMan == null)
            {
                return;
            }

            this.Control_Menu_Main.IsEnabled = false;
            app.MyMessageBox.ShowWaitCameraResponse();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.OpenSessionWorker);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OpenSessionWorkerCompleted);
            worker.RunWorkerAsync(app.WVHttpMan);
        }

        /// <summary>
        /// Opens the camera session and claims control.
        /// </summary>
        private void OpenSessionWorker(object sender, DoWorkEventArgs args)
        {
            WVHttpManagerForAngle wvHttpManager = (WVHttpManagerForAngle)args.Argument;
            args.Result = wvHttpManager.OpenSession() ? wvHttpManager : null;
        }

        /// <summary>
        /// Shows the matching warning on failure, else joins the manager's callbacks and asks for the first camera information.
        /// </summary>
        private void OpenSessionWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            App app = (App)Application.Current;
            // Nothing to do when the camera was disconnected, or another one chosen, meanwhile.
            if (app.WVHttpMan == null || (args.Error == null && args.Result != null && args.Result != app.WVHttpMan))
            {
                return;
            }

            if (args.Error != null || args.Result == null)
            {
                WebException webException = args.Error as WebException;
                HttpWebResponse response = (webException != null) ? webException.Response as HttpWebResponse : null;
                this.DisconnectCamera();
                app.MyMessageBox.Show((response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    ? AngleMessageManager.MessageCode.Warning_CameraAuthentication
                    : AngleMessageManager.MessageCode.Warning_CouldNotConnect);
                return;
            }

            this.isFirstCameraInformation = true;
            app.WVHttpMan.ControlAngleCompleted = this.ControlAngleCompleted;
            app.WVHttpMan.ControlAngleExcept = this.ControlExcept;
            app.WVHttpMan.ControlDiagnoseCompleted = this.Control_OperatePTRControl.ControlDiagnoseCompleted;
            app.WVHttpMan.ControlDiagnoseExcept = this.ControlExcept;
            app.WVHttpMan.ResetPlatformExcept = this.ControlExcept;
            app.WVHttpMan.CameraInformationCompleted = this.CameraInformationCompleted;
            app.WVHttpMan.CameraInformationExcept = this.CameraInformationExcept;
            app.WVHttpMan.VideoImageCompleted = this.Control_OperatePTRControl.VideoImageCompleted;
            app.WVHttpMan.GetCameraInformation();
        }

        /// <summary>
        /// Hands the camera information to every control and asks for the next; the first one also sets up the session.
        /// </summary>
        /// <param name="cameraInfo">camera information</param>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            App app = (App)Application.Current;
            if (app.WVHttpMan == null)
            {
                return;
            }

            CameraInformation.CameraOperator[] operators;
            this.lastCameraDirection = cameraInfo.GetLastCameraInformationArray(this.cameraDirectionParameters, this.cameraDirectionParametersType, out operators);
            if (this.isFirstCameraInformation)
            {
                this.isFirstCameraInformation = false;
                this.firstCameraDirection = this.lastCameraDirection;
                this.SetCameraFunctions(cameraInfo);

                if (app.WVHttpMan.IsSaveRegistry)
                {
                    ConnectionDataForAngle connectionData = app.WVHttpMan.CurrentConnectionData;
                    RegistryControl.SetConnectionData(connectionData.DisplayHostName, int.Parse(connectionData.DisplayPortNumber), connectionData.UserName, connectionData.ConnectType);
                }

                app.MyMessageBox.CloseWaitCameraResponse();
                this.Control_Menu_Main.IsEnabled = true;
                this.Control_MenuItem_Connect.IsEnabled = false;
                this.Control_MenuItem_Disconnect.IsEnabled = true;
                this.Control_MenuItem_DayNightFocus.IsEnabled = true;
                app.WVHttpMan.GetVideoImage(new VideoImageParameter());
            }

            this.Control_OperatePTRControl.CameraInformationCompleted(cameraInfo);
            this.Control_CameraAngleControl.CameraInformationCompleted(cameraInfo);
            this.Control_ControlAssistControl.CameraInformationCompleted(cameraInfo);
            this.Control_ExposureControl.CameraInformationCompleted(cameraInfo);
            this.Control_FocusControl.CameraInformationCompleted(cameraInfo);

            app.WVHttpMan.GetCameraInformation();
        }

        /// <summary>
        /// Sets the App flags and the control properties from the first camera information.
        /// </summary>
        /// <param name="cameraInfo">camera information</param>
        private void SetCameraFunctions(CameraInformation cameraInfo)
        {
            App app = (App)Application.Current;
            CameraInformation.CameraOperator[] operators;
            object[] values = cameraInfo.GetLastCameraInformationArray(this.cameraFunctionParameters, this.cameraFunctionParametersType, out operators);

            MainWindow.CameraSeries cameraSeries = MainWindow.CameraSeries.None;
            if ("25".Equals(values[0]))
            {
                cameraSeries = MainWindow.CameraSeries.HWID25Series;
            }
            else if ("45".Equals(values[0]))
            {
                cameraSeries = MainWindow.CameraSeries.HWID45Series;
            }
            this.Control_OperatePTRControl.CameraSeries = cameraSeries;

            app.IsMSeries = values[1] is string && ((string)values[1]).StartsWith("M");
            app.IsChinaSpecVersion = "CN".Equals(values[2]);
            app.IsDaynightOneShotAF = "oneshotaf".Equals(values[3]);

            // The IS combo box lists Off, On 1 and On 2; an IS that is on without a known kind selects none.
            ControlCameraParameter.ISType isType;
            app.ISState = (values[4] is string && Enum.TryParse((string)values[4], true, out isType) && isType != ControlCameraParameter.ISType.ON) ? (int)isType : -1;

            // Bits Pan, Tilt, Rotate and Zoom, the same in both controls' SupportFunctionType.
            int supportFunction = 0;
            for (int i = 0; i < 4; i++)
            {
                if (values[5 + i] is int)
                {
                    supportFunction |= 1 << i;
                }
            }
            this.Control_OperatePTRControl.SupportFunction = (OperatePTRControl.SupportFunctionType)supportFunction;
            this.Control_CameraAngleControl.SupportFunction = (CameraAngleControl.SupportFunctionType)supportFunction;
            this.Control_CameraAngleControl.IsSupportDigitalZoom = values[9] is int;
            this.Control_CameraAngleControl.IsSupportIS = values[4] is string;
            this.Control_ControlAssistControl.IsSupportPT = values[5] is int && values[6] is int;
            this.Control_OperatePTRControl.IsEnableFocusAuto = values[10] is string && ((string)values[10]).Split(',').Contains("auto");
        }

        /// <summary>
        /// The camera stopped answering: disconnect and tell the user.
        /// </summary>
        /// <param name="exception">the error</param>
        private void CameraInformationExcept(Exception exception)
        {
            if (((App)Application.Current).WVHttpMan != null)
            {
                this.DisconnectCamera();
                ((App)Application.Current).MyMessageBox.Show(AngleMessageManager.MessageCode.Error_Connection, exception.Message);
            }
        }

        /// <summary>
        /// Disconnects the camera (menu, SelectWindow, exit).
        /// </summary>
        public void DisconnectCamera()
        {
            bool isCameraDirectionChanged = false;
            this.DisconnectCamera(ref isCameraDirectionChanged);
        }

        /// <summary>
        /// Closes the session, resets every control and tells whether the camera direction changed during the session.
        /// </summary>
        /// <param name="isCameraDirectionChanged">true when pan, tilt or rotate differ from their values at connect</param>
        public void DisconnectCamera(ref bool isCameraDirectionChanged)
        {
            App app = (App)Application.Current;
            WVHttpManagerForAngle wvHttpManager = app.WVHttpMan;
            app.WVHttpMan = null;
            if (wvHttpManager != null)
            {
                // Requests still running must not start the polling and video loops again.
                wvHttpManager.CameraInformationCompleted = null;
                wvHttpManager.VideoImageCompleted = null;
                wvHttpManager.CloseSession();
            }

            isCameraDirectionChanged = this.firstCameraDirection != null && this.lastCameraDirection != null
                && !this.firstCameraDirection.SequenceEqual(this.lastCameraDirection);
            this.firstCameraDirection = null;
            this.lastCameraDirection = null;

            this.Control_OperatePTRControl.DisconnectCamera();
            this.Control_CameraAngleControl.DisconnectCamera();
            this.Control_ControlAssistControl.DisconnectCamera();
            this.Control_ExposureControl.DisconnectCamera();
            this.Control_FocusControl.DisconnectCamera();

            app.MyMessageBox.CloseWaitCameraResponse();
            this.Control_StackPanel_Controls.IsEnabled = true;
            this.Control_Menu_Main.IsEnabled = true;
            this.Control_MenuItem_Connect.IsEnabled = true;
            this.Control_MenuItem_Disconnect.IsEnabled = false;
            this.Control_MenuItem_DayNightFocus.IsEnabled = false;
        }

        #endregion

        #region Control callbacks

        /// <summary>
        /// A move has ended: the controls work again and OperatePTRControl shows the result.
        /// </summary>
        /// <param name="controlAngleParameter">the camera's reply</param>
        private void ControlAngleCompleted(ControlAngleParameter controlAngleParameter)
        {
            this.SetPTRZControlEnableForClickMove(false);
            this.Control_OperatePTRControl.ControlAngleCompleted(controlAngleParameter);
        }

        /// <summary>
        /// A camera request failed: the controls work again and the error is shown.
        /// </summary>
        /// <param name="exception">the error</param>
        private void ControlExcept(Exception exception)
        {
            this.SetPTRZControlEnableForClickMove(false);
            this.Dispatcher.BeginInvoke(new Action(() => ((App)Application.Current).MyMessageBox.Show(AngleMessageManager.MessageCode.Error_Connection, exception.Message)));
        }

        /// <summary>
        /// Turns the display between small and large.
        /// </summary>
        private void ResizeScreen()
        {
            RegistryControl.SetDisplayImageSize(RegistryControl.GetDisplayImageSize() == RegistryControl.DisplayImageSize.Small
                ? RegistryControl.DisplayImageSize.Large
                : RegistryControl.DisplayImageSize.Small);
            this.SetDisplayImageSize();
        }

        /// <summary>
        /// Sets the video size from the registry: small 320x240, large 640x480.
        /// </summary>
        private void SetDisplayImageSize()
        {
            this.Control_OperatePTRControl.VideoSize = (RegistryControl.GetDisplayImageSize() == RegistryControl.DisplayImageSize.Large)
                ? new Point(640, 480)
                : new Point(320, 240);
        }

        /// <summary>
        /// Locks the controls while a click move runs; may be called from a worker thread.
        /// </summary>
        /// <param name="isClickMove">true while the camera moves to the clicked point</param>
        private void SetPTRZControlEnableForClickMove(bool isClickMove)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new OperatePTRControl.SetPTRZControlEnableForClickMoveDelegate(this.SetPTRZControlEnableForClickMove), isClickMove);
                return;
            }
            this.Control_StackPanel_Controls.IsEnabled = !isClickMove;
        }

        /// <summary>
        /// Sends the image stabiliser chosen in CameraAngleControl (App.ISState: 0 off, 1 on 1, 2 on 2).
        /// </summary>
        private void SetISState()
        {
            App app = (App)Application.Current;
            ControlCameraParameter.ISType[] isTypes = { ControlCameraParameter.ISType.NoIS, ControlCameraParameter.ISType.OpticalIS, ControlCameraParameter.ISType.ElectronicIS };
            if (app.WVHttpMan != null && 0 <= app.ISState && app.ISState < isTypes.Length)
            {
                app.WVHttpMan.ControlCamera(new ControlCameraParameter() { IS = isTypes[app.ISState] });
            }
        }

        /// <summary>
        /// Resets the platform after the user agrees.
        /// </summary>
        private void Control_Button_CorrectControlAssist_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.MyMessageBox.Show(AngleMessageManager.MessageCode.Information_CorrectOperationAssistancePosition) == MessageBoxResult.Yes
                && app.WVHttpMan != null)
            {
                app.WVHttpMan.ResetPlatform(1);
            }
        }

        /// <summary>
        /// Keeps the day/night focus setting and sends it to the camera.
        /// </summary>
        /// <param name="isOneShotAF">true: one-shot AF, false: compensation</param>
        /// <param name="compensationValue">compensation value</param>
        private void SaveDaynightFocusSetting(bool isOneShotAF, int compensationValue)
        {
            App app = (App)Application.Current;
            app.IsDaynightOneShotAF = isOneShotAF;
            if (app.WVHttpMan != null)
            {
                app.WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    DayNightFocus = isOneShotAF ? ControlCameraParameter.DayNightFocusMode.OneShotAF : ControlCameraParameter.DayNightFocusMode.Compensation,
                    DayNightFocusValue = compensationValue
                });
            }
        }

        #endregion
    }
}
