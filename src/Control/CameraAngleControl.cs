/*
 * Drives a camera control panel: it turns the pan/tilt, rotate, zoom, digital zoom and IS panels
 * on or off and keeps three combo boxes in step with settings held on the App object.
 * CameraInformationCompleted reads five camera parameters and stores one flag per parameter. It
 * then runs SetControlEnable on the UI thread, which combines those flags with the caller-set
 * SupportFunction and IsSupport properties. The SelectionChanged handlers write each choice back
 * to App and call the caller's delegate, but only when moving from one real item to another.
 * DisconnectCamera clears the flags and resets every combo box to no selection.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Selnevel.Common.NetWork.WVHttp;

using Angle.Network;

namespace Angle.Control
{
    /// <summary>
    /// CameraAngleControl Control
    /// </summary>
    public partial class CameraAngleControl : UserControl
    {
        /************************
        * definition of constants
        ************************/

        # region CameraInfo Parameters name

        /// <summary>
        /// camera info parameters enum
        /// </summary>
        private enum CameraInfoParameter
        {
            /// <summary>
            /// Each member's numeric value is its index into cameraInfoParameters and
            /// cameraInfoParametersType. CameraInformationCompleted casts the result index to this
            /// enum, so the three lists must keep the same order.
            /// </summary>
            ControlRight,
            ZoomLimitMax,
            PanLimitMax,
            TiltLimitMax,
            RotateLimitMax
        }

        /// <summary>
        /// Camera info parameters for operator
        /// </summary>
        private string[] cameraInfoParameters = new string[]

            {
                "s.control"                  //index 0
                ,"c.1.zoom.limit.max"        //index 1
                ,"c.1.pan.limit.max"         //index 2
                ,"c.1.tilt.limit.max"        //index 3
                ,"c.1.rotate.limit.max"      //index 4
            };

        /// <summary>
        /// Camera info parameter type for getting
        /// </summary>
        private Type[] cameraInfoParametersType = new Type[]

            {
                typeof(string)           //index 0
                ,typeof(int)             //index 1
                ,typeof(int)             //index 2
                ,typeof(int)             //index 3
                ,typeof(int)             //index 4
            };

        # endregion

        # region CameraSetup Parameters name

        /// <summary>
        /// Camera setup operation EventHandlers defined in caller
        /// </summary>
        public SetDigitalZoomUsedDelegate SetDigitalZoomUsed;
        /// <summary>
        /// SetISState is invoked by the IS combo handler and SetCameraSetup by the reversed-mount
        /// handler. Each runs only after App already holds the new value, and a null field just
        /// skips the call.
        /// </summary>
        public SetISStateDelegate SetISState;
        public SetCameraSetupDelegate SetCameraSetup;

        /// <summary>
        /// Camera setup operation EventHandlers' delegate
        /// </summary>
        public delegate void SetDigitalZoomUsedDelegate();
        public delegate void SetISStateDelegate();
        public delegate void SetCameraSetupDelegate();
        /// <summary>
        /// Wraps SetControlEnable so CameraInformationCompleted can hand it to Dispatcher.Invoke.
        /// </summary>
        public delegate void SetControlDelegate();

        # endregion

        /**********************
        * Public Property
        **********************/

        # region SupportFunctionType

        /// <summary>
        /// Support PTZ Function
        /// </summary>
        public enum SupportFunctionType
        {
            /// <summary>
            /// Bit flags meant to be combined with |, and SetControlEnable tests each bit with
            /// &amp;. For example Pan | Tilt | Zoom is 0x000B, which enables the pan, tilt and zoom
            /// panels but leaves rotate disabled.
            /// </summary>
            None  = 0x0000, //None
            Pan   = 0x0001, //Pan
            Tilt  = 0x0002, //Tilt
            Rotate= 0x0004, //Rotate
            Zoom  = 0x0008, //Zoom
        }

        /// <summary>
        /// Support Function set in caller
        /// </summary>
        public SupportFunctionType SupportFunction { get; set; }

        /// <summary>
        /// Digital Zoom
        /// </summary>
        public bool IsSupportDigitalZoom { get; set; }

        /// <summary>
        /// IS
        /// </summary>
        public bool IsSupportIS { get; set; }

        # endregion

        # region Private Property

        /// <summary>
        /// Is camera control right enable
        /// </summary>
        bool isCameraControlRight;

        /// <summary>
        /// Is Pan enable
        /// </summary>
        bool isEnablePan;

        /// <summary>
        /// Is Tilt enable
        /// </summary>
        bool isEnableTilt;

        /// <summary>
        /// Is Rotate enable
        /// </summary>
        bool isEnableRotate;

        /// <summary>
        /// Is Zoom enable
        /// </summary>
        bool isEnableZoom;

        # endregion

        /************************
         * Constructor
         ***********************/

        /// <summary>
        /// Initialize
        /// </summary>
        public CameraAngleControl()
        {
            InitializeComponent();

            // With None, SetControlEnable keeps the pan, tilt, rotate and zoom panels disabled
            // whatever the camera reports, until the caller assigns the supported functions.
            this.SupportFunction = SupportFunctionType.None;
            this.IsSupportDigitalZoom = false;

            //set values to DigitalZoom combobox
            this.Control_ComboBox_DigitalZoom.Items.Add(new ComboBoxItem()
                {Name="Control_ComboBoxItem_DigitalZoomList_Enable", Content = (string)FindResource("Other_DigitalZoomEnable") });
            // Items are added in the order Enable then Disable, which is what
            // DigitalZoomComboboxItemOrder's values 0 and 1 refer to.
            this.Control_ComboBox_DigitalZoom.Items.Add(new ComboBoxItem()
                { Name="Control_ComboBoxItem_DigitalZoomList_Disable", Content = (string)FindResource("Other_DigitalZoomDisable") });
            // -1 shows an empty box. The SelectionChanged handlers treat -1 as nothing chosen and
            // do not write it to App.
            this.Control_ComboBox_DigitalZoom.SelectedIndex = (int)DigitalZoomComboboxItemOrder.NoSelect;

            //set values to ReversedMount combobox
            this.Control_ComboBox_ReversedMount.Items.Add(new ComboBoxItem()
                { Name= "Control_ComboBoxItem_ReversedMount_Enable", Content = (string)FindResource("Other_ReversedMountEnable") });
            // Enable is index 0 and Disable is index 1, matching ReversedMountComboboxItemOrder.
            // No starting index is set here, so the box keeps the ComboBox default of -1.
            this.Control_ComboBox_ReversedMount.Items.Add(new ComboBoxItem()
                {Name="Control_ComboBoxItem_ReversedMount_Disable", Content = (string)FindResource("Other_ReversedMountDisable") });

            //set values to IS combobox
            this.Control_ComboBox_IS.Items.Add(new ComboBoxItem()
                { Name= "Control_ComboBox_IS_Off", Content = (string)FindResource("Other_ISOff") });
            this.Control_ComboBox_IS.Items.Add(new ComboBoxItem()
                { Name = "Control_ComboBox_IS_On1", Content = (string)FindResource("Other_ISOn1") });
            // Off, On1 and On2 land at indexes 0, 1 and 2, and those raw indexes are what gets
            // copied to and from App.ISState.
            this.Control_ComboBox_IS.Items.Add(new ComboBoxItem()
                { Name = "Control_ComboBox_IS_On2", Content = (string)FindResource("Other_ISOn2") });
            this.Control_ComboBox_IS.SelectedIndex = (int)ISComboboxItemOrder.NoSelect;
        }

        /*************************
         * Public Method
         *************************/

        # region CameraInformationEventHandler

        //InformationCompletedメソッドの実装
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operatorArray;

            // The returned array lines up with cameraInfoParameters by index. A null entry is
            // skipped, so a parameter with no value leaves its flag as it was.
            Object[] collectionObject =
                cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out operatorArray);

            for( int index = 0; index < collectionObject.Length; index++ )
            {
                if (collectionObject[index] != null)
                {
                    switch ((CameraInfoParameter)index)
                    {
                        //c1_control_right
                        case CameraInfoParameter.ControlRight:

                            // Control right is on only when the value is a string containing
                            // "enabled". For example "enabled" gives true and any other string
                            // gives false.
                            this.isCameraControlRight = collectionObject[index] is string &&
                                ((string)collectionObject[index]).Contains("enabled") ? true : false;

                            // Dispatcher.Invoke runs SetControlEnable on the UI thread and waits
                            // for it, because that method changes WPF controls and this handler
                            // can be reached from another thread. Each matched parameter
                            // re-applies the whole panel state.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlEnable));

                            break;

                        //c.1.zoom.limit.max
                        case CameraInfoParameter.ZoomLimitMax:
                            // Zoom counts as available whenever the limit came back as an int; the
                            // limit's value itself is not used.
                            this.isEnableZoom = collectionObject[index] is int ? true : false;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlEnable));
                            break;

                        case CameraInfoParameter.PanLimitMax:
                            this.isEnablePan = collectionObject[index] is int ? true : false;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlEnable));
                            break;

                        case CameraInfoParameter.TiltLimitMax:
                            this.isEnableTilt = collectionObject[index] is int ? true : false;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlEnable));
                            break;

                        case CameraInfoParameter.RotateLimitMax:
                            this.isEnableRotate = collectionObject[index] is int ? true : false;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlEnable));
                            break;
                    }
                }
            }
        }

        # endregion

        # region Control Public Method

        /// <summary>
        /// set pan tilt zoom rotate control can be active or not
        /// </summary>
        private void SetControlEnable()
        {
            // Pan and tilt share one rule: both panels are enabled only if the camera reported
            // both limits and SupportFunction has both bits. With SupportFunction set to Pan
            // alone, both stay disabled.
            if (this.isEnablePan && this.isEnableTilt &&
                (this.SupportFunction & SupportFunctionType.Pan) == SupportFunctionType.Pan &&
                (this.SupportFunction & SupportFunctionType.Tilt) == SupportFunctionType.Tilt)
            {
                this.Control_StackPanel_Pan.IsEnabled = true;
                this.Control_StackPanel_Tilt.IsEnabled = true;
            }
            else
            {
                this.Control_StackPanel_Pan.IsEnabled = false;
                this.Control_StackPanel_Tilt.IsEnabled = false;
            }

            if (this.IsSupportDigitalZoom)
            {
                this.Control_StackPanel_DigitalZoom.IsEnabled = true;
                // While digital zoom is supported, the combo box shows App.IsDigitalZoomUsed: true
                // selects Enable (0) and false selects Disable (1).
                this.Control_ComboBox_DigitalZoom.SelectedIndex = ((App)Application.Current).IsDigitalZoomUsed ? (int)DigitalZoomComboboxItemOrder.Enable : (int)DigitalZoomComboboxItemOrder.Disable;
            }
            else
            {
                this.Control_StackPanel_DigitalZoom.IsEnabled = false;
            }

            // The reversed-mount box is not gated by any support flag; it always mirrors
            // App.IsImageFlip.
            this.Control_ComboBox_ReversedMount.SelectedIndex = ((App)Application.Current).IsImageFlip ? (int)ReversedMountComboboxItemOrder.Enable : (int)ReversedMountComboboxItemOrder.Disable;

            if (this.IsSupportIS)
            {
                this.Control_StackPanel_IS.IsEnabled = true;
                // App.ISState is used directly as the item index, so it must stay within -1 to 2.
                this.Control_ComboBox_IS.SelectedIndex = ((App)Application.Current).ISState;
            }
            else
            {
                this.Control_StackPanel_IS.IsEnabled = false;
            }

            // Rotate and zoom each need both the camera-reported flag and their own
            // SupportFunction bit.
            this.Control_StackPanel_Rotate.IsEnabled = this.isEnableRotate &&
                (this.SupportFunction & SupportFunctionType.Rotate) == SupportFunctionType.Rotate ? true : false;
            this.Control_StackPanel_Zoom.IsEnabled = this.isEnableZoom &&
                (this.SupportFunction & SupportFunctionType.Zoom) == SupportFunctionType.Zoom ? true : false;

            //control right
            this.IsEnabled = this.isCameraControlRight;
        }

        # endregion

        /// <summary>
        /// Disconnect Camera
        /// </summary>
        public void DisconnectCamera()
        {
            // Clearing the flags before SetControlEnable makes it disable the pan, tilt, rotate
            // and zoom panels, and also the whole control through the control-right flag.
            this.isEnablePan = false;
            this.isEnableTilt = false;
            this.isEnableRotate = false;
            this.isEnableZoom = false;
            this.isCameraControlRight = false;
            this.SupportFunction = SupportFunctionType.None;

            //リリース状態で有効化されているボタンを無効化
            this.SetControlEnable();
            // These resets come after SetControlEnable because that method re-selects items from
            // App. The chained assignments also set each stored previous index to -1, so the first
            // selection after the next connection is only stored and not forwarded to the caller.
            this.Control_ComboBox_ReversedMount.SelectedIndex = this.reversedMountPreSelectedItem = (int)ReversedMountComboboxItemOrder.NoSelect;
            this.Control_ComboBox_DigitalZoom.SelectedIndex = this.digitalZoomPreSelectedItem = (int)DigitalZoomComboboxItemOrder.NoSelect;
            this.Control_ComboBox_IS.SelectedIndex = this.isPreSelectedItem = (int)ISComboboxItemOrder.NoSelect;
        }

        /// <summary>
        /// Values mirror the order items are added in the constructor, and -1 is the ComboBox value
        /// for no selection. The two enums below follow the same scheme.
        /// </summary>
        private enum ReversedMountComboboxItemOrder
        {
            NoSelect = -1,
            Enable = 0,
            Disable = 1,
        }
        private enum DigitalZoomComboboxItemOrder
        {
            NoSelect = -1,
            Enable = 0,
            Disable = 1,
        }
        private enum ISComboboxItemOrder
        {
            NoSelect = -1,
            Off = 0,
            On1 = 1,
            On2 = 2,
        }

        /// <summary>
        /// Last index seen by each SelectionChanged handler. While it is -1, a new selection
        /// updates App without calling the caller's delegate.
        /// </summary>
        int reversedMountPreSelectedItem = (int)ReversedMountComboboxItemOrder.NoSelect;
        int digitalZoomPreSelectedItem = (int)DigitalZoomComboboxItemOrder.NoSelect;
        int isPreSelectedItem = (int)ISComboboxItemOrder.NoSelect;
        /// <summary>
        /// Traced: previous -1 and new 0 sets App.IsDigitalZoomUsed to true and calls nothing.
        /// Previous 0 and new 1 sets it to false and calls SetDigitalZoomUsed. A new index of -1
        /// leaves App unchanged.
        /// </summary>
        private void Control_ComboBox_DigitalZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App app = (App)(Application.Current);
            if (this.Control_ComboBox_DigitalZoom.SelectedIndex != (int)DigitalZoomComboboxItemOrder.NoSelect)
            {
                app.IsDigitalZoomUsed = this.Control_ComboBox_DigitalZoom.SelectedIndex == (int)DigitalZoomComboboxItemOrder.Enable ?
                    true : false;

                if (this.SetDigitalZoomUsed != null && this.digitalZoomPreSelectedItem != (int)DigitalZoomComboboxItemOrder.NoSelect)
                {
                    this.SetDigitalZoomUsed();
                }
            }

            // Stored for every change, including a reset to -1.
            this.digitalZoomPreSelectedItem = this.Control_ComboBox_DigitalZoom.SelectedIndex;
        }

        private void Control_ComboBox_ReversedMount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App app = (App)(Application.Current);

            //reversed mount
            if (this.Control_ComboBox_ReversedMount.SelectedIndex != (int)ReversedMountComboboxItemOrder.NoSelect)
            {
                // Enable (0) sets App.IsImageFlip to true and Disable (1) sets it to false.
                // SetCameraSetup is then called only when the previous selection was a real item.
                app.IsImageFlip = this.Control_ComboBox_ReversedMount.SelectedIndex == (int)ReversedMountComboboxItemOrder.Enable ?
                    true : false;

                if (this.SetCameraSetup != null && this.reversedMountPreSelectedItem != (int)ReversedMountComboboxItemOrder.NoSelect)
                {
                    this.SetCameraSetup();
                }
            }

            this.reversedMountPreSelectedItem = this.Control_ComboBox_ReversedMount.SelectedIndex;
        }

        private void Control_ComboBox_IS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App app = (App)(Application.Current);


            if (this.Control_ComboBox_IS.SelectedIndex != (int)ISComboboxItemOrder.NoSelect)
            {
                // The index is stored as is, so On2 becomes ISState 2.
                app.ISState = this.Control_ComboBox_IS.SelectedIndex;

                if (this.SetISState != null && this.isPreSelectedItem != (int)ISComboboxItemOrder.NoSelect)
                {
                    this.SetISState();
                }
            }

            this.isPreSelectedItem = this.Control_ComboBox_IS.SelectedIndex;
        }

        /// <summary>
        /// Tab is left unhandled so focus can move, and the Alt keys and Key.System, which WPF
        /// reports while Alt is held, are left for the window. Every other key is marked handled,
        /// so it stops here before reaching the controls inside.
        /// </summary>
        private void Control_UserControl_PreviewKeyUpDown(object sender, KeyEventArgs e)
        {

            switch (e.Key)
            {
                case System.Windows.Input.Key.Tab:
                    break;

                //文字入力されないキー
                case System.Windows.Input.Key.LeftAlt:
                case System.Windows.Input.Key.RightAlt:
                case System.Windows.Input.Key.System:
                    break;
                
                //全てのキーをイベント内で処理済みにしておく
                default:
                    e.Handled = true;
                    break;
            }

        }
    }
}
