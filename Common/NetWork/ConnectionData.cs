// Common: a small working replacement for the maker's shared library, written from the program's calls.
namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// Data needed to reach a camera server: host, credentials and connection kind.
    /// </summary>
    public class ConnectionData
    {
        /// <summary>
        /// Kind of connection used to send requests.
        /// </summary>
        public enum ConnectionType
        {
            /// <summary>Plain HTTP.</summary>
            HTTP = 0,

            /// <summary>HTTP over SSL/TLS (https).</summary>
            SSL = 1,

            /// <summary>Not decided yet; requests are sent as plain HTTP.</summary>
            Unreliable = 2,
        }

        /// <summary>
        /// Kind of camera.
        /// </summary>
        public enum CameraType
        {
            /// <summary>Any camera.</summary>
            Others,
        }

        /// <summary>
        /// Gets or sets the host with its port, "host:port" or "[ipv6]:port".
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the user name sent with every request.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password sent with every request.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the proxy user name.
        /// </summary>
        public string ProxyUserName { get; set; }

        /// <summary>
        /// Gets or sets the proxy password.
        /// </summary>
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Gets or sets the kind of connection.
        /// </summary>
        public ConnectionType ConnectType { get; set; }

        /// <summary>
        /// Gets or sets the kind of camera.
        /// </summary>
        public CameraType CamType { get; set; }
    }
}
