/*
 * Shows a network camera's JPEG video inside a rotatable overlay and turns mouse input into pan,
 * tilt, rotate and zoom commands sent through the application's WVHttpMan. VideoImageCompleted
 * copies each frame out of native memory, queues it for DisplayJEPGImage on the UI dispatcher and
 * requests the next frame. CameraInformationCompleted fills the shared CameraPositionInfo with
 * positions and limits, then redraws the guides, the zoom slider and the control states. Direct
 * buttons start camera moves whose effect a timer predicts locally through accumulated adjust
 * offsets, while the slider, the wheel, the rotate guide and clicks on the picture send absolute
 * values. Control results return through ControlAngleCompleted, which may request a diagnosis that
 * ControlDiagnoseCompleted checks against per-series limits; DisconnectCamera puts all state back
 * to its initial markers.
 */
using System;
using Microsoft.VisualBasic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Selnevel.Common.NetWork.WVHttp;
using Angle.Tools;
using Angle.Network.WVHttp;
using Angle.Properties;

namespace Angle.Control
{
    /// <summary>
    /// カメラ制御部を受け持つUserControlです。
    /// </summary>
    public partial class OperatePTRControl : UserControl
    {
        #region 制御用定数

        /// <summary>
        /// カメラのPanを上げる直接操作の速さ。
        /// </summary>
        private const double PAN_DIRECT_CONTROL_SPEED = 191.8;
        /// <summary>
        /// カメラのTiltを上げる直接操作の速さ。
        /// </summary>
        private const double TILT_DIRECT_CONTROL_SPEED = 141.8;
        /// <summary>
        /// カメラのRotateを上げる直接操作の速さ。
        /// </summary>
        private const double ROTATE_DIRECT_CONTROL_SPEED = 437.2;
        /// <summary>
        /// HWID25シリーズのカメラのPanを上げる直接操作の速さ。
        /// </summary>
        private const double PAN_DIRECT_CONTROL_SPEED_HWID25 = 171.0;
        /// <summary>
        /// HWID25シリーズのカメラのTiltを上げる直接操作の速さ。
        /// </summary>
        private const double TILT_DIRECT_CONTROL_SPEED_HWID25 = 126.0;
        /// <summary>
        /// HWID25シリーズのカメラのRotateを上げる直接操作の速さ。
        /// </summary>
        private const double ROTATE_DIRECT_CONTROL_SPEED_HWID25 = 271.0;

        /// <summary>
        /// HWID45シリーズのカメラのPanを上げる直接操作の速さ。
        /// </summary>
        private const double PAN_DIRECT_CONTROL_SPEED_HWID45 = 200.0;
        /// <summary>
        /// HWID45シリーズのカメラのTiltを上げる直接操作の速さ。
        /// </summary>
        private const double TILT_DIRECT_CONTROL_SPEED_HWID45 = 200.0;
        /// <summary>
        /// HWID45シリーズのカメラのRotateを上げる直接操作の速さ。
        /// </summary>
        private const double ROTATE_DIRECT_CONTROL_SPEED_HWID45 = 400.0;


        /// <summary>
        /// カメラ直接操作の反映間隔。
        /// </summary>
        private const int DIRECT_CONTROL_TIME_SPAN = 100;
        /// <summary>
        /// カメラの直接操作でズームの最小値から最大値まで移動する時間(ミリ秒)。
        /// </summary>
        private const int DIRECT_CONTROL_ZOOMMINTOMAX_TIME = 4500;  // 制御_Wvサーバ入力マニュアル.ドラフト29　APPENDIX04参照
        /// <summary>
        /// Half a turn in hundredths of a degree. Multiplying a hundredths-of-a-degree value by
        /// Math.PI / DEG_PI gives radians; for example, a tilt of 4500 becomes π/4.
        /// </summary>
        private const int DEG_PI = 18000;
        /// <summary>
        /// スライダー表示用テーブルのツマミサイズ。
        /// </summary>
        private const double SLIDER_THUMB_SIZE = 11.0;
        /// <summary>
        /// カメラPan方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_PAN_COUNT = 175000;
        /// <summary>
        /// カメラTilt方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_TILT_COUNT = 75000;
        /// <summary>
        /// カメラRotate方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_ROTATE_COUNT = 175000;

        /// <summary>
        /// HWID45シリーズのカメラPan方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_PAN_COUNT_HWID45 = 210000;
        /// <summary>
        /// HWID45シリーズのカメラTilt方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_TILT_COUNT_HWID45 = 90024;
        /// <summary>
        /// HWID45シリーズのカメラRotate方向の最大値(絶対値)。
        /// </summary>
        private const int MAX_ROTATE_COUNT_HWID45 = 210000;
        #endregion

        #region デリゲート
        /// <summary>
        /// カメラ映像の最前面へ表示するデリゲート。
        /// </summary>
        private DisplayImageDelegate displayImage;
        /// <summary>
        /// 画面を縮小するデリゲート。
        /// </summary>
        public ResizeScreenDelegate ResizeScreen;
        /// <summary>
        /// クリック移動中にPTRZコントロールの状態を切り替えるデリゲート。
        /// </summary>
        public SetPTRZControlEnableForClickMoveDelegate SetPTRZControlEnableForClickMove;
        /// <summary>
        /// 映像の表示サイズを設定するデリゲート。
        /// </summary>
        public SetDisplayImageSizeDelegate SetDisplayImageSize;

        /// <summary>
        /// These delegate signatures are used with Dispatcher.Invoke and BeginInvoke, so that
        /// control updates requested from the network callbacks run on the dispatcher thread that
        /// owns the controls.
        /// </summary>
        private delegate void DisplayImageDelegate(byte[] jpegImageData);
        public delegate void ResizeScreenDelegate();
        private delegate void SetControlDelegate();
        public delegate void SetDisplayImageSizeDelegate();
        public delegate void SetPTRZControlEnableForClickMoveDelegate(bool isClickMove);
        private delegate void ShowMessageBoxDelegate(AngleMessageManager.MessageCode msgCode);
        #endregion

        /// <summary>
        /// 直接操作で使用するタイマーオブジェクト。
        /// </summary>
        private DispatcherTimer adjustPTRZTimer = null;
        /// <summary>
        /// 直接操作Pan操作反映に含まれる値。
        /// </summary>
        private double adjustPan = 0;
        /// <summary>
        /// 直接操作Pan操作による総変化量。
        /// </summary>
        private double adjustPanAmount = 0;
        /// <summary>
        /// 直接操作Tilt操作反映に含まれる値。
        /// </summary>
        private double adjustTilt = 0;
        /// <summary>
        /// 直接操作Tilt操作による総変化量。
        /// </summary>
        private double adjustTiltAmount = 0;
        /// <summary>
        /// 直接操作Rotate操作反映に含まれる値。
        /// </summary>
        private double adjustRotate = 0;
        /// <summary>
        /// 直接操作Rotate操作による総変化量。
        /// </summary>
        private double adjustRotateAmount = 0;
        /// <summary>
        /// 直接操作Zoom操作反映に含まれる値。
        /// </summary>
        private double adjustZoom = 0;
        /// <summary>
        /// 直接操作Zoom操作による総変化量。
        /// </summary>
        private double adjustZoomAmount = 0;
        /// <summary>
        /// デジタルズームが有効であるか。
        /// </summary>
        private bool isDigitalZoomValid = false;
        /// <summary>
        /// スライダー・バーのデジタルズーム範囲単位値からデジタルズーム値への変換ユニット値。
        /// </summary>
        private double scrollBarValueToDigitalZoomValueUnit = 0;
        /// <summary>
        /// スライダー・バーの光学ズーム範囲単位値から光学ズーム値への変換ユニット値。
        /// </summary>
        private double scrollBarValueToOpticalZoomValueUnit = 0;
        /// <summary>
        /// デジタルズーム値からスライダー・バーのデジタルズーム範囲単位値への変換ユニット値。
        /// </summary>
        private double digitalZoomValueToScrollBarValueUnit = 0;
        /// <summary>
        /// 光学ズーム値からスライダー・バーの光学ズーム範囲単位値への変換ユニット値。
        /// </summary>
        private double opticalZoomValueToScrollBarValueUnit = 0;
        /// <summary>
        /// DigitalZoomを使用するかどうかの設定が変更されたか。
        /// </summary>
        private bool isChangedDigitalZoomUsed = false;
        /// <summary>
        /// Rotate開始時の値(mouse down時の値)。
        /// </summary>
        private double startRotate;


        /// <summary>
        /// カメラシリーズ。
        /// </summary>
        public MainWindow.CameraSeries CameraSeries { get; set; }

        /// <summary>
        /// 制御対象カメラが制御権を得ているか。
        /// </summary>
        public bool isCameraControlRight { get; set; }

        /// <summary>
        /// カメラの持つ機能。
        /// </summary>
        public SupportFunctionType SupportFunction { get; set; }

        /// <summary>
        /// デイナイト・フォーカス設定中であるか。
        /// </summary>
        public bool IsSettingDayNightFocus { get; set; }

        /// <summary>
        /// オートフォーカスが有効であるか。
        /// </summary>
        public bool IsEnableFocusAuto { get; set; }

