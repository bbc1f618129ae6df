// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// Base of the classes that send one GET request to a camera server and read its reply.
    /// </summary>
    public class HttpProtocol
    {
        #region Delegates and fields

        /// <summary>
        /// Called when an asynchronous request was cancelled.
        /// </summary>
        public delegate void CancelDelegate();

        /// <summary>
        /// Called when an asynchronous request failed.
        /// </summary>
        /// <param name="exception">The error.</param>
        public delegate void ExceptionDelegate(Exception exception);

        /// <summary>
        /// Handler run when an asynchronous request was cancelled.
        /// </summary>
        public CancelDelegate Cancelled;

        /// <summary>
        /// Handler run when an asynchronous request failed.
        /// </summary>
        public ExceptionDelegate Except;

        /// <summary>
        /// Reply of the current request; null when not connected.
        /// </summary>
        protected HttpWebResponse httpWebResponse;

        /// <summary>
        /// Worker of the current asynchronous request.
        /// </summary>
        protected BackgroundWorker backgroundWorker;

        /// <summary>
        /// Connection data given to the constructor.
        /// </summary>
        private ConnectionData connectionData;

        /// <summary>
        /// Text reader over the reply body; created on the first text read.
        /// </summary>
        private StreamReader streamReader;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpProtocol"/> class.
        /// </summary>
        /// <param name="connectionData">Camera server to talk to.</param>
        public HttpProtocol(ConnectionData connectionData)
        {
            this.connectionData = connectionData;
        }

        /// <summary>
        /// Sends a GET request to the camera server and keeps the reply open for reading.
        /// </summary>
        /// <param name="commandAfterHost">Path and query after "host:port/", e.g. "-wvhttp-01-/open.cgi".</param>
        /// <param name="requestSetting">Request settings; null gives the defaults.</param>
        /// <returns>true when the reply status is 200 OK.</returns>
        /// <exception cref="WebException">The request failed (error status, refused, timeout).</exception>
        protected bool Connect(string commandAfterHost, RequestSettings requestSetting)
        {
            this.Disconnect();
            RequestSettings settings = requestSetting ?? new RequestSettings();
            string scheme = (this.connectionData.ConnectType == ConnectionData.ConnectionType.SSL) ? "https://" : "http://";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(scheme + this.connectionData.HostName + "/" + commandAfterHost);
            request.Method = "GET";
            request.Timeout = settings.Timeout;
            request.ReadWriteTimeout = settings.Timeout;
            string credentials = this.connectionData.UserName + ":" + this.connectionData.Password;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));

            this.httpWebResponse = (HttpWebResponse)request.GetResponse();
            return this.httpWebResponse.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Reads the next line of the reply body.
        /// </summary>
        /// <returns>The line without its line break; <see cref="string.Empty"/> at the end of the body.</returns>
        protected string ReadLine()
        {
            StreamReader reader = this.GetReader();
            return (reader == null) ? string.Empty : (reader.ReadLine() ?? string.Empty);
        }

        /// <summary>
        /// Reads the rest of the reply body as text.
        /// </summary>
        /// <returns>The remaining text; <see cref="string.Empty"/> when not connected.</returns>
        protected string ReadAll()
        {
            StreamReader reader = this.GetReader();
            return (reader == null) ? string.Empty : reader.ReadToEnd();
        }

        /// <summary>
        /// Reads the whole reply body as bytes (use instead of the text reads).
        /// </summary>
        /// <returns>The body; an empty array when not connected.</returns>
        protected byte[] ReadAllBytes()
        {
            if (this.httpWebResponse == null)
            {
                return new byte[0];
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                this.httpWebResponse.GetResponseStream().CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Closes the reader and the reply. Safe to call more than once or without <see cref="Connect"/>.
        /// </summary>
        protected void Disconnect()
        {
            if (this.streamReader != null)
            {
                this.streamReader.Close();
                this.streamReader = null;
            }

            if (this.httpWebResponse != null)
            {
                this.httpWebResponse.Close();
                this.httpWebResponse = null;
            }
        }

        /// <summary>
        /// Gets the text reader over the reply body, creating it when needed.
        /// </summary>
        /// <returns>The reader; null when not connected.</returns>
        private StreamReader GetReader()
        {
            if (this.streamReader == null && this.httpWebResponse != null)
            {
                this.streamReader = new StreamReader(this.httpWebResponse.GetResponseStream(), Encoding.UTF8);
            }

            return this.streamReader;
        }
    }
}
