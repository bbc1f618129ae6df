/*
 * Checks the rules that need no camera. These are: the named exclusive start; the limits on
 * connection values; how a host name is joined with its port; turning a click on the picture into
 * pan and tilt in PTOnScreen; the day/night focus compensation values; and the settings kept in
 * the current user's registry. The registry tests wipe their key in the constructor, so each test
 * starts from the defaults.
 */
using System.Windows;
using Angle.Network;
using Angle.Tools;
using Microsoft.Win32;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Xunit;

namespace Angle.Tests
{
    /// <summary>
    /// The rules the jobs rest on that need no camera.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Both instances share one MutexName, so the second start is refused until the first calls
        /// End. The second then ends too, freeing the name for later runs.
        /// </summary>
        [Fact]
        public void SecondStartOnTheSameNameIsRefusedUntilEnd()
        {
            ExclusiveStartControl first = new ExclusiveStartControl { MutexName = "Angle.Tests.ExclusiveStart" };
            ExclusiveStartControl second = new ExclusiveStartControl { MutexName = "Angle.Tests.ExclusiveStart" };
            Assert.True(first.Start());
            Assert.False(second.Start());
            first.End();
            Assert.True(second.Start());
            second.End();
        }

        [Fact]
        public void ConnectionValuesAreChecked()
        {
            // 256-character and non-ASCII host names are refused. So are a 16-character user name
            // and a non-ASCII password. A camera name may have 64 characters but not 65.
            Assert.True(CheckConnectionDataValue.IsHostName("camera-1.example"));
            Assert.False(CheckConnectionDataValue.IsHostName(new string('a', 256)));
            Assert.False(CheckConnectionDataValue.IsHostName("カメラ"));
            Assert.True(CheckConnectionDataValue.IsUserName("root"));
            Assert.False(CheckConnectionDataValue.IsUserName(new string('u', 16)));
            Assert.False(CheckConnectionDataValue.IsPassword("pässword"));
            Assert.True(CheckConnectionDataValue.IsCameraName(new string('c', 64)));
            Assert.False(CheckConnectionDataValue.IsCameraName(new string('c', 65)));

            // 80, 443 and 1024 pass. 1000, 65536 and text are refused.
            Assert.True(CheckConnectionDataValue.IsPortNo("80"));
            Assert.True(CheckConnectionDataValue.IsPortNo("443"));
            Assert.True(CheckConnectionDataValue.IsPortNo("1024"));
            Assert.False(CheckConnectionDataValue.IsPortNo("1000"));
            Assert.False(CheckConnectionDataValue.IsPortNo("65536"));
            Assert.False(CheckConnectionDataValue.IsPortNo("http"));

            Assert.True(CheckConnectionDataValue.IsConnectionType(1));
            Assert.False(CheckConnectionDataValue.IsConnectionType(3));
        }

        /// <summary>
        /// IPv4 addresses and plain names get ":port". An IPv6 address is put in brackets first, so
        /// its own colons stay apart from the port.
        /// </summary>
        [Fact]
        public void HostNameGetsItsPortAndIPv6ItsBrackets()
        {
            ConnectionDataForAngle data = new ConnectionDataForAngle();
            data.SetHostNameWithPortNumber("192.168.0.10", "80");
            Assert.Equal("192.168.0.10:80", data.HostName);
            data.SetHostNameWithPortNumber("fe80::1", "8080");
            Assert.Equal("[fe80::1]:8080", data.HostName);
            data.SetHostNameWithPortNumber("camera", "443");
            Assert.Equal("camera:443", data.HostName);
        }

        [Fact]
        public void ClickOnThePictureGivesTheDirectionToMoveTo()
        {
            // A click at the centre (160,120) of the 320×240 picture gives back the current pan
            // and tilt, within 10.
            PTOnScreen centre = NewPTOnScreen(1000, -3000, 3000);
            Assert.True(centre.SetClickXY(160, 120));
            Assert.True(centre.ConvertPixelsToDeg());
            Assert.InRange(centre.GetAnglePan(), 990, 1010);
            Assert.InRange(centre.GetAngleTilt(), -3010, -2990);

            PTOnScreen rightAndUp = NewPTOnScreen(1000, -3000, 3000);
            // A click right of and above the centre gives a larger pan and a tilt above -3000 but
            // not above 0.
            Assert.True(rightAndUp.SetClickXY(300, 20));
            Assert.True(rightAndUp.ConvertPixelsToDeg());
            Assert.InRange(rightAndUp.GetAnglePan(), 1001, 9000);
            Assert.InRange(rightAndUp.GetAngleTilt(), -2999, 0);

            PTOnScreen outside = NewPTOnScreen(1000, -3000, 3000);
            // x = 320 and y = -1 lie outside the picture and are refused.
            Assert.False(outside.SetClickXY(320, 120));
            Assert.False(outside.SetClickXY(160, -1));

            // Looking straight down, a click below the picture centre lies just past the lower
            // limit: the camera stays near it and does not swing over to the upper limit.
            PTOnScreen down = NewPTOnScreen(0, -9000, 600);
            // Starting at tilt -9000 with zoom 600, the test expects a tilt between -9100 and
            // -9050.
            Assert.True(down.SetClickXY(0, 160));
            Assert.True(down.ConvertPixelsToDeg());
            Assert.InRange(down.GetAngleTilt(), -9100, -9050);
        }

