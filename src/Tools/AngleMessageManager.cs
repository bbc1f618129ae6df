using System;
using System.Windows;

namespace Angle.Tools
{
    /// <summary>
    /// Display the message dialog for Angle.
    /// </summary>
    public class AngleMessageManager
    {
        /// <summary>
        /// AngleMessageBox that displways wait for camera response.
        /// </summary>
        private AngleMessageBox waitCameraMessageBox;

        /// <summary>
        /// MessageBox caption display property.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Information.ChangedCameraDirection, Information.ChangedCameraDirectionForHD display for checkbox of "Display this message."
        /// </summary>
        private Boolean isDisplayChangedCameraDirection = true;

        /// <summary>
        /// Information.StartCameraAngleSetting display for checkbox of "Display this message."
        /// </summary>
        private Boolean isDisplayStartCameraAngleSetting = true;

        /// <summary>
        /// Information.CorrectOperationAssistancePosition display for checkbox of "Display this message."
        /// </summary>
        private Boolean isDisplayCorrectOperationAssistancePosition = true;

        /// <summary>
        /// Shows the specified dialog box. 
        /// </summary>
        /// <param name="msgCode">Message code</param>
        /// <returns>MessageBoxResult</returns>
        public MessageBoxResult Show(AngleMessageManager.MessageCode msgCode)
        {
            // An empty errorInfo shows the message with no extra detail. Codes that use a checkbox
            // ignore errorInfo anyway.
            return Show(msgCode, string.Empty);
        }

        /// <summary>
        /// Shows the specified dialog box. 
        /// </summary>
        /// <param name="msgCode">Message code</param>
        /// <returns>MessageBoxResult</returns>
        public MessageBoxResult Show(AngleMessageManager.MessageCode msgCode, String errorInfo)
        {
            // Each call makes a new box, except the wait dialog, which is kept in a field so it
            // can be closed later.
            AngleMessageBox messageBox;
            // OK is the default. Only the codes that ask the user a question get Yes/No.
            MessageBoxButton buttons = MessageBoxButton.OK;

            // The first switch picks the buttons and the second picks how the box is shown.
            // Error_ConnectionDestinationNotSafe gets Yes/No here but is shown through the default
            // branch with no checkbox.
            switch (msgCode)
            {
                case MessageCode.Error_ConnectionDestinationNotSafe:
                case MessageCode.Information_StartCameraAngleSetting:
                case MessageCode.Information_CorrectOperationAssistancePosition:
                    buttons = MessageBoxButton.YesNo;
                    break;

                default:
                    break;
            }

            // Codes that can be silenced go through ShowCheckBox, which gets the matching flag by
            // ref. Unticking "Display this message" there clears the flag for the rest of this
            // manager's lifetime. The flag is not saved to the registry.
            switch (msgCode)
            {
                // Both direction messages share one flag, so silencing one also silences the
                // other.
                case MessageCode.Information_ChangedCameraDirection:
                case MessageCode.Information_ChangedCameraDirectionForHD:
                    // When the flag is set, the box is shown. The result comes from the OK-only
                    // box.
                    if (isDisplayChangedCameraDirection)
                    {
                        messageBox = new AngleMessageBox { Title = Caption };
                        return messageBox.ShowCheckBox(msgCode.ToString(), buttons, ref isDisplayChangedCameraDirection);
                    }
                    // When silenced, this returns OK, the same result the shown OK box would give,
                    // so callers act as if the user accepted.
                    return MessageBoxResult.OK;
                case MessageCode.Information_StartCameraAngleSetting:
                    // This prompt has Yes/No, so the user can still decline here while the message
                    // is shown.
                    if (isDisplayStartCameraAngleSetting)
                    {
                        messageBox = new AngleMessageBox { Title = Caption };
                        return messageBox.ShowCheckBox(msgCode.ToString(), buttons, ref isDisplayStartCameraAngleSetting);
                    }
                    // When silenced, this returns Yes, matching the box's buttons, so the angle
                    // setting goes ahead without asking.
                    return MessageBoxResult.Yes;
                case MessageCode.Information_CorrectOperationAssistancePosition:
                    // This also uses Yes/No buttons and its own flag, separate from the other
                    // checkbox messages.
                    if (isDisplayCorrectOperationAssistancePosition)
                    {
                        messageBox = new AngleMessageBox { Title = Caption };
                        return messageBox.ShowCheckBox(msgCode.ToString(), buttons, ref isDisplayCorrectOperationAssistancePosition);
                    }
                    // When silenced, this returns Yes so that callers take the accepted path with
                    // no prompt.
                    return MessageBoxResult.Yes;
                // All other codes are always shown. They cannot be silenced and are the only ones
                // that receive errorInfo.
                default:
                    // The enum name is passed as the message key, so renaming a MessageCode member
                    // changes the text that is looked up.
                    messageBox = new AngleMessageBox { Title = Caption };
                    // The returned result depends on the buttons.
                    // Error_ConnectionDestinationNotSafe can return Yes or No, and the others
                    // return OK.
                    return messageBox.Show(msgCode.ToString(), errorInfo, buttons);
            }
        }

        /// <summary>
        /// Show the message box that shows "wait for camera response".
        /// </summary>
        public void ShowWaitCameraResponse()
        {
            // Close MessageBox first.
            this.CloseWaitCameraResponse();
            // The new box is stored before it is shown, so CloseWaitCameraResponse can close it
            // later.
            waitCameraMessageBox = new AngleMessageBox { Title = Caption };
            // The box has no buttons, so the user cannot close it. It stays open until
            // CloseWaitCameraResponse or the next ShowWaitCameraResponse call.
            waitCameraMessageBox.ShowNoButton(AngleMessageManager.MessageCode.Information_WaitCameraResponse.ToString());
        }

