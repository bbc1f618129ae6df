// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System;
using System.Threading;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Lets only one holder of a named mutex run at a time.
    /// </summary>
    public class ExclusiveStartControl
    {
        /// <summary>
        /// Mutex held between <see cref="Start"/> and <see cref="End"/>; null when not held.
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// Gets or sets the name of the mutex.
        /// </summary>
        public string MutexName { get; set; }

        /// <summary>
        /// Creates the named mutex, owned by the calling thread.
        /// </summary>
        /// <returns>true when this call created it; false when another holder already has it.</returns>
        public bool Start()
        {
            bool createdNew;
            Mutex newMutex = new Mutex(true, this.MutexName, out createdNew);
            if (!createdNew)
            {
                newMutex.Close();
                return false;
            }

            this.mutex = newMutex;
            return true;
        }

        /// <summary>
        /// Releases and closes the mutex. Does nothing when <see cref="Start"/> failed or was not called.
        /// </summary>
        public void End()
        {
            if (this.mutex == null)
            {
                return;
            }

            try
            {
                this.mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // Not owned by the calling thread; closing the handle below still frees it.
            }
            finally
            {
                this.mutex.Close();
                this.mutex = null;
            }
        }
    }
}
