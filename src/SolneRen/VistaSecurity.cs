/*
 * Answers whether the current Windows user is an administrator or a guest, and can relaunch a
 * program with elevation. IsAdminUser works at the Win32 level: it builds the SID of the built-in
 * Administrators group and compares it with every group SID in the current token, using the
 * P/Invoke declarations and structs in this class. IsAdmin and IsGuest ask the .NET
 * WindowsPrincipal instead. RestartElevated hands a path to the shell with the "runas" verb. The
 * methods share no state beyond the constants.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;

namespace SolneRen
{
  public static class VistaSecurity
  {
    /// <summary>
    /// BCM_SETSHIELD works out to 0x1600 + 0x000C = 0x160C, the button message that shows the
    /// elevation shield when sent through SendMessage.
    /// </summary>
    public const int BCM_FIRST = 0x1600;         //Normal Button  
    public const int BCM_SETSHIELD = (BCM_FIRST + 0x000C);


    /// <summary>
    /// Fixes the marshalled length of TOKEN_GROUPS.Groups; IsAdminUser reads the raw buffer by
    /// GroupCount, so that walk is not capped at 100 entries.
    /// </summary>
    public const int ANYSIZE_ARRAY = 100;

    public const int SECURITY_NULL_SID_AUTHORITY = 0;
    public const int SECURITY_WORLD_SID_AUTHORITY = 1;
    public const int SECURITY_LOCAL_SID_AUTHORITY = 2;
    public const int SECURITY_CREATOR_SID_AUTHORITY = 3;
    public const int SECURITY_NT_AUTHORITY = 5;//NT Authority (winnt)
    /// <summary>
    /// Paired with SECURITY_NT_AUTHORITY, 0x20 (32) and 0x220 (544) form the well-known
    /// Administrators SID S-1-5-32-544.
    /// </summary>
    public const int SECURITY_BUILTIN_DOMAIN_RID = 0x00000020;
    public const int DOMAIN_ALIAS_RID_ADMINS = 0x00000220;
    public const int DOMAIN_ALIAS_RID_USERS = 0x00000221;
    public const int DOMAIN_ALIAS_RID_GUESTS = 0x00000222;
    public const int DOMAIN_ALIAS_RID_POWER_USERS = 0x00000223;
    public const int DOMAIN_ALIAS_RID_ACCOUNT_OPS = 0x00000224;
    public const int DOMAIN_ALIAS_RID_SYSTEM_OPS = 0x00000225;
    public const int DOMAIN_ALIAS_RID_PRINT_OPS = 0x00000226;
    public const int DOMAIN_ALIAS_RID_BACKUP_OPS = 0x00000227;
    public const int DOMAIN_ALIAS_RID_REPLICATOR = 0x00000228;
    public const int DOMAIN_ALIAS_RID_RAS_SERVERS = 0x00000229;
    public const int DOMAIN_ALIAS_RID_PREW2KCOMPACCESS = 0x0000022a;
    public const int DOMAIN_ALIAS_RID_REMOTE_DESKTOP_USERS = 0x0000022B;
    public const int DOMAIN_ALIAS_RID_NETWORK_CONFIGURATION_OPS = 0x0000022c;
    public const int DOMAIN_ALIAS_RID_INCOMING_FOREST_TRUST_BUILDERS = 0x0000022d;
    public const int DOMAIN_ALIAS_RID_MONITORING_USERS = 0x0000022e;
    public const int DOMAIN_ALIAS_RID_LOGGING_USERS = 0x0000022f;
    public const int DOMAIN_ALIAS_RID_AUTHORIZATIONACCESS = 0x00000230;
    public const int DOMAIN_ALIAS_RID_TS_LICENSE_SERVERS = 0x00000231;
    public const int DOMAIN_ALIAS_RID_DCOM_USERS = 0x00000232;
    public const int DOMAIN_ALIAS_RID_IUSERS = 0x00000238;
    public const int DOMAIN_ALIAS_RID_CRYPTO_OPERATORS = 0x00000239;
    public const int DOMAIN_ALIAS_RID_CACHEABLE_PRINCIPALS_GROUP = 0x0000023b;
    public const int DOMAIN_ALIAS_RID_NON_CACHEABLE_PRINCIPALS_GROUP = 0x0000023c;

    [DllImport("user32")]

    public static extern UInt32 SendMessage
        (IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);

    /// <summary>
    /// A six-byte big-endian authority, so a small authority such as 5 goes in the last byte.
    /// </summary>
    public struct SID_IDENTIFIER_AUTHORITY
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public Byte[] value;
    }

    public struct SID_AND_ATTRIBUTES
    {
      public IntPtr Sid;
      public Int32 Attributes;
    }

    /// <summary>
    /// Numbering starts at 1 so that TokenGroup equals 2, the Win32 value for the token's groups.
    /// </summary>
    public enum TOKEN_INFORMATION_CLASS
    {
      TokenUser = 1,
      TokenGroup,
      TokenPrivileges,
      TokenOwner,
      TokenPrimaryGroup,
      TokenDefaultDacl,
      TokenSource,
      TokenType,
      TokenImpersonationLevel,
      TokenStatistics,
      TokenRestrictedSids,
      TokenSessionId,
      TokenGroupsAndPrivileges,
      TokenSessionReference,
      TokenSandBoxInert,
      TokenAuditPolicy,
      TokenOrigin
    }

    public struct TOKEN_USER
    {
      public SID_AND_ATTRIBUTES User;
    }

    public struct TOKEN_ELEVATION
    {
      public UInt32 TokenIsElevated;
    }

    enum TOKEN_ELEVATION_TYPE
    {
      TokenElevationTypeDefault = 1,
      TokenElevationTypeFull,
      TokenElevationLimited
    }


    /// <summary>
    /// Sequential layout lets Marshal.OffsetOf report where Groups begins after GroupCount,
    /// including any alignment padding before the pointer-holding entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_GROUPS
    {
      [MarshalAs(UnmanagedType.U4)]
      public UInt32 GroupCount;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
      public SID_AND_ATTRIBUTES[] Groups;

    }

    [DllImport("Advapi32.dll",
      EntryPoint = "GetTokenInformation", SetLastError = true)]
    public static extern bool
      GetTokenInformation(
        IntPtr TokenHandle,
        TOKEN_INFORMATION_CLASS TokenInformationClass,
        IntPtr TokenInformation,
        uint TokenInformationLength,
        out UInt32 ReturnLength);

    [DllImport("Advapi32.dll",
      EntryPoint = "AllocateAndInitializeSid", SetLastError = true)]
    public static extern bool AllocateAndInitializeSid(
        ref SID_IDENTIFIER_AUTHORITY pIdentifierAuthority,
        byte nSubAuthorityCount,
        int dwSubAuthority0, int dwSubAuthority1,
        int dwSubAuthority2, int dwSubAuthority3,
        int dwSubAuthority4, int dwSubAuthority5,
        int dwSubAuthority6, int dwSubAuthority7,
        out IntPtr pSid);

    [DllImport("Advapi32.dll",
      EntryPoint = "FreeSid", SetLastError = true)]
    public static extern IntPtr FreeSid(IntPtr pSid);

    [DllImport("Advapi32.dll",
      EntryPoint = "ConvertSidToStringSid", SetLastError = true)]
    public static extern bool ConvertSidToStringSid(IntPtr Sid,
       string StringSid);

    [DllImport("Advapi32.dll",
      EntryPoint = "EqualSid", SetLastError = true)]
    public static extern bool EqualSid(IntPtr pSid1, IntPtr pSid2);

    [DllImport("Advapi32.dll",
      EntryPoint = "IsValidSid", SetLastError = true)]
    public static extern bool IsValidSid(IntPtr pSid);

    [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool ConvertSidToStringSid(IntPtr pSID,
    out IntPtr ptrSid);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr hMem);

    /// <summary>
    /// The int-based overload; IsAdminUser passes a uint length, so its calls bind to the public
    /// uint overload instead.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool GetTokenInformation(
        IntPtr TokenHandle,
        TOKEN_INFORMATION_CLASS TokenInformationClass,
        IntPtr TokenInformation,
        int TokenInformationLength,
        out int ReturnLength);

    /// <summary>
    /// True when any group SID in the current token equals S-1-5-32-544. The loop ignores
    /// Attributes, so an entry marked deny-only still counts as a match.
    /// </summary>
    public static bool IsAdminUser
    {
      get
      {

        AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        {
          WindowsPrincipal principal = new WindowsPrincipal(identity);
          uint dwLength = 0;
          // Called with a null buffer and a length of 0 only so that dwLength receives the byte
          // size the group list needs. The returned flag is overwritten below.
          bool ret = GetTokenInformation(
                     identity.Token,
                     TOKEN_INFORMATION_CLASS.TokenGroup,
                     IntPtr.Zero,
                     dwLength,
                     out dwLength);
          IntPtr pGroupInfo = Marshal.AllocHGlobal((int)dwLength);
          SID_IDENTIFIER_AUTHORITY pIdentifierAuthority = new SID_IDENTIFIER_AUTHORITY();
          pIdentifierAuthority.value = new byte[6];
          // Gives the authority bytes {0,0,0,0,0,5}, the NT authority.
          pIdentifierAuthority.value[5] = SECURITY_NT_AUTHORITY;

          IntPtr pAdminSID = IntPtr.Zero;
          // Two subauthorities, 32 and 544, produce S-1-5-32-544. The six trailing zeros fill
          // unused subauthority slots.
          AllocateAndInitializeSid(ref pIdentifierAuthority, 2,
          SECURITY_BUILTIN_DOMAIN_RID,
          DOMAIN_ALIAS_RID_ADMINS,
          0, 0, 0, 0, 0, 0, out pAdminSID);
          // If the SID could not be allocated, the group walk is skipped and the method falls
          // through to cleanup and returns false.
          if (IsValidSid(pAdminSID))
          {
            // The second call fills the buffer that was sized by the first call.
            ret = GetTokenInformation(
                 identity.Token,
                 TOKEN_INFORMATION_CLASS.TokenGroup,
                 pGroupInfo,
                 dwLength,
                 out dwLength);
            if (ret)
            {
              // The first four bytes of the TOKEN_GROUPS buffer hold GroupCount.
              UInt32 groupCount = (UInt32)Marshal.ReadInt32(pGroupInfo);
              IntPtr pSIDAndAttributes = (IntPtr)((Int64)pGroupInfo + (Int64)Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups"));

              for (UInt32 i = 0; i < groupCount; ++i)
              {
                SID_AND_ATTRIBUTES SIDAndAttributes =
      (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(
        pSIDAndAttributes, typeof(SID_AND_ATTRIBUTES));

                if (IsValidSid(SIDAndAttributes.Sid))
                {
                  // On a match, both the SID and the buffer are released before returning, because
                  // this return bypasses the cleanup below.
                  if (EqualSid(SIDAndAttributes.Sid, pAdminSID))
                  {
                    FreeSid(pAdminSID);
                    Marshal.FreeHGlobal(pGroupInfo);
                    return true;
                  }
                }


                // Steps to the next entry by the struct size, which is 8 bytes in a 32-bit process
                // and 16 in a 64-bit one.
                pSIDAndAttributes = (IntPtr)((Int64)pSIDAndAttributes + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
              }
            }

          }
          Marshal.FreeHGlobal(pGroupInfo);
          FreeSid(pAdminSID);
        }
        return false;
      }
    }


    /// <summary>
    /// Windows Vista reports major version 6. For example, XP reports 5.1 and gives false.
    /// </summary>
    public static bool IsVistaOrHigher()
    {
      return Environment.OSVersion.Version.Major >= 6;
    }

    /// <summary>
    /// Before Vista this returns true without checking. From Vista on, IsInRole reads the process
    /// token, so with UAC a non-elevated member of Administrators gets false here while IsAdminUser
    /// gives true.
    /// </summary>
    public static bool IsAdmin()
    {
      if (!IsVistaOrHigher())
      {
        return true;
      }
      System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
      System.Security.Principal.WindowsPrincipal p = new System.Security.Principal.WindowsPrincipal(id);
      return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }

    public static bool IsGuest()
    {
      System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
      System.Security.Principal.WindowsPrincipal p = new System.Security.Principal.WindowsPrincipal(id);
      return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Guest);
    }

    /// <summary>
    /// The shell shows the elevation prompt and starts the program. Process.Start does not wait for
    /// it to finish, and this process keeps running.
    /// </summary>
    public  static void RestartElevated(string sPath)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo();
      // Verb is honoured only when the shell launches the process, so this must stay true.
      startInfo.UseShellExecute = true;
      startInfo.FileName = sPath;
      startInfo.Verb = "runas";
      // Exceptions from Process.Start, for example when the elevation prompt is declined, reach
      // the caller.
      try
      {
        Process.Start(startInfo);
      }
      catch (Exception error)
      {
        throw error;
      }
    }
  }

}
