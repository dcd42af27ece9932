using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Principal;
using Zenlanix.Data;

namespace Zenlanix
{
    /// <summary>
    /// A IdentityScope that is used to switch identity. The constructor takes three parameters- userDomain (user's domain), userName (the user's name) and password (the user's password). Constructing an instance of this class results in impersonation, while disposing the object results in the privileges reverting back to what they were before. Calling Dispose two or more times has no effect.
    /// </summary>
    class IdentityScope : IDisposable
    {
        /// <summary>
        /// Switch identity with a logon type of interactive. To be used if the async callbacks need to access network resources.
        /// </summary>
        /// <param name="domain">the user's domain</param>
        /// <param name="userName">the user name</param>
        /// <param name="password">the user password</param>
        internal IdentityScope(string domain, string userName, string password)
            : this(domain, userName, password, LogonType.Interactive, LogonProvider.Default)
        {

        }

        /// <summary>
        /// Switch identity with custom logon type
        /// </summary>
        /// <param name="domain">the user's domain</param>
        /// <param name="userName">the user name</param>
        /// <param name="password">the user password</param>
        /// <param name="logonType">Logon type, ex. Batch</param>
        /// <param name="logonProvider">Logon Provider, ex. WinNT50 (Windows 2000 or later)</param>
        internal IdentityScope(string domain, string userName, string password, LogonType logonType, LogonProvider logonProvider)
        {
            // An empty domain is allowed and becomes "." for the local account database, but a
            // user name is required.
            if (String.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            if (String.IsNullOrEmpty(domain))
                domain = ".";

            IntPtr userToken;
            int error = 0;

            // Impersonation is only tried when logon succeeds and returns a token.
            if (LogonUser(userName, domain, password, logonType, logonProvider, out userToken))
            {
                // switch user only if logon was successful                
                if (!ImpersonateLoggedOnUser(userToken))
                    error = GetLastError(); //check for errors

            }
            else
            {
                // GetLastError is called straight after the failing call, before other API calls
                // can overwrite the thread error code.
                error = GetLastError(); //check for errors                
            }

            // Any error from logon or impersonation throws, so a constructed instance is always
            // impersonating.
            if (error != 0)
                throw new Win32Exception(error);
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, so RevertToSelf there does not revert the
        /// thread that impersonated; Dispose should be called on the same thread.
        /// </summary>
        ~IdentityScope()
        {
            Dispose(false);
        }

        #region PInvoke Signatures

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, LogonType dwLogonType, LogonProvider dwLogonProvider, out IntPtr phToken);

        [DllImport("Advapi32.DLL")]
        static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("Advapi32.DLL")]
        static extern bool RevertToSelf();

        /// <summary>
        /// The GetLastError function retrieves the calling thread's last-error code value. The last-error code is maintained on a per-thread basis. Multiple threads do not overwrite each other's last-error code.
        /// </summary>
        /// <returns>The return value is the calling thread's last-error code.</returns>
        [DllImport("kernel32.dll")]
        static extern int GetLastError();

        #endregion

        #region Variables

        bool disposed = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// Implements the Dispose pattern
        /// </summary>
        /// <param name="disposing">Whether this object is being disposed via a call to Dispose 
        /// or garbage collected.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls revert only once.
            if (!this.disposed)
            {
                // revert identity back to original token
                RevertToSelf();

                disposed = true;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Revert identity back to it's original user
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Reverting is done, so the finalizer must not run RevertToSelf again.
            GC.SuppressFinalize(this);
        }


        #endregion
    }
}
