/*
 * Main reads its arguments, asks LiveUpdate for the fixpack's URL, records the fixpack folder in
 * SilentUpdate.ini, then has MainWindow download it and turns the result into the process exit
 * code. A failed URL lookup ends the process with NO_Network, and an empty fixpack URL ends it
 * with NO_newVersion. In a user download, the WPF window runs until it is closed, and the process
 * then always exits with Finish. ReadXml is a separate helper that rewrites the fixpack's info XML
 * as the upgrade XML and can log that step.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace QAUpdateEx
{
    /// <summary>
    /// The start: UpgradeTool.exe (SilentUpdateType) (model) (os-sku) (lang) (product guid)
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Win32 call that writes key=val into [section] of an INI file and creates the file if it
        /// does not exist; every caller here ignores the result.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int64 WritePrivateProfileString(string section,
                                                              string key,
                                                              string val,
                                                              string filePath);

        // the tool's folder, relative to CommonApplicationData
        private static readonly string g_szWorkingFolderName = Path.Combine("Alririo", "UpgradeTool");

        public const string UpgradeXMLname = "Upgrade.xml";
        public const string FixPackInfoXMLname = "FixPackInfo.xml";
        public const string InstallerName = "Setup.exe";

        // the product as the ServerInfo server names it
        public static string AppName = string.Empty;
        public static string ServerModel = string.Empty;
        public static string str_UILanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        public static bool Checklog = true;

        /// <summary>
        /// A machine-wide folder under CommonApplicationData; the three INI paths below are fixed
        /// from it once, when the class is initialized.
        /// </summary>
        public static string WorkingFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), g_szWorkingFolderName);
        public static string ToDoListFullPath = Path.Combine(WorkingFolder, "ToDoList.ini");
        public static string UpgradeLogFullPath = Path.Combine(WorkingFolder, "UpgradeLog.ini");
        public static string SilentUpdateINIFullPath = Path.Combine(WorkingFolder, "SilentUpdate.ini");

        [STAThread]
        public static void Main(string[] args)
        {
            // A non-numeric first argument throws here, outside the try. Missing arguments two to
            // five throw inside the try below and are reported as NO_Network.
            int iSilentType = Convert.ToInt32(args[0]);
            AppName = args[1];
            ServerModel = args[1];
            // Must exist before any of the INI files are written; this does nothing if the folder
            // is already there.
            Directory.CreateDirectory(WorkingFolder);

            FixPackPath oFixPackPath;
            try
            {
                oFixPackPath = LiveUpdate.GetLiveUpdateURL(args[1], args[2], args[3], args[4]);
            }
            catch
            {
                // The return is never reached, but the compiler needs it to treat oFixPackPath as
                // assigned after the catch.
                Environment.Exit((int)Environment_Exit_value.NO_Network);
                return;
            }
            if (string.IsNullOrEmpty(oFixPackPath.szFixpackB))
            {
                Environment.Exit((int)Environment_Exit_value.NO_newVersion);
            }

            // the fixpack folder: MainWindow deletes it, and clears its key, on failure
            string szFixBpath = Path.Combine(g_szWorkingFolderName, ServerModel);
            string szZipDstB = Path.Combine(WorkingFolder, ServerModel);
            // Only SilentUpdateType.UserDownload writes the "UserDownloadFixB" key; every other
            // type writes "SilentDownloadFixB".
            WritePrivateProfileString(ServerModel,
                                      iSilentType == (int)SilentUpdateType.UserDownload ? "UserDownloadFixB" : "SilentDownloadFixB",
                                      szZipDstB,
                                      SilentUpdateINIFullPath);

            // Created before MainWindow so that Application.Current exists; the cancel and fail
            // windows take their owner and resources from Application.Current.MainWindow.
            App oApp = new App();
            MainWindow oMainWindow = new MainWindow(oFixPackPath.szFixpackB, szZipDstB, szFixBpath, iSilentType);
            // In a user download, iRet is not read: the exit code is Finish however the download
            // ended.
            int iRet = oMainWindow.Download();
            if (iSilentType == (int)SilentUpdateType.UserDownload)
            {
                oApp.Run(oMainWindow);
                Environment.Exit((int)Environment_Exit_value.Finish);
            }
            else if (iRet == (int)DownloadResult.Finish)
            {
                Environment.Exit((int)Environment_Exit_value.Finish);
            }
            else if (iRet == (int)DownloadResult.User_Cancel)
            {
                Environment.Exit((int)Environment_Exit_value.User_Cancel);
            }
            else
            {
                // Every result other than Finish and User_Cancel ends up here.
                Environment.Exit((int)Environment_Exit_value.Accidentally_Disconnect);
            }
        }

        /******************************************************************************
        Function Name:

            ReadXml

        Description:

            Keep the fixpack's info XML as the upgrade XML
            (a missing or malformed file throws)

        Parameters:

            _szFixPackInfoXml : info XML of the unzipped fixpack
            _szUpgradeXml     : upgrade XML in the working folder
            _bChecklog        : write a line to the upgrade log

        ******************************************************************************/
        public static void ReadXml(string _szFixPackInfoXml, string _szUpgradeXml, bool _bChecklog)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Loading before saving means the upgrade XML is written only if the info file parses;
            // Save overwrites an existing upgrade XML.
            xmlDoc.Load(_szFixPackInfoXml);
            xmlDoc.Save(_szUpgradeXml);
            if (_bChecklog)
            {
                // Each call overwrites the same key in the model's section, so the log keeps only
                // the latest path.
                WritePrivateProfileString(ServerModel, "Read FixpackInfo", _szUpgradeXml, UpgradeLogFullPath);
            }
        }
    }
}