        /// <summary>
        /// カメラの持つ機能。
        /// </summary>
        public enum SupportFunctionType
        {
            /// <summary>
            /// Each value is a separate bit, so values combine with |. SetControlState tests each
            /// bit with (SupportFunction &amp; X) == X; for example, Pan | Tilt = 3 allows the
            /// pan/tilt assists but not the rotate guide or the zoom panel.
            /// </summary>
            None = 0,
            Pan = 1,
            Tilt = 2,
            Rotate = 4,
            Zoom = 8
        }
        /// <summary>
        /// カメラPan方向の最大値(絶対値)。
        /// </summary>
        private int maxPanCount
        {
            get
            {
                // Only HWID45Series gets the larger limit; HWID25Series, None and any other series
                // fall through to the default. In this class these count limits are read only by
                // ControlDiagnoseCompleted.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID45Series:
                        return MAX_PAN_COUNT_HWID45;
                    case MainWindow.CameraSeries.HWID25Series:
                    default:
                        return MAX_PAN_COUNT;
                }
            }
        }
        private int maxTiltCount
        {
            get
            {
                // Uses the same series choice as maxPanCount, applied to tilt counts.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID45Series:
                        return MAX_TILT_COUNT_HWID45;
                    case MainWindow.CameraSeries.HWID25Series:
                    default:
                        return MAX_TILT_COUNT;
                }
            }
        }
        private int maxRotateCount
        {
            get
            {
                // Uses the same series choice as maxPanCount, applied to rotate counts.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID45Series:
                        return MAX_ROTATE_COUNT_HWID45;
                    case MainWindow.CameraSeries.HWID25Series:
                    default:
                        return MAX_ROTATE_COUNT;
                }
            }
        }

        /// <summary>
        /// Pan方向の直接操作の速さ。
        /// </summary>  
        private double panDirectControlSpeed
        {
            get
            {
                // Unlike the count limits, HWID25Series has its own value here, and only unlisted
                // series such as None use the base constant. The result is the distance in
                // hundredths of a degree that the predicted pan moves per 100 ms; for example,
                // 171.0 means 1.71° per tick, or 17.1° per second.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID25Series:
                        return PAN_DIRECT_CONTROL_SPEED_HWID25;

                    case MainWindow.CameraSeries.HWID45Series:
                        return PAN_DIRECT_CONTROL_SPEED_HWID45;

                    default:
                        return PAN_DIRECT_CONTROL_SPEED;
                }
            }
        }
        /// <summary>
        /// Tilt方向の直接操作の速さ。
        /// </summary>  
        private double tiltDirectControlSpeed
        {
            get
            {
                // Follows the same series choice as the pan speed; for example, HWID25Series
                // predicts 1.26° of tilt per 100 ms.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID25Series:
                        return TILT_DIRECT_CONTROL_SPEED_HWID25;

                    case MainWindow.CameraSeries.HWID45Series:
                        return TILT_DIRECT_CONTROL_SPEED_HWID45;

                    default:
                        return TILT_DIRECT_CONTROL_SPEED;
                }
            }
        }
        /// <summary>
        /// Rotate方向の直接操作の速さ。
        /// </summary> 
        private double rotateDirectControlSpeed
        {
            get
            {
                // Follows the same series choice as the pan speed; for example, HWID45Series
                // predicts 4° of rotation per 100 ms.
                switch (CameraSeries)
                {
                    case MainWindow.CameraSeries.HWID25Series:
                        return ROTATE_DIRECT_CONTROL_SPEED_HWID25;

                    case MainWindow.CameraSeries.HWID45Series:
                        return ROTATE_DIRECT_CONTROL_SPEED_HWID45;
                        
                    default:
                        return ROTATE_DIRECT_CONTROL_SPEED;
                }
            }
        }

        /// <summary>
        /// Zoom制御時の直接操作速さ。
        /// </summary>  
        private double zoomDirectControlSpeed = double.NaN;

        /// <summary>
        /// カメラ情報のパラメーター群。
        /// </summary>
        private string[] cameraInfoParameters =
        {   "s.control", "c.1.zoom", "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.zoom.d", "c.1.pan", "c.1.pan.limit.min", "c.1.pan.limit.max",
            "c.1.tilt", "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.rotate", "c.1.rotate.limit.min", "c.1.rotate.limit.max", "c.1.is"};
        /// <summary>
        /// カメラ情報のパラメーター群の型。
        /// </summary>
        private Type[] cameraInfoParametersType =
        {   typeof(string), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int),
            typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(string)};
        
        /// <summary>
        /// カメラ情報のパラメーター群のインデックス。
        /// </summary>
        private enum CameraInfoParameter : int
        {
            /// <summary>
            /// Each member's value is the index of the matching entry in cameraInfoParameters and
            /// cameraInfoParametersType. All three must stay in the same order, because
            /// CameraInformationCompleted casts the loop index to this enum.
            /// </summary>
            ControlRight = 0,
            Zoom,
            ZoomLimitMin, 
            ZoomLimitMax,
            ZoomDigitalBoundary  ,
            Pan,
            PanLimitMin,
            PanLimitMax,
            Tilt,
            TiltLimitMin,
            TiltLimitMax,
            Rotate,
            RotateLimitMin,
            RotateLimitMax,
            IS
        }

        /// <summary>
        /// Both visibility choices are persisted values read from the registry in the constructor.
        /// They take effect only when SetControlState decides that the assist grid and the button
        /// grid may be shown.
        /// </summary>
        private bool isVisibleControlAssists = true;
        private bool isVisiblePanTiltControlButtons = true;

        /// <summary>
        /// カメラの位置情報を示すクラス。
        /// </summary>
        private class CameraPositionInfo
        {
            /// <summary>
            /// Pan制御モーターの位置(搭載方向正面基準、100倍した値)。単位100分の1度
            /// </summary>
            public int Pan { get; set; }
            /// <summary>
            /// Tilt制御モーターの位置(上方向基準、100倍した値)。単位100分の1度
            /// </summary>
            public int Tilt { get; set; }
            /// <summary>
            /// Rotate制御モーターの位置(上方向基準、100倍した値)。単位100分の1度
            /// </summary>
            public int Rotate { get; set; }
            /// <summary>
            /// Zoom制御モーターの位置。
            /// </summary>
            public int Zoom { get; set; }

            /// <summary>
            /// Pan制御モーターの最小位置。
            /// </summary>
            public int PanMin { get; set; }
            /// <summary>
            /// Pan制御モーターの最大位置。
            /// </summary>
            public int PanMax { get; set; }

            /// <summary>
            /// Tilt制御モーターの最小位置。
            /// </summary>
            public int TiltMin { get; set; }
            /// <summary>
            /// Tilt制御モーターの最大位置。
            /// </summary>
            public int TiltMax { get; set; }

            /// <summary>
            /// Rotate制御モーターの最小位置。
            /// </summary>
            public int RotateMin { get; set; }
            /// <summary>
            /// Rotate制御モーターの最大位置。
            /// </summary>
            public int RotateMax { get; set; }

            /// <summary>
            /// Zoom制御モーターの最小位置。
            /// </summary>
            public int ZoomMin { get; set; }
            /// <summary>
            /// Zoom制御モーターの最大位置。
            /// </summary>
            public int ZoomMax { get; set; }

            /// <summary>
            /// Zoom制御制御モーターにおけるデジタルズームの境界位置。(設定不備有りの場合は、Int.MinValueを設定)
            /// </summary>
            public int ZoomDigitalBoundary { get; set; }

            /// <summary>
            /// IS機能の設定状態。
            /// </summary>
            public ControlCameraParameter.ISType ISType { get; set; }

            /// <summary>
            /// PanマイナスからTiltプラスまで値が設定されているか。
            /// </summary>
            public bool IsPanTiltMinMaxFill
            {
                get
                {
                    // int.MinValue is the constructor's marker for a value not yet received. This
                    // property is therefore true only after all four pan and tilt limits have
                    // arrived from the camera.
                    return PanMin != int.MinValue && PanMax != int.MinValue && TiltMin != int.MinValue && TiltMax != int.MinValue;
                }
            }

            /// <summary>
            /// RotateマイナスからRotateプラスまで値が設定されているか。
            /// </summary>
            public bool IsRotateMinMaxFill
            {
                get
                {
                    return RotateMin != int.MinValue && RotateMax != int.MinValue;
                }
            }

            /// <summary>
            /// Zoomマイナスから+まで値が設定されているか。
            /// </summary>
            public bool IsZoomMinMaxFill
            {
                get
                {
                    return ZoomMin != int.MinValue && ZoomMax != int.MinValue;
                }
            }

            /// <summary>
            /// Every value starts at int.MinValue, so that the *Fill checks and the drawing code
            /// can tell which values the camera has not reported yet. DisconnectCamera assigns a
            /// fresh instance to forget the previous camera.
            /// </summary>
            public CameraPositionInfo()
            {
                Pan = int.MinValue;
                Tilt = int.MinValue;
                Rotate = int.MinValue;
                Zoom = int.MinValue;

                PanMin = int.MinValue;
                PanMax = int.MinValue;
                TiltMin = int.MinValue;
                TiltMax = int.MinValue;
                ZoomMin = int.MinValue;
                ZoomMax = int.MinValue;
                ZoomDigitalBoundary = int.MinValue;
                RotateMin = int.MinValue;
                RotateMax = int.MinValue;

                // The value -1 is cast into the enum as a not-yet-received marker for the IS
                // setting. CameraInformationCompleted replaces it once the camera reports c.1.is.
                ISType = (ControlCameraParameter.ISType)(-1);
            }
        }

        /// <summary>
        /// This is shared state. CameraInformationCompleted, ControlAngleCompleted and rotate
        /// dragging write it, and every drawing method reads it, as does ClickMoveWorker on a
        /// worker thread.
        /// </summary>
        private CameraPositionInfo cameraPositionInfo = new CameraPositionInfo();

        /// <summary>
        /// 直接操作の反映タイマーで前回反映したときのTickCount。
        /// </summary>
        private int startAdjustPTRZTimerTickCount = int.MinValue;

        /// <summary>
        /// Zoom制御のタイマー停止＆開始用のタイマー
        /// </summary>
        private DispatcherTimer checkZoomTimer = new DispatcherTimer();
        
        /// <summary>
        /// Starts true, so the first diagnosis that exceeds a limit shows the message.
        /// ControlDiagnoseCompleted clears the flag and DisconnectCamera sets it again; while it is
        /// false, ControlAngleCompleted no longer requests a diagnosis.
        /// </summary>
        private bool isDisplayOperationExceedsMessage = true;
        
        /// <summary>
        /// 映像の表示サイズが小表示で、このプロパティが使用される場合には、小表示の画面増加分のマージンを考慮。
        /// </summary>
        public double TopMargin { get; set; }

        /// <summary>
        /// 映像の表示サイズが小表示であるか。
        /// </summary>
        private bool isDisplaySizeSmall = true;

        /// <summary>
        /// 最初のカメラ映像であるか。(DisconnectCameraしたときフレッシュ)
        /// </summary>
        private bool isFirstImage = true;
        
        /// <summary>
        /// 小表示の場合の値に補正する前のマージン値。
        /// </summary>
        private Thickness baseMarginOfControl_StackPanel_OperatePTR = new Thickness(0);

        /// <summary>
        /// 映像の表示サイズ。設定すると各コントロールの配置を更新する。
        /// </summary>
        public Point VideoSize
        {
            get
            {
                return new Point(Control_Image_Video.Width, Control_Image_Video.Height);
            }
            set
            {
                // The XAML margin is captured on the first set, so the small/large offsets below
                // are applied to that base instead of adding to the previous result. If the
                // captured base itself equals a zero thickness, it is read again on the next set.
                if (baseMarginOfControl_StackPanel_OperatePTR.Equals(new Thickness(0)))
                {
                    baseMarginOfControl_StackPanel_OperatePTR = Control_StackPanel_OperatePTR.Margin;
                }
                // The display size is read from the registry on each set rather than taken from
                // the caller, so VideoSize should be assigned after the registry value changes.
                isDisplaySizeSmall = RegistryControl.GetDisplayImageSize() == RegistryControl.DisplayImageSize.Small;

                Control_Image_Video.Width = value.X;
                Control_Image_Video.Height = value.Y;

                // The top offset is 112 px in small view when auto focus is enabled, 74 px in
                // small view otherwise, and 54 px in large view. TopMargin is added to any of
                // these.
                double _top = isDisplaySizeSmall ? (IsEnableFocusAuto ? 112 : 74) : 54;
                Control_StackPanel_OperatePTR.Margin = new Thickness(baseMarginOfControl_StackPanel_OperatePTR.Left + (isDisplaySizeSmall ? 0 : 4),
                                                                     _top + TopMargin,
                                                                     baseMarginOfControl_StackPanel_OperatePTR.Right + (isDisplaySizeSmall ? 0 : -4),
                                                                     isDisplaySizeSmall ? 78 : 24);

                //映像を回転しても収まるように、対角線の長さで領域を確保する
                double _gridSize = Math.Ceiling(Math.Sqrt(Math.Pow(Control_Image_Video.Width, 2.0) + Math.Pow(Control_Image_Video.Height, 2.0))) + 40.0;
                // For the initial 320×240 picture the diagonal is 400, so the grid becomes
                // 440×440. That fits the picture at any rotation, with 20 px to spare on each
                // side.
                Control_Grid_OperatePTR.Width = _gridSize;
                Control_Grid_OperatePTR.Height = _gridSize;

                // _videoMargin is the gap between the picture edge and the grid edge; with a 440
                // px grid and a 240 px picture it is 100. It positions the zoom panel and the four
                // pan/tilt buttons.
                double _videoMargin = (Control_Grid_OperatePTR.Height - Control_Image_Video.Height) / 2.0;
                // In small view the zoom panel is raised by this space and the slider keeps its
                // full length. In large view the panel starts at the picture top and the slider is
                // shortened by the same space instead.
                double _resizeButtonSpace = Control_Button_ScreenResize.Height + Control_StackPanel_ZoomControl.Margin.Top;

                Thickness _zoomPanelMargin = Control_StackPanel_ZoomControlAndScreenResizeButton.Margin;
                Control_StackPanel_ZoomControlAndScreenResizeButton.Margin = new Thickness(_zoomPanelMargin.Left,
                                                                                           isDisplaySizeSmall ? _videoMargin - _resizeButtonSpace : _videoMargin,
                                                                                           _zoomPanelMargin.Right,
                                                                                           _zoomPanelMargin.Bottom);

                Control_Slider_ZoomControl.Height = Control_Image_Video.Height
                                                    - (isDisplaySizeSmall ? 0 : _resizeButtonSpace)
                                                    - Control_Slider_ZoomControl.Margin.Top
                                                    - Control_Slider_ZoomControl.Margin.Bottom
                                                    - Control_Button_ZoomTele.Height
                                                    - Control_Button_ZoomWide.Height;

                // The boundary marker sits at a quarter of the slider height, the same point
                // digitalZoomBoundaryPosition returns, offset by the thumb size and a fixed 8 px.
                Control_ContentControl_DigitalZoomBoundary.Margin = new Thickness(Control_ContentControl_DigitalZoomBoundary.Margin.Left,
                                                                                  Control_Slider_ZoomControl.Height / 4.0 - SLIDER_THUMB_SIZE + 8.0, 0, 0);
                // The slider height has just changed, so the value-to-zoom conversion factors must
                // be recomputed before SetZoomValue or ControlZoom uses them again.
                SetZoomControlMinMaxValue();

                // Each button is pushed inward by _videoMargin, so it sits at the picture edge
                // rather than at the larger grid edge.
                Control_Button_PanPlus.Margin = new Thickness(0, 0, _videoMargin, 0);
                Control_Button_PanMinus.Margin = new Thickness(_videoMargin, 0, 0, 0);
                Control_Button_TiltPlus.Margin = new Thickness(0, _videoMargin, 0, 0);
                Control_Button_TiltMinus.Margin = new Thickness(0, 0, 0, _videoMargin);

                //映像の外側を覆うマスクの配置
                double _maskSize = Math.Sqrt(Math.Pow(Control_Grid_OperatePTR.Width + Control_StackPanel_OperatePTR.Margin.Left + Control_StackPanel_OperatePTR.Margin.Right, 2.0)
                                           + Math.Pow(Control_Grid_OperatePTR.Height + Control_StackPanel_OperatePTR.Margin.Top + Control_StackPanel_OperatePTR.Margin.Bottom, 2.0));
                // Each mask is a square with the side of the diagonal of the grid plus the panel
                // margins, so it still covers the outside area after rotation. _maskSide centres
                // it along the edge. _maskOffset sets its inner edge: for the top mask, offset +
                // maskSize = (gridHeight − videoHeight) / 2, which is exactly the picture top.
                double _maskSideX = -((_maskSize - Control_Grid_OperatePTR.Width) / 2.0);
                double _maskSideY = -((_maskSize - Control_Grid_OperatePTR.Height) / 2.0);
                double _maskOffsetX = (Control_Grid_OperatePTR.Width - Control_Image_Video.Width) / 2.0 - _maskSize;
                double _maskOffsetY = (Control_Grid_OperatePTR.Height - Control_Image_Video.Height) / 2.0 - _maskSize;

                Control_Rectangle_MaskTop.Margin = new Thickness(_maskSideX, _maskOffsetY, _maskSideX, 0);
                Control_Rectangle_MaskBottom.Margin = new Thickness(_maskSideX, 0, _maskSideX, _maskOffsetY);
                Control_Rectangle_MaskLeft.Margin = new Thickness(_maskOffsetX, _maskSideY, 0, _maskSideY);
                Control_Rectangle_MaskRight.Margin = new Thickness(0, _maskSideY, _maskOffsetX, _maskSideY);

                foreach (Rectangle _mask in new Rectangle[] { Control_Rectangle_MaskTop, Control_Rectangle_MaskBottom, Control_Rectangle_MaskLeft, Control_Rectangle_MaskRight })
                {
                    _mask.Width = _maskSize;
                    _mask.Height = _maskSize;
                }

                // The rotate guide and the pan/tilt assists depend on widthCenter and
                // heightCenter, which come from the new grid size, so they are rebuilt last.
                InitRotateControl();
                SetPanTiltControlAssist();
            }
        }

        /// <summary>
        /// 操作領域の中心(x方向)。
        /// </summary>
        private double widthCenter
        {
            get
            {
                return Control_Grid_OperatePTR.Width / 2.0;
            }
        }

        /// <summary>
        /// 操作領域の中心(y方向)。
        /// </summary>
        private double heightCenter
        {
            get
            {
                return Control_Grid_OperatePTR.Height / 2.0;
            }
        }

        /// <summary>
        /// ローテイトガイドの半径の補正値。
        /// </summary>
        private int correctRotateGuideSize
        {
            get
            {
                // The rotate guide ellipse is inset from the grid edge by 10 px in small view and
                // 8 px in large view. GetRotateGuidePoint and InitRotateControl both subtract this
                // inset.
                return isDisplaySizeSmall ? 10 : 8;
            }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public OperatePTRControl()
        {
            // InitializeComponent must run first, because the brushes and controls used below come
            // from the XAML.
            InitializeComponent();
            IsEnableFocusAuto = true;

            //アシスト画像を変更する場合に使用。
            panControlAssistStrokeBrush = Control_Path_PanControlAssistCenter.Stroke;
            // SetPanControlAssist restores these captured brushes whenever an arc does not need a
            // dashed stroke, and it uses them as the visible band of the dashed brushes.
            panControlAssistBaseStrokeBrush = Control_Path_PanControlAssistCenterBase.Stroke;

            SupportFunction = SupportFunctionType.None;

            // This is the target that VideoImageCompleted queues onto the dispatcher for every
            // received frame.
            displayImage = DisplayJEPGImage;

            // Setting VideoSize runs the whole layout pass once with the default 320×240 size.
            VideoSize = new Point(320, 240);
            // After the layout pass the flag is set to small, whatever the registry value the
            // setter read.
            isDisplaySizeSmall = true;
            isFirstImage = true;

            isVisibleControlAssists = RegistryControl.GetAssistState();
            isVisiblePanTiltControlButtons = RegistryControl.GetButtonState();

            // The wheel debounce timer: each wheel notch restarts it, and ControlZoom sends one
            // zoom command when it fires. The interval is 400 ms, the value of that constant.
            checkZoomTimer.Interval = TimeSpan.FromMilliseconds(ROTATE_DIRECT_CONTROL_SPEED_HWID45);
            checkZoomTimer.Tick += new EventHandler(ControlZoom);

            isChangedDigitalZoomUsed = false;
            // The digital zoom boundary marker stays hidden until SetControlState finds digital
            // zoom valid.
            Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Hidden;

            // No control is usable until CameraInformationCompleted reports that the control right
            // is held.
            isCameraControlRight = false;
            CameraSeries = MainWindow.CameraSeries.None;
        }

        /// <summary>
        /// 映像取得完了時のコールバック関数。映像を表示し、次の映像を要求する。
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="jpegImageData"></param>
        /// <param name="jpegDataSize"></param>
        public void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {      
            // The native JPEG buffer is copied into a managed array and then released with
            // FreeCoTaskMem, so this method owns the pointer it receives. A zero pointer or a zero
            // size skips display but still requests the next frame.
            if (jpegImageData != IntPtr.Zero && jpegDataSize > 0)
            {
                byte[] data = new byte[jpegDataSize];
                Marshal.Copy(jpegImageData, data, 0, jpegDataSize);

                Marshal.FreeCoTaskMem(jpegImageData);
                jpegImageData = IntPtr.Zero;

                // The picture is shown asynchronously on the UI thread, and the dispatcher
                // receives the managed copy, never the freed pointer.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, displayImage, data);

                data = null;
            }

            // The next frame is requested from inside the completion callback, so the video keeps
            // looping for as long as WVHttpMan exists.
            if (((App)Application.Current).WVHttpMan != null)
            {
                //映像取得WvHttpManクラスの関数を呼出し、映像を取る
                ((App)Application.Current).WVHttpMan.GetVideoImage(new VideoImageParameter());
            }
        }

        /// <summary>
        /// 画像を表示する
        /// </summary>
        /// <param name="jpegImageData"></param>
        private void DisplayJEPGImage(byte[] jpegImageData)
        {
            // Any exception while decoding or assigning the image is caught and dropped, so a
            // frame that cannot be shown leaves the previous picture in place.
            try
            {
                // Frames are shown only while the control right is held or day/night focus is
                // being set; otherwise the packaged unconnected image replaces the video.
                if (isCameraControlRight || IsSettingDayNightFocus)
                {
                    // On the first frame shown, the host first sizes the image area. isFirstImage
                    // is then cleared before SetControlState runs, because SetControlState hides
                    // every control while the flag is still set.
                    if (isFirstImage)
                    {
                        if (SetDisplayImageSize != null)
                            SetDisplayImageSize();

                        isFirstImage = false;
                        SetControlState();
                    }
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new System.IO.MemoryStream(jpegImageData);
                    bitmapImage.EndInit();
                    // Freezing makes the bitmap read-only before it becomes the image source.
                    bitmapImage.Freeze();
                    Control_Image_Video.Source = bitmapImage;
                }
                else
                {
                    Control_Image_Video.Source = BitmapFrame.Create(new Uri("pack://application:,,,/angle;component/Image/unconnected.gif", UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception e)
            { }

            jpegImageData = null;
        }
        //------------------------------------------------------------------------------
        /// <summary>
        /// Querymjpegで取る場合、得られた各パラメータをカメラの位置を示す部品に画像に表示する
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            //必要なパラメータを取得
            CameraInformation.CameraOperator[] lastCameraOperators;
            // Fetches the latest values for the names in cameraInfoParameters, converted to the
            // matching types, together with the operator that last changed each one. Null entries
            // are skipped, so a batch may update only some fields.
            object[] cameraInformation = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out lastCameraOperators);
            bool isGetZoomMinMax = false;
            for (int i = 0; i < cameraInformation.Length; i++)
            {
                if (cameraInformation[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            // The right counts as held only when the reported string contains
                            // "enabled". Holding it also ends any day/night focus setting, so
                            // frames are shown for the right alone.
                            isCameraControlRight = cameraInformation[i] is string && ((string)cameraInformation[i]).Contains("enabled");
                            if (isCameraControlRight)
                            IsSettingDayNightFocus = false;
                            // Dispatcher.Invoke runs the update synchronously on the UI thread, so
                            // the controls reflect each parameter before the loop moves on to the
                            // next.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            break;

                        case CameraInfoParameter.Zoom:
                            // A position last changed by the ADMIN operator is ignored; only
                            // positions from other operators update the display.
                            if (lastCameraOperators[i] != CameraInformation.CameraOperator.ADMIN && cameraInformation[i] is int)
                            {
                                cameraPositionInfo.Zoom = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetZoomValue));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                            }
                            break;

                        case CameraInfoParameter.ZoomLimitMin:
                            if (cameraInformation[i] is int)
                            {
                                // Zoom limits and the boundary only set isGetZoomMinMax, so the
                                // slider is rescaled once after the loop rather than once per
                                // value.
                                cameraPositionInfo.ZoomMin = (int)cameraInformation[i];
                                isGetZoomMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.ZoomMax = (int)cameraInformation[i];
                                isGetZoomMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.ZoomDigitalBoundary:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.ZoomDigitalBoundary = (int)cameraInformation[i];
                                isGetZoomMinMax = true;
                            }
                            break;

                        case CameraInfoParameter.Pan:
                            if (lastCameraOperators[i] != CameraInformation.CameraOperator.ADMIN && cameraInformation[i] is int)
                            {
                                cameraPositionInfo.Pan = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                            }
                            break;

                        case CameraInfoParameter.PanLimitMin:
                            if (cameraInformation[i] is int)
                            {
                                // A pan or tilt limit both redraws the assists and reruns
                                // SetControlState, because IsPanTiltMinMaxFill decides whether the
                                // assists, the buttons and the cross cursor are enabled.
                                cameraPositionInfo.PanMin = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.PanMax = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;

                        case CameraInfoParameter.Tilt:
                            if (lastCameraOperators[i] != CameraInformation.CameraOperator.ADMIN && cameraInformation[i] is int)
                            {
                                cameraPositionInfo.Tilt = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                            }
                            break;

                        case CameraInfoParameter.TiltLimitMin:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.TiltMin = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.TiltMax = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;

                        case CameraInfoParameter.Rotate:
                            if (lastCameraOperators[i] != CameraInformation.CameraOperator.ADMIN && cameraInformation[i] is int)
                            {
                                cameraPositionInfo.Rotate = (int)cameraInformation[i];
                                // A new rotate value moves the guide thumb first and then turns
                                // the overlay to the stored rotation.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetRotateGuideThumbPosition));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetRotateControl));
                            }
                            break;

                        case CameraInfoParameter.RotateLimitMin:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.RotateMin = (int)cameraInformation[i];
                                // A rotate limit rebuilds the whole guide arc, whose two ends are
                                // the limits, and SetControlState may now show the rotate grid.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(InitRotateControl));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;
                        case CameraInfoParameter.RotateLimitMax:
                            if (cameraInformation[i] is int)
                            {
                                cameraPositionInfo.RotateMax = (int)cameraInformation[i];
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(InitRotateControl));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                            }
                            break;

                        case CameraInfoParameter.IS:
                            if (cameraInformation[i] is string)
                            {
                                try
                                {
                                    // The IS string is matched case-insensitively against the enum
                                    // names. Any value that fails to parse falls back to
                                    // ISType.ON.
                                    cameraPositionInfo.ISType = (ControlCameraParameter.ISType)Enum.Parse(typeof(ControlCameraParameter.ISType), (string)cameraInformation[i], true);
                                }
                                catch
                                {
                                    cameraPositionInfo.ISType = ControlCameraParameter.ISType.ON;
                                }
                            }
                            break;
                    }
                }
            }

            // Zoom scaling is recomputed when a zoom limit arrived in this batch or when
            // ResetDigitalZoomUsed flagged a changed setting. The flag is cleared here, so it
            // triggers only once.
            if (isGetZoomMinMax || isChangedDigitalZoomUsed)
            {
                isChangedDigitalZoomUsed = false;

                if (cameraPositionInfo.IsZoomMinMaxFill)
                {
                    // Computed in double, so a range under 4500 still moves. Example: a range of
                    // 5720 gives 5720 / 4500 * 100 = 127.1 per tick.
                    zoomDirectControlSpeed = (double)(cameraPositionInfo.ZoomMax - cameraPositionInfo.ZoomMin) / DIRECT_CONTROL_ZOOMMINTOMAX_TIME * DIRECT_CONTROL_TIME_SPAN;
                }
                //_ZoomMin、_ZoomMaxもしくはISTerminologyが更新されなかった場合でもズームスライダ、デジタルズーム境界、デジタルズームの使用有無を更新する
                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetZoomControlMinMaxValue));
                // SetControlState follows because the zoom panel's enabled state and the boundary
                // marker depend on values that SetZoomControlMinMaxValue has just updated.
                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetControlState));
                Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
            }
        }

        /// <summary>
        /// コントロールの制御権の状態により、状態を切り替える
        /// </summary>
        private void SetControlState()
        {
            // Everything stays hidden or disabled until the control right is held and the first
            // frame has been displayed.
            if (isCameraControlRight && !isFirstImage)
            {
                // The pan/tilt assists, the buttons and the cross cursor need all four pan/tilt
                // limits and both the Pan and Tilt bits. The cross cursor is also what a click on
                // the picture checks before starting a click move.
                if (cameraPositionInfo.IsPanTiltMinMaxFill && (SupportFunction & SupportFunctionType.Pan) == SupportFunctionType.Pan && (SupportFunction & SupportFunctionType.Tilt) == SupportFunctionType.Tilt)
                {
                    // ResetMountState redraws the rotation and the assists from the current values
                    // before the grids are made visible.
                    ResetMountState();
                    Control_Grid_ControlAssists.Visibility = isVisibleControlAssists ? Visibility.Visible : Visibility.Hidden;
                    Control_Grid_PanTiltControlButtons.Visibility = isVisiblePanTiltControlButtons ? Visibility.Visible : Visibility.Hidden;

                    Control_Image_Video.Cursor = Cursors.Cross;
                }
                else
                {
                    Control_Grid_ControlAssists.Visibility = Visibility.Hidden;
                    Control_Grid_PanTiltControlButtons.Visibility = Visibility.Hidden;

                    Control_Image_Video.Cursor = Cursors.Arrow;
                }
                // Rotate and zoom have separate checks; each needs its own limits and its own
                // support bit, independent of pan and tilt.
                Control_Grid_RotateControl.Visibility = cameraPositionInfo.IsRotateMinMaxFill && (SupportFunction & SupportFunctionType.Rotate) == SupportFunctionType.Rotate ? Visibility.Visible : Visibility.Hidden;

                Control_StackPanel_ZoomControl.IsEnabled = cameraPositionInfo.IsZoomMinMaxFill && (SupportFunction & SupportFunctionType.Zoom) == SupportFunctionType.Zoom;

                // The boundary marker shows only when the application allows digital zoom and the
                // current limits lie on both sides of the boundary.
                if (((App)Application.Current).IsDigitalZoomUsed && isDigitalZoomValid)
                {
                    Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Visible;
                }
                else
                {
                    Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Control_Grid_ControlAssists.Visibility = Visibility.Hidden;
                Control_Grid_PanTiltControlButtons.Visibility = Visibility.Hidden;
                Control_Grid_RotateControl.Visibility = Visibility.Hidden;
                Control_StackPanel_ZoomControl.IsEnabled = false;

                Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Hidden;
                Control_Image_Video.Cursor = Cursors.Arrow;
            }
        }

        #region パン、チルト（パンチルトコントロールアシスト）操作
        /// <summary>
        /// パンチルトコントロールのアシストを設定する。
        /// </summary>
        private void SetPanTiltControlAssist()
        {
            // The zoom limits are required as well, because the arc sizes depend on the zoom
            // angle.
            if (cameraPositionInfo.IsPanTiltMinMaxFill && cameraPositionInfo.IsZoomMinMaxFill)
            {
                // The displayed tilt is the reported tilt plus the locally predicted adjustTilt,
                // clamped to the limits, so the guides move while a direct button is held. For
                // example, tilt 3000 plus adjustTilt 283.6 with limits -9000..9000 gives 3283.
                int _tilt = Math.Max(cameraPositionInfo.TiltMin, cameraPositionInfo.Tilt + (int)adjustTilt);
                _tilt = Math.Min(cameraPositionInfo.TiltMax, _tilt);
                int _zoom = Math.Max(cameraPositionInfo.ZoomMin, cameraPositionInfo.Zoom + (int)adjustZoom);
                _zoom = Math.Min(cameraPositionInfo.ZoomMax, _zoom);

                // Three pan arcs are drawn: one a third of the picture height inside, one through
                // the centre and one a third outside. For a 240 px picture the offsets are -80, 0
                // and +80.
                SetPanControlAssist(Control_Path_PanControlAssistIn, Control_Path_PanControlAssistInBase, -Control_Image_Video.Height / 3.0);
                SetPanControlAssist(Control_Path_PanControlAssistCenter, Control_Path_PanControlAssistCenterBase, 0);
                SetPanControlAssist(Control_Path_PanControlAssistOut, Control_Path_PanControlAssistOutBase, Control_Image_Video.Height / 3.0);

                Control_Line_TiltControlAssist.X1 = widthCenter;
                Control_Line_TiltControlAssist.X2 = widthCenter;
                // The tilt line runs between the pixel positions of TiltMin and TiltMax relative
                // to the current tilt. Its ends swap when tilt is positive, the same condition
                // that flips the arcs and buttons.
                if (_tilt > 0)
                {
                    Control_Line_TiltControlAssist.Y1 = heightCenter + GetPixelsFromImageCenter(cameraPositionInfo.TiltMin - _tilt, _zoom);
                    Control_Line_TiltControlAssist.Y2 = heightCenter - GetPixelsFromImageCenter(cameraPositionInfo.TiltMax - _tilt, _zoom);
                }
                else
                {
                    Control_Line_TiltControlAssist.Y1 = heightCenter - GetPixelsFromImageCenter(cameraPositionInfo.TiltMax - _tilt, _zoom);
                    Control_Line_TiltControlAssist.Y2 = heightCenter + GetPixelsFromImageCenter(cameraPositionInfo.TiltMin - _tilt, _zoom);
                }

                Control_Grid_PanTiltControlButtons.RenderTransformOrigin = new Point(0.5, 0.5);
                // When tilt is positive, the button grid is mirrored horizontally about its
                // centre, matching the flip applied to the pan arcs.
                Control_Grid_PanTiltControlButtons.RenderTransform = new ScaleTransform(_tilt > 0 ? -1 : 1, 1);

                // The rotation overlay uses the same clamped tilt for its sign, so it is refreshed
                // together with the assists.
                SetRotateControl();
            }
        }

        /// <summary>
        /// These hold the XAML strokes captured in the constructor. The dashed DrawingBrushes built
        /// in SetPanControlAssist use them for their visible band, and plain arcs get them back.
        /// </summary>
        private Brush panControlAssistStrokeBrush;
        private Brush panControlAssistBaseStrokeBrush;


        /// <summary>
        /// 制御対象カメラのPan制御モーター位置に合わせてパンコントロールアシストを行う。
        /// </summary>
        /// <param name="path">パンコントロールアシストのPath。</param>
        private void SetPanControlAssist(Path path, Path basePath, double verticalPos)
        {
            // Like the tilt and zoom, the pan value combines the reported position with the
            // prediction and is clamped to the limits.
            int _pan = Math.Max(cameraPositionInfo.PanMin, cameraPositionInfo.Pan + (int)adjustPan);
            _pan = Math.Min(cameraPositionInfo.PanMax, _pan);
            int _tilt = Math.Max(cameraPositionInfo.TiltMin, cameraPositionInfo.Tilt + (int)adjustTilt);
            _tilt = Math.Min(cameraPositionInfo.TiltMax, _tilt);
            int _zoom = Math.Max(cameraPositionInfo.ZoomMin, cameraPositionInfo.Zoom + (int)adjustZoom);
            _zoom = Math.Min(cameraPositionInfo.ZoomMax, _zoom);
            
            // A zoom of zero or less would make the sine in the radius formula zero or negative,
            // so the arc is hidden instead.
            if (_zoom <= 0)
            {
                path.Visibility = Visibility.Hidden;
                return;
            }

            // The horizontal radius is half the picture width divided by the sine of half the zoom
            // angle, scaled by |sin tilt|, plus the arc's offset scaled by |cos tilt|. For
            // example, width 320, zoom 6000 (sin 30° = 0.5) and tilt 9000 give 160 / 0.5 = 320 px.
            double _radius_x = Math.Abs(Math.Sin(_tilt * Math.PI / DEG_PI)) * (Control_Image_Video.Width / 2.0) / Math.Sin(_zoom * Math.PI / 36000.0) + verticalPos * Math.Abs(Math.Cos(_tilt * Math.PI / DEG_PI));
            // At tilt 0 the first term is 0, so the centre and inner arcs get a radius of zero or
            // less and are hidden.
            if (_radius_x <= 0)
            {
                path.Visibility = Visibility.Hidden;
                return;
            }
            // The vertical radius is flattened by |cos tilt|; for example, at tilt 6000 (60°) cos
            // is 0.5, so a 320 px horizontal radius gives 160 px.
            double _radius_y = _radius_x * Math.Abs(Math.Cos(_tilt * Math.PI / DEG_PI));
            
            path.Visibility = Visibility.Visible;

            PathFigure pathFigure = new PathFigure();
            // The arc runs from the PanMax end to the PanMin end, each shifted by the current pan.
            // Offset moves GetPanGuidePoint's box so that the point for angle 0, the ellipse's
            // lowest point, lands at (widthCenter, heightCenter + verticalPos).
            Point start_pos = GetPanGuidePoint(cameraPositionInfo.PanMax + _pan, _radius_x, _radius_y);
            start_pos.Offset(-(_radius_x - widthCenter), -(_radius_y * 2 - heightCenter - verticalPos));
            pathFigure.StartPoint = start_pos;
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.Size = new Size(_radius_x, _radius_y);
            arcSegment.RotationAngle = 0.0;
            arcSegment.IsLargeArc = true;
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            Point end_pos = GetPanGuidePoint(cameraPositionInfo.PanMin + _pan, _radius_x, _radius_y);
            end_pos.Offset(-(_radius_x - widthCenter), -(_radius_y * 2 - heightCenter - verticalPos));
            arcSegment.Point = end_pos;

            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(arcSegment);
            pathFigure.Segments = pathSegmentCollection;
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            path.Data = pathGeometry;

            // _b is the distance at which half the picture width spans half the zoom angle.
            // _dashLineHeight takes _b's projection at this arc's offset, times tan(90° − |tilt|),
            // as the height of the part of the arc that stays visible.
            double _b = Control_Image_Video.Width / 2.0 / Math.Sin(_zoom / 2 * Math.PI / DEG_PI);
            double _dashLineHeight = _b * Math.Cos(Math.Asin(verticalPos / _b)) * Math.Tan((9000 - Math.Abs(_tilt)) * Math.PI / DEG_PI);

            // When that height is below the arc's bounds, the stroke becomes a two-band
            // DrawingBrush: transparent on top and the original colour in the bottom band. For
            // example, bounds 200 px and dash height 50 give a 150 px transparent band and a 50 px
            // coloured band. The base path reuses the transparent band.
            if (_dashLineHeight < path.Data.Bounds.Height)
            {
                GeometryDrawing rectangle1Drawing = new GeometryDrawing()
                {
                    Geometry = new RectangleGeometry(new Rect(0, 0, 1, path.Data.Bounds.Height - _dashLineHeight)),
                    Brush = Brushes.Transparent
                };

                GeometryDrawing rectangle2Drawing = new GeometryDrawing()
                {
                    Geometry = new RectangleGeometry(new Rect(0, path.Data.Bounds.Height - _dashLineHeight, 1, _dashLineHeight)),
                    Brush = panControlAssistStrokeBrush
                };

                DrawingGroup dashPathDrawGroup = new DrawingGroup();
                dashPathDrawGroup.Children.Add(rectangle1Drawing);
                dashPathDrawGroup.Children.Add(rectangle2Drawing);
                path.Stroke = new DrawingBrush(dashPathDrawGroup);


                GeometryDrawing rectangle2DrawingB = new GeometryDrawing()
                {
                    Geometry = new RectangleGeometry(new Rect(0, path.Data.Bounds.Height - _dashLineHeight, 1, _dashLineHeight)),
                    Brush = panControlAssistBaseStrokeBrush
                };

                DrawingGroup dashPathDrawGroupB = new DrawingGroup();
                dashPathDrawGroupB.Children.Add(rectangle1Drawing);
                dashPathDrawGroupB.Children.Add(rectangle2DrawingB);
                basePath.Stroke = new DrawingBrush(dashPathDrawGroupB);
            }
            else
            {
                //ラインに合うように線を引いた
                path.Stroke = panControlAssistStrokeBrush;
                basePath.Stroke = panControlAssistBaseStrokeBrush;
            }
                

            // When the geometry reaches left of 0, the relative flip origin becomes (Width / 2 +
            // Left) / Right instead of 0.5. For example, Left -40, Width 200 and Right 160 give 60
            // / 160 = 0.375.
            double _x_offset_percentage = 0.5;
            if (path.Data != null)
            {
                if (path.Data.Bounds.Left < 0)
                {
                    _x_offset_percentage = (path.Data.Bounds.Width / 2 + path.Data.Bounds.Left) / path.Data.Bounds.Right;
                }
            }
            path.RenderTransformOrigin = new Point(_x_offset_percentage, 0.5);
            path.RenderTransform = new ScaleTransform(_tilt > 0 ? -1 : 1, _tilt > 0 ? -1 : 1);
            //_tilt > 0 の場合は、 ひっくり返るため
        }

        /// <summary>
        /// 円弧の描かれている半径のうち、映像中心位置からy方向めがけた位置のpixel数を算出する。
        /// </summary>
        /// <param name="tilt_diff">fpのTiltから見たTilt角度の差(絶対値)。</param>
        /// <returns>映像中心位置からy方向めがけた位置のpixel数。</returns>
        private double GetPixelsFromImageCenter(int tilt_diff, int zoom)
        {
            // Guards against dividing by a sine that is zero or negative.
            if (zoom <= 0)
            {
                return 0;
            }

            int _tilt_diff = Math.Abs(tilt_diff);
            // Beyond 90° (9000) the result stays at the full radius, the value sin gives at
            // exactly 90°. Otherwise, for width 320, zoom 6000 and a difference of 3000 (30°), the
            // result is 160 / 0.5 × 0.5 = 160 px.
            if (_tilt_diff > 9000)
            {
                return Control_Image_Video.Width / 2.0 / Math.Sin(zoom * Math.PI / 36000.0);
            }
            else
            {
                return Control_Image_Video.Width / 2.0 / Math.Sin(zoom * Math.PI / 36000.0) * Math.Sin(_tilt_diff * Math.PI / DEG_PI);
            }
        }

        /// <summary>
        /// 制御対象カメラ Pan制御モーターから得られた位置に対するパンガイドミドルパス上の座標点を返す。
        /// </summary>
        /// <param name="pan">Pan制御モーターから得られた位置(搭載方向正面基準&#xFF0C;100倍した値)。単位100分の1度</param>
        /// <param name="radius_x">映像の半径(x方向)。</param>
        /// <param name="radius_y">映像の半径(y方向)。</param>
        /// <returns>パンガイドミドルパス上の座標点。</returns>
        private Point GetPanGuidePoint(int pan, double radius_x, double radius_y)
        {
            // The angle is converted from hundredths of a degree to radians. Within a box starting
            // at (0,0), 0 gives the lowest point (radius_x, 2·radius_y), 9000 gives the left point
            // (0, radius_y) and -9000 the right point; callers then shift the box.
            double _pan = pan / 100.0 * Math.PI / 180.0;
            Point _ret = new Point(radius_x - radius_x * Math.Sin(_pan),
                                    radius_y + radius_y * Math.Cos(_pan));
            return _ret;
        }

        /// <summary>
        /// ローテイトコントロールを初期化する。
        /// </summary>
        private void InitRotateControl()
        {
            // The guide ellipse fills the grid minus the inset on each side; the base ellipse is
            // that size plus one stroke thickness of the guide path.
            Size _rotateGuideSize = new Size(widthCenter - correctRotateGuideSize, heightCenter - correctRotateGuideSize);
            Control_Ellipse_RotateControlGuideBase.Width = _rotateGuideSize.Width * 2 + Control_Path_RotateControlGuide.StrokeThickness;
            Control_Ellipse_RotateControlGuideBase.Height = _rotateGuideSize.Height * 2 + Control_Path_RotateControlGuide.StrokeThickness;
            // Without both rotate limits only the base ellipse is sized; the arc and the thumb
            // wait until CameraInformationCompleted reports the limits.
            if (cameraPositionInfo.IsRotateMinMaxFill)
            {
                PathFigure pathFigure = new PathFigure();
                // The arc runs between the guide points of RotateMax and RotateMin, so its two
                // ends mark the reachable rotation range.
                pathFigure.StartPoint = GetRotateGuidePoint(cameraPositionInfo.RotateMax);
                ArcSegment arcSegment = new ArcSegment();
                arcSegment.Size = _rotateGuideSize;
                arcSegment.RotationAngle = 0.0;
                arcSegment.IsLargeArc = true;
                arcSegment.SweepDirection = SweepDirection.Counterclockwise;
                arcSegment.Point = GetRotateGuidePoint(cameraPositionInfo.RotateMin);

                PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
                pathSegmentCollection.Add(arcSegment);
                pathFigure.Segments = pathSegmentCollection;

                PathFigureCollection pathFigureCollection = new PathFigureCollection();
                pathFigureCollection.Add(pathFigure);

                PathGeometry pathGeometry = new PathGeometry();
                pathGeometry.Figures = pathFigureCollection;

                Control_Path_RotateControlGuide.Data = pathGeometry;

                SetRotateGuideThumbPosition();
                SetRotateControl();
            }
        }

        /// <summary>
        /// ローテイトコントロールを設定する。
        /// </summary>
        private void SetRotateControl()
        {
            // NaN coordinates stand for no mouse position; only the overlay rotation is refreshed,
            // and the stored Rotate is left unchanged.
            SetRotateControl(new Point(double.NaN, double.NaN), false);
        }

        /// <summary>
        /// ローテイトコントロールを設定する。
        /// </summary>
        /// <param name="mousePosition">マウスポインター座標。</param>
        /// <param name="isRotateImage">回転させる対象を映像に。</param>
        private void SetRotateControl(Point mousePosition, bool isRotateImage)
        {
            if (cameraPositionInfo.IsRotateMinMaxFill)
            {
                double _rotate = cameraPositionInfo.Rotate / 100.0 * Math.PI / 180.0;
                double _rad = 0;

                // With a mouse position, the pointer's angle around the grid centre becomes the
                // new Rotate. Straight down from the centre is 0 and points to the left are
                // positive, the same convention GetRotateGuidePoint uses.
                if (!double.IsNaN(mousePosition.X) && !double.IsNaN(mousePosition.Y))
                {
                    // In the upper-right quadrant _rad falls below -π/2; a point straight right of
                    // the centre gives -π/2 (-9000) and straight up gives -π (-18000). The value
                    // is taken only if it is not below RotateMin, otherwise the previous Rotate
                    // stays.
                    if (mousePosition.X >= widthCenter && mousePosition.Y <= heightCenter)
                    {
                        //第一象限
                        _rad = -Math.PI / 2.0 - Math.Atan(Math.Abs((mousePosition.Y - heightCenter) / (mousePosition.X - widthCenter)));
                        //以下のifは軸の下の領域にRotateのガイドを表示するようにRotateを限定
                        if (_rad >= cameraPositionInfo.RotateMin * Math.PI / (DEG_PI))
                        {
                            _rotate = _rad;
                        }
                    }
                    else if (mousePosition.X >= widthCenter && mousePosition.Y >= heightCenter)
                    {
                        //第四象限
                        _rotate = -Math.Atan(Math.Abs((mousePosition.X - widthCenter) / (mousePosition.Y - heightCenter)));
                    }
                    else if (mousePosition.X <= widthCenter && mousePosition.Y >= heightCenter)
                    {
                        //第三象限
                        _rotate = Math.Atan(Math.Abs((mousePosition.X - widthCenter) / (mousePosition.Y - heightCenter)));
                    }
                    else if (mousePosition.X <= widthCenter && mousePosition.Y <= heightCenter)
                    {
                        //第二象限
                        _rad = Math.PI / 2.0 + Math.Atan(Math.Abs((mousePosition.Y - heightCenter) / (mousePosition.X - widthCenter)));
                        //以下のifは軸の下の領域にRotateのガイドを表示するようにRotateを限定
                        if (_rad <= cameraPositionInfo.RotateMax * Math.PI / (DEG_PI))
                        {
                            _rotate = _rad;
                        }
                    }

                    // The angle is converted back to hundredths of a degree, truncated toward zero
                    // and clamped to the limits; π/4, for example, becomes about 4500.
                    cameraPositionInfo.Rotate = Math.Min(cameraPositionInfo.RotateMax, (int)(_rotate * (180.0 / Math.PI) * 100.0));
                    cameraPositionInfo.Rotate = Math.Max(cameraPositionInfo.RotateMin, cameraPositionInfo.Rotate);

                    // The thumb moves at once, so it follows the pointer before any camera reply
                    // arrives.
                    Point _pos = GetRotateGuidePoint(cameraPositionInfo.Rotate);
                    Control_Thumb_RotateControl.Margin = new Thickness(_pos.X - Control_Thumb_RotateControl.Width / 2.0, _pos.Y - Control_Thumb_RotateControl.Height / 2.0, 0, 0);
                }


                // The displayed rotation is Rotate plus the predicted adjustRotate, clamped to the
                // limits and expressed in degrees.
                int _tilt = Math.Max(cameraPositionInfo.TiltMin, cameraPositionInfo.Tilt + (int)adjustTilt);
                _tilt = Math.Min(cameraPositionInfo.TiltMax, _tilt);
                //表示上のRotateとガイドLineに表示する値はMinとMaxの値で端になる場合は、揃えるため
                double _rot = Math.Max(cameraPositionInfo.RotateMin, cameraPositionInfo.Rotate + (int)adjustRotate);
                _rot = Math.Min(cameraPositionInfo.RotateMax, _rot) / 100.0;

                // An image flip adds 180° to every transform below, so the picture and the overlay
                // turn together.
                double _imageFlip = ((App)Application.Current).IsImageFlip ? 180d : 0d;

                // While the thumb is being dragged, the whole video-and-overlay grid turns by the
                // change since the drag began (startRotate), as a preview. Otherwise the outer
                // grid keeps only the flip and the overlay grid turns by the full rotation.
                if (isRotateImage)
                {
                    Control_Grid_VideoAndControlAssistsAndPanTiltButtons.RenderTransform = new RotateTransform(_rot - startRotate + _imageFlip, widthCenter, heightCenter);
                }
                else
                {
                    Control_Grid_VideoAndControlAssistsAndPanTiltButtons.RenderTransform = new RotateTransform(_imageFlip, widthCenter, heightCenter);
                    Control_Grid_ControlAssistsAndPanTiltButtons.RenderTransform = new RotateTransform(_rot, widthCenter, heightCenter);
                }
                Control_Image_Video.RenderTransform = new RotateTransform(_imageFlip, Control_Image_Video.Width / 2, Control_Image_Video.Height / 2);

                // The pan-plus button turns by the rotation with a + sign only when tilt is
                // positive, the same condition that mirrors the assists.
                Control_Button_PanPlus.RenderTransform = new RotateTransform(((_tilt == int.MinValue ? -1 : _tilt > 0 ? 1 : -1) * _rot) + _imageFlip,
                                                                                Control_Button_PanPlus.ActualWidth / 2,
                                                                                Control_Button_PanPlus.ActualHeight / 2);
            }
        }

        /// <summary>
        /// 制御対象カメラ Pan制御モーターから得られた位置に対するローテイトガイド上の座標点を返す。
        /// </summary>
        /// <param name="rotation">Rotate制御モーターから得られた位置。100倍した値。単位100分の1度</param>
        /// <returns>ローテイトガイド上の座標点。</returns>
        private Point GetRotateGuidePoint(int rotation)
        {
            // This follows GetPanGuidePoint's convention, but centred on the grid at the inset
            // radius: 0 lies below the centre, 9000 to the left, -9000 to the right and ±18000 at
            // the top.
            double _rotataion = rotation / 100.0 * Math.PI / 180.0;
            Point _ret = new Point(widthCenter - (widthCenter - correctRotateGuideSize) * Math.Sin(_rotataion),
                                    heightCenter + (heightCenter - correctRotateGuideSize) * Math.Cos(_rotataion));
            return _ret;
        }

        /// <summary>
        /// ローテイトガイドのツマミの位置を設定する。
        /// </summary>
        private void SetRotateGuideThumbPosition()
        {
            Point _pos = GetRotateGuidePoint(cameraPositionInfo.Rotate);
            // The thumb's margin is set to the guide point minus half the thumb's size, which puts
            // the thumb's centre on the guide.
            Control_Thumb_RotateControl.Margin = new Thickness(_pos.X - Control_Thumb_RotateControl.Width / 2.0, _pos.Y - Control_Thumb_RotateControl.Height / 2.0, 0, 0);

            // The left rotate button ends at the x of RotateMax's guide point and the right button
            // starts at the x of RotateMin's point; both use a fixed -23 top margin.
            Control_Button_RotateLeft.Margin = new Thickness(GetRotateGuidePoint(cameraPositionInfo.RotateMax).X - Control_Button_RotateLeft.ActualWidth, -23, 0, 0);
            Control_Button_RotateRight.Margin = new Thickness(GetRotateGuidePoint(cameraPositionInfo.RotateMin).X, -23, 0, 0);
        }
        #endregion

        #region ローテイトガイドのイベントハンドラ
        /// <summary>
        /// ローテイトガイド上をクリアすると、クリアした位置にローテイト制御を行わせる。
        /// </summary>
        private void Control_Path_RotateControlGuide_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the guide jumps Rotate to the clicked angle and sends it as an absolute
            // rotate command.
            SetRotateControl(e.GetPosition(Control_Grid_OperatePTR), false);
            ControlRotate();
        }

        /// <summary>
        /// ローテイトガイド上の操作を開始すると、開始時の角度を保持する。
        /// </summary>
        private void Control_Thumb_RotateControl_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The start angle is kept in degrees, so SetRotateControl can turn the drag preview by
            // the difference from this value.
            startRotate = cameraPositionInfo.Rotate / 100.0;
        }

        /// <summary>
        /// ローテイトガイド上のドラッグ操作を終了すると、操作を終了する。
        /// </summary>
        private void Control_Thumb_RotateControl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The drag preview is dropped: the overlay returns to rotation-only mode using the
            // Rotate set during the drag, and that final value is sent once.
            SetRotateControl();
            ControlRotate();
        }

        /// <summary>
        /// ローテイトガイド上のドラッグ操作中のマウスが移動したときに実行されるイベント。
        /// </summary>
        private void Control_UserControl_OperatePTR_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Mouse moves are handled at UserControl level, so tracking continues when the pointer
            // leaves the thumb. Each move updates only Rotate and the preview; no command is sent
            // until the drag completes.
            if (Control_Thumb_RotateControl.IsDragging)
            {
                SetRotateControl(e.GetPosition(Control_Grid_OperatePTR), true);
            }
        }
        #endregion

        /// <summary>
        /// Rotater制御。
        /// </summary>
        private void ControlRotate()
        {
            // Rotate is sent as an absolute value in hundredths of a degree through ControlAngle;
            // the direct buttons use ControlAngleSync and process its result here instead.
            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                ControlAngleParameter param = new ControlAngleParameter();
                param.Rotate = cameraPositionInfo.Rotate.ToString();
                ((App)Application.Current).WVHttpMan.ControlAngle(param);
            }
        }

        #region ズーム制御
        /// <summary>
        /// ズーム値を表示。
        /// </summary>
        private void SetZoomValue()
        {
            // Converts the camera zoom into a slider value. When digital zoom is valid the slider
            // has two linear segments: Minimum up to the boundary position for values below
            // ZoomDigitalBoundary, and the boundary position up to Maximum for the rest.
            if (cameraPositionInfo.IsZoomMinMaxFill && cameraPositionInfo.Zoom != int.MinValue)
            {
                if (isDigitalZoomValid && cameraPositionInfo.Zoom < cameraPositionInfo.ZoomDigitalBoundary)
                {
                    Control_Slider_ZoomControl.Value = Control_Slider_ZoomControl.Minimum + (cameraPositionInfo.Zoom - cameraPositionInfo.ZoomMin) * digitalZoomValueToScrollBarValueUnit;
                }
                else
                {
                    // Without digital zoom the optical segment starts at ZoomMin, and values below
                    // the start are clamped to it. For example, with a 200 px slider and digital
                    // zoom valid, a zoom at the boundary maps to 50 and ZoomMax maps to 194.5.
                    int _zoomDigitalBoundary = isDigitalZoomValid ? cameraPositionInfo.ZoomDigitalBoundary : cameraPositionInfo.ZoomMin;

                    int _zoom = cameraPositionInfo.Zoom < _zoomDigitalBoundary ? _zoomDigitalBoundary : cameraPositionInfo.Zoom;

                    Control_Slider_ZoomControl.Value = digitalZoomBoundaryPosition + (_zoom - _zoomDigitalBoundary) * opticalZoomValueToScrollBarValueUnit;
                }
            }
        }

        /// <summary>
        /// ズームのスライダーバーのデジタルズームの位置を取得する。
        /// (注)現在の最小値-最大値より求める。
        /// </summary>
        private double digitalZoomBoundaryPosition
        {
            get
            {
                // Without digital zoom the boundary position is half the thumb size, equal to
                // Minimum, so the optical segment covers the whole slider.
                if (!isDigitalZoomValid)
                {
                    return SLIDER_THUMB_SIZE / 2;
                }

                return Control_Slider_ZoomControl.Height / 4.0;
            }
        }

        /// <summary>
        /// ズームのスライダーバーのMinMax値を設定。
        /// </summary>
        private void SetZoomControlMinMaxValue()
        {
            // Recomputes the slider range and the four conversion factors from the zoom limits and
            // the current slider height. VideoSize and CameraInformationCompleted call it whenever
            // either of these changes.
            if (cameraPositionInfo.IsZoomMinMaxFill)
            {
                isDigitalZoomValid = false;
                // The slider runs from half a thumb to its height minus half a thumb, for example
                // 5.5 to 194.5 for a 200 px slider.
                Control_Slider_ZoomControl.Maximum = Control_Slider_ZoomControl.Height - SLIDER_THUMB_SIZE / 2;
                // A camera with a single zoom value gets a zero-length range and zero factors, and
                // ControlZoom then sends ZoomMax directly.
                if (cameraPositionInfo.ZoomMin == cameraPositionInfo.ZoomMax)
                {
                    Control_Slider_ZoomControl.Minimum = Control_Slider_ZoomControl.Maximum;
                    scrollBarValueToDigitalZoomValueUnit = 0;
                    scrollBarValueToOpticalZoomValueUnit = 0;
                    digitalZoomValueToScrollBarValueUnit = 0;
                    opticalZoomValueToScrollBarValueUnit = 0;
                }
                else
                {
                    Control_Slider_ZoomControl.Minimum = SLIDER_THUMB_SIZE / 2;

                    //デジタルズーム機能をアプリで利用可能で、最小値がデジタルズームの境界値未満で最大値がデジタルズーム境界値に含まれるか。
                    if (((App)Application.Current).IsDigitalZoomUsed && (cameraPositionInfo.ZoomMin < cameraPositionInfo.ZoomDigitalBoundary) && (cameraPositionInfo.ZoomMax > cameraPositionInfo.ZoomDigitalBoundary))
                    {
                        // Take limits 0..10000 with the boundary at 4000 and a 200 px slider. The
                        // digital part maps 4000 units to 50 − 5.5 = 44.5 px, which is 0.011125 px
                        // per unit. The optical part maps 6000 units to 194.5 − 50 = 144.5 px. The
                        // inverse factors are the reciprocals.
                        isDigitalZoomValid = true;

                        digitalZoomValueToScrollBarValueUnit = (digitalZoomBoundaryPosition - Control_Slider_ZoomControl.Minimum) / (cameraPositionInfo.ZoomDigitalBoundary - cameraPositionInfo.ZoomMin);
                        opticalZoomValueToScrollBarValueUnit = (Control_Slider_ZoomControl.Maximum - digitalZoomBoundaryPosition) / (cameraPositionInfo.ZoomMax - cameraPositionInfo.ZoomDigitalBoundary);

                        scrollBarValueToDigitalZoomValueUnit = (cameraPositionInfo.ZoomDigitalBoundary - cameraPositionInfo.ZoomMin) / (digitalZoomBoundaryPosition - Control_Slider_ZoomControl.Minimum);
                        scrollBarValueToOpticalZoomValueUnit = (cameraPositionInfo.ZoomMax - cameraPositionInfo.ZoomDigitalBoundary) / (Control_Slider_ZoomControl.Maximum - digitalZoomBoundaryPosition);
                    }
                    else
                    {
                        // With a single segment, the height minus one thumb covers ZoomMax −
                        // ZoomMin; that is 189 px for a 200 px slider.
                        digitalZoomValueToScrollBarValueUnit = 0;
                        opticalZoomValueToScrollBarValueUnit = (Control_Slider_ZoomControl.Height - SLIDER_THUMB_SIZE) / (cameraPositionInfo.ZoomMax - cameraPositionInfo.ZoomMin);

                        scrollBarValueToDigitalZoomValueUnit = 0;
                        scrollBarValueToOpticalZoomValueUnit = (cameraPositionInfo.ZoomMax - cameraPositionInfo.ZoomMin) / (Control_Slider_ZoomControl.Height - SLIDER_THUMB_SIZE);
                    }
                }
                // The thumb is moved to the current zoom using the new factors.
                SetZoomValue();
            }
        }

        #region ズームのスライダーバーのイベントハンドラ
        /// <summary>
        ///コントロールを離すと、その位置にValue位置に対応するズーム制御を行う。
        /// </summary>
        private void Control_Slider_ZoomControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Control_StackPanel_ZoomControl.IsEnabled)
            {
                // The pointer's y is converted to a value: the range (Maximum − Minimum) per pixel
                // of track (ActualHeight − thumb), times the distance below half a thumb. With
                // range 189 and ActualHeight 200, y 100.5 gives 95, plus 5.5 is 100.5, truncated
                // to 100.
                double _value = Math.Abs(Control_Slider_ZoomControl.Maximum - Control_Slider_ZoomControl.Minimum) / (Control_Slider_ZoomControl.ActualHeight - SLIDER_THUMB_SIZE) * (e.GetPosition(Control_Slider_ZoomControl).Y - SLIDER_THUMB_SIZE / 2);
                //ズーム反映が終わるまで、小数点の位置を維持させるため
                Control_Slider_ZoomControl.Value = (int)(Control_Slider_ZoomControl.Minimum + _value);
                // The zoom is sent immediately; the timer path is used only for the wheel.
                ControlZoom(null, null);
            }
        }

        /// <summary>
        ///マウスホイールの回転によりズームのスライダーバーを移動する。
        /// </summary>
        internal void Control_Slider_ZoomControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)//一定時間の間でマウスホイールを止まった時に、制御信号を送る
        {
            if (Control_StackPanel_ZoomControl.IsEnabled)
            {
                // One notch (Delta 120) moves the value by 1% of the slider range, and a positive
                // Delta lowers it. For example, with range 189, one notch up lowers the value by
                // 1.89.
                double _value = Control_Slider_ZoomControl.Value - ((double)e.Delta / 120) * (Control_Slider_ZoomControl.Maximum - Control_Slider_ZoomControl.Minimum) / 100;
                Control_Slider_ZoomControl.Value = Math.Max(Control_Slider_ZoomControl.Minimum, _value);
                Control_Slider_ZoomControl.Value = Math.Min(Control_Slider_ZoomControl.Maximum, _value);

                // Stop followed by Start restarts the full interval, so a quick series of notches
                // produces a single command.
                checkZoomTimer.Stop();
                checkZoomTimer.Start();
            }
        }
        #endregion

        /// <summary>
        /// Zoom制御パラメータと直接ズーム制御信号による制御を行う。
        /// </summary>
        private void ControlZoom(object sender, EventArgs e)
        {
            // Stopping first makes the wheel timer fire only once per rest. A direct call with
            // null arguments also cancels any pending wheel command.
            checkZoomTimer.Stop();

            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                int _zoom = int.MinValue;

                if (cameraPositionInfo.IsZoomMinMaxFill)
                {
                    // The slider value is converted back with the inverses of SetZoomValue's
                    // factors and rounded. With limits 0..10000, boundary 4000 and a 200 px
                    // slider, the value 27.75 gives 0 + 22.25 × 4000/44.5 = 2000, and the value
                    // 122.25 gives 4000 + 72.25 × 6000/144.5 = 7000.
                    if (cameraPositionInfo.ZoomMin == cameraPositionInfo.ZoomMax)
                    {
                        _zoom = cameraPositionInfo.ZoomMax;
                    }
                    else if (isDigitalZoomValid && Control_Slider_ZoomControl.Value < digitalZoomBoundaryPosition)
                    {
                        _zoom = (int)Math.Round(cameraPositionInfo.ZoomMin + (Control_Slider_ZoomControl.Value - Control_Slider_ZoomControl.Minimum) * scrollBarValueToDigitalZoomValueUnit);
                    }
                    else
                    {
                        int _zoomDigitalBoundary = isDigitalZoomValid ? cameraPositionInfo.ZoomDigitalBoundary : cameraPositionInfo.ZoomMin;
                        _zoom = (int)Math.Round(_zoomDigitalBoundary + (Control_Slider_ZoomControl.Value - digitalZoomBoundaryPosition) * scrollBarValueToOpticalZoomValueUnit);
                    }

                    // A zoom command goes out only when the limits are known; otherwise nothing is
                    // sent.
                    ControlAngleParameter param = new ControlAngleParameter();
                    param.Zoom = _zoom.ToString();
                    ((App)Application.Current).WVHttpMan.ControlAngle(param);
                }
            }
        }
        #endregion

        #region パン+-ボタンのイベントハンドラ
        /// <summary>
        /// Pan+の直接制御を開始する。
        /// </summary>
        internal void Control_Button_PanPlus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlPanDirect(ControlAngleParameter.DirectPanList.right);
        }
        /// <summary>
        /// Pan-の直接制御を開始する。
        /// </summary>
        internal void Control_Button_PanMinus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlPanDirect(ControlAngleParameter.DirectPanList.left);
        }
        /// <summary>
        /// Pan+-の直接制御を終了する。
        /// </summary>
        internal void Control_Button_Pan_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ControlPanDirect(ControlAngleParameter.DirectPanList.stop);
        }
        #endregion

        /// <summary>
        /// Pan直接制御。
        /// </summary>
        /// <param name="state">Pan+-操作状態。</param>
        private void ControlPanDirect(ControlAngleParameter.DirectPanList state)
        {
            // Starts or stops a continuous pan on the camera and, alongside it, a local prediction
            // so the assists move before new positions arrive.
            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                if (state != ControlAngleParameter.DirectPanList.stop)
                {
                    //反映中の値で再操作すると差分が相殺されてしまうため

                    adjustPan = 0;
                    // The direction comes from the enum's numeric value: the member equal to 0
                    // counts as +, every other member as −. Each 100 ms tick moves the prediction
                    // by the series speed.
                    adjustPanAmount = panDirectControlSpeed * ((int)state == 0 ? 1 : -1);

                    // The timer field is shared by every direct button. If a timer is already
                    // running, it keeps its existing Tick handler and only this axis's amount
                    // changes.
                    if (adjustPTRZTimer == null)
                    {
                        adjustPTRZTimer = new DispatcherTimer();
                        adjustPTRZTimer.Tick += new EventHandler(ControlPTZDirectTimerTick);
                        adjustPTRZTimer.Interval = TimeSpan.FromMilliseconds(DIRECT_CONTROL_TIME_SPAN);

                        //経過時間は連続のため
                        startAdjustPTRZTimerTickCount = Environment.TickCount;
                        adjustPTRZTimer.Start();
                    }
                }
                else
                {
                    // Stopping clears this axis's prediction and stops and drops the shared timer,
                    // whichever axis started it, so the display returns to the last reported
                    // position.
                    adjustPan = adjustPanAmount = 0;
                    if (adjustPTRZTimer != null)
                    {
                        adjustPTRZTimer.Stop();
                        adjustPTRZTimer = null;
                    }
                }

                ControlAngleParameter param = new ControlAngleParameter();
                param.Pan = state.ToString();
                // The stop or direction name is sent through ControlAngleSync, and the returned
                // parameters are handled at once by ControlAngleCompleted on this thread.
                ControlAngleCompleted(((App)Application.Current).WVHttpMan.ControlAngleSync(param));
            }
        }

        #region チルト+-ボタンのイベントハンドラ
        /// <summary>
        /// Tilt+の直接制御を開始する。
        /// </summary>
        internal void Control_Button_TiltPlus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlTiltDirect(ControlAngleParameter.DirectTiltList.up);
        }
        /// <summary>
        /// Tilt-の直接制御を開始する。
        /// </summary>
        internal void Control_Button_TiltMinus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlTiltDirect(ControlAngleParameter.DirectTiltList.down);
        }
        /// <summary>
        /// Tilt+-の直接制御を終了する。
        /// </summary>
        internal void Control_Button_Tilt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ControlTiltDirect(ControlAngleParameter.DirectTiltList.stop);
        }
        #endregion

        /// <summary>
        /// Tilt直接制御。
        /// </summary>
        /// <param name="state">Tilt+-操作状態。</param>
        private void ControlTiltDirect(ControlAngleParameter.DirectTiltList state)
        {
            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                // This uses the same scheme as ControlPanDirect with the tilt speed; for example,
                // 126.0 hundredths of a degree per 100 ms on HWID25Series.
                if (state != ControlAngleParameter.DirectTiltList.stop)
                {
                    adjustTilt = 0;
                    adjustTiltAmount = tiltDirectControlSpeed * ((int)state == 0 ? 1 : -1);

                    if (adjustPTRZTimer == null)
                    {
                        adjustPTRZTimer = new DispatcherTimer();
                        adjustPTRZTimer.Tick += new EventHandler(ControlPTZDirectTimerTick);
                        adjustPTRZTimer.Interval = TimeSpan.FromMilliseconds(DIRECT_CONTROL_TIME_SPAN);
                        
                        startAdjustPTRZTimerTickCount = Environment.TickCount;
                        adjustPTRZTimer.Start();
                    }
                }
                else
                {
                    // Stopping clears the tilt prediction and stops and drops the shared timer.
                    adjustTilt = adjustTiltAmount = 0;
                    if (adjustPTRZTimer != null)
                    {
                        adjustPTRZTimer.Stop();
                        adjustPTRZTimer = null;
                    }
                }

                ControlAngleParameter param = new ControlAngleParameter();
                param.Tilt = state.ToString();
                // As with pan, the result of the synchronous call is processed straight away.
                ControlAngleCompleted(((App)Application.Current).WVHttpMan.ControlAngleSync(param));
            }
        }

        /// <summary>
        /// Pan、Tilt、Zoom直接反映タイマー動作。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">引数。</param>
        private void ControlPTZDirectTimerTick(object sender, EventArgs e)
        {
            long _nowCount = Environment.TickCount;
            int _now = (int)_nowCount;
            // Environment.TickCount wraps from int.MaxValue to int.MinValue after about 24.9 days.
            // When the current count is below the previous one, 2^32 is added so the elapsed span
            // stays the true one.
            if (_nowCount < startAdjustPTRZTimerTickCount)
            {
                _nowCount += (long)uint.MaxValue + 1;
            }
            // Elapsed time is measured in 100 ms units, so a late tick moves the prediction
            // proportionally. A tick 150 ms after the previous one adds 1.5 × the amount; with a
            // pan amount of 171.0, adjustPan grows by 256.5.
            double _span = (_nowCount - startAdjustPTRZTimerTickCount) / 100.0;
            adjustPan += adjustPanAmount * _span;
            adjustTilt += adjustTiltAmount * _span;
            adjustZoom += adjustZoomAmount * _span;
            
            // The assists are redrawn from the accumulated offsets; the reported camera values
            // stay untouched.
            SetPanTiltControlAssist();

            // The tick count as it was read is stored, so the next tick measures its span from
            // this one.
            startAdjustPTRZTimerTickCount = _now;
        }

        #region ローテイトボタンのイベントハンドラ
        /// <summary>
        /// Rotate+の直接制御を開始する。
        /// </summary>
        internal void Control_Button_RotateRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlRotateDirect(ControlAngleParameter.DirectRotateList.cw);
        }
        /// <summary>
        /// Rotate-の直接制御を開始する。
        /// </summary>
        internal void Control_Button_RotateLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlRotateDirect(ControlAngleParameter.DirectRotateList.ccw);
        }

        /// <summary>
        /// Rotater+-の直接制御を終了する。
        /// </summary>
        internal void Control_Button_Rotate_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ControlRotateDirect(ControlAngleParameter.DirectRotateList.stop);
        }
        #endregion

        /// <summary>
        /// Rotate直接制御。
        /// </summary>
        /// <param name="state">Rotate+-操作状態。</param>
        private void ControlRotateDirect(ControlAngleParameter.DirectRotateList state)
        {
            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                // This uses the same scheme with the rotate speed and its own Tick handler, which
                // advances only adjustRotate.
                if (state != ControlAngleParameter.DirectRotateList.stop)
                {
                    adjustRotate = 0;
                    adjustRotateAmount = rotateDirectControlSpeed * ((int)state == 0 ? 1 : -1);

                    if (adjustPTRZTimer == null)
                    {
                        adjustPTRZTimer = new DispatcherTimer();
                        adjustPTRZTimer.Tick += new EventHandler(ControlRotateDirectTimerTick);
                        adjustPTRZTimer.Interval = TimeSpan.FromMilliseconds(DIRECT_CONTROL_TIME_SPAN);

                        startAdjustPTRZTimerTickCount = Environment.TickCount;
                        adjustPTRZTimer.Start();
                    }
                }
                else
                {
                    // Stopping clears the rotate prediction and stops and drops the shared timer.
                    adjustRotate = adjustRotateAmount = 0;
                    if (adjustPTRZTimer != null)
                    {
                        adjustPTRZTimer.Stop();
                        adjustPTRZTimer = null;
                    }
                }

                ControlAngleParameter param = new ControlAngleParameter();
                param.Rotate = state.ToString();
                ControlAngleCompleted(((App)Application.Current).WVHttpMan.ControlAngleSync(param));
            }
        }

        /// <summary>
        /// Rotate直接反映タイマー動作。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">引数。</param>
        private void ControlRotateDirectTimerTick(object sender, EventArgs e)
        {
            long _nowCount = Environment.TickCount;
            int _now = (int)_nowCount;
            if (_nowCount < startAdjustPTRZTimerTickCount)
            {
                _nowCount += (long)uint.MaxValue + 1;
            }
            // For example, a 100 ms span at the HWID25Series speed of 271.0 adds 2.71° to the
            // displayed rotation.
            double _span = (_nowCount - startAdjustPTRZTimerTickCount) / 100.0;
            adjustRotate += adjustRotateAmount * _span;

            // Only the rotation overlay is refreshed here; the pan arcs are left as they are.
            SetRotateControl();

            startAdjustPTRZTimerTickCount = _now;
        }

        #region ズームボタンのイベントハンドラ
        /// <summary>
        /// Zoom望遠の直接制御を開始する。
        /// </summary>
        internal void Control_Button_ZoomTele_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlZoomDirect(ControlAngleParameter.DirectZoomList.Tele);
        }
        /// <summary>
        /// Zoom広角の直接制御を開始する。
        /// </summary>
        internal void Control_Button_ZoomWide_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlZoomDirect(ControlAngleParameter.DirectZoomList.Wide);
        }
        /// <summary>
        /// Zoom+-の直接制御を終了する。
        /// </summary>
        internal void Control_Button_Zoom_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ControlZoomDirect(ControlAngleParameter.DirectZoomList.Stop);
        }
        #endregion

        /// <summary>
        /// Zoom直接制御。
        /// </summary>
        /// <param name="state">Zoom+-操作状態。</param>
        private void ControlZoomDirect(ControlAngleParameter.DirectZoomList state)
        {
            if (((App)Application.Current).WVHttpMan != null && isCameraControlRight)
            {
                if (state != ControlAngleParameter.DirectZoomList.Stop)
                {
                    // zoomDirectControlSpeed stays NaN until the zoom limits are known, so no
                    // prediction starts, but the zoom command is still sent below.
                    if (!double.IsNaN(zoomDirectControlSpeed))
                    {
                        adjustZoom = 0;
                        // Wide raises the predicted zoom value and Tele lowers it, at the rate
                        // that covers ZoomMin..ZoomMax in 4500 ms.
                        adjustZoomAmount = zoomDirectControlSpeed * (state == ControlAngleParameter.DirectZoomList.Wide ? 1 : -1);

                        if (adjustPTRZTimer == null)
                        {
                            adjustPTRZTimer = new DispatcherTimer();
                            adjustPTRZTimer.Tick += new EventHandler(ControlPTZDirectTimerTick);
                            adjustPTRZTimer.Interval = TimeSpan.FromMilliseconds(DIRECT_CONTROL_TIME_SPAN);

                            startAdjustPTRZTimerTickCount = Environment.TickCount;
                            adjustPTRZTimer.Start();
                        }
                    }
                }
                else
                {
                    // Stopping clears the zoom prediction and stops and drops the shared timer.
                    adjustZoom = adjustZoomAmount = 0;
                    if (adjustPTRZTimer != null)
                    {
                        adjustPTRZTimer.Stop();
                        adjustPTRZTimer = null;
                    }
                }

                ControlAngleParameter param = new ControlAngleParameter();
                param.Zoom = state.ToString();
                ControlAngleCompleted(((App)Application.Current).WVHttpMan.ControlAngleSync(param));
            }
        }

        /// <summary>
        /// カメラの注目点によるPTZ制御(クリックによって、中心位置を移動)。
        /// </summary>
        private void Control_Image_Video_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click move needs every limit and the cross cursor, which SetControlState sets only
            // when pan and tilt are usable.
            if (((App)Application.Current).WVHttpMan != null
                && isCameraControlRight
                && this.cameraPositionInfo.IsPanTiltMinMaxFill && this.cameraPositionInfo.IsRotateMinMaxFill && this.cameraPositionInfo.IsZoomMinMaxFill
                && Control_Image_Video.Cursor == Cursors.Cross)
            {
                // The host is asked to lock the PTRZ controls while the move is computed;
                // ClickMoveWorker unlocks them only on its failure paths.
                if (SetPTRZControlEnableForClickMove != null)
                {
                    SetPTRZControlEnableForClickMove(true);
                }

                // The conversion runs on a BackgroundWorker. The click coordinates are truncated
                // to whole pixels, and the render size is read here on the UI thread.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(ClickMoveWorker);
                worker.RunWorkerAsync(new object[] { (int)(e.GetPosition(Control_Image_Video).X), (int)(e.GetPosition(Control_Image_Video).Y), Control_Image_Video.RenderSize });
            }
        }
        private void ClickMoveWorker(object sender, DoWorkEventArgs args)
        {
            object[] objs = args.Argument as object[];
            // The picture size was read on the UI thread and handed over with the click point.
            PTOnScreen _ptoOnScreen = new PTOnScreen((Size)objs[2], this.cameraPositionInfo.PanMin, this.cameraPositionInfo.PanMax, this.cameraPositionInfo.TiltMin, this.cameraPositionInfo.TiltMax, this.cameraPositionInfo.RotateMin, this.cameraPositionInfo.RotateMax, this.cameraPositionInfo.ZoomMin, this.cameraPositionInfo.ZoomMax);

            // Positions are clamped to their limits, without the predicted adjust offsets, so the
            // last reported position is the starting point.
            int _pan = Math.Max(this.cameraPositionInfo.PanMin, this.cameraPositionInfo.Pan);
            _pan = Math.Min(this.cameraPositionInfo.PanMax, _pan);
            int _tilt = Math.Max(this.cameraPositionInfo.TiltMin, this.cameraPositionInfo.Tilt);
            _tilt = Math.Min(this.cameraPositionInfo.TiltMax, _tilt);
            int _rotate = Math.Max(this.cameraPositionInfo.RotateMin, this.cameraPositionInfo.Rotate);
            _rotate = Math.Min(this.cameraPositionInfo.RotateMax, _rotate);
            int _zoom = Math.Max(this.cameraPositionInfo.ZoomMin, this.cameraPositionInfo.Zoom);
            _zoom = Math.Min(this.cameraPositionInfo.ZoomMax, _zoom);

            // Every failure below restores the controls that the click locked.
            if (!_ptoOnScreen.SetCamParam(_pan, _tilt, _zoom, _rotate, this.cameraPositionInfo.ISType)
                || !_ptoOnScreen.SetFlip(((App)Application.Current).IsImageFlip)
                || !_ptoOnScreen.SetClickXY((int)objs[0], (int)objs[1]))
            {
                if (SetPTRZControlEnableForClickMove != null)
                {
                    SetPTRZControlEnableForClickMove(false);
                }
                return;
            }
            if (!_ptoOnScreen.ConvertPixelsToDeg())
            {
                if (SetPTRZControlEnableForClickMove != null)
                {
                    SetPTRZControlEnableForClickMove(false);
                }
                return;
            }
            ((App)Application.Current).WVHttpMan.ControlAngle(new ControlAngleParameter() { Pan = _ptoOnScreen.GetAnglePan().ToString(), Tilt = _ptoOnScreen.GetAngleTilt().ToString() });
        }

        private void Control_Button_ScreenResize_Click(object sender, RoutedEventArgs e)
        {
            // The call is forwarded to the host's ResizeScreen; nothing happens if no handler is
            // set.
            if (ResizeScreen != null)
            {
                ResizeScreen.Invoke();
            }
        }

        #region コントロールゲージのイベントハンドラ

        /// <summary>
        /// Tab、Alt以外のキー操作を子コントロールへ伝えないよう停止する。
        /// </summary>
        private void Control_UserControl_PreviewKeyUpDown(object sender, KeyEventArgs e)
        {
            // Marking keys as handled in the preview phase stops them from reaching the slider and
            // buttons inside. Tab still moves focus, and the Alt keys, which WPF reports as
            // Key.System in combinations, pass through.
            switch (e.Key)
            {
                case Key.Tab:
                    break;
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

        /// <summary>
        /// OperatePTRコントロールのアシスト表示を設定する。
        /// </summary>
        /// <param name="isVisible">true=表示する。</param>
        public void SetControlAssistVisibility(bool isVisible)
        {
            // The setting takes effect at once through SetControlState and is then saved to the
            // registry.
            isVisibleControlAssists = isVisible;
            SetControlState();
            RegistryControl.SetAssistState(isVisibleControlAssists);
        }

        /// <summary>
        /// OperatePTRコントロールのPan+-、Tilt+-ボタンの表示を設定する。
        /// </summary>
        /// <param name="isVisible">true=表示する。</param>
        public void SetControlButtonVisibility(bool isVisible)
        {
            // As with the assists, the buttons are updated at once and the choice is saved to the
            // registry.
            isVisiblePanTiltControlButtons = isVisible;
            SetControlState();
            RegistryControl.SetButtonState(isVisiblePanTiltControlButtons);
        }

        /// <summary>
        /// DigitalZoomを使用するかどうかの設定が直されたことを通知する。
        /// </summary>
        public void ResetDigitalZoomUsed()
        {
            // Only a flag is set; the next CameraInformationCompleted call rebuilds the slider and
            // clears it.
            isChangedDigitalZoomUsed = true;
        }

        /// <summary>
        /// 搭載具合に合わせて表示を更新する。
        /// </summary>
        public void ResetMountState()
        {
            // SetRotateControl runs first, then SetPanTiltControlAssist, which calls
            // SetRotateControl again when the pan/tilt and zoom limits are known.
            SetRotateControl();
            SetPanTiltControlAssist();
        }

        #region カメラ制御結果コールバック
        /// <summary>
        /// カメラ制御結果のコールバック関数。
        /// </summary>
        /// <param name="controlAngleParam">カメラ制御結果パラメータ群。</param>
        public void ControlAngleCompleted(ControlAngleParameter controlAngleParam)
        {
            // Reads back the parameters of a finished control call. A numeric value is stored as
            // the new position and counts as manual. A direction name counts as manual only when
            // it is the stop member, so echoes of a move start do not trigger a diagnosis.
            bool _isMenual = false;
            bool _isSetValue = false;
            if (controlAngleParam != null)
            {
                if (!string.IsNullOrEmpty(controlAngleParam.Pan))
                {
                    // Enum.IsDefined with a string matches member names exactly and
                    // case-sensitively, and Enum.Parse then receives that same name.
                    if (Enum.IsDefined(typeof(ControlAngleParameter.DirectPanList), controlAngleParam.Pan))
                    {
                        ControlAngleParameter.DirectPanList _panDirect = (ControlAngleParameter.DirectPanList)Enum.Parse(typeof(ControlAngleParameter.DirectPanList), controlAngleParam.Pan);
                        if(_panDirect == ControlAngleParameter.DirectPanList.stop)
                        {
                            _isMenual = true;
                        }
                    }

                    int _pan = 0;
                    // A numeric string is an absolute position, stored directly in hundredths of a
                    // degree.
                    if (int.TryParse(controlAngleParam.Pan, out _pan))
                    {
                        cameraPositionInfo.Pan = _pan;
                        _isMenual = true;
                        _isSetValue = true;
                    }
                }

                if (!string.IsNullOrEmpty(controlAngleParam.Tilt))
                {
                    if (Enum.IsDefined(typeof(ControlAngleParameter.DirectTiltList), controlAngleParam.Tilt))
                    {
                        ControlAngleParameter.DirectTiltList _tiltDirect = (ControlAngleParameter.DirectTiltList)Enum.Parse(typeof(ControlAngleParameter.DirectTiltList), controlAngleParam.Tilt);
                        if (_tiltDirect == ControlAngleParameter.DirectTiltList.stop)
                        {
                            _isMenual = true;
                        }
                    }

                    int _tilt = 0;
                    if (int.TryParse(controlAngleParam.Tilt, out _tilt))
                    {
                        cameraPositionInfo.Tilt = _tilt;
                        _isMenual = true;
                        _isSetValue = true;
                    }
                }

                if (!string.IsNullOrEmpty(controlAngleParam.Rotate))
                {
                    if (Enum.IsDefined(typeof(ControlAngleParameter.DirectRotateList), controlAngleParam.Rotate))
                    {
                        ControlAngleParameter.DirectRotateList _rotateDirect = (ControlAngleParameter.DirectRotateList)Enum.Parse(typeof(ControlAngleParameter.DirectRotateList), controlAngleParam.Rotate);
                        if (_rotateDirect == ControlAngleParameter.DirectRotateList.stop)
                        {
                            _isMenual = true;
                        }
                    }

                    int _rotate = 0;
                    if (int.TryParse(controlAngleParam.Rotate, out _rotate))
                    {
                        cameraPositionInfo.Rotate = _rotate;
                        _isMenual = true;
                        _isSetValue = true;
                    }
                }

                if (!string.IsNullOrEmpty(controlAngleParam.Zoom))
                {
                    if (Enum.IsDefined(typeof(ControlAngleParameter.DirectZoomList), controlAngleParam.Zoom))
                    {
                        ControlAngleParameter.DirectZoomList _zoomDirect = (ControlAngleParameter.DirectZoomList)Enum.Parse(typeof(ControlAngleParameter.DirectZoomList), controlAngleParam.Zoom);
                        if (_zoomDirect == ControlAngleParameter.DirectZoomList.Stop)
                        {
                            _isMenual = true;
                        }
                    }

                    int _zoom = 0;
                    if (int.TryParse(controlAngleParam.Zoom, out _zoom))
                    {
                        cameraPositionInfo.Zoom = _zoom;
                        _isMenual = true;
                        _isSetValue = true;
                    }
                }

                if (_isSetValue)
                {
                    // The assists are redrawn only when at least one real position was stored.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new SetControlDelegate(SetPanTiltControlAssist));
                }

                if (((App)Application.Current).WVHttpMan != null)
                {
                    // After a stop or an absolute move, the camera is asked for its diagnosis
                    // counts, unless the exceeded-operation message has already been shown.
                    if (_isMenual && isDisplayOperationExceedsMessage)
                    {
                        ((App)Application.Current).WVHttpMan.ControlDiagnose();
                    }
                }
            }
        }

        /// <summary>
        /// カメラ制御診断結果のコールバック関数。
        /// </summary>
        /// <param name="controlDiagnoseParam">カメラ制御診断結果パラメータ群。</param>
        public void ControlDiagnoseCompleted(ControlDiagnoseParameter controlDiagnoseParam)
        {
            if (isDisplayOperationExceedsMessage)
            {
                // Any one of the three counts above its series limit is enough. On HWID45Series a
                // pan count of 210001 exceeds 210000; on other series the pan limit is 175000.
                if (maxPanCount < controlDiagnoseParam.PanCount ||
                    maxTiltCount < controlDiagnoseParam.TiltCount ||
                    maxRotateCount < controlDiagnoseParam.RotateCount)
                {
                    // The flag is cleared before showing, so only one message appears until
                    // DisconnectCamera sets it again. BeginInvoke queues the message box on the UI
                    // thread without blocking the caller.
                    isDisplayOperationExceedsMessage = false;
                    Dispatcher.BeginInvoke(new ShowMessageBoxDelegate(ShowMessage), new object[] { AngleMessageManager.MessageCode.Information_OperationExceedsRegulatedFrequency });
                }
            }
        }
        /// <summary>
        /// This is the target of the queued ShowMessageBoxDelegate.
        /// </summary>
        private void ShowMessage(AngleMessageManager.MessageCode msgCode)
        {
            ((App)Application.Current).MyMessageBox.Show(msgCode);
        }
        #endregion

        /// <summary>
        /// カメラと切断する
        /// </summary>
        public void DisconnectCamera()
        {
            // The right and the support bits are dropped before SetControlState runs, so every
            // control is hidden or disabled.
            isCameraControlRight = false;
            SupportFunction = SupportFunctionType.None;

            SetControlState();
            Control_Image_Video.Source = BitmapFrame.Create(new Uri("pack://application:,,,/angle;component/Image/unconnected.gif", UriKind.RelativeOrAbsolute));

            // The next frame after a reconnect counts as the first again, so the host resizes the
            // view and SetControlState runs once more.
            isFirstImage = true;
            // The running direct-control timer, every prediction and the zoom speed are cleared,
            // so nothing from the previous camera carries over.
            if (adjustPTRZTimer != null)
            {
                adjustPTRZTimer.Stop();
                adjustPTRZTimer = null;
            }
            adjustPan = 0;
            adjustPanAmount = 0;
            adjustTilt = 0;
            adjustTiltAmount = 0;
            adjustRotate = 0;
            adjustRotateAmount = 0;
            adjustZoom = 0;
            adjustZoomAmount = 0;
            zoomDirectControlSpeed = double.NaN;
            // Every rotation and flip transform is reset to zero degrees around the current
            // centres.
            Control_Grid_VideoAndControlAssistsAndPanTiltButtons.RenderTransform = new RotateTransform(0, widthCenter, heightCenter);
            Control_Grid_ControlAssistsAndPanTiltButtons.RenderTransform = new RotateTransform(0, widthCenter, heightCenter);
            Control_Image_Video.RenderTransform = new RotateTransform(0, Control_Image_Video.Width / 2, Control_Image_Video.Height / 2);
            Control_Button_PanPlus.RenderTransform = new RotateTransform(0, Control_Button_PanPlus.ActualWidth / 2, Control_Button_PanPlus.ActualHeight / 2);
            // A fresh CameraPositionInfo returns every value to the int.MinValue marker, so every
            // *Fill check is false until the next camera reports.
            cameraPositionInfo = new CameraPositionInfo();

            // The exceeded-operation message is enabled again, and any pending digital zoom change
            // is discarded.
            isDisplayOperationExceedsMessage = true;
            isChangedDigitalZoomUsed = false;
        }
    }
}
