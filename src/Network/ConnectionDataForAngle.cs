using System.Net;
using System.Net.Sockets;
using System.Windows;

using Selnevel.Common.NetWork;

namespace Angle.Network
{
    /// <summary>
    /// Connection data composing of hostname and port, username, password to connect to camera server.
    /// </summary>
    public class ConnectionDataForAngle : ConnectionData
    {
        /// <summary>
        /// Display Host Name
        /// </summary>
        public string DisplayHostName
        {
            get
            {
                return this.displayHostName;
            }
        }

        /// <summary>
        /// Display Port Number
        /// </summary>
        public string DisplayPortNumber
        {
            get
            {
                return this.displayPortNumber;
            }
        }

        /// <summary>
        /// Display Host Name
        /// </summary>
        private string displayHostName = string.Empty;

        /// <summary>
        /// Display Port Number
        /// </summary>
        private string displayPortNumber = string.Empty;

        /// <summary>
        /// ConnectionDataForAngle
        /// </summary>
        public ConnectionDataForAngle()
        {
            // Empty strings are set here so later string use does not meet null.
            this.HostName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.ConnectType = ConnectionType.Unreliable;
            this.CamType = CameraType.Others;
            this.ProxyUserName = string.Empty;
            this.ProxyPassword = string.Empty;
        }

        /// <summary>
        /// SetHostNameWithPortNumber
        /// </summary>
        /// <param name="hostName">hostName</param>
        /// <param name="portNumber">portNumber</param>
        public void SetHostNameWithPortNumber( string hostName, string portNumber )
        {
            this.displayHostName = hostName;
            this.displayPortNumber = portNumber;

            // パラメータで渡されてきたホスト名のファーマットを解析して、IPv6アドレスならばIPアドレスを[ ]で囲んで接続先のホスト名とする
            IPAddress ipaddress;

            // Host names that are not IP literals are used unchanged, e.g. "cam" and "80" give
            // "cam:80".
            if (!IPAddress.TryParse(hostName, out ipaddress))
            {
                // IPアドレスでは無い場合はに、ホスト名をそのまま使用する
                this.HostName = hostName + ":" + portNumber;
            }
            else
            {
                // パラメータで受け取ったホスト名をIPアドレスに変換できる場合は、変換したIPアドレスのAddressFamilyをチェックして、IPv4ならそのまま、IPv6なら[ ]で囲んだ文字列にして、接続先のホスト名を生成する
                if (ipaddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    // IPv4アドレスの場合
                    this.HostName = hostName + ":" + portNumber;
                }
                else
                {
                    // IPv6アドレスの場合
                    this.HostName = "["+hostName+"]"+":"+portNumber;
                }
            }
        }
    }
}
