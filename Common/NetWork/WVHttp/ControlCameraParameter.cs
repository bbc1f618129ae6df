// Common: a small working replacement for the maker's shared library, written from the program's calls.
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Camera settings to send with control.cgi. A member left unset ((T)(-1) or int.MinValue) is not sent.
    /// </summary>
    public class ControlCameraParameter
    {
        /// <summary>
        /// Exposure mode (c.1.exp).
        /// </summary>
        public enum ExposureMode
        {
            /// <summary>Automatic exposure ("auto").</summary>
            Auto,
        }

        /// <summary>
        /// Focus mode (c.1.focus) or focus action (c.1.focus.action).
        /// </summary>
        public enum FocusMode
        {
            /// <summary>Auto focus (c.1.focus=auto).</summary>
            Auto,

            /// <summary>Manual focus (c.1.focus=manual).</summary>
            ManualFocus,

            /// <summary>Focus at infinity (c.1.focus=infinity).</summary>
            Infinity,

            /// <summary>One-shot auto focus (c.1.focus.action=oneshot).</summary>
            SingleAF,

            /// <summary>Start moving the focus near (c.1.focus.action=near).</summary>
            FocusNear,

            /// <summary>Start moving the focus far (c.1.focus.action=far).</summary>
            FocusFar,

            /// <summary>Stop moving the focus (c.1.focus.action=stop).</summary>
            FocusStop,
        }

        /// <summary>
        /// Image stabilizer (c.1.is).
        /// </summary>
        public enum ISType
        {
            /// <summary>No stabilizer ("nois").</summary>
            NoIS,

            /// <summary>Optical stabilizer ("opticalis").</summary>
            OpticalIS,

            /// <summary>Electronic stabilizer ("electronicis").</summary>
            ElectronicIS,

            /// <summary>Stabilizer on ("on").</summary>
            ON,
        }

        /// <summary>
        /// Day/night focus mode (c.1.dn.focus).
        /// </summary>
        public enum DayNightFocusMode
        {
            /// <summary>Focus compensation ("compensation").</summary>
            Compensation,

            /// <summary>One-shot auto focus ("oneshotaf").</summary>
            OneShotAF,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlCameraParameter"/> class with every member unset.
        /// </summary>
        public ControlCameraParameter()
        {
            this.Exposure = (ExposureMode)(-1);
            this.AEBrightness = int.MinValue;
            this.Focus = (FocusMode)(-1);
            this.IS = (ISType)(-1);
            this.DayNightFocus = (DayNightFocusMode)(-1);
            this.DayNightFocusValue = int.MinValue;
        }

        /// <summary>
        /// Gets or sets the exposure mode; (ExposureMode)(-1) when unset.
        /// </summary>
        public ExposureMode Exposure { get; set; }

        /// <summary>
        /// Gets or sets the auto exposure brightness (c.1.ae.brightness); int.MinValue when unset.
        /// </summary>
        public int AEBrightness { get; set; }

        /// <summary>
        /// Gets or sets the focus mode or action; (FocusMode)(-1) when unset.
        /// </summary>
        public FocusMode Focus { get; set; }

        /// <summary>
        /// Gets or sets the image stabilizer; (ISType)(-1) when unset.
        /// </summary>
        public ISType IS { get; set; }

        /// <summary>
        /// Gets or sets the day/night focus mode; (DayNightFocusMode)(-1) when unset.
        /// </summary>
        public DayNightFocusMode DayNightFocus { get; set; }

        /// <summary>
        /// Gets or sets the day/night focus value (c.1.dn.focus.value); int.MinValue when unset.
        /// </summary>
        public int DayNightFocusValue { get; set; }
    }
}
