namespace Angle.Network.WVHttp
{
    /// <summary>
    /// Control angle parameter class
    /// </summary>
    public class ControlAngleParameter
    {
        /// <summary>
        /// Direct pan list
        /// </summary>
        public enum DirectPanList
        {
            /// <summary>
            /// right
            /// </summary>
            right,

            /// <summary>
            /// left
            /// </summary>
            left,

            /// <summary>
            /// stop
            /// </summary>
            stop
        }

        /// <summary>
        /// Direct tilt list
        /// </summary>
        public enum DirectTiltList
        {
            /// <summary>
            /// up
            /// </summary>
            up,

            /// <summary>
            /// down
            /// </summary>
            down,

            /// <summary>
            /// stop
            /// </summary>
            stop
        }

        /// <summary>
        /// Direct rotate list
        /// </summary>
        public enum DirectRotateList
        {
            /// <summary>
            /// cw
            /// </summary>
            cw,

            /// <summary>
            /// ccw
            /// </summary>
            ccw,

            /// <summary>
            /// stop
            /// </summary>
            stop
        }

        /// <summary>
        /// Direct zoom list
        /// </summary>
        public enum DirectZoomList
        {
            /// <summary>
            /// Tele
            /// </summary>
            Tele,

            /// <summary>
            /// Wide
            /// </summary>
            Wide,

            /// <summary>
            /// Stop
            /// </summary>
            Stop
        }

        /// <summary>
        /// Session ID
        /// </summary>
        public string SessionID
        {
            get;
            set;
        }

        /// <summary>
        /// Camera number
        /// </summary>
        public int CameraNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Pan value
        /// </summary>
        public string Pan
        {
            get;
            set;
        }
     
        /// <summary>
        /// Tilt value
        /// </summary>
        public string Tilt
        {
            get;
            set;
        }

        /// <summary>
        /// Rotate value
        /// </summary>
        public string Rotate
        {
            get;
            set;
        }

        /// <summary>
        /// Zoom value
        /// </summary>
        public string Zoom
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor of ControlAngleParameter class
        /// </summary>
        public ControlAngleParameter()
        {
            this.SessionID = string.Empty;
            this.CameraNumber = int.MinValue;
            this.Pan = string.Empty;
            this.Tilt = string.Empty;
            this.Rotate = string.Empty;
            this.Zoom = string.Empty;
        }
    }
}