        /// <summary>
        /// Uses a 320×240 picture and fixed limits. SetCamParam and SetFlip must both succeed
        /// before any click is converted.
        /// </summary>
        private static PTOnScreen NewPTOnScreen(int pan, int tilt, int zoom)
        {
            PTOnScreen onScreen = new PTOnScreen(new Size(320, 240), -17000, 17000, -9000, 9000, -17500, 17500, 200, 6000);
            Assert.True(onScreen.SetCamParam(pan, tilt, zoom, 0, ControlCameraParameter.ISType.NoIS));
            Assert.True(onScreen.SetFlip(false));
            return onScreen;
        }

        [Fact]
        public void CompensationFollowsZoomStepAndLight()
        {
            DayNightFocusCompensation compensation = new DayNightFocusCompensation();
            // int.MinValue shows whether a call wrote the value at all.
            int value = int.MinValue;
            // With the same light, 0x1100 gives -4 and 0x1140 gives -5. 0 with Fluorescent gives
            // 38.
            Assert.True(compensation.ZoomAndLightToValue(0x1100, DayNightFocusCompensation.DayNightFocusLight.Infrared_850, ref value));
            Assert.Equal(-4, value);
            Assert.True(compensation.ZoomAndLightToValue(0x1140, DayNightFocusCompensation.DayNightFocusLight.Infrared_850, ref value));
            Assert.Equal(-5, value);
            Assert.True(compensation.ZoomAndLightToValue(0, DayNightFocusCompensation.DayNightFocusLight.Fluorescent, ref value));
            Assert.Equal(38, value);

            // Calls that return false leave the ref value unchanged, so 7 is still there
            // afterwards.
            value = 7;
            Assert.False(compensation.ZoomAndLightToValue(0x1281, DayNightFocusCompensation.DayNightFocusLight.Halogen, ref value));
            Assert.False(compensation.ZoomAndLightToValue(0x100, DayNightFocusCompensation.DayNightFocusLight.None, ref value));
            Assert.Equal(7, value);
        }
    }

    /// <summary>
    /// Settings kept in the current user's registry; one class, so its tests do not run at the same time.
    /// </summary>
    public class RegistryTests
    {
        /// <summary>
        /// The key where RegistryControl keeps its settings, which these tests clear and write
        /// directly.
        /// </summary>
        private const string SUB_KEY = "SOFTWARE\\Selnevel\\WebView\\PTRZSetting\\4.0";

        public RegistryTests()
        {
            // false means a missing key is no error. Every test therefore starts from an empty key
            // and sees the defaults.
            Registry.CurrentUser.DeleteSubKeyTree(SUB_KEY, false);
        }

        [Fact]
        public void ConnectionDataRoundTripsAndABadValueKeepsTheDefault()
        {
            string hostName, portNo, userName;
            ConnectionData.ConnectionType connectionType;
            // An empty key still returns true with "", "80", "" and HTTP.
            Assert.True(RegistryControl.GetConnectionData(out hostName, out portNo, out userName, out connectionType));
            Assert.Equal(new[] { "", "80", "" }, new[] { hostName, portNo, userName });
            Assert.Equal(ConnectionData.ConnectionType.HTTP, connectionType);

            RegistryControl.SetConnectionData("camera", 8443, "root", ConnectionData.ConnectionType.SSL);
            Assert.True(RegistryControl.GetConnectionData(out hostName, out portNo, out userName, out connectionType));
            Assert.Equal(new[] { "camera", "8443", "root" }, new[] { hostName, portNo, userName });
            Assert.Equal(ConnectionData.ConnectionType.SSL, connectionType);

            // 99 is written straight into PortNo and fails the port rule. Get then returns false
            // and the port falls back to "443", the value with SSL stored, where the empty key
            // gave "80" with HTTP. The host and user keep their stored values.
            RegistryControlForVBAdminTools.WriteRegistryValue(SUB_KEY, "PortNo", 99, RegistryValueKind.DWord);
            Assert.False(RegistryControl.GetConnectionData(out hostName, out portNo, out userName, out connectionType));
            Assert.Equal(new[] { "camera", "443", "root" }, new[] { hostName, portNo, userName });
        }

        /// <summary>
        /// The defaults are Small, true and true. Each setter is then read back.
        /// </summary>
        [Fact]
        public void DisplaySettingsHaveDefaultsAndRoundTrip()
        {
            Assert.Equal(RegistryControl.DisplayImageSize.Small, RegistryControl.GetDisplayImageSize());
            Assert.True(RegistryControl.GetAssistState());
            Assert.True(RegistryControl.GetButtonState());

            RegistryControl.SetDisplayImageSize(RegistryControl.DisplayImageSize.Large);
            RegistryControl.SetAssistState(false);
            RegistryControl.SetButtonState(false);
            Assert.Equal(RegistryControl.DisplayImageSize.Large, RegistryControl.GetDisplayImageSize());
            Assert.False(RegistryControl.GetAssistState());
            Assert.False(RegistryControl.GetButtonState());
        }
    }
}
