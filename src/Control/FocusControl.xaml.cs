using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Selnevel.Common.NetWork.WVHttp;

namespace Angle.Control
{
	/// <summary>
	/// Interaction logic for FocusControl.xaml
	/// </summary>
	public partial class FocusControl : UserControl
	{
		public delegate void SetControlDelegate();

		#region 特殊字段

		private bool isCameraControlRight = false;

        private enum CameraInfoParameter
        {
            ControlRight = 0,
            Focus,
            FocusList,
        }


        private enum FocusMode
        {
            //是RadioBox的属性，但是CameraInfo的属性参数并不包含None，所以None是额外由程序添加
            None = 0,
            Auto,
            Infinity,
            Manual
        }

        private FocusMode[] focusModeList = null;

		/// <summary>
		/// 相机信息参数
		/// </summary>
        private string[] cameraInfoParameters = new string[] { "s.control", "c.1.focus", "c.1.focus.list" };
        private Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(string), typeof(string) };

        private ControlCameraParameter.FocusMode manualFocusMode = unchecked((ControlCameraParameter.FocusMode)(-1));

		private FocusMode currentFocusMode = FocusMode.None;

		private double heightControlWithAuto = double.NaN;

		#endregion        

		public FocusControl()
		{
		    InitializeComponent();
		    this.heightControlWithAuto = this.Height;
		    this.DisconnectCamera();
		}

		/// <summary>
		/// 相机信息接收完成的回调方法
		/// </summary>
		/// <param name="cameraInfo"></param>
		public void CameraInformationCompleted(CameraInformation cameraInfo)
		{
			CameraInformation.CameraOperator[] opers;

			object[] informationArray = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out opers);
			for (int loop = 0; loop < informationArray.Length; loop++)
			{
				// 获取相机信息
				if (informationArray[loop] == null)
				{
					continue;
				}
                switch ((CameraInfoParameter)loop)
                {
                    case CameraInfoParameter.ControlRight:
                        this.isCameraControlRight = informationArray[loop] is string && ((string)informationArray[loop]).Contains("enabled");
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (SetControlDelegate)SetControlEnable);
                        break;
                    case CameraInfoParameter.Focus:
                        if (informationArray[loop] is string)
                        {
                            switch ((string)informationArray[loop])
                            {
                                case "auto":
                                    this.currentFocusMode = FocusMode.Auto;
                                    break;
                                case "infinity":
                                    this.currentFocusMode = FocusMode.Infinity;
                                    break;
                                case "manual":
                                    this.currentFocusMode = FocusMode.Manual;
                                    break;
                                default:
                                    this.currentFocusMode = FocusMode.None;
                                    break;
                            }
                        }
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (SetControlDelegate)this.SetFocusModeControlStatus);
                        break;
                    case CameraInfoParameter.FocusList:
                        if (opers[loop] != CameraInformation.CameraOperator.Camera)
                        {
                            break;
                        }
                        if (informationArray[loop] is string)
                        {
                            string[] focusModeNames = ((string)informationArray[loop]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (focusModeNames.Length > 0)
                            {
                                this.focusModeList = new FocusMode[focusModeNames.Length];
                                for (int i = 0; i < focusModeNames.Length; i++)
                                {
                                    switch (focusModeNames[i])
                                    {
                                        case "auto":
                                            this.focusModeList[i] = FocusMode.Auto;
                                            break;
                                        case "infinity":
                                            this.focusModeList[i] = FocusMode.Infinity;
                                            break;
                                        case "manual":
                                            this.focusModeList[i] = FocusMode.Manual;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (SetControlDelegate)this.InitFocusControl);
                        }
                        break;
                    default:
                        break;
                }
			}
		}

		#region 特殊处理部分

		private void SetControlEnable()
		{
			this.IsEnabled = (this.isCameraControlRight && this.focusModeList != null);
		}

		public void DisconnectCamera()
		{
			this.isCameraControlRight = false;
			this.focusModeList = null;
            this.currentFocusMode = FocusMode.None;
            this.manualFocusMode = unchecked((ControlCameraParameter.FocusMode)(-1));
			this.InitFocusControl();
		}

