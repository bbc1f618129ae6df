/*
 * A WPF user control that lets the user switch a control-assist display and control buttons on or
 * off, and enables or disables its own panels from camera information. The constructor restores
 * both combo boxes from stored registry state, and each later selection change is forwarded
 * through a public delegate field that the host must assign. CameraInformationCompleted turns
 * three camera values into flags and has the UI thread run SetControlEnable, which combines them
 * with IsSupportPT. DisconnectCamera clears every flag, and a key filter swallows most keys.
 */
namespace Angle.Control {
    using Selnevel.Common.NetWork.WVHttp;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    /// <summary>
    /// ControlAssistControl
    /// </summary>
    public partial class ControlAssistControl : UserControl {
        
        /// <summary>
        /// カメラ情報取得項目
        /// </summary>
        private string[] cameraInfoParameters = new string[] {
                "s.control",
                "c.1.pan.limit.max",
                "c.1.tilt.limit.max"};
        
        /// <summary>
        /// カメラ情報取得項目の型
        /// </summary>
        private System.Type[] cameraInfoParametersType = new System.Type[] {
                typeof(string),
                typeof(int),
                typeof(int)};
        
        /// <summary>
        /// コントロールのアシスト表示可否に変更を加えたときのデリゲートメソッド
        /// </summary>
        /// <param name="isVisible"></param>
        public delegate void SetControlAssistVisibilityDelegate(bool isVisible);
        
        /// <summary>
        /// コントロールのアシスト表示可否に変更を加えたときのデリゲートメソッド
        /// </summary>
        /// <param name="isVisible"></param>
        public delegate void SetControlButtonVisibilityDelegate(bool isVisible);
        
        /// <summary>
        /// コントロールのアシスト表示可否に変更を加えたときのデリゲートメソッド
        /// </summary>
        public delegate void SetControlDelegate();
        
        /// <summary>
        /// コントロールのアシスト表示可否に変更を加えたときのデリゲートメソッド
        /// </summary>
        public SetControlAssistVisibilityDelegate SetControlAssistVisibility;
        
        /// <summary>
        /// コントロールボタン表示可否に変更を加えたときのデリゲートメソッド
        /// </summary>
        public SetControlButtonVisibilityDelegate SetControlButtonVisibility;
        
        /// <summary>
        /// カメラがコントロール権を持てるか否か
        /// </summary>
        private bool isCameraControlRight;
        
        /// <summary>
        /// Set by the host. Only SetControlEnable reads it, so a change takes effect at the next
        /// camera update or disconnect. The constructor and DisconnectCamera reset it to false.
        /// </summary>
        public bool IsSupportPT { get; set; }
        
        /// <summary>
        /// True only when the last non-null pan limit value arrived as an int. Tilt below follows
        /// the same rule.
        /// </summary>
        private bool isEnablePan;
        
        private bool isEnableTilt;
        
        /// <summary>
        /// ControlAssistControlコンストラクタ
        /// </summary>
        public ControlAssistControl() {
            this.InitializeComponent();
            IsSupportPT = false;
            
            // Both states are read before any item is added, so they can be turned into selected
            // indexes below.
            bool        assistState = Angle.Tools.RegistryControl.GetAssistState();
            bool        controlButtonState = Angle.Tools.RegistryControl.GetButtonState();
            
            // Items are added in Enable, Disable order, so index 0 is Enable and index 1 is
            // Disable. This order must match ControlComboboxItemOrder, because selection is turned
            // into a bool by comparing indexes.
            Control_ComboBox_ControlAssist.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_ControlAssistList_Enable", Content = (string)this.FindResource("Other_ControlEnable") });
            Control_ComboBox_ControlAssist.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_ControlAssistList_Disable", Content = (string)this.FindResource("Other_ControlDisable") });
            // Setting SelectedIndex here can raise SelectionChanged. The delegate fields are still
            // null inside the constructor, so nothing is forwarded to the host yet.
            Control_ComboBox_ControlAssist.SelectedIndex = (assistState ? (int)ControlComboboxItemOrder.Enable : (int)ControlComboboxItemOrder.Disable);
            
            Control_ComboBox_ControlButton.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_ControlButtonList_Enable", Content = (string)this.FindResource("Other_ControlEnable") });
            Control_ComboBox_ControlButton.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_ControlButtonList_Disable", Content = (string)this.FindResource("Other_ControlDisable") });
            Control_ComboBox_ControlButton.SelectedIndex = (controlButtonState ? (int)ControlComboboxItemOrder.Enable : (int)ControlComboboxItemOrder.Disable);
        }
        
