namespace Angle.Network.WVHttp
{
    using Selnevel.Common.NetWork;

    /// <summary>
    /// Control diagnose parameter class
    /// </summary>
    public class ControlDiagnoseParameter
    {
        /// <summary>
        /// Temperature
        /// </summary>
        public int Temperature
        {
            get;
            set;
        }

        /// <summary>
        /// Temperature (Degree Celsius)
        /// </summary>
        public int TemperatureDegreeCelsius
        {
            get
            {
                // int.MinValue means no temperature was read, and it is passed through unchanged
                // instead of being shifted.
                if (this.Temperature != int.MinValue)
                {
                    // The stored value is treated as kelvin and converted by subtracting 273 with
                    // no fraction; for example 300 gives 27.
                    return this.Temperature - 273;
                }
                return int.MinValue;
            }
        }

        /// <summary>
        /// Pan count value
        /// </summary>
        public int PanCount
        {
            get;
            set;
        }

        /// <summary>
        /// Tilt count value
        /// </summary>
        public int TiltCount
        {
            get;
            set;
        }

        /// <summary>
        /// Rotate count value
        /// </summary>
        public int RotateCount
        {
            get;
            set;
        }

        /// <summary>
        /// Zoom count value
        /// </summary>
        public int ZoomCount
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor of ControlDiagnoseParameter class
        /// </summary>
        public ControlDiagnoseParameter()
        {
            this.PanCount = int.MinValue;
            this.TiltCount = int.MinValue;
            this.RotateCount = int.MinValue;
            this.ZoomCount = int.MinValue;
            this.Temperature = int.MinValue;
        }

    }
    
}