		private void InitFocusControl()
		{
			bool isAutoFocusValid = false;
			if (this.focusModeList != null)
			{
				foreach (FocusMode mode in this.focusModeList)
				{
					if (mode == FocusMode.Auto)
					{
						isAutoFocusValid = true;
					}
				}
                this.SetFocusModeControlStatus();
            }
            else
            {
                isAutoFocusValid = true;
            }
            this.Height = this.heightControlWithAuto;
			if (isAutoFocusValid)
			{
				this.Control_StackPanel_FocusTypeGroup.Orientation = Orientation.Vertical;
				this.Control_RadioButton_Auto.Visibility = Visibility.Visible;
			}
			else
			{
				this.Height -= (this.Control_StackPanel_FocusTypeGroup.Children.Count - 1) * 20;
				this.Control_StackPanel_FocusTypeGroup.Orientation = Orientation.Horizontal;
                this.Control_RadioButton_Auto.Visibility = Visibility.Collapsed;
			}
			this.Control_Canvas_FocusButtonGroup.Height = this.Height - this.Control_Canvas_FocusTitle.Height;
            this.SetControlEnable();
		}

        private void SetFocusModeControlStatus()
        {
            switch (this.currentFocusMode)
            {
                case FocusMode.Auto:
                    this.Control_RadioButton_Auto.IsChecked = true;
                    this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                    break;
                case FocusMode.Infinity:
                    this.Control_RadioButton_Infinity.IsChecked = true;
                    this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                    break;
                case FocusMode.Manual:
                    this.Control_RadioButton_Manual.IsChecked = true;
                    this.Control_Canvas_ManualFocusControlGroup.IsEnabled = true;
                    break;            
                default:
                    this.Control_RadioButton_Auto.IsChecked = false;
                    this.Control_RadioButton_Manual.IsChecked = false;
                    this.Control_RadioButton_Infinity.IsChecked = false;
                    this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                    break;
            }
        }

        private void Control_UserControl_PreviewKeyUpDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

		#endregion		

		#region 控制相机

		private void Control_RadioButton_Auto_Click(object sender, RoutedEventArgs e)
		{
            if (((App)Application.Current).WVHttpMan != null)
			{
                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                ((App)Application.Current).WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    Focus = ControlCameraParameter.FocusMode.Auto
                });
			}
		}

		private void Control_RadioButton_Manual_Click(object sender, RoutedEventArgs e)
		{
            if (((App)Application.Current).WVHttpMan != null)
			{
				this.manualFocusMode = unchecked((ControlCameraParameter.FocusMode)(-1));
                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = true;
                ((App)Application.Current).WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    Focus = ControlCameraParameter.FocusMode.ManualFocus
                });
			}
		}

		private void Control_RadioButton_Infinity_Click(object sender, RoutedEventArgs e)
		{
            if (((App)Application.Current).WVHttpMan != null)
			{
                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                ((App)Application.Current).WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    Focus = ControlCameraParameter.FocusMode.Infinity
                });
			}
		}

		private void Control_Button_OneShotAF_Click(object sender, RoutedEventArgs e)
		{
			this.ControlManualFocus(ControlCameraParameter.FocusMode.SingleAF);
		}

		private void Control_Button_Far_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ControlManualFocus(ControlCameraParameter.FocusMode.FocusFar);
		}

		private void Control_Button_Near_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ControlManualFocus(ControlCameraParameter.FocusMode.FocusNear);
		}

		private void Control_Button_FarNear_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.ControlManualFocus(ControlCameraParameter.FocusMode.FocusStop);
		}

		private void ControlManualFocus(ControlCameraParameter.FocusMode focusMode)
		{
            if (((App)Application.Current).WVHttpMan != null)
			{
				if (this.currentFocusMode == FocusMode.Manual)
				{
					if (focusMode == ControlCameraParameter.FocusMode.SingleAF ||
						focusMode == ControlCameraParameter.FocusMode.FocusFar ||
						focusMode == ControlCameraParameter.FocusMode.FocusNear ||
						focusMode == ControlCameraParameter.FocusMode.FocusStop)
					{
						if (focusMode != ControlCameraParameter.FocusMode.SingleAF)
						{
							if (focusMode == this.manualFocusMode)
							{
								return;
							}
							else
							{
								this.manualFocusMode = focusMode;
							}
						}
                        ((App)Application.Current).WVHttpMan.ControlCamera(focusMode != ControlCameraParameter.FocusMode.SingleAF, new ControlCameraParameter()
						{
							Focus = focusMode
						});
					}
				}
			}		
		}

		#endregion				
	}
}