        /// <summary>
        /// カメラ情報が正常に取得できたときの処理
        /// </summary>
        /// <param name="cameraInfo"></param>
        public void CameraInformationCompleted(Selnevel.Common.NetWork.WVHttp.CameraInformation cameraInfo) {
            Selnevel.Common.NetWork.WVHttp.CameraInformation.CameraOperator[] operators;
            // The name array and the type array are parallel. Position i in the result is matched
            // to CameraInfoParameter by casting i, so all three lists must keep the same order and
            // length. The operators output is not used.
            object[] parametersValue = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out operators);

            // 値の更新
            for (int i = 0; i < parametersValue.Length; i++) {
                // A null entry is skipped, so the matching flag keeps its previous value instead
                // of being cleared.
                if (!(parametersValue[i] == null)) {
                    switch (((CameraInfoParameter)(i))) {
                        case CameraInfoParameter.ControlRight:
                            // Control right is granted only when the value is a string containing
                            // the substring "enabled". Any other type or text clears it.
                            this.isCameraControlRight = ((parametersValue[i] is string) 
                                        && ((string)(parametersValue[i])).Contains("enabled"));
                            // Dispatcher.Invoke is synchronous and runs SetControlEnable on the UI
                            // thread. It runs once for every non-null value, so up to three times
                            // per update.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetControlDelegate(this.SetControlEnable));
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            // Only the type is checked, so any int, including 0, enables pan.
                            this.isEnablePan = (parametersValue[i] is int);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetControlDelegate(this.SetControlEnable));
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            this.isEnableTilt = (parametersValue[i] is int);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetControlDelegate(this.SetControlEnable));
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// sオブジェクトの表示可否を変更する
        /// </summary>
        private void SetControlEnable() {
            // Without control right the whole control is disabled. With it, the three inner
            // elements are enabled only when pan, tilt and IsSupportPT are all true. Example:
            // control right true, pan int, tilt never received gives an enabled control whose
            // panels and button are disabled.
            if (this.isCameraControlRight) {
                if (this.isEnablePan && this.isEnableTilt && this.IsSupportPT) {
                    this.Control_StackPanel_ControlAssist.IsEnabled = true;
                    this.Control_StackPanel_ControlButton.IsEnabled = true;
                    this.Control_Button_CorrectControlAssist.IsEnabled = true;
                }
                else {
                    this.Control_StackPanel_ControlAssist.IsEnabled = false;
                    this.Control_StackPanel_ControlButton.IsEnabled = false;
                    this.Control_Button_CorrectControlAssist.IsEnabled = false;
                }
                this.IsEnabled = true;
            }
            else {
                this.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// カメラとの切断時の処理
        /// </summary>
        public void DisconnectCamera() {
            // SetControlEnable is called directly here, not through the Dispatcher, so this method
            // must be called on the UI thread.
            this.isCameraControlRight = false;
            this.IsSupportPT = false;
            this.isEnablePan = false;
            this.isEnableTilt = false;
            this.SetControlEnable();
        }

        /// <summary>
        ///　カメラコントロールアシストの表示可否を更新する
        /// </summary>
        private void Control_ComboBox_ControlAssist_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.SetControlAssistVisibility != null) {
                // The host receives true only when index 0 (Enable) is selected.
                this.SetControlAssistVisibility((this.Control_ComboBox_ControlAssist.SelectedIndex == (int)ControlComboboxItemOrder.Enable));
            }
        }
        
        /// <summary>
        /// カメラコントロールボタンの表示可否を更新する
        /// </summary>
        private void Control_ComboBox_ControlButton_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.SetControlButtonVisibility != null) {
                this.SetControlButtonVisibility((this.Control_ComboBox_ControlButton.SelectedIndex == (int)ControlComboboxItemOrder.Enable));
            }
        }
        
        /// <summary>
        /// カメラ系統操作系のイベント終了
        /// </summary>
        private void Control_UserControl_PreviewKeyUpDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Tab, Alt and System keys pass through, so focus navigation and access keys keep
            // working. Every other key is marked handled in the preview stage, so the elements
            // inside this control do not receive it.
            switch (e.Key) {
                case System.Windows.Input.Key.Tab:
                    break;
                case System.Windows.Input.Key.LeftAlt:
                    break;
                case System.Windows.Input.Key.RightAlt:
                    break;
                case System.Windows.Input.Key.System:
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }
        
        /// <summary>
        /// Each value is the index of an item in both combo boxes.
        /// </summary>
        private enum ControlComboboxItemOrder {
            
            Enable,
            
            Disable,
        }
        
        /// <summary>
        /// カメラ情報取得項目
        /// </summary>
        private enum CameraInfoParameter {
            
            /// <summary>
            /// Each member's numeric value is an index into cameraInfoParameters and
            /// cameraInfoParametersType, so ControlRight is 0, PanLimitMax is 1 and TiltLimitMax is
            /// 2.
            /// </summary>
            ControlRight,
            
            PanLimitMax,
            
            TiltLimitMax,
        }
    }
}
