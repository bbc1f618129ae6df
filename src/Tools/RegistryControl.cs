using System;
using System.Linq;
using System.Windows;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Microsoft.Win32;

namespace Angle.Tools
{
    /// <summary>
    /// Manage the control of the registry that store different settings related to the image and the ip.
    /// </summary>
    public class RegistryControl
    {
        /// <summary>
        /// The registry sub key that holds the settings.
        /// </summary>
        private const string REGISTRY_SUB_KEY_NAME = "SOFTWARE\\Selnevel\\WebView\\PTRZSetting\\4.0";

        /// <summary>
        /// The registry name that stores the desired size of the image.
        /// </summary>
        private const string REGISTRY_DISPLAY_IMAGE_SIZE = "DisplayImageSize";
        
        /// <summary>
        /// The registry name that stores if the image assist will be showed or not.
        /// </summary>
        private const string REGISTRY_DISPLAY_ASSIST = "DisplayAssist";

        /// <summary>
        /// The registry name that stores if the overlayed button will be showed or not.
        /// </summary>
        private const string REGISTRY_DISPLAY_BUTTON = "DisplayButton";

        /// <summary>
        /// The registry name that stores the host name.
        /// </summary>
        private const string REGISTRY_HOST_NAME = "HostName";

        /// <summary>
        /// The registry name that stores the port number.
        /// </summary>
        private const string REGISTRY_PORT_NO = "PortNo";

        /// <summary>
        /// The registry name that stores the user name.
        /// </summary>
        private const string REGISTRY_USER_NAME = "UserName";

        /// <summary>
        /// The registry name that stores the storage status of SSL communication.
        /// </summary>
        private const string REGISTRY_SSL = "SSL";

        /// <summary>
        /// Registry value of the small image size.
        /// </summary>
        private const int DISPLAY_IMAGE_SIZE_SMALL = 1;

        /// <summary>
        /// Registry value of the large image size.
        /// </summary>
        private const int DISPLAY_IMAGE_SIZE_LARGE = 2;

        /// <summary>
        /// Initial value of the desired image size.
        /// </summary>
        private const DisplayImageSize DISPLAY_IMAGE_SIZE_INITIAL = DisplayImageSize.Small;

        /// <summary>
        /// Initial value of the display of image assistance information.
        /// </summary>
        private const Boolean DISPLAY_ASSIST_INITIAL = true;

        /// <summary>
        /// Registry value meaning the image assistance information is hidden.
        /// </summary>
        private const int DISPLAY_ASSIST_FALSE = 0;

        /// <summary>
        /// Initial value of the display of operation button.
        /// </summary>
        private const Boolean DISPLAY_BUTTON_INITIAL = true;

        /// <summary>
        /// Registry value meaning the operation button is hidden.
        /// </summary>
        private const int DISPLAY_BUTTON_FALSE = 0;

        /// <summary>
        /// Method to load previous connection data from the registry.
        /// </summary>
        /// <returns>Return if its possible to load all connection data or not</returns>
        public static Boolean GetConnectionData(out string hostName, out string portNo, out string userName, out ConnectionData.ConnectionType ssl)
        {
            // Starts true and only turns false when a stored value exists but fails its check, so
            // a missing value (first run, nothing saved yet) still counts as success and its
            // default is kept.
            Boolean isSuccess = true;

            // Load host name from the registry.
            hostName = string.Empty;

            // Load port number from the registry.
            portNo = CheckConnectionDataValue.NORMAL_PORT_NO.ToString();

            // Load user name from the registry.
            userName = string.Empty;

            // Load use_ssl preference
            ssl = ConnectionData.ConnectionType.HTTP;

            // Each value is read on its own. A bad entry marks the load as failed but does not
            // stop the others from loading, and the caller still gets every out value, with the
            // default left in place of the bad one.
            Object obj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_HOST_NAME);
            // Set host name.
            if (obj != null)
            {
                // The type test comes before the cast because a registry value can hold any kind.
                // A non-string entry fails the check here instead of throwing an
                // InvalidCastException.
                if (obj is string && CheckConnectionDataValue.IsHostName((string)obj))
                    hostName = (string)obj;
                else
                    isSuccess = false;
            }

            // SSL is read before the port on purpose, because the port fallback below depends on
            // the connection type that was loaded.
            obj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_SSL);
            // Set if the user wants to use SSL/TSL to send commands to the camera
            if (obj != null)
            {
                // The stored DWORD is checked as a valid connection type before the cast to the
                // enum. Without the check, an unknown number would still cast into an undefined
                // enum value.
                if (obj is Int32 && CheckConnectionDataValue.IsConnectionType((Int32)obj))
                    ssl = (ConnectionData.ConnectionType) obj;
                else
                    isSuccess = false;
            }

