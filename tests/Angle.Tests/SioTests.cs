using System.Threading;
using Angle.Network;
using CameraStandIn;
using Xunit;

namespace Angle.Tests
{
    /// <summary>
    /// Day/night focus over the camera's SIO channel, with the commands DayNightFocusWindow sends.
    /// </summary>
    public class SioTests
    {
        [Fact]
        public void SioStartsAndStopsAndAModeWrittenIsReadBack()
        {
            using (Camera camera = new Camera(new CameraOptions { Port = 0 }))
            {
                camera.Start();
                ControlCgiBin controlCgiBin = new ControlCgiBin(CameraTests.Connection(camera.Port, "camera"));
                TcpClientForSio sioClient = new TcpClientForSio(CameraTests.Connection(camera.Port, "camera").HostName);
                byte[] adjustPage = { 0x04, 0x80, 0x08, 0x07, 0x06 };
                Assert.False(sioClient.SendData(adjustPage));

                Assert.True(controlCgiBin.StartSioSync());
                // 8010E100E701 + light 3 (Infrared 740), then the adjust page command that makes page 81
                // echo the write, each followed by the 200 ms that DayNightFocusWindow waits.
                Assert.True(sioClient.SendData(new byte[] { 0x07, 0x80, 0x10, 0xE1, 0x00, 0xE7, 0x01, 0x03 }));
                Thread.Sleep(200);
                Assert.True(sioClient.SendData(adjustPage));
                Thread.Sleep(200);

                byte[] page = new byte[512];
                int size = page.Length;
                Assert.True(sioClient.ReceiveData(ref page, ref size, 0x81));
                Assert.Equal(512, size);
                Assert.Equal(new byte[] { 0x81, 0xE1, 0x02, 0x03 }, new[] { page[0], page[8], page[9], page[0x10 + 4] });

                Assert.True(controlCgiBin.StopSioSync());
                Assert.False(sioClient.SendData(adjustPage));
            }
        }
    }
}
