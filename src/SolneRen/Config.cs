/*
 * Collects facts about the local machine and the updater's own setup, then keeps them for later
 * matching checks. LoadConfig queries WMI for model, manufacturer, BIOS serial and version, OS
 * caption and SKU and free space on C:, and resolves the install and data folders from the
 * registry and the common application data folder. It then picks culture codes from the UI
 * language, builds the server table and the driver XML address, and snapshots registry data:
 * device IDs under Enum and uninstall entries. The Check and Is methods only read those snapshots,
 * so LoadConfig must run first, and CheckHWID must run before CheckInfVersion. A status value kept
 * under HKCU is read at load time and written by SetStatus.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;
using System.Security.Principal;////for new .NET Framework only..
using System.Security;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
namespace SolneRen
{
    /// <summary>
    /// One mutable instance holds both the gathered facts and the registry snapshots. No method
    /// here locks anything, so every caller of the same instance shares the same lists and sorted
    /// lists.
    /// </summary>
    internal class Config
    {
        public BrandName brand;

        public string szAlririoMsg = string.Empty;
        // Split symbol in file XML 
        public string SSYMBOL_SPLIT = "|";
        public char SSYMBOL_SPLIT_XML = '§';

        public char CSYMBOL_SPLIT = '|';
        public string TEMPDIR = "ExcuteNow";

        /// <summary>
        /// Relative folder name used in three places: under the current directory when no install
        /// path is registered, under LocalApplicationData for sLog_Exception, and under
        /// CommonApplicationData for szBaseDir. LoadConfig(BrandName) may replace it, and it must
        /// do so before any of those paths are built.
        /// </summary>
        private string ACERALU = "Alririo\\Alririo Updater";
        /// <summary>
        /// Subkey path used under two hives. Under HKLM it holds InstalledPath and LocalVersion.
        /// Under HKCU it holds the CurrentStatus and PreStatus values that GetCurrentStatus and
        /// SetStatus read and write.
        /// </summary>
        private string REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
        /// <summary>
        /// Static key opened read-only once, when the type is first used, and never closed. It is
        /// null when the key does not exist, and GetALUServers checks for that before reading it.
        /// </summary>
        private static RegistryKey AHKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alririo\SolneRen");
        /// <summary>
        /// Only the presence of this value matters. GetALUServers swaps every default host when it
        /// exists, whatever its data.
        /// </summary>
        private static string UAT_VALUE = "UAT";
        private string APPDATA_PATH = string.Empty;
        public string STATUS_STR = "ALU_Status_" ;

        //baseDir\_UpdaterService_CFG.ini
        private string sINIPath = string.Empty;
        //baseDir\JObLog
        public string sJobDir = string.Empty;
        //baseDir\ALU_History.xml
        public string sHistoryFile = string.Empty;        
        //baseDir\ServerInfo_Local.xml
        public string sServerInfo = string.Empty;
        public string sCurrentFile = string.Empty;
        //baseDir\Download
        public string sDownloadTmpPath = string.Empty;
        //baseDir\Info        
        public string sStatusDir = string.Empty;
        //baseDir\hidden list
        public string sHiddenFile = string.Empty;
        //common appdata path
        public string szBaseDir = string.Empty;
        //UnZipTmpDir
        public string szUnzipTmpDir = string.Empty;
        //install dir
        public string sInstalledDir = string.Empty;
        //installDir\ALU_Config.xml
        string sDataFile = string.Empty;
        /// <summary>
        /// Folder path only. It is LocalApplicationData combined with ACERALU, and nothing in this
        /// class creates it.
        /// </summary>
        public string sLog_Exception = string.Empty;

        /// <summary>
        /// Model and manufacturer come from the last Win32_ComputerSystem instance WMI returns.
        /// Model is trimmed and used as a folder and file part of sDriverXML.
        /// </summary>
        public string sSystemModel = string.Empty;
        /// <summary>
        /// Trimmed BIOS serial from the brand overload of LoadConfig. That overload replaces an
        /// empty serial with a fixed placeholder string. The parameterless overload stores the
        /// serial untrimmed.
        /// </summary>
        public string sSerialNo = string.Empty;
        /// <summary>
        /// Holds the WMI caption at first. GetOSCode later overwrites it with "major.minor" (for
        /// example "6.1") or with the BuildXpOSStr text, and matches XML attributes against that
        /// value.
        /// </summary>
        string sOS = string.Empty;
        /// <summary>
        /// Set only by LoadConfig(BrandName), from OperatingSystemSKU. GetOSCode compares it with
        /// an optional SKU attribute, so under the parameterless overload it stays at its earlier
        /// value.
        /// </summary>
        string sOSSku = string.Empty;
        public string szManufacturer = string.Empty;
        /// <summary>
        /// Free bytes on drive C: as a decimal string, read from Win32_LogicalDisk.
        /// GetFreeDiskSpace refreshes it.
        /// </summary>
        public string szDiskFreeSpace = string.Empty;

        /// <summary>
        /// Upper-cased Type attributes from the ExcludeClass node of sDataFile, filled by
        /// GetExcludeClass and read by IsExcludeClass.
        /// </summary>
        public ArrayList alExClasses = new ArrayList();

        //algorithm version
        public string szAlgorithVersion = "1";
        public string szReSEQ = string.Empty;

        public string sAlririoHttpServer = "";
        /// <summary>
        /// The same key-"0" host without a scheme or path.
        /// </summary>
        public string sAlririoHttpServer_ping = "";
        public string sAlririoDownloadServer = "";
        /// <summary>
        /// CheckPeriodInDays from the INI file. When the key is missing, this falls back to "1" in
        /// the brand overload and "7" in the parameterless one. SetAutoUpdate writes it back only
        /// when it differs from sOriAutoUpdate.
        /// </summary>
        public string sAutoUpdate = "0";
        /// <summary>
        /// Raw INI text as read, including the "Error" default. For a missing key, sOriAutoUpdate
        /// is "Error" while sAutoUpdate is "1", so the first SetAutoUpdate call writes "1" to the
        /// file.
        /// </summary>
        public string sOriAutoUpdate = "0";

        /// <summary>
        /// Culture name in .NET form, such as "en-US", chosen by _GetSupportedLangID.
        /// </summary>
        public string sCulture_F = string.Empty;
        /// <summary>
        /// Short culture code, such as "EN" or "ZH-CHS". It is used twice in sDriverXML: as a
        /// folder part and as a file name suffix.
        /// </summary>
        public string sCulture_T = string.Empty;
        /// <summary>
        /// Address of the per-model driver list. For model "M1", OS code "C7" and culture "EN", the
        /// file is M1_C7_EN.xml under sAlririoHttpServer joined with EN/M1. The OS code comes from
        /// GetOSCode and is "XXX" when no mapping matches.
        /// </summary>
        public string sDriverXML = string.Empty;
        public string sCurrentJob = string.Empty;
        string sWebServerFile = string.Empty;

        //ALUVersion
        public string sALUVersion = string.Empty;
        //BIOS Version
        public string sBIOSVersion = string.Empty;
        //  current user(Administrator)
        public string sCurrentUser = string.Empty;

        //local HWID
        ArrayList alLocalHWID = new ArrayList();
        //local class type
        public ArrayList alLocalHWCLASS = new ArrayList();
        //key:X.X.X value:list of DisplayName|Publisher
        public SortedList slUninstall = new SortedList();
        //key:GUID value:DisplayVersion
        public SortedList slUninstallGuid = new SortedList();

        /// <summary>
        /// Upper-cased "TYPE|VERSION|DOWNLOAD|SIZE|" strings from the history file, with a trailing
        /// bar. GetHistory_forChk fills it.
        /// </summary>
        ArrayList alHistory = new ArrayList();
        //real XML content
        ArrayList alCurrentHWID = new ArrayList();
        //mapping between XML and Registry ClassType
        SortedList slClassMapping = new SortedList();
        //Every item: Type|Version|Download|Size
        public ArrayList alHidden = new ArrayList();
        /// <summary>
        /// String keys "0" to "4" and "99" mapped to host names. Because keys are checked before
        /// adding, repeated GetALUServers calls never add duplicates.
        /// </summary>
        public SortedList slALUServers = new SortedList();

        //ALU Current Status
        public string _CurrentStatus = "0";
        public string _PreStatus = "0";

        public ArrayList alAddHistory = new ArrayList();

        public bool bLocalXmlVersion = false;   //True-Use local xml, False-Use web-server xml
        public bool bUseSavedServerInfo = false;   //True-Use local saved ServerInfo.xml, False-Use the online version
        public bool bSelfUpdate = false;   //True-Self update and reboot automatically
        public string[] saSelfUpdate;

        /// <summary>
        /// Set only when the loaded status is "3". It is true when the HKLM Run key holds an "ALU"
        /// value, and in that case the status is also reset to "0".
        /// </summary>
        public bool bIsRunExist = false;

        #region statistics
        // true sum of all item items
        public int Sum_Success = 0;
        public int Sum_Fail = 0;
        public int Sum_Remain = 0;
        // download only item
        public int Sum_DownloadOnly = 0;
        public int Sum_Hidden = 0;
        // true sum of all items = Sum_SUccess+Sum_Fail+Sum_Remain
        public int Sum_S1_Sum = 0;
        #endregion

        public bool bReinstall = false;
        public string sDriverStr = "Driver";

        //for std service check use
        ArrayList alUpdateHWID = new ArrayList();

        // for service, saft disk i/o management
        public ArrayList g_lst_HiddenItems = new ArrayList();
        /// <summary>
        /// Searched by FindLastInHistory, which casts every element to HistoryRec. Any other
        /// element type throws InvalidCastException.
        /// </summary>
        public ArrayList g_al_HistoryRecords = new ArrayList();
        const string KEY_VERSION = "Mfg";
        /// <summary>
        /// Value names read from a device instance subkey. Class is compared through
        /// slClassMapping, and Driver holds "classkey\index" under SYSTEM_CCS_CONTROL_CLS.
        /// </summary>
        const string KEY_CLASS = "Class";
        const string KEY_CURRENTSTATUS = "CurrentStatus";
        const string KEY_PRESTATUS = "PreStatus";
        const string KEY_DRIVER = "Driver";
        const string KEY_BASEPATH = "InstalledPath";

        //software/hardware info

        const string LOCALDRIVERS = @"SYSTEM\CurrentControlSet\Enum";
        /// <summary>
        /// CheckInfVersion splits a device's Driver value such as "{guid}\0003" into two parts and
        /// opens those parts below this key to read DriverVersion.
        /// </summary>
        const string SYSTEM_CCS_CONTROL_CLS = @"SYSTEM\CurrentControlSet\Control\Class";

        //32-bit
        public const string UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        //64-bit
        public const string UNINSTALL64 = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// HKLM Run key. AddALUinRun and DeleteALUinRun manage the "ALU" value here, and LoadConfig
        /// checks it when the status is "3".
        /// </summary>
        const string REBOOTRUN = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Length of the all-null array that FindLastInHistory returns when no record matches.
        /// </summary>
        public const int TotoalFileds = 17;

        /// <summary>
        /// File and folder names below szBaseDir, except ALUDATA_FILE, which is read from the
        /// install directory.
        /// </summary>
        const string JOB_DIR = "JobLog";
        const string HISTORY_FILE = "ALU_History.xml";
        public const string SERVER_FILE = "ServerInfo.xml";
        public const string SERVER_FILE_LOCAL = "ServerInfo_Local.xml";
        const string INI_FILE = "_UpdaterService_CFG.ini";
        const string ALUDATA_FILE = "ALU_Config.xml";
        const string INFO_DIR = "Info";
        const string HIDDEN_FILE = "ALU_Hidden.xml";

        /// <summary>
        /// Returns the LANGID of the user's UI language. _GetSupportedLangID masks it to pick a
        /// culture.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern ushort GetUserDefaultUILanguage();
        /// <summary>
        /// Imported by ordinal from shlwapi. BuildXpOSStr passes it OS_* constants and gets back
        /// true when the running system matches one.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        public static extern bool IsOS(uint dwOS);
        
        public Config()
        {
        }

        /// <summary>
        /// Win32 INI writer. It creates the section and key as needed, and SetAutoUpdate uses it
        /// for the TIMER values.
        /// </summary>
        [DllImport("Kernel32.dll")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Win32 INI reader. When the key is missing it copies the def string into retVal, which is
        /// how the "Error" fallback in LoadConfig detects absence.
        /// </summary>
        [DllImport("Kernel32.dll")]
        static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Maps the UI language to the pair sCulture_F and sCulture_T. Any language not listed, and
        /// English itself, ends as en-US and EN. If the API call throws, both fields keep their
        /// previous values.
        /// </summary>
        private void _GetSupportedLangID()
        {
            try
            {
                ushort wLangID = GetUserDefaultUILanguage();
                // Keeps the low byte of the LANGID. For 0x0409 that gives 0x09 (English), and for
                // 0x0804 it gives 0x04 (Chinese).
                ushort wPrmID = (ushort)(wLangID & 0xff);

                if (wPrmID == 0x9)
                {// Language Name: English (United States)
                    this.sCulture_F = "en-US";
                    this.sCulture_T = "EN";
                }
                if (wPrmID == 0x12)
                {// Language Name: Korean (Korea)
                    this.sCulture_F = "ko-KR";
                    this.sCulture_T = "KO";
                }
                else if (wPrmID == 0x02)
                {// Language Name: Bulgarian (Bulgaria)
                    this.sCulture_F = "bg-BG";
                    this.sCulture_T = "BG";
                }
                else if (wPrmID == 0x04)
                {// Language Name: Chinese - Simplified (China)
                    // Only 0x0004 and 0x0804 count as Simplified Chinese. Any other ID with
                    // primary 0x04, such as 0x0404, falls to the Traditional branch.
                    if (wLangID == 0x04 || wLangID == 0x804)
                    {
                        this.sCulture_F = "zh-CN";
                        this.sCulture_T = "ZH-CHS";
                    }
                    else
                    {// Language Name: Chinese - Traditional (Taiwan)
                        this.sCulture_F = "zh-TW";
                        this.sCulture_T = "ZH-CHT";
                    }
                }
                else if (wPrmID == 0x05)
                {// Language Name: Czech (Czech Republic)
                    this.sCulture_F = "cs-CZ";
                    this.sCulture_T = "CS";
                }
                else if (wPrmID == 0x06)
                {// Language Name: Danish (Denmark)
                    this.sCulture_F = "da-DK";
                    this.sCulture_T = "DA";
                }
                else if (wPrmID == 0x07)
                {// Language Name: German (Germany)
                    this.sCulture_F = "de-DE";
                    this.sCulture_T = "DE";
                }
                else if (wPrmID == 0x08)
                {// Language Name: Greek (Greece)
                    this.sCulture_F = "el-GR";
                    this.sCulture_T = "EL";
                }
                else if (wPrmID == 0x0a)
                {// Language Name: Spanish (Colombia)
                    this.sCulture_F = "es-CO";
                    this.sCulture_T = "ES";
                }
                else if (wPrmID == 0x0b)
                {// Language Name: Finnish (Finland)
                    this.sCulture_F = "fi-FI";
                    this.sCulture_T = "FI";
                }
                else if (wPrmID == 0x0c)
                {// Language Name: French (France)
                    this.sCulture_F = "fr-FR";
                    this.sCulture_T = "FR";
                }
                else if (wPrmID == 0x0e)
                {// Language Name: Hungarian 
                    this.sCulture_F = "hu-HU";
                    this.sCulture_T = "HU";
                }
                else if (wPrmID == 0x10)
                {// Language Name: Italian (Italy)
                    this.sCulture_F = "it-IT";
                    this.sCulture_T = "IT";
                }
                else if (wPrmID == 0x11)
                {// Language Name: Japanese (Japan)
                    this.sCulture_F = "ja-JP";
                    this.sCulture_T = "JA";
                }
                else if (wPrmID == 0x13)
                {// Language Name: Dutch (Netherlands)
                    this.sCulture_F = "nl-NL";
                    this.sCulture_T = "NL";
                }
                else if (wPrmID == 0x14)
                {// Language Name: Norwegian
                    this.sCulture_F = "nb-NO";
                    this.sCulture_T = "NO";
                }
                else if (wPrmID == 0x15)
                {// Language Name: Polish
                    this.sCulture_F = "pl-PL";
                    this.sCulture_T = "PL";
                }
                else if (wPrmID == 0x16)
                {// Language Name: Portuguese (Portugal)
                    this.sCulture_F = "pt-PT";
                    this.sCulture_T = "PT";
                }
                else if (wPrmID == 0x18)
                {// Language Name: Romanian
                    this.sCulture_F = "ro-RO";
                    this.sCulture_T = "RO";
                }
                else if (wPrmID == 0x19)
                {// Language Name: Russian (Russia)
                    this.sCulture_F = "ru-RU";
                    this.sCulture_T = "RU";
                }
                else if (wPrmID == 0x1a)
                {// Language Name: Croatian
                    this.sCulture_F = "hr-HR";
                    this.sCulture_T = "HR";
                }
                else if (wPrmID == 0x1b)
                {// Language Name: Slovak
                    this.sCulture_F = "sk-SK";
                    this.sCulture_T = "SK";
                }
                else if (wPrmID == 0x1d)
                {// Language Name: Swedish (Sweden)
                    this.sCulture_F = "sv-SE";
                    this.sCulture_T = "SV";
                }
                else if (wPrmID == 0x1f)
                {// Language Name: Turkish (Turkey)
                    this.sCulture_F = "tr-TR";
                    this.sCulture_T = "TR";
                }
                else if (wPrmID == 0x24)
                {// Language Name: Slovenian
                    this.sCulture_F = "sl-SI";
                    this.sCulture_T = "SL";
                }
                else if (wPrmID == 0x25)
                {// Language Name: Estonian
                    this.sCulture_F = "et-EE";
                    this.sCulture_T = "ET";
                }
                else if (wPrmID == 0x26)
                {// Language Name: Latvian
                    this.sCulture_F = "lv-LV";
                    this.sCulture_T = "LV";
                }
                else if (wPrmID == 0x27)
                {// Language Name: Lithuanian
                    this.sCulture_F = "lt-LT";
                    this.sCulture_T = "LT";
                }
                else
                {
                    this.sCulture_F = "en-US";
                    this.sCulture_T = "EN";
                }
            }
            catch (Exception  ex)
            {
            }
        }

        ~Config()
        {
        }

        //initialize configration
        public void LoadConfig(BrandName _brand)
        {
            // Only the folder name changes per brand; REG_ALU gets the same value in every branch.
            // Any other brand keeps the field defaults.
            if (_brand == BrandName.GATEWAY)
            {
                ACERALU = "Gateway\\Gateway Updater";
                REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }
            else if (_brand == BrandName.CALMELIXBELL)
            {
                ACERALU = "Calmelix Bell\\Calmelix Bell Updater";
                REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }
            else if (_brand == BrandName.PELRAVO)
            {
                ACERALU = "pelraVo\\pelraVo Updater";
                REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }

            // WMI namespace path for the local machine, addressed through its own name.
            string wmiLoc = "\\\\" + System.Environment.MachineName + "\\root\\cimv2";
            ManagementClass manClass = new ManagementClass(wmiLoc + ":Win32_ComputerSystem");
            ManagementObjectCollection col = manClass.GetInstances();
            //get current system model,ManuFacturer
            foreach (ManagementObject mb in col)
            {
                // No try surrounds this loop, so a null Model or Manufacturer throws out of
                // LoadConfig before any paths are set. With several instances, the last one wins.
                this.sSystemModel = mb.Properties["Model"].Value.ToString();
                this.szManufacturer = mb.Properties["Manufacturer"].Value.ToString();
            }
            //get SerialNo
            manClass = new ManagementClass(wmiLoc + ":Win32_BIOS");
            col = manClass.GetInstances();
            {
                string sBIOSVer = String.Empty;
                // A failing BIOS query, or a null property, leaves the serial empty and the
                // version "v1.0.0". Everything after this block still runs.
                try 
                { 
                    foreach (ManagementObject mb in col)
                    {
                        sBIOSVer = mb.Properties["SMBIOSBIOSVersion"].Value.ToString();
                        this.sSerialNo = mb.Properties["SerialNumber"].Value.ToString();
                    }
                }
                catch 
                {
                    this.sSerialNo = String.Empty;
                    sBIOSVer = "v1.0.0";
                }

                this.sSerialNo = this.sSerialNo.Trim();
                if (this.sSerialNo == String.Empty)
                {
                    // An empty serial is replaced by a fixed placeholder, so later code never sees
                    // an empty serial from this overload.
                    this.sSerialNo = "AlririoLiveUpdateFakeSNHAHA";
                }
                // Drops the first character, so "V1.05" becomes "1.05". A one-character or empty
                // version is kept as it is.
                if (sBIOSVer.Length > 1)
                {
                    sBIOSVer = sBIOSVer.Substring(1);
                }
                

                //Get OS
                manClass = new ManagementClass(wmiLoc + ":Win32_OperatingSystem");
                col = manClass.GetInstances();

                // If the OS query fails, only the SKU is cleared; sOS keeps whatever the loop had
                // set.
                try 
                {
                    foreach (ManagementObject mb in col)
                    {
                        this.sOS = mb.Properties["Caption"].Value.ToString().Trim();
                        this.sOSSku = mb.Properties["OperatingSystemSKU"].Value.ToString().Trim();
                    }
                }
                catch 
                {
                    this.sOSSku = "";
                }

                //Get FreeSpace
                ManagementObject dik = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                dik.Get();

                this.szDiskFreeSpace = dik["FreeSpace"].ToString();

                //get Install Directory
                try
                {
                    // Registry.GetValue returns the default, null, both when the key is missing
                    // and when the value is missing. Either case falls back to the current working
                    // directory plus ACERALU.
                    object o_dir = Registry.GetValue("HKEY_LOCAL_MACHINE\\" + REG_ALU, KEY_BASEPATH, null);
                    if (o_dir != null)
                        this.sInstalledDir = o_dir.ToString();
                    else
                        this.sInstalledDir = Path.Combine(Environment.CurrentDirectory, ACERALU);
                    // This overload always uses the web-server XML. The parameterless one reads
                    // LocalVersion from the registry instead.
                    this.bLocalXmlVersion = false;
                    // Install-directory copy of ALU_Config.xml. GetOSCode, GetExcludeClass and
                    // GetClassMapping read it, so this path must be set before they run.
                    this.sDataFile = Path.Combine(this.sInstalledDir, ALUDATA_FILE);

                    this.sLog_Exception = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ACERALU);
                }
                catch (Exception ex)
                {
                }
                
                //get data dir
                string szBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.ACERALU);
                this.szBaseDir = szBasePath;
                this.szUnzipTmpDir = Path.Combine(szBasePath, "UnzipTemp");
                this.sDownloadTmpPath = Path.Combine(szBasePath, "Download");
                this.sJobDir = Path.Combine(szBasePath, JOB_DIR);
                this.sHistoryFile = Path.Combine(szBasePath, HISTORY_FILE);
                this.sServerInfo = Path.Combine(szBasePath, SERVER_FILE_LOCAL);
                this.sStatusDir = Path.Combine(szBasePath, INFO_DIR);
                this.sHiddenFile = Path.Combine(szBasePath, HIDDEN_FILE);

                this.sINIPath = Path.Combine(szBasePath, INI_FILE);

                // A missing data root counts as a first run. The HKCU status is reset to "0", with
                // "0" as the previous value from the field default, before the folder is created.
                if (!Directory.Exists(szBasePath))
                {
                    this.SetStatus("0");
                    Directory.CreateDirectory(szBasePath);
                }

                if (!Directory.Exists(this.sDownloadTmpPath))
                    Directory.CreateDirectory(this.sDownloadTmpPath);

                // A missing INI file is created in ASCII with a single comment line, and its
                // access rules are then widened. If the file already exists, neither step runs.
                if (!File.Exists(this.sINIPath))
                {
                    StreamWriter sw = new StreamWriter(this.sINIPath, false,System.Text.Encoding.ASCII);
                    try 
                    {
                        sw.WriteLine(";ALU Service configuration file");
                        sw.Close();
                    }
                    finally
                    {
                        if (sw != null)
                            sw.Dispose();
                    }

                    //refetch and rewrite file security
                    System.Security.AccessControl.FileSecurity fileSecurity = File.GetAccessControl(sINIPath);
                    if (VistaSecurity.IsVistaOrHigher())
                    {
                        // get a collection of file system access rule
                        AuthorizationRuleCollection authorizationRuleCl =
                        fileSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));

                        //add access rule
                        foreach (FileSystemAccessRule fileSystemAccessRule in authorizationRuleCl)
                        {
                            fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                                                                        fileSystemAccessRule.IdentityReference.Value,
                                                                        FileSystemRights.FullControl,
                                                                        AccessControlType.Allow));
                        }

                        //update file security
                        File.SetAccessControl(sINIPath, fileSecurity);
                    }
                }


                //initialize function
                _GetSupportedLangID();
                GetALUServers();

                // Folder part is "culture/model", for example "EN/M1", joined onto the ServerInfo
                // address.
                string sServerInfoDir = Path.Combine(this.sAlririoHttpServer, string.Format("{0}/{1}",   this.sCulture_T, this.sSystemModel.Trim()));
                this.sDriverXML = string.Format("{0}/{1}_{2}_{3}.xml", sServerInfoDir,
                                                                sSystemModel.Trim(), 
                                                                GetOSCode(),
                                                                sCulture_T);
 
                this.sBIOSVersion = sBIOSVer;
                this.sCurrentUser = WindowsIdentity.GetCurrent().Name;

                // Must run before GetClassMapping, because GetExcludeClass also replaces
                // slClassMapping with an empty list.
                GetExcludeClass();

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    // Reads up to 255 characters from TIMER/CheckPeriodInDays, with "Error" as the
                    // missing-key default.
                    GetPrivateProfileString("TIMER", "CheckPeriodInDays", "Error", temp, 255, this.sINIPath);

                    this.sAutoUpdate = temp.ToString();
                    this.sOriAutoUpdate = temp.ToString();
                    // Compared in upper case, so "error" in the file is also treated as missing
                    // and replaced by "1".
                    if (this.sAutoUpdate.ToUpper(Common.stCultureInfo_enUS) == "ERROR")
                    {
                        this.sAutoUpdate = "1";
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // These steps share one try. If one throws, the later ones are skipped. For
                    // example, a failure in GetLocalHWID leaves the uninstall lists unloaded and
                    // the status at its defaults.
                    GetClassMapping();
                    GetLocalHWID();
                    GetLocalUninstall();
                    GetLocalUninstall64();
                    GetLocalUninstallGuid();

                    //check SetStatus once initial
                    GetCurrentStatus();
                   
                }
                catch (Exception ex)
                {
                }

                //check if in reboot mode
                try
                {
                    // Status "3" means the Run key decides. An existing "ALU" value sets
                    // bIsRunExist and resets the status to "0". A missing Run key makes OpenSubKey
                    // return null, and the resulting exception is swallowed.
                    if (this._CurrentStatus == "3")
                    {
                        RegistryKey rkReboot = Registry.LocalMachine.OpenSubKey(REBOOTRUN);
                        if (rkReboot.GetValue("ALU") != null)
                        {
                            this.bIsRunExist = true;
                            this.SetStatus("0");
                        }
                        else
                        {
                            this.bIsRunExist = false;
                        }
                        rkReboot.Close();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Refreshes szDiskFreeSpace with the same C: query LoadConfig uses. Errors are not caught.
        /// </summary>
        public void GetFreeDiskSpace()
        {
            ManagementObject dik = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
            dik.Get();
            this.szDiskFreeSpace = dik["FreeSpace"].ToString();

        }

        /// <summary>
        /// A variant of LoadConfig with no brand switch and less error handling. It reads
        /// LocalVersion, skips the OS SKU, creates an empty INI without changing its access rules,
        /// and defaults the check period to "7". All later steps match the brand overload.
        /// </summary>
        public void LoadConfig()
        {
            string wmiLoc = "\\\\" + System.Environment.MachineName + "\\root\\cimv2";
            ManagementClass manClass = new ManagementClass(wmiLoc + ":Win32_ComputerSystem");
            ManagementObjectCollection col = manClass.GetInstances();
            //get current system model,ManuFacturer
            foreach (ManagementObject mb in col)
            {
                this.sSystemModel = mb.Properties["Model"].Value.ToString();
                this.szManufacturer = mb.Properties["Manufacturer"].Value.ToString();
            }
            //get SerialNo
            manClass = new ManagementClass(wmiLoc + ":Win32_BIOS");
            col = manClass.GetInstances();
            {
                string sBIOSVer = String.Empty;
                foreach (ManagementObject mb in col)
                {

                    // Here the serial is stored as returned, without trimming and without the
                    // placeholder for an empty value.
                    this.sSerialNo = mb.Properties["SerialNumber"].Value.ToString();
                    sBIOSVer = mb.Properties["SMBIOSBIOSVersion"].Value.ToString();
                }

                // Without the length check of the other overload, an empty version (for example
                // when WMI returns no BIOS instance) makes Substring(1) throw out of LoadConfig.
                sBIOSVer = sBIOSVer.Substring(1);

                //Get OS
                manClass = new ManagementClass(wmiLoc + ":Win32_OperatingSystem");
                col = manClass.GetInstances();
                // Only the caption is read, so sOSSku keeps its previous value for GetOSCode.
                foreach (ManagementObject mb in col)
                {
                    this.sOS = mb.Properties["Caption"].Value.ToString().Trim();
                }

                //get Install Directory
                try
                {
                    object o_dir = Registry.GetValue("HKEY_LOCAL_MACHINE\\" + REG_ALU, KEY_BASEPATH, null);
                    if (o_dir != null)
                        this.sInstalledDir = o_dir.ToString();
                    else
                        this.sInstalledDir = Path.Combine(Environment.CurrentDirectory, ACERALU);

                    // LocalVersion "1" switches bLocalXmlVersion on. Any other value, or no value,
                    // leaves the field as it was rather than setting it false.
                    object o_LocalVer = Registry.GetValue("HKEY_LOCAL_MACHINE\\" + REG_ALU, "LocalVersion", null);
                    if (o_LocalVer != null && o_LocalVer.ToString() == "1")
                        this.bLocalXmlVersion = true;

                    this.sDataFile = Path.Combine(this.sInstalledDir, ALUDATA_FILE);
                    this.sLog_Exception = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ACERALU);
                }
                catch (Exception ex)
                {
                }

                //get data dir
                string szBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.ACERALU);
                this.szBaseDir = szBasePath;
                this.szUnzipTmpDir = Path.Combine(szBasePath, "UnzipTemp");
                this.sDownloadTmpPath = Path.Combine(szBasePath, "Download");
                this.sJobDir = Path.Combine(szBasePath, JOB_DIR);
                this.sHistoryFile = Path.Combine(szBasePath, HISTORY_FILE);
                this.sServerInfo = Path.Combine(szBasePath, SERVER_FILE_LOCAL);
                this.sStatusDir = Path.Combine(szBasePath, INFO_DIR);

                this.sHiddenFile = Path.Combine(szBasePath, HIDDEN_FILE);

                this.sINIPath = Path.Combine(szBasePath, INI_FILE);

                if (!Directory.Exists(szBasePath))
                {
                    this.SetStatus("0");
                    Directory.CreateDirectory(szBasePath);
                }

                if (!Directory.Exists(this.sDownloadTmpPath))
                    Directory.CreateDirectory(this.sDownloadTmpPath);

                // Creates a zero-length INI file. Close releases the handle that File.Create
                // returns, so later INI calls can open the file.
                if (!File.Exists(this.sINIPath))
                    File.Create(this.sINIPath).Close();

                //initialize function
                _GetSupportedLangID();
                GetALUServers();

                string sServerInfoDir = Path.Combine(this.sAlririoHttpServer, string.Format("{0}/{1}",   this.sCulture_T, this.sSystemModel.Trim()));
                this.sDriverXML = string.Format("{0}/{1}_{2}_{3}.xml", sServerInfoDir,
                                                                sSystemModel.Trim(), 
                                                                GetOSCode(),
                                                                sCulture_T);
                
                this.sBIOSVersion = sBIOSVer;
                this.sCurrentUser = WindowsIdentity.GetCurrent().Name;

                GetExcludeClass();

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    GetPrivateProfileString("TIMER", "CheckPeriodInDays", "Error", temp, 255, this.sINIPath);

                    this.sAutoUpdate = temp.ToString();
                    this.sOriAutoUpdate = temp.ToString();
                    if (this.sAutoUpdate.ToUpper(Common.stCultureInfo_enUS) == "ERROR")
                    {
                        // A missing period defaults to "7" here, where the brand overload uses
                        // "1".
                        this.sAutoUpdate = "7";
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    GetClassMapping();
                    GetLocalHWID();
                    GetLocalUninstall();
                    GetLocalUninstall64();
                    GetLocalUninstallGuid();
                    //check SetStatus once initial
                    GetCurrentStatus();
                }
                catch (Exception ex)
                {
                }

                //check if in reboot mode
                try
                {
                    if (this._CurrentStatus == "3")
                    {
                        RegistryKey rkReboot = Registry.LocalMachine.OpenSubKey(REBOOTRUN);
                        if (rkReboot.GetValue("ALU") != null)
                        {
                            this.bIsRunExist = true;
                            this.SetStatus("0");
                        }
                        else
                        {
                            this.bIsRunExist = false;
                        }
                        rkReboot.Close();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        //get local hardware ID
        void GetLocalHWID()
        {
            this.alLocalHWID.Clear();
            this.alLocalHWCLASS.Clear();

            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(LOCALDRIVERS);
            string szTmp = string.Empty;

            foreach (string skeyNameLv1 in rootKey.GetSubKeyNames())
            {
                // ROOT devices are neither listed as classes nor scanned for IDs.
                if (skeyNameLv1.ToUpper(Common.stCultureInfo_enUS) == "ROOT")
                {
                    continue;
                }
                this.alLocalHWCLASS.Add(skeyNameLv1);
                RegistryKey rksNameKey2 = rootKey.OpenSubKey(skeyNameLv1);
                foreach (string skeyNameLv2 in rksNameKey2.GetSubKeyNames())
                {
                    // Upper-cased with the fixed en-US culture, so later Contains checks become
                    // case-insensitive once the other side is upper-cased too.
                    szTmp = Path.Combine(skeyNameLv1, skeyNameLv2).ToUpper(Common.stCultureInfo_enUS);

                    if (!this.alLocalHWID.Contains(szTmp))
                        this.alLocalHWID.Add(szTmp);
                }
            }
        }

        //check local hardware ID in current system
        public bool IsLocalHwId(ref string _HwId)
        {
            //contains wild card
            try
            {
                _HwId = _HwId.Replace("&amp;", "&");

                // A leading "*" tries every enumerator as the prefix. For example, "*VEN_1234"
                // becomes "PCI\VEN_1234", which is found inside "PCI\VEN_1234&DEV_5678".
                if (_HwId.StartsWith("*"))
                {
                    foreach (string str in this.alLocalHWCLASS)
                    {
                        string strTmp = str + @"\" + _HwId.Substring(1);

                        foreach (string strLocal in this.alLocalHWID)
                        {
                            if (strLocal.ToUpper(Common.stCultureInfo_enUS).Contains(strTmp.ToUpper(Common.stCultureInfo_enUS)))
                            {
                                _HwId = strLocal;
                                return true;
                            }
                        }
                    }
                    return false;

                }
                //exact match
                else
                {
                    // Despite the branch name, this is a Contains check, so "VEN_1234" matches any
                    // local ID that includes it.
                    foreach (string strLocal in this.alLocalHWID)
                    {
                        if (strLocal.ToUpper(Common.stCultureInfo_enUS).Contains(_HwId.ToUpper(Common.stCultureInfo_enUS)))
                        {
                            _HwId = strLocal;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;

        }


        /// <summary>
        /// Replaces alCurrentHWID with every local ID that contains at least one non-blank pattern
        /// from saHWID, each added once, and returns true if any were found. A null element throws
        /// inside the try, so the method returns false and alCurrentHWID keeps only the matches
        /// found before it. The array itself is not changed.
        /// </summary>
        public bool CheckHWID(ref string[] saHWID)
        {
            try
            {
                this.alCurrentHWID = new ArrayList();
                string strTmp = string.Empty;
                foreach (string strHWID in saHWID)
                {
                    if (strHWID.Trim() != String.Empty)
                    {
                        strTmp = strHWID.Replace("&amp;", "&");
                        foreach (string strLocal in this.alLocalHWID)
                        {
                            if (strLocal.ToUpper(Common.stCultureInfo_enUS).Contains(strTmp.ToUpper(Common.stCultureInfo_enUS)))
                            {
                                if (!alCurrentHWID.Contains(strLocal))
                                    this.alCurrentHWID.Add(strLocal);
                            } 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            if (this.alCurrentHWID.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true on the first entry in alExClasses that matches, and false when the list is
        /// empty. A "*" entry matches when its text contains the node class; for example
        /// "DISPLAY\*" matches node class "DISPLAY". Any other entry must equal
        /// "NODECLASS\INFCLASS" in upper case.
        /// </summary>
        public bool IsExcludeClass(string _szNodeClass, string _szInfClass)
        {
            bool bRtn = false;
            foreach (string szTmp in this.alExClasses)
            {
                //contains wild card
                if (szTmp.Contains("*"))
                {
                    if (szTmp.ToUpper(Common.stCultureInfo_enUS).Contains(_szNodeClass.ToUpper(Common.stCultureInfo_enUS)))
                    {
                        bRtn = true;
                        break;
                    }
                    else 
                        bRtn = false;
                }
                //exact match
                else
                {
                    if (szTmp.ToUpper(Common.stCultureInfo_enUS) == _szNodeClass.ToUpper(Common.stCultureInfo_enUS) + @"\" + _szInfClass.ToUpper(Common.stCultureInfo_enUS))
                    {
                        bRtn = true;
                        break;
                    }
                    else
                        bRtn = false;

                }
            }

            return bRtn;
        }
        //check driver by referring to local HWID
        public bool CheckInfVersion(string sClassType,
                                    string sVersion, 
                                    out bool bForceDownload) 
        {
            bForceDownload = false;
            
            string szUIClass = string.Empty;

            string[] saDriver = null;
            RegistryKey rksClass = null;
            RegistryKey rksCurrentHWID = null;

            String sDrvVer;

            foreach (string sHWID in this.alCurrentHWID)
            {
                rksCurrentHWID = Registry.LocalMachine.OpenSubKey(LOCALDRIVERS).OpenSubKey(sHWID);
                szUIClass = string.Empty;
                saDriver = rksCurrentHWID.GetSubKeyNames();

                if (saDriver.Length > 0)
                {
                    rksClass = rksCurrentHWID.OpenSubKey(saDriver[0]);

                    // An instance without a Class value cannot be compared. It only raises
                    // bForceDownload, and the loop moves on without closing rksCurrentHWID.
                    if ((rksClass.GetValue(KEY_CLASS)) == null)
                    {
                        //forece download
                        bForceDownload = true;
                        continue;
                    }

                    // A class type missing from slClassMapping can never match, so every device is
                    // skipped and the result is false.
                    if (!(this.slClassMapping.ContainsKey(sClassType.ToUpper(Common.stCultureInfo_enUS))))
                    {
                        continue;
                    }
                    else
                    {
                        szUIClass = this.slClassMapping[sClassType.ToUpper(Common.stCultureInfo_enUS)] as string;
                    }

                    if (rksClass.GetValue(KEY_CLASS).ToString().ToUpper(Common.stCultureInfo_enUS) != szUIClass)
                    {
                        continue;
                    }

                    if (rksClass.GetValue(KEY_DRIVER) == null)
                    {
                        rksCurrentHWID.Close();
                        continue;
                    }
                    string[] saDriverTmp = rksClass.GetValue(KEY_DRIVER).ToString().Split(new char[] { '\\' });
                    // Only a Driver value with exactly one backslash is followed. For
                    // "{guid}\0003", part 0 selects the class key and part 1 selects the driver
                    // subkey.
                    if (saDriverTmp.Length == 2)
                    {
                        //now check sub key which has DriverVersion & DriverDate    
                        RegistryKey rksDrvKey = Registry.LocalMachine.OpenSubKey(SYSTEM_CCS_CONTROL_CLS).OpenSubKey(saDriverTmp[0]);

                        sDrvVer = rksDrvKey.OpenSubKey(saDriverTmp[1]).GetValue("DriverVersion").ToString();
                        // now compare version string

                        sDrvVer = Common.FormatVersion(sDrvVer);
                        if (sDrvVer == sVersion)
                        {
                            rksDrvKey.Close();
                            return true;
                        }
                        else
                        {
                            rksDrvKey.Close();
                        }
                    }
                }

                rksCurrentHWID.Close();
            }
            return false;
        }

        /// will clear the ArrayLIst that cabins the HWID
        public void CleanHWID()
        {
            this.alLocalHWID.Clear();
        }

        /// <summary>
        /// Rebuilds alHidden from sHiddenFile. A missing file leaves the list empty. Every child of
        /// the root must carry Type, Version, Download and Size attributes, otherwise the attribute
        /// lookup throws to the caller. For Type="Driver" Version="1.0" Download="a.zip"
        /// Size="100", the item is "DRIVER|1.0|A.ZIP|100|".
        /// </summary>
        public void GetHidden_forChk()
        {//this function always read file
            this.alHidden = new ArrayList();

            if (!File.Exists(this.sHiddenFile))
                return;
            FileStream fsHiddenFile = new FileStream(this.sHiddenFile, FileMode.Open, FileAccess.Read);
            StreamReader srHiddenStream = new StreamReader(fsHiddenFile);
            string szText = srHiddenStream.ReadToEnd();
            srHiddenStream.Close();
            fsHiddenFile.Close();
            XmlDocument xdcHidden = new XmlDocument();
            xdcHidden.LoadXml(szText);
            XmlElement xmlRoot = xdcHidden.DocumentElement;

            StringBuilder szItem = new StringBuilder();
            for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
            {
                szItem = new StringBuilder();
                XmlNode xmlDownload = xmlRoot.ChildNodes[i];

                //mergen whole items seperated by "|"
                szItem.Append(xmlDownload.Attributes["Type"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Version"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Download"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Size"].Value + "|");

                if (!alHidden.Contains(szItem.ToString().ToUpper(Common.stCultureInfo_enUS)))
                    alHidden.Add(szItem.ToString().ToUpper(Common.stCultureInfo_enUS));
            }
        }

        public bool CheckHidden_forChk(string sCompareStr)
        {
            return false;
        }

        ///  will clear the ArrayLIst that cabins the Hidden
        public void CleanHidden_forChk()
        {
            alHidden.Clear();
        }

        /// <summary>
        /// Fills slUninstallGuid from both uninstall keys, reading the UNINSTALL key first, so its
        /// entry wins when the same subkey name appears in both. Subkeys without DisplayVersion, or
        /// whose formatted version is empty, are left out. Any exception ends the scan quietly with
        /// a partial list.
        /// </summary>
        void GetLocalUninstallGuid()
        {
            slUninstallGuid.Clear();
            RegistryKey[] rootKeys = new RegistryKey[2];
            //---------------------------------------------
            rootKeys[0] = Registry.LocalMachine.OpenSubKey(UNINSTALL);//(x86)
            rootKeys[1] = Registry.LocalMachine.OpenSubKey(UNINSTALL64);//(x64)
            //---------------------------------------------
            RegistryKey uninstallKey = null;//key
            try
            {
                for (int i = 0; i < 2; i++)
                { 
                    if ((rootKeys[i]) != null)
                    {
                        string strTmpVersion; //value
                        foreach (string skeyName in rootKeys[i].GetSubKeyNames())
                        {
                            uninstallKey = rootKeys[i].OpenSubKey(skeyName);
                            strTmpVersion = String.Empty;
                            if (uninstallKey.GetValue("DisplayVersion") != null)
                            {
                                strTmpVersion = uninstallKey.GetValue("DisplayVersion").ToString().Trim();
                                // A DisplayVersion containing "/" is skipped entirely rather than
                                // formatted.
                                if (strTmpVersion.Contains("/"))
                                {
                                    continue;
                                }
                                strTmpVersion = Common.FormatVersion(strTmpVersion);
                            }

                            if (strTmpVersion != String.Empty && !slUninstallGuid.ContainsKey(skeyName.ToUpper(Common.stCultureInfo_enUS)))
                            {
                                slUninstallGuid.Add(skeyName.ToUpper(Common.stCultureInfo_enUS), strTmpVersion);// _save the key & value(x86 & x64)
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
 
            }
        }

        // 32-bit program
        void GetLocalUninstall()
        {
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(UNINSTALL);
            RegistryKey uninstallKey = null;

            //decorate key,value
            string strTmpName = String.Empty;
            string strTmpVersion = String.Empty;
            string strTmpPublisher = String.Empty;
            ArrayList alUninstallVer = new ArrayList();
            //string value
            string strDecorate = String.Empty;
            this.slUninstall.Clear();

            foreach (string skeyName in rootKey.GetSubKeyNames())// -> Converts Subkeys to a string array
            {
                uninstallKey = rootKey.OpenSubKey(skeyName);

                if (uninstallKey.GetValue("DisplayName") != null)
                {
                    strTmpName = uninstallKey.GetValue("DisplayName").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                    
                    if (uninstallKey.GetValue("DisplayVersion") != null)
                    {
                        strDecorate = uninstallKey.GetValue("DisplayVersion").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);

                        if (strDecorate.Contains("/"))
                            continue;

                        strTmpVersion = Common.FormatVersion(strDecorate);

                        if (uninstallKey.GetValue("Publisher") != null)
                            strTmpPublisher = uninstallKey.GetValue("Publisher").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                        else
                        {
                            continue;
                        }

                        if (strTmpVersion != String.Empty)
                        {
                            // Name and publisher are trimmed and upper-cased, so " Foo " from
                            // "Bar" is stored as "FOO|BAR" under its formatted version.
                            strDecorate = strTmpName + "|" + strTmpPublisher;
                            if (!this.slUninstall.ContainsKey(strTmpVersion))
                            {
                                alUninstallVer = new ArrayList();
                                alUninstallVer.Add(strDecorate);
                                this.slUninstall.Add(strTmpVersion, alUninstallVer);
                            }
                            else
                            {
                                alUninstallVer = this.slUninstall[strTmpVersion] as ArrayList;
                                if (!alUninstallVer.Contains(strDecorate))
                                {
                                    alUninstallVer.Add(strDecorate);
                                    this.slUninstall[strTmpVersion] = alUninstallVer;
                                }
                            }
                            alUninstallVer = null;
                        }
                    }
                }
            }
        }

        // 64-bit program
        void GetLocalUninstall64()
        {
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(UNINSTALL64);

            if (rootKey == null)
                return;
            RegistryKey uninstallKey = null;

            string strTmpName = String.Empty;
            string strTmpVersion = String.Empty;
            string strTmpPublisher = String.Empty;
            ArrayList alUninstallVer = new ArrayList();

            string strDecorate = String.Empty;
            foreach (string skeyName in rootKey.GetSubKeyNames())
            {
                uninstallKey = rootKey.OpenSubKey(skeyName);

                if (uninstallKey.GetValue("DisplayName") != null)
                {
                    strTmpName = uninstallKey.GetValue("DisplayName").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);

                    if (uninstallKey.GetValue("DisplayVersion") != null)
                    {
                        // key = "DisplayName|Publisher"
                        strDecorate = uninstallKey.GetValue("DisplayVersion").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                        
                        if (strDecorate.Contains("/"))
                            continue;

                        strTmpVersion = Common.FormatVersion(strDecorate);

                        if (uninstallKey.GetValue("Publisher") != null)
                            strTmpPublisher = uninstallKey.GetValue("Publisher").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                        else
                        {
                            continue;
                        }


                        if (strTmpVersion != String.Empty)
                        {
                            strDecorate = strTmpName + "|" + strTmpPublisher;
                            if (!this.slUninstall.ContainsKey(strTmpVersion))
                            {
                                alUninstallVer = new ArrayList();
                                alUninstallVer.Add(strDecorate);
                                this.slUninstall.Add(strTmpVersion, alUninstallVer);
                            }
                            else
                            {
                                alUninstallVer = this.slUninstall[strTmpVersion] as ArrayList;
                                if (!alUninstallVer.Contains(strDecorate))
                                {
                                    alUninstallVer.Add(strDecorate);
                                    this.slUninstall[strTmpVersion] = alUninstallVer;
                                }
                            }
                            alUninstallVer = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// sDisplayVersion must match a stored key exactly, so it has to be in Common.FormatVersion
        /// form. Name and publisher are joined and upper-cased but not trimmed, so "Foo" and "Bar"
        /// look for "FOO|BAR".
        /// </summary>
        public bool CheckUninstallVer(string sDisplayVersion, string sDisplayName, string sPublisher)
        {
            if (this.slUninstall.ContainsKey(sDisplayVersion))
            {
                ArrayList aTmp = this.slUninstall[sDisplayVersion] as ArrayList;
                string szTmp = sDisplayName + "|" + sPublisher;    
                if (aTmp.Contains(szTmp.ToUpper(Common.stCultureInfo_enUS)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The key is trimmed but its case is not changed, while stored keys are upper-case, so
        /// callers pass the subkey name in upper case. _szVersion must equal the stored formatted
        /// version exactly.
        /// </summary>
        public bool CheckUninstallVerGuid(string _szGuid, string _szVersion)
        {
            _szGuid = _szGuid.Trim();
            if (this.slUninstallGuid.ContainsKey(_szGuid))
            {
                string szTmp = this.slUninstallGuid[_szGuid] as string;
                if (szTmp == _szVersion)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties slUninstall. CheckUninstallVer returns false for every input until LoadConfig
        /// fills the list again.
        /// </summary>
        public void CleanUninstallVer()
        {
            this.slUninstall.Clear();
        }

        /// <summary>
        /// Rebuilds alHistory from sHistoryFile, the same way GetHidden_forChk builds alHidden. A
        /// missing file leaves the list empty, and a child without one of the four attributes
        /// throws to the caller.
        /// </summary>
        public void GetHistory_forChk()
        {//this function always read file
            alHistory = new ArrayList();
            if (!File.Exists(this.sHistoryFile))
                return;
            FileStream fsHistoryFile = new FileStream(this.sHistoryFile, FileMode.Open, FileAccess.Read);
            StreamReader srHistoryStream = new StreamReader(fsHistoryFile);
            string szText = srHistoryStream.ReadToEnd();
            srHistoryStream.Close();
            fsHistoryFile.Close();
            XmlDocument xdcHistory = new XmlDocument();
            xdcHistory.LoadXml(szText);
            XmlElement xmlRoot = xdcHistory.DocumentElement;

            StringBuilder szItem = new StringBuilder();
            for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
            {
                szItem = new StringBuilder();
                XmlNode xmlDownload = xmlRoot.ChildNodes[i];

                //mergen whole items seperated by "|"
                szItem.Append(xmlDownload.Attributes["Type"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Version"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Download"].Value + "|");
                szItem.Append(xmlDownload.Attributes["Size"].Value + "|");

                if (!alHistory.Contains(szItem.ToString().ToUpper(Common.stCultureInfo_enUS)))
                    alHistory.Add(szItem.ToString().ToUpper(Common.stCultureInfo_enUS));
            }
        }
        /// <summary>
        /// base on history record, find the last record that matches the item.
        /// <para>If no record matches, an empty array is returned.</para>
        /// </summary>
        /// <param name="_saItemToFind"></param>
        /// <returns></returns>
        public string[] FindLastInHistory(ref string[] _saItemToFind)
        {
            // Returned unchanged when nothing matches, so the caller gets TotoalFileds null
            // entries rather than a zero-length array.
            string[] rtn = new string[Config.TotoalFileds];

            for (int i = 0; i < g_al_HistoryRecords.Count; i++)
            {
                string[] saRecord =
                    ((HistoryRec)g_al_HistoryRecords[i]).m_saNodeInfo;

                // A record matches on fields 0 and 2. The loop never breaks, so the last matching
                // record wins, and its own array is returned, not a copy. Both arrays need at
                // least three elements.
                if (_saItemToFind[0] == saRecord[0]
                    && _saItemToFind[2] == saRecord[2])
                {
                    rtn = saRecord;
                }
            }

            return rtn;
        }

        public bool CheckHistory_forChk(string sCompareStr)
        {
            return false;
        }
        /// <summary>
        /// Empties alHistory in place.
        /// </summary>
        public void CleanHistory_forChk()
        {
            this.alHistory.Clear();
        }

        /// <summary>
        /// On Vista or later, first grants FullControl to every identity already in the INI file's
        /// rules. Then, only if sAutoUpdate differs from the value read at load, it writes the new
        /// period and a next launch time of UTC now plus that period. sOriAutoUpdate is not
        /// updated, so later calls write again. Errors are swallowed.
        /// </summary>
        public void SetAutoUpdate()
        {

            try
            {
                //fetch access security
                System.Security.AccessControl.FileSecurity fileSecurity = File.GetAccessControl(this.sINIPath);

                //check for the sake of Vista or higher than Vista only
                if (VistaSecurity.IsVistaOrHigher())
                {
                    // get a collection of file system access rule
                    AuthorizationRuleCollection authorizationRuleCl =
                    fileSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));

                    //add access rule
                    foreach (FileSystemAccessRule fileSystemAccessRule in authorizationRuleCl)
                    {
                        fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                            fileSystemAccessRule.IdentityReference.Value,
                            FileSystemRights.FullControl,
                            AccessControlType.Allow));
                    }

                    //update file security
                    File.SetAccessControl(this.sINIPath, fileSecurity);
                }

                if (this.sOriAutoUpdate != this.sAutoUpdate)
                {
                    //write value
                    WritePrivateProfileString("TIMER", "CheckPeriodInDays", this.sAutoUpdate, this.sINIPath);
                    // Only "1", "7" and "30" add days. Any other period leaves the next launch
                    // time at the current UTC time.
                    DateTime dt1 = DateTime.UtcNow;
                if (this.sAutoUpdate == "1")
                {
                    dt1= dt1.AddDays(1);
                }
                else if (this.sAutoUpdate == "7")
                {
                    dt1 = dt1.AddDays(7);
                }
                else if (this.sAutoUpdate == "30")
                {
                    dt1 = dt1.AddDays(30);
                }


                // Twelve digits: a four-digit year, then two digits each for month, day, hour and
                // minute, all in UTC.
                string time = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}", dt1.Year, dt1.Month, dt1.Day, dt1.Hour, dt1.Minute);
                WritePrivateProfileString("TIMER", "NextTimeToLaunch", time, this.sINIPath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        //only check can download or not
        //true: can not download
        //false: can download
        bool CheckNextTimeToLaunch()
        {

            try
            {
                System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
                GetPrivateProfileString("TIMER", "NextTimeToLaunch", "Error", temp, 255, this.sINIPath);
                if (temp.ToString().ToUpper(Common.stCultureInfo_enUS) == "ERROR")
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the four editions in a fixed order and returns the first one IsOS reports. The
        /// result is empty when none match, which GetOSCode then compares against the OS
        /// attributes.
        /// </summary>
        public string BuildXpOSStr()
        {
            if(IsOS(19))//xp home and xp home N
            {
                return ("Microsoft Windows XP Home Edition");
            } 
            else if(IsOS(20))//xp pro and xp pro N
            {
                return ("Microsoft Windows XP Professional");
                
            }
            else if(IsOS(35))//xp mce
            {
                return ("Microsoft Windows XP MCE");
                
            }
            else if(IsOS(33))//Tablet PC Edition
            {
                return ("Microsoft Windows XP Tablet PC Edition");
                
            }
            else
            {
               return String.Empty;
                
            }
        
        }

        /// <summary>
        /// Reads the OS mapping from sDataFile and returns the inner text of the first child whose
        /// attributes all match. An attribute that is absent matches anything. Any failure, or no
        /// match, returns "XXX". As a side effect, sOS is replaced by the string being matched.
        /// </summary>
        public string GetOSCode()
        {
            string rtn = "XXX";
            try
            {
                FileStream fsRead = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader srDeserial = new StreamReader(fsRead);
                string szXmlContent = srDeserial.ReadToEnd();
                srDeserial.Close();
                fsRead.Close();

                string strType = String.Empty;
             
                // IntPtr.Size reflects the running process, so a 32-bit process on a 64-bit system
                // selects "32".
                if(IntPtr.Size ==8)
                    strType = "64";
                else
                    strType = "32";
                
                XmlDocument xmlMapping = new XmlDocument();
                xmlMapping.LoadXml(szXmlContent);

                if(VistaSecurity.IsVistaOrHigher())
                {
                    XmlElement rootMapping = xmlMapping.DocumentElement;
                    XmlNode node = rootMapping.SelectSingleNode("OSMapping_VistaHigher");
                    // Vista and later are matched by version, for example "6.1", rather than by
                    // the WMI caption.
                    this.sOS = Environment.OSVersion.Version.Major.ToString()+ "."+Environment.OSVersion.Version.Minor.ToString();
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Because && binds tighter than ||, each attribute is tested as a pair:
                        // present and different means skip. A child with MajorMinor="6.1" and
                        // Type="64" and no SKU matches a 64-bit process on 6.1, whatever the SKU.
                        if ( child.Attributes["MajorMinor"]!= null && child.Attributes["MajorMinor"].Value != sOS 
                            || child.Attributes["Type"] != null && child.Attributes["Type"].Value != strType
                            || child.Attributes["SKU"] != null && child.Attributes["SKU"].Value != this .sOSSku)
                            continue;
                        rtn = child.InnerText;

                        return rtn;
                    }
                }
                else
                {
                    XmlElement rootMapping = xmlMapping.DocumentElement;
                    XmlNode node = rootMapping.SelectSingleNode("OSMapping");
                    this.sOS = BuildXpOSStr();
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Attributes["Type"] != null && child.Attributes["Type"].Value != strType
                            ||child.Attributes["OS"] != null && child.Attributes["OS"].Value != sOS)
                            continue;
                        rtn = child.InnerText;

                        return rtn;
                    }

                }
            }
            catch (Exception ex)
            {
             
            }
            return rtn;
        }

        /// <summary>
        /// Clears and refills alExClasses with the trimmed, upper-cased Type of each ExcludeClass
        /// child. A child without a Type attribute throws, which ends the fill quietly with a
        /// partial list. This method also resets slClassMapping, which is why LoadConfig calls
        /// GetClassMapping after it.
        /// </summary>
        void GetExcludeClass()
        {
            this.alExClasses.Clear();

            try
            {
                FileStream fsRead = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader srDeserial = new StreamReader(fsRead);
                string szXmlContent = srDeserial.ReadToEnd();
                srDeserial.Close();
                fsRead.Close();

                this.slClassMapping = new SortedList();

                XmlDocument xmlMapping = new XmlDocument();
                xmlMapping.LoadXml(szXmlContent);

                XmlElement rootMapping = xmlMapping.DocumentElement;
                XmlNode nodeClassMapping = rootMapping.SelectSingleNode("ExcludeClass");

                string szUITagName = string.Empty;
                foreach (XmlNode nodeMap in nodeClassMapping.ChildNodes)
                {
                    szUITagName = string.Empty;
                    if (nodeMap.Attributes["Type"].Value != null)
                    {
                        szUITagName = nodeMap.Attributes["Type"].Value.Trim().ToUpper(Common.stCultureInfo_enUS);

                        this.alExClasses.Add(szUITagName);
                    }


                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds slClassMapping from the ClassMapping node, upper-casing both Name and inner text.
        /// Children with blank text are skipped, and the first entry wins when a name repeats. If
        /// the file cannot be read, the exception comes before the reset, so the earlier mapping
        /// stays.
        /// </summary>
        void GetClassMapping()
        {
            try
            {
                FileStream fsRead = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                
                StreamReader srDeserial = new StreamReader(fsRead);

                string szXmlContent = srDeserial.ReadToEnd();

                srDeserial.Close();
                fsRead.Close();

                this.slClassMapping = new SortedList();

                XmlDocument xmlMapping = new XmlDocument();
                xmlMapping.LoadXml(szXmlContent);

                XmlElement rootMapping = xmlMapping.DocumentElement;
                XmlNode nodeClassMapping = rootMapping.SelectSingleNode("ClassMapping");

                string sName = string.Empty;
                foreach (XmlNode nodeMap in nodeClassMapping.ChildNodes)
                {
                    sName = string.Empty;
                    if (nodeMap.Attributes["Name"].Value != null)
                    {
                        sName = nodeMap.Attributes["Name"].Value.Trim().ToUpper(Common.stCultureInfo_enUS);
                        
                        //avoid blank content
                        if (nodeMap.InnerText.Trim() == String.Empty)
                            continue;

                        if (!this.slClassMapping.ContainsKey(sName))
                            this.slClassMapping.Add(sName, nodeMap.InnerText.Trim().ToUpper(Common.stCultureInfo_enUS));
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the default host table and sets the ServerInfo, ping and download addresses from
        /// keys "0" and "99". These addresses are set only when those keys are first added, so a
        /// second call changes nothing. The UAT value, when present, replaces the host of every
        /// entry before anything is added.
        /// </summary>
        void GetALUServers()
        {
            ///
            /// Default ALU servers
            /// BE CAREFUL: DO NOT put unknown server informations here
            try
            {
                string[] saRE = new string[]{"0", "re.updateservers.example"};
                string[] saTW = new string[]{"1", "tw.updateservers.example"};
                string[] saEMEA = new string[]{"2", "emea.updateservers.example"};
                string[] saPA = new string[]{"3", "pa.updateservers.example"};
                string[] saCN = new string[]{"4", "cn.updateservers.example"};
                string[] saDL = new string[]{"99", "download.updateservers.example"};//download only

                // GetValue returns null when the UAT value is absent, so the hosts listed above
                // stay in effect.
                if (AHKey != null && AHKey.GetValue(UAT_VALUE) != null)
                {
                    saRE.SetValue("203.0.113.72", 1);
                    saTW.SetValue("203.0.113.73", 1);
                    saEMEA.SetValue("203.0.113.73", 1);
                    saPA.SetValue("203.0.113.73", 1);
                    saCN.SetValue("203.0.113.73", 1);
                    saDL.SetValue("203.0.113.74", 1);
                }

                if (!this.slALUServers.ContainsKey(saRE[0]))
                {
                    this.slALUServers.Add(saRE[0], saRE[1]); 
                    this.sAlririoHttpServer = "http://" + saRE[1].Trim().ToLower(Common.stCultureInfo_enUS) + "/ServerInfo";
                    this.sAlririoHttpServer_ping = saRE[1].Trim().ToLower(Common.stCultureInfo_enUS);
                    
                }

                if (!this.slALUServers.ContainsKey(saTW[0]))
                    this.slALUServers.Add(saTW[0], saTW[1]);

                if (!this.slALUServers.ContainsKey(saEMEA[0]))
                    this.slALUServers.Add(saEMEA[0], saEMEA[1]);

                if (!this.slALUServers.ContainsKey(saPA[0]))
                    this.slALUServers.Add(saPA[0], saPA[1]);

                if (!this.slALUServers.ContainsKey(saCN[0]))
                    this.slALUServers.Add(saCN[0], saCN[1]);

                if (!this.slALUServers.ContainsKey(saDL[0]))
                {
                    this.slALUServers.Add(saDL[0], saDL[1]);
                    this.sAlririoDownloadServer = "http://" + saDL[1].ToLower(Common.stCultureInfo_enUS) + "/GDFiles";
                }
            }
            catch (Exception ex)
            {
            }
        }
        void GetServerMapping()
        {
            try
            {
                FileStream fsRead = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader srDeserial = new StreamReader(fsRead);

                string szXmlContent = srDeserial.ReadToEnd();

                srDeserial.Close();
                fsRead.Close();

                this.slClassMapping = new SortedList();

                XmlDocument xmlMapping = new XmlDocument();
                xmlMapping.LoadXml(szXmlContent);

                XmlElement rootMapping = xmlMapping.DocumentElement;
                XmlNode nodeClassMapping = rootMapping.SelectSingleNode("Servers");

                string sName = string.Empty;
                foreach (XmlNode nodeMap in nodeClassMapping.ChildNodes)
                {
                    sName = string.Empty;
                    if (nodeMap.Attributes["Xml"].Value != null)
                    {
                        this.sAlririoHttpServer = nodeMap.Attributes["Xml"].Value.Trim();
                    }

                    if (nodeMap.Attributes["Download"].Value != null)
                    {
                        this.sAlririoDownloadServer = nodeMap.Attributes["Download"].Value.Trim();
                    }

                    if (nodeMap.Attributes["Ping"].Value != null)
                    {
                        this.sAlririoHttpServer_ping = nodeMap.Attributes["Ping"].Value.Trim();
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads both status values from HKCU. When the key is missing, the fields keep their
        /// current values. When CurrentStatus is missing, only PreStatus "0" is written back and
        /// both fields become "0". A stored "1" or "4" is then reset to "0".
        /// </summary>
        void GetCurrentStatus()
        {
            RegistryKey rksALURoot = Registry.CurrentUser.OpenSubKey(REG_ALU);
            if (rksALURoot != null)
            {

                if ((rksALURoot.GetValue(KEY_CURRENTSTATUS))!=null)
                {

                    this._CurrentStatus = (rksALURoot.GetValue(KEY_CURRENTSTATUS)).ToString();
                    if ((rksALURoot.GetValue(KEY_PRESTATUS)) != null)
                    {
                        this._PreStatus=  (rksALURoot.GetValue(KEY_PRESTATUS)).ToString();
                    }
                    else
                    {
                        this._PreStatus = "0";
                    }
                }
                else//refresh the two key
                {
                    // CreateSubKey opens the existing key with write access. CurrentStatus itself
                    // is not written here.
                    RegistryKey rksALU = Registry.CurrentUser.CreateSubKey(this.REG_ALU);
                    rksALU.SetValue(KEY_PRESTATUS, "0");
                    rksALU.Close();
                    this._CurrentStatus = "0";
                    this._PreStatus = "0";
                }
                rksALURoot.Close();
            }


            if (this._CurrentStatus == "4" || this._CurrentStatus == "1")//suspended or downloading
            {//reset current status it was stick in downloading or suspended
          
                // SetStatus records the stuck value as previous. A stored "1" ends as PreStatus
                // "1" and CurrentStatus "0" in both the registry and the fields.
                this.SetStatus("0");
                this._CurrentStatus = "0";
            }
        }

        /// <summary>
        /// Uses the in-memory current status as the previous one. With _CurrentStatus "2",
        /// SetStatus("3") stores PreStatus "2" and CurrentStatus "3".
        /// </summary>
        public void SetStatus(string sStatus)
        {
            this.SetStatus(sStatus, this._CurrentStatus);
        }

        /// <summary>
        /// Writes both values under HKCU, creating the key if needed, and updates the fields only
        /// after both writes succeed. Registry errors propagate to the caller.
        /// </summary>
        public void SetStatus(string sStatus, string sPreStatus)
        {
            RegistryKey rksALU = Registry.CurrentUser.CreateSubKey(this.REG_ALU);
            rksALU.SetValue(KEY_PRESTATUS, sPreStatus);
            rksALU.SetValue(KEY_CURRENTSTATUS, sStatus);
            rksALU.Close();
            this._PreStatus = sPreStatus;
            this._CurrentStatus = sStatus;
        }

        //add ALU.exe in run
        public void AddALUinRun()
        {
            try
            {
                Registry.LocalMachine.CreateSubKey(REBOOTRUN).SetValue("ALU", Path.Combine(this.sInstalledDir, "ALU.exe") + " -r");
            }
            catch (Exception ex)
            {
            }
        }

        //delete ALU.exe in run
        public void DeleteALUinRun()
        {
            try
            {
                if (Registry.LocalMachine.CreateSubKey(REBOOTRUN).GetValue("ALU") != null)
                {
                    Registry.LocalMachine.CreateSubKey(REBOOTRUN).DeleteValue("ALU");
                }
            }
            catch (Exception ex)
            {
            }
        }

        //if file exists, return path
        //otherwise, return ""
        public string CheckFileExist(string sFile, string sSize)
        {
            try
            {
                string szPath = Path.Combine(this.sDownloadTmpPath, sFile);

                if (File.Exists(szPath))
                {
                    FileInfo fiDst = new FileInfo(szPath);

                    // size is the same
                    if (fiDst.Length == Convert.ToInt64(sSize.Replace(",", String.Empty)))
                    {
                        return szPath;
                    }
                }
            }
            catch (Exception ex)
            {
                return String.Empty;
            }

            return String.Empty;
        }
    }
}