            // A valid stored port replaces the default of 80 no matter the connection type, so an
            // HTTPS connection saved with port 8443 comes back as "8443".
            obj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_PORT_NO);
            // Set port number.
            if (obj != null)
            {
                // The port is checked through its string form because the checker takes a string.
                // The value is returned as a string even though it is saved as an int.
                if (obj is int && (CheckConnectionDataValue.IsPortNo(((Int32)obj).ToString())))
                    portNo = ((Int32)obj).ToString();
                else 
                {
                    // When the stored port is bad, the default follows the loaded connection type:
                    // 80 for HTTP and 443 for anything else. A missing port still gives 80, even
                    // with SSL.
                    isSuccess = false;
                    if (ssl == ConnectionData.ConnectionType.HTTP) portNo = CheckConnectionDataValue.NORMAL_PORT_NO.ToString();
                    else portNo = CheckConnectionDataValue.NORMAL_SSL_PORT_NO.ToString();
                }
            }

            // The user name follows the same rule as the host name. A missing value gives an empty
            // string, and an invalid one gives an empty string and a failed load.
            obj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_USER_NAME);
            // Set user name.
            if (obj != null)
            {
                if (obj is string && CheckConnectionDataValue.IsUserName((string)obj))
                    userName = (string)obj;
                else
                    isSuccess = false;
            }

            // False means at least one stored value was present but unusable, and the out values
            // hold a mix of loaded data and defaults.
            return isSuccess;
        }

        /// <summary>
        /// Method to save the connection data in the registry.
        /// </summary>
        /// <param name="hostName">The host name to use next time.</param>
        /// <param name="portNo">The port number to use next time.</param>
        /// <param name="userName">The user name to use next time.</param>
        public static void SetConnectionData(string hostName, int portNo, string userName, ConnectionData.ConnectionType ssl)
        {
            // save the host name.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_HOST_NAME, hostName, RegistryValueKind.String);

            // save the port number.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_PORT_NO, portNo, RegistryValueKind.DWord);

            // save the user name.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_USER_NAME, userName, RegistryValueKind.String);

            // save ssl use.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_SSL, ssl, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Enum of desired image size.
        /// </summary>
        public enum DisplayImageSize
        {
            /// <summary>
            /// Desired image size. Small. 
            /// </summary>
            Small = DISPLAY_IMAGE_SIZE_SMALL,

            /// <summary>
            /// Desired image size. Large. 
            /// </summary>
            Large = DISPLAY_IMAGE_SIZE_LARGE
        }

        /// <summary>
        /// Method to load desired size of image from the registry.
        /// </summary>
        /// <returns>Desired image size</returns>
        public static DisplayImageSize GetDisplayImageSize()
        {
            // Set the initial value here.
            DisplayImageSize displayImageSize = DISPLAY_IMAGE_SIZE_INITIAL;

            // Load desired size of image from the registry.

            Object objRet = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_IMAGE_SIZE);
            // Only an exact stored 2 gives Large. Any other number, a non-integer value or a
            // missing value gives the Small default.
            if (objRet != null && objRet is Int32 && DISPLAY_IMAGE_SIZE_LARGE == (int)objRet)
                displayImageSize = DisplayImageSize.Large;

            // The result is always one of the two defined sizes, even if the registry holds an
            // unknown number.
            return displayImageSize;
        }

        /// <summary>
        /// Method to save the desired size of image in the registry.
        /// </summary>
        /// <param name="displayImageSize">DisplayImageSize</param>
        public static void SetDisplayImageSize(DisplayImageSize displayImageSize)
        {
            // save desired size of image.
            int saveValue = DISPLAY_IMAGE_SIZE_SMALL;
            // Any value other than Large is saved as 1, so the registry only ever receives 1 or 2
            // from this method.
            if (displayImageSize == DisplayImageSize.Large)
                saveValue = DISPLAY_IMAGE_SIZE_LARGE;

            // This is saved as a DWORD so that GetDisplayImageSize, which only accepts Int32, can
            // read it back.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_IMAGE_SIZE, saveValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Method to load the setting value for display of image assistance information from the registry.
        /// </summary>
        /// <returns>Setting value for display of image assistance information</returns>
        public static Boolean GetAssistState()
        {
            // Set the initial value here.
            Boolean assistState = DISPLAY_ASSIST_INITIAL;

            // Load the setting value for display of image assistance information from the registry.
            Object objRet = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_ASSIST);
            // Only 0 means hidden. Any other integer means shown, and a missing or non-integer
            // value keeps the default of shown.
            if (objRet != null && objRet is Int32)
                assistState = ((Int32)objRet == DISPLAY_ASSIST_FALSE) ? false : true;

            // Because any non-zero value reads as true, the saved boolean only has to turn into 0
            // or a non-zero DWORD.
            return assistState;
        }

        /// <summary>
        /// Method to load the setting value for display of operation button from the registry.
        /// </summary>
        /// <returns>Setting value for display of operation button</returns>
        public static Boolean GetButtonState()
        {
            // Set the initial value here.
            Boolean buttonState = DISPLAY_BUTTON_INITIAL;

            // Load the setting value for display of operation button from the registry.
            Object objRet = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_BUTTON);
            // This follows the same rule as the assist state. 0 hides the button, any other
            // integer shows it, and no usable value keeps it shown.
            if (objRet != null && objRet is Int32)
                buttonState = ((Int32)objRet == DISPLAY_BUTTON_FALSE) ? false : true;

            // The result is true unless a DWORD of exactly 0 is stored.
            return buttonState;
        }


        /// <summary>
        /// Method to save the setting value for display of image assistance information in the registry.
        /// </summary>
        /// <param name="assistState">Setting value for display of image assistance information</param>
        public static void SetAssistState(Boolean assistState)
        {
            // The boolean is written with kind DWord, and GetAssistState reads it back by
            // comparing the stored integer with 0.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_ASSIST, assistState, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Method to save the setting value for display of operation button in the registry.
        /// </summary>
        /// <param name="buttonState">Setting value for display of operation button</param>
        public static void SetButtonState(Boolean buttonState)
        {
            // This is stored as a DWORD for GetButtonState, which treats 0 as hidden and anything
            // else as shown.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, REGISTRY_DISPLAY_BUTTON, buttonState, RegistryValueKind.DWord);
        }
    }
}
