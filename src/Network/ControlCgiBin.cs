using System;
using System.Linq;

using Selnevel.Common.NetWork;

using Selnevel.Common.NetWork.WVHttp;
using System.Net.Sockets;


namespace Angle.Network
{
    /// <summary>
    /// Control cgi-bin commands with ConnectionData.
    /// </summary>
    public class ControlCgiBin : HttpProtocol
    {
        /// <summary>
        /// ControlCgiBin
        /// </summary>
        /// <param name="connectionData">ConnectionData</param>
        public ControlCgiBin( ConnectionData connectionData )
            : base( connectionData )
        {
        }

        /// <summary>
        /// StartSio
        /// </summary>
        /// <returns>Result</returns>
        public bool StartSioSync()
        {
            return StartSioSync( null );
        }

        #region StartSio
        /// <summary>
        /// StartSio
        /// </summary>
        /// <param name="requestSetting">RequestSettings</param>
        /// <returns>Result</returns>
        private bool StartSioSync( RequestSettings requestSetting )
        {
            // Cleared first so a response from an earlier request is not read by mistake.
            this.httpWebResponse = null;

            try
            {
                bool isSuccess = false;

                // Connect to specified camera server with ControlCgiBin implemented class
                isSuccess = base.Connect(
                    commandAfterHost : "cgi-bin/sio_opt?a=1",
                    requestSetting : (requestSetting == null) ? new RequestSettings() : requestSetting );

                if ( isSuccess )
                {
                    // Read the query response data frorm the camera server.
                    base.ReadAll();
                }
            }
            catch ( Exception exception )
            {
                // Rethrowing this way resets the stack trace; the finally block still disconnects
                // before the exception leaves.
                throw exception;
            }
            finally
            {
                // Disconnect to the camera server.
                base.Disconnect();
            }
            // Returns true even when Connect reported failure; only an exception signals an error.
            return true;
        }
        #endregion

        /// <summary>
        /// StopSio
        /// </summary>
        /// <returns>Result</returns>
        public bool StopSioSync()
        {
            return StopSioSync( null );
        }

        #region StopSio
        /// <summary>
        /// StopSio
        /// </summary>
        /// <param name="requestSetting">RequestSettings</param>
        /// <returns>Result</returns>
        private bool StopSioSync( RequestSettings requestSetting )
        {
            this.httpWebResponse = null;

            try
            {
                bool isSuccess = false;

                // Connect to specified camera server with ControlCgiBin implemented class
                isSuccess = base.Connect( 
                    commandAfterHost : "cgi-bin/sio_opt?a=0",
                    requestSetting : ( requestSetting == null ) ? new RequestSettings() : requestSetting );

                if ( isSuccess )
                {
                    // Read the query response data frorm the camera server.
                    base.ReadAll();
                }
            }
            catch ( Exception exception )
            {
                throw exception;
            }
            finally
            {
                // Disconnect to the camera server.
                base.Disconnect();
            }

            // Same as StartSioSync: true unless an exception is thrown.
            return true;
        }
        #endregion

        #region SIO Receive Process

        /// <summary>
        /// GetHWIDCompletedDelegate
        /// </summary>
        /// <param name="hwid">HWID from camera</param>
        public delegate void GetHWIDCompletedDelegate( string hwid );
        public GetHWIDCompletedDelegate GetHWIDCompleted;

        #endregion

        /// <summary>
        /// Reboot camera server
        /// </summary>
        /// <returns>Result</returns>
        public bool RebootCameraServer()
        {
            return RebootCameraServer( null );
        }

        /// <summary>
        /// Reboot camera server
        /// </summary>
        /// <param name="requestSetting">RequestSettings</param>
        /// <returns>Result</returns>
        public bool RebootCameraServer( RequestSettings requestSetting )
        {
            this.httpWebResponse = null;

            try
            {
                // Connect to specified camera server with ControlCgiBin implemented class
                base.Connect(
                    commandAfterHost : "admin/-set-?pt=6",
                    requestSetting : ( requestSetting == null ) ? new RequestSettings() : requestSetting );
            }
            catch ( Exception )
            {
                return false;
            }
            finally
            {
                // Disconnect to the camera server.
                base.Disconnect();
            }

            return true;
        }
    }
}
