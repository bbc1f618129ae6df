namespace Angle.Tools
{
    using System;
    using System.Text.RegularExpressions;
    using Selnevel.Common.NetWork;

    /// <summary>
    /// A CheckConnectionDataValue class that provides functionality for check the connection value.
    /// </summary>
    public class CheckConnectionDataValue
    {
        /// <summary>
        /// Maximum character number of a camera name.
        /// </summary>
        private const int MAX_CAMERA_NAME = 64;

        /// <summary>
        /// Maximum character number of a host name.
        /// </summary>
        private const int MAX_HOST_NAME = 255;

        /// <summary>
        /// Maximum character number of a user name.
        /// </summary>
        private const int MAX_USER_NAME = 15;

        /// <summary>
        /// Maximum character number of a password.
        /// </summary>
        private const int MAX_PASSWORD = 15;

        /// <summary>
        /// Normal port number
        /// </summary>
        public const int NORMAL_PORT_NO = 80;

        /// <summary>
        /// Normal SSL port number
        /// </summary>
        public const int NORMAL_SSL_PORT_NO = 443;

        /// <summary>
        /// Minimum port number
        /// </summary>
        private const int MIN_PORT_NO = 1024;

        /// <summary>
        /// Maximum port number
        /// </summary>
        private const int MAX_PORT_NO = 65535;

        /// <summary>
        /// Check the camera name
        /// </summary>
        /// <param name="cameraName">A string containing camera name.</param>
        /// <returns>true : It is OK / false : It is NG</returns>
        public static bool IsCameraName(string cameraName)
        {
            // Null or empty names pass; only length is limited here, with no character check.
            bool result = true;
            if (!string.IsNullOrEmpty(cameraName))
            {
                if (MAX_CAMERA_NAME < cameraName.Length)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// CheckHostName
        /// </summary>
        /// <param name="hostName">host name</param>
        /// <returns>Check result(true:OK, false:NG)</returns>
        public static bool IsHostName(string hostName)
        {
            // Null or empty input passes; otherwise at most 255 characters, all printable ASCII
            // from space to tilde.
            bool result = true;
            if (!string.IsNullOrEmpty(hostName))
            {
                if (MAX_HOST_NAME < hostName.Length)
                {
                    result = false;
                }
                else
                {
                    // The class [^ -~] matches any character outside printable ASCII, so a single
                    // such character fails the check.
                    result = !Regex.IsMatch(hostName, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return result;
        }

        /// <summary>
        /// Check the user name
        /// </summary>
        /// <param name="userName">A string containing user name.</param>
        /// <returns>true : It is OK / false : It is NG</returns>
        public static bool IsUserName(string userName)
        {
            // Null or empty passes; otherwise at most 15 printable ASCII characters.
            bool result = true;
            if (!string.IsNullOrEmpty(userName))
            {
                if (MAX_USER_NAME < userName.Length)
                {
                    result = false;
                }
                else
                {
                    result = !Regex.IsMatch(userName, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return result;
        }

        /// <summary>
        /// Check the password
        /// </summary>
        /// <param name="password">A string containing password.</param>
        /// <returns>true : It is OK / false : It is NG</returns>
        public static bool IsPassword(string password)
        {
            // Null or empty passes; otherwise at most 15 printable ASCII characters.
            bool result = true;
            if (!string.IsNullOrEmpty(password))
            {
                if (MAX_PASSWORD < password.Length)
                {
                    result = false;
                }
                else
                {
                    result = !Regex.IsMatch(password, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return result;
        }

        /// <summary>
        /// Check the port number
        /// </summary>
        /// <param name="portNo">A string containing port number.</param>
        /// <returns>true : It is OK / false : It is NG</returns>
        public static bool IsPortNo(string portNo)
        {
            // Null or empty passes, while non-numeric or overflowing text fails through the catch.
            bool result = true;
            if (!string.IsNullOrEmpty(portNo))
            {
                try
                {
                    int inputPortNo = int.Parse(portNo);
                    // 80 and 443 are allowed even though they lie below the 1024 to 65535 range
                    // every other port must fall in; for example 8080 passes and 1000 fails.
                    if ((NORMAL_PORT_NO != inputPortNo) && (NORMAL_SSL_PORT_NO != inputPortNo))
                    {
                        if ((MIN_PORT_NO > inputPortNo) || (MAX_PORT_NO < inputPortNo))
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Check connection type
        /// </summary>
        /// <param name="type">Connection type</param>
        /// <returns>Check result(true:OK, false:NG)</returns>
        public static bool IsConnectionType(int type)
        {
            // Only values that match a defined ConnectionType member pass; combined flag values do
            // not.
            return Enum.IsDefined(typeof(ConnectionData.ConnectionType), type);
        }
    }
}
