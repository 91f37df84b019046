/*
 * Integer codes for update modes, process exit values, download outcomes and BITS job actions,
 * plus BITS authentication types. Mode and outcome values are compared as plain ints, so each
 * number must stay fixed.
 */
namespace QAUpdateEx
{
    enum SilentUpdateType
    {
        UserDownload = 1,
        UserDownloadCopy = 2,
        SilentDownload = 3,
        SilentDownloadCopy = 4,
        SilentUpdate = 5,
        SilentUpdateCopy = 6,
        AlririoQTtestHintWindows = 7,
        SilentDownloadWithUpdate = 8
    }

    enum Environment_Exit_value
    {
        NO_Network = 1124,
        User_Cancel = -1,
        /// <summary>
        /// These values differ from DownloadResult members of the same name (Finish is 1 here, 0
        /// there), so the two enums cannot be cast into each other.
        /// </summary>
        Accidentally_Disconnect = 0,
        Finish = 1,
        NO_newVersion = 1125,
        User_Continue = 1126
    }

    enum DownloadResult
    {
        Finish = 0,
        User_Cancel = 1,
        Accidentally_Disconnect = 2
    }

    enum  BitsAction
    {
         Suspend = 0,
        /// <summary>
        /// Implicit numbering makes Resume 1 and Cancel 2.
        /// </summary>
        Resume,
         Cancel
    }
}

namespace SharpBits.Base
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    struct BG_AUTH_CREDENTIALS
    {
        public BG_AUTH_TARGET Target;
        public BG_AUTH_SCHEME Scheme;
        public BG_AUTH_CREDENTIALS_UNION Credentials;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    struct BG_AUTH_CREDENTIALS_UNION
    {
        public BG_BASIC_CREDENTIALS Basic;
    }

    /// <summary>
    /// BITS authentication options.
    /// </summary>
    public enum AuthenticationScheme
    {
        Basic = 1,
        /// <summary>
        /// Implicit numbering gives Digest 2, Ntlm 3, Negotiate 4, Passport 5.
        /// </summary>
        Digest,
        Ntlm,
        Negotiate,
        Passport,
    }

    public enum AuthenticationTarget
    {
        Server = 1,
        Proxy
    }
}
