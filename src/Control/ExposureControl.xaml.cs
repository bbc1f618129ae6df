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
	/// Interaction logic for ExposureControl.xaml
	/// </summary>
	public partial class ExposureControl : UserControl
	{
		public delegate void SetControlDelegate();

		#region 常量字段

		private const double SLIDER_THUMB_SIZE = 11.0;
		private bool isCameraControlRight = false;
		private bool isExposureAuto = false;

		#endregion

		/// <summary>
		/// 获取当前相机的所有信息参数
		/// </summary>
		private string[] cameraInfoParameters = new string[] { "s.control", "c.1.exp", "c.1.ae.brightness.list", "c.1.ae.brightness" };
		private Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(string), typeof(int[]), typeof(int) };
		/// <summary>
		/// 当前曝光的明亮度
		/// </summary>
		private int currentBrightness = int.MinValue;

		private int sliderBrightnessLBDownPos = int.MinValue;

        private enum CameraInfoParameter
        {
            ControlRight = 0,
            Exp,
            BrightnessList,
            Brightness,
        }

        public ExposureControl()
        {
            InitializeComponent();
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
                        if (this.isExposureAuto == false && this.isCameraControlRight == true)
                        {
                            this.ControlAutoExposureMode();
                        }
                        break;
                    case CameraInfoParameter.Exp:
                        this.isExposureAuto = informationArray[loop] is string && ((string)informationArray[loop]).Contains("auto");
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (SetControlDelegate)SetControlEnable);
                        break;
                    case CameraInfoParameter.BrightnessList:
                        if (informationArray[loop] is int[])
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                Control_Slider_Brightness.Minimum = ((int[])informationArray[loop])[0];
                                Control_Slider_Brightness.Maximum = ((int[])informationArray[loop])[((int[])informationArray[loop]).Length - 1];

                                if (currentBrightness < Control_Slider_Brightness.Minimum)
                                {
                                    Control_Slider_Brightness.Value = currentBrightness = (int)Control_Slider_Brightness.Minimum;
                                }
                                else if (Control_Slider_Brightness.Maximum < currentBrightness)
                                {
                                    Control_Slider_Brightness.Value = currentBrightness = (int)Control_Slider_Brightness.Maximum;
                                }
                            });
                        }
                        break;
                    case CameraInfoParameter.Brightness:
                        if (informationArray[loop] is int)
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                int brightness = (int)informationArray[loop];
                                if (brightness < Control_Slider_Brightness.Minimum)
                                {
                                    Control_Slider_Brightness.Value = currentBrightness = (int)Control_Slider_Brightness.Minimum;
                                }
                                else if (Control_Slider_Brightness.Maximum < brightness)
                                {
                                    Control_Slider_Brightness.Value = currentBrightness = (int)Control_Slider_Brightness.Maximum;
                                }                                
                                int sliderBrightness = 0;
                                currentBrightness = brightness;
                                if (currentBrightness >= 0)
                                {
                                    sliderBrightness = currentBrightness / 2;
                                }
                                else if (currentBrightness % 2 == 0)
                                {
                                    sliderBrightness = currentBrightness / 2;
                                }
                                else
                                {
                                    sliderBrightness = (currentBrightness - 1) / 2;
                                }
                                Control_Slider_Brightness.Value = sliderBrightness * 2;

                                if (string.IsNullOrEmpty(Control_TextBox_Brightness.Text))
                                {
                                    Control_Slider_Brightness_ValueChanged(null, null);
                                }
                            });
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void Control_Slider_Brightness_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sliderBrightnessLBDownPos = (int)e.GetPosition(Control_Slider_Brightness).X;
        }

        private void Control_Slider_Brightness_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int slider = (int)Control_Slider_Brightness.Value;
            //兼容点击Slider的情况
            if (currentBrightness == slider && sliderBrightnessLBDownPos == (int)e.GetPosition(Control_Slider_Brightness).X)
            {
                double distance = Math.Abs(Control_Slider_Brightness.Maximum - Control_Slider_Brightness.Minimum) / ((Control_Slider_Brightness.ActualWidth - SLIDER_THUMB_SIZE)) * (e.GetPosition(Control_Slider_Brightness).X - SLIDER_THUMB_SIZE / 2);
                slider = (int)(Control_Slider_Brightness.Minimum + distance);
            }
            sliderBrightnessLBDownPos = int.MinValue;
            Control_Slider_Brightness.Value = ((slider + (slider > 0 ? 1 : -1)) / 2) * 2;

            if (this.currentBrightness != (int)Control_Slider_Brightness.Value)
            {
                this.currentBrightness = (int)Control_Slider_Brightness.Value;
                this.ControlBrightnessLV(this.currentBrightness);
            }               
        }

        private void Control_Slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int sliderBrightness = 0;
            if ((int)Control_Slider_Brightness.Value >= 0)
            {
                sliderBrightness = ((int)Control_Slider_Brightness.Value / 2);
            }
            else if ((int)Control_Slider_Brightness.Value % 2 == 0)
            {
                sliderBrightness = ((int)Control_Slider_Brightness.Value / 2);
            }
            else
            {
                sliderBrightness = (((int)Control_Slider_Brightness.Value - 1) / 2);
            }
            Control_TextBox_Brightness.Text = sliderBrightness.ToString();
        }

        #region 特殊处理部分

        private void SetControlEnable()
        {
            this.IsEnabled = (this.isCameraControlRight && this.isExposureAuto);
        }

		public void DisconnectCamera()
		{
			this.isCameraControlRight = false;
			this.isExposureAuto = false;

			this.currentBrightness = int.MinValue;
			this.SetControlEnable();
            Control_Slider_Brightness.Value = 0;
            Control_TextBox_Brightness.Text = string.Empty;
			this.Control_Slider_Brightness.Minimum = -8;
			this.Control_Slider_Brightness.Maximum = 8;					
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

        private void Control_Slider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //不受键盘影响
            e.Handled = true;
        }

        private void Control_Slider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //不受键盘影响
            e.Handled = true;
        }  

        #endregion

        #region 控制相机

        private void ControlAutoExposureMode()
        {
            if (((App)Application.Current).WVHttpMan != null)
            {
                ((App)Application.Current).WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    Exposure = ControlCameraParameter.ExposureMode.Auto
                });
            }
        }

        private void ControlBrightnessLV(int brightness)
        {
            if (((App)Application.Current).WVHttpMan != null)
            {
                ((App)Application.Current).WVHttpMan.ControlCamera(new ControlCameraParameter()
                {
                    AEBrightness = brightness
                });
            }
        }

        #endregion				
    }
}
