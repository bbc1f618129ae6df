// Common: a small working replacement for the maker's shared library, written from the program's calls.
namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// Settings of one HTTP request.
    /// </summary>
    public class RequestSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestSettings"/> class with a timeout of 10000 ms.
        /// </summary>
        public RequestSettings()
        {
            this.Timeout = 10000;
        }

        /// <summary>
        /// Gets or sets the timeout of the request and of reading its reply, in milliseconds.
        /// </summary>
        public int Timeout { get; set; }
    }
}
