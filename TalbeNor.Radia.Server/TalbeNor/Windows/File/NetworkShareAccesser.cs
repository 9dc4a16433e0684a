/*
 * Opens, and later closes, a connection with credentials to the root of a remote host through the
 * Windows networking API. Access creates the instance and fills a NETRESOURCE that names the
 * host's UNC root. It then calls WNetAddConnection2 and returns the instance only if that call
 * succeeds. The caller owns one open connection per instance and ends it by disposing it, for
 * example with using.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TalbeNor.Windows.File
{
    /// <summary>
    /// Logs on to a remote host's shares with the given credentials through Windows' mpr.dll;
    /// Dispose ends that connection. A failed logon throws Win32Exception with the native code.
    /// </summary>
    public class NetworkShareAccesser : IDisposable
    {
        private const int RESOURCETYPE_DISK = 1;
        private string _remoteUncName;

        /// <summary>
        /// The sequential Unicode layout matches the native wide-character NETRESOURCE, so the
        /// struct can be passed by ref. Fields that are not set stay zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string userName, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        private NetworkShareAccesser(string remoteComputerName)
        {
            // Only the host is kept; for example, srv becomes \\srv, so the connection covers the
            // host rather than one share.
            _remoteUncName = @"\\" + remoteComputerName;
        }

        public static NetworkShareAccesser Access(string remoteComputerName, string userName, string password)
        {
            NetworkShareAccesser accesser = new NetworkShareAccesser(remoteComputerName);
            NETRESOURCE resource = new NETRESOURCE();
            resource.dwType = RESOURCETYPE_DISK;
            resource.lpRemoteName = accesser._remoteUncName;
            // With lpLocalName left null no drive letter is mapped. Flags 0 keeps the connection
            // out of the user's persistent profile.
            int result = WNetAddConnection2(ref resource, password, userName, 0);
            if (result != 0)
                throw new Win32Exception(result);
            return accesser;
        }

        public static NetworkShareAccesser Access(string remoteComputerName, string userName, string password, string domain)
        {
            return Access(remoteComputerName, domain + @"\" + userName, password);
        }

        public void Dispose()
        {
            // Passing force as true drops the connection even while files on it are open. The
            // return code is ignored, so Dispose never throws from this call.
            WNetCancelConnection2(_remoteUncName, 0, true);
        }
    }
}