        /// <summary>
        /// Close the message box that shows "wait for camera response".
        /// </summary>
        public void CloseWaitCameraResponse()
        {
            // Delete the MessageBox that shows "wait for camera response".
            if (waitCameraMessageBox != null)
            {
                // Calling this twice is harmless, because clearing the field after closing turns
                // the second call into a no-op.
                waitCameraMessageBox.Close();
                // Clearing the field lets ShowWaitCameraResponse tell that no wait box is open.
                waitCameraMessageBox = null;
            }
        }
        /// <summary>
        /// The message code for display.
        /// </summary>
        public enum MessageCode
        {
            /// <summary>
            /// Unused.
            /// </summary>
            None = 0,

            /// <summary>
            /// Error.ConnectionDestinationNotSafe:Destination of connection is not safe
            /// </summary>
            Error_ConnectionDestinationNotSafe,

            /// <summary>
            /// Error.InquireServiceWindow : Failed to obtain the service window.
            /// </summary>
            Error_InquireServiceWindow,

            /// <summary>
            /// Error.Connection:Communication failed.
            /// </summary>
            Error_Connection,

            /// <summary>
            /// Error.Other:An internal error
            /// </summary>
            Error_Other,

            /// <summary>
            /// Error.OutOfMemory:Could not secure necessary memory.
            /// </summary>
            Error_OutOfMemory,

            /// <summary>
            /// Error.LoadSettings:Could not load the settings.
            /// </summary>
            Error_LoadSettings,
 
            /// <summary>
            /// Warning.CouldNotConnect:Could not communicate with the camera.
            /// </summary>
            Warning_CouldNotConnect,

            /// <summary>
            /// Warning.CameraAuthentication:Failed to authenticate with the camera.
            /// </summary>
            Warning_CameraAuthentication,

            /// <summary>
            /// Warning.SpecifiedHostName:Specified IP address or host name is invalid.
            /// </summary>
            Warning_SpecifiedHostName,

            /// <summary>
            /// Warning.SpecifiedPortNumber:Specified port number is invalid.
            /// </summary>
            Warning_SpecifiedPortNumber,

            /// <summary>
            /// Warning.SpecifiedUserName:Specified user name is invalid.
            /// </summary>
            Warning_SpecifiedUserName,

            /// <summary>
            /// Warning.SpecifiedPassword:Specified password is invalid.
            /// </summary>
            Warning_SpecifiedPassword,

            /// <summary>
            /// Warning.NotSupport:The selected function is not supported by the connected camera.
            /// </summary>
            Warning_NotSupport,

            /// <summary>
            /// Warning.SpecificationFileFailedLoad:Could not get the camera information Please go back to the top screen of Angle, reconnect Angle to the camera and then try again.
            /// </summary>
            Warning_SpecificationFileFailedLoad,

            /// <summary>
            /// Warning.SpecificationFileTooLarge:The camera information could not be retrieved correctly.
            /// </summary>
            Warning_SpecificationFileTooLarge,

            /// <summary>
            /// Warning.Conflict:Camera operation cannot be accepted because the camera has rejected the request by another software.
            /// </summary>
            Warning_Conflict,

            /// <summary>
            /// Warning.Cold:Could not communicate with the camera temporarily because the power save is in operation.
            /// </summary>
            Warning_Cold,

            /// <summary>
            /// Warning.NotInstalledDotNetFramework3_5:.Net Framework 3.5 is not installed.
            /// </summary>
            Warning_NotInstalledDotNetFramework3_5,

            /// <summary>
            /// Information.WaitCameraResponse:Please wait for a while.
            /// </summary>
            Information_WaitCameraResponse,

            /// <summary>
            /// Information.Disconnect:Disconnected from camera.
            /// </summary>
            Information_Disconnect,

            /// <summary>
            /// Information.Over30Minits:It has been over 30 minutes since the camera has connected with Angle. If you use the camera on a regurated schedule such as surveillance camera, please suspend the camea operation from Angle and then resume it.
            /// </summary>
            Information_Over30Minits,

            /// <summary>
            /// Information.StartCameraAngleSetting:The camera angle setting will start. This operation will move the pan-tilt-zoom angle of the camera. Do you want to proceed? \nNote: Depending the conditions, angle setting will take some time.
            /// </summary>
            Information_StartCameraAngleSetting,

            /// <summary>
            /// Information.ChangedCameraDirection:When the camera angle changes, the camera direction displayed on the screen also changes. Do you want to change the camera direction? \nNote that the camera angle will be changed when the operation is completed.
            /// </summary>
            Information_ChangedCameraDirection,

            /// <summary>
            /// Information.ChangedCameraDirectionForHD:When the camera angle changes, the camera direction displayed on the screen also changes. Do you want to change the camera direction? \nCaution: Once you change the camera direction, it cannot be undone even if you cancel the operation because this camera works differently from the other ones.
            /// </summary>
            Information_ChangedCameraDirectionForHD,

            /// <summary>
            /// Information.CorrectOperationAssistancePosition:Please correct the operation assistance display position? If you do not change the position, it will be immediately reflected to the camera. Otherwise it will be reflected to the camera when you move the position.
            /// </summary>
            Information_CorrectOperationAssistancePosition,

            /// <summary>
            /// Information.OperationExceedsRegulatedFrequency:The operation exceeds regulated frequency to prevents camera overheat. Please try the operation again after a while.
            /// </summary>
            Information_OperationExceedsRegulatedFrequency,

            /// <summary>
            /// End.
            /// </summary>
            End
        }
    }
}
