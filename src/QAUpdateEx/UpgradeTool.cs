using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Xml;
using Library;
using Microsoft.Win32;
using SharpBits.Base;
using SolneRen;

namespace QAUpdateEx
{
    public partial class App : Application
    {
    }

    public partial class MainWindow : Window
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int64 WritePrivateProfileString(string section,
                                                              string key,
                                                              string val,
                                                              string filePath);

        [DllImport("User32", SetLastError = true)]
        private static extern Int32 PostMessage(IntPtr hWnd, Int32 msg, Int32 wParam, IntPtr lParam);

        private string g_SzFixpackB = string.Empty;
        private string g_SzZipDstB = string.Empty;
        private string g_RemovePath = string.Empty;

        private int g_SilentUpdateType;
        private string g_BrandName = string.Empty;

        private delegate void UpdatePrograssBarDelegate(DownloadInfoEventArgs e);
        private UpdatePrograssBarDelegate g_UpdatePrograssBarHandler;
        private System.Windows.Forms.Timer g_PrograssTimer;
        private Thread g_Thrd;

        private const Int32 MSG_TRANS_END = 0x00007E9;
        private const Int32 MSG_TRANS_ERROR = 0x00007EA;

        public MainWindow(string _FixpackB, string _ZipDstB, string FixBpath, int SilentType)
        {
            InitializeComponent();
            this.SourceInitialized += new EventHandler(this.OnMainWindowSourceInitialized);
            this.g_BrandName = GetBrandName();
            this.QAMainWindow.Title = Program.AppName;
            this.mainTitleTextBlock.Text = Program.AppName;

            this.g_SzFixpackB = _FixpackB;
            this.g_SzZipDstB = _ZipDstB;
            this.g_SilentUpdateType = SilentType;
            this.g_RemovePath = FixBpath;

            this.g_UpdatePrograssBarHandler = new UpdatePrograssBarDelegate(UpdatePrograssBar);
            this.g_PrograssTimer = new System.Windows.Forms.Timer();
            this.g_PrograssTimer.Interval = 500;
            this.g_PrograssTimer.Tick += new EventHandler(this.OnPrograssTimerTicked);

            try
            {
                string szCurCulture = Program.str_UILanguage;
                if (szCurCulture.Equals("ar", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.FlowDirection = FlowDirection.RightToLeft;
                }
                this.Resources.Source = new Uri(
                    "pack://application:,,,/UpgradeTool;component/MUI/" + szCurCulture + ".xaml");
            }
            catch
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                this.Resources.Source = new Uri(
                    "pack://application:,,,/UpgradeTool;component/MUI/en.xaml");
            }

            this.contentTextBlock.Text = (this.Resources["MUI_Download_AND_Update"] as string).Replace("%ProductName%", Program.AppName);
        }

        private string GetBrandName()
        {
            string szBrandName = string.Empty;
            RegistryKey oKey = null;
            //From x64 OEM information
            try
            {
                oKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                object brand = oKey.GetValue("Brand");
                if ((brand != null) && (brand is string))
                {
                    oKey.Close();
                    szBrandName = (string)brand;
                }
                else
                {
                    oKey.Close();
                    // From OEM information
                    oKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                    brand = oKey.GetValue("Brand");
                    oKey.Close();
                    if ((brand != null) && (brand is string))
                    {
                        szBrandName = (string)brand;
                    }
                }

            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(szBrandName))
            {
                //From WMI Information
                try
                {
                    using (ManagementObjectSearcher myCompSearcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                    using (ManagementObjectCollection myCompObjects = myCompSearcher.Get())
                    foreach (ManagementObject myUserObject in myCompObjects)
                    {
                        try
                        {
                            if ((myUserObject.GetPropertyValue("Manufacturer") != null))
                            {
                                szBrandName = myUserObject["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception)
                        {
                            szBrandName = "Alririo";
                        }
                    }
                }
                catch (Exception)
                {
                    szBrandName = "Alririo";
                }
            }


            //Default
            if (string.IsNullOrEmpty(szBrandName))
            {
                szBrandName = "Alririo";
            }

            //Regularize
            if (szBrandName.ToLowerInvariant().IndexOf("alririo") != -1)
            {
                return "Alririo";
            }
            else if (szBrandName.ToLowerInvariant().IndexOf("gateway") != -1)
            {
                return "Gateway";
            }
            else if (szBrandName.ToLowerInvariant().IndexOf("calmelix") != -1)
            {
                return "Calmelix Bell";
            }
            else if (szBrandName.ToLowerInvariant().IndexOf("founder") != -1)
            {
                return "Founder";
            }
            else
            {
                return "Alririo";
            }
        }

        private void OnMainWindowSourceInitialized(object sender, EventArgs e)
        {
            this.g_Hwnd = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(this.g_Hwnd);
            source.AddHook(new HwndSourceHook(this.MessageProc));
        }

        public int Download()
        {
            LiveUpdate.prograssInfoEvent += new DownloadInfoEventHandler(OnPrograssInfoEventRaised);
            int downloadstate = -1;

            if (this.g_SilentUpdateType == (int)SilentUpdateType.UserDownload)
            {
                this.g_Thrd = new Thread(new ParameterizedThreadStart(BeginDownloadProcess));
                this.g_Thrd.Start();
                this.g_PrograssTimer.Start();
            }
            else if (this.g_SilentUpdateType == (int)SilentUpdateType.SilentDownload
                     || this.g_SilentUpdateType == (int)SilentUpdateType.SilentDownloadWithUpdate)
            {
                downloadstate = this.BeginSilentDownload();
            }
            return downloadstate;
        }

        public int BeginSilentDownload()
        {
            int iRet = LiveUpdate.DownloadLiveUpdate(this.g_SzFixpackB, this.g_SzZipDstB);
            string strFolder = LiveUpdate.CurrentFixpackPath;
            if (iRet == (int)DownloadResult.Finish)
            {
                if (strFolder != string.Empty)
                {
                    try
                    {
                        string destinationFolder = this.g_SzZipDstB + @"\BUnzip\";
                        string updateFile = Program.WorkingFolder + "\\" + Program.UpgradeXMLname;
                        Program.ReadXml(destinationFolder + Program.FixPackInfoXMLname, updateFile, Program.Checklog);
                        strFolder += "\\" + Program.InstallerName;
                        WritePrivateProfileString(Program.ServerModel, "InstallPath", strFolder, Program.ToDoListFullPath);
                        if (Program.Checklog)
                        {
                            DateTime dt = DateTime.Now;
                            WritePrivateProfileString(Program.ServerModel, "Start Download FixpackB",
                            dt.Minute.ToString() + "M" + dt.Second.ToString() + "S" + dt.Millisecond.ToString() + "ms",
                            Program.UpgradeLogFullPath);
                        }
                    }
                    catch
                    {
                        if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                        {
                            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);

                            WritePrivateProfileString(Program.ServerModel, "SilentDownloadFixB", null, Program.SilentUpdateINIFullPath);
                        }
                        return -1;
                    }
                }
                else
                {
                    if (Program.Checklog)
                    {
                        WritePrivateProfileString(Program.ServerModel, "Download FixpackB", "Empty Setup Path", Program.UpgradeLogFullPath);
                    }
                }
            }
            else if (iRet == (int)DownloadResult.User_Cancel)
            {
                if (Program.Checklog)

                    WritePrivateProfileString(Program.ServerModel, "Download FixpackB", "Canceled", Program.UpgradeLogFullPath);
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                    {
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                        WritePrivateProfileString(Program.ServerModel, "SilentDownloadFixB", null, Program.SilentUpdateINIFullPath);
                    }
                }
                catch
                {
                    return iRet;
                }
            }
            else
            {
                if (Program.Checklog)
                {
                    WritePrivateProfileString(Program.ServerModel, "Download FixpackB", "No Network", Program.UpgradeLogFullPath);
                }
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                    {
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                        WritePrivateProfileString(Program.ServerModel, "SilentDownloadFixB", null, Program.SilentUpdateINIFullPath);
                    }
                }
                catch
                {
                    return iRet;
                }
            }
            return iRet;
        }

        public void BeginDownloadProcess(object o)
        {            
            int iRet = LiveUpdate.DownloadLiveUpdate(this.g_SzFixpackB, this.g_SzZipDstB);
            string folder = LiveUpdate.CurrentFixpackPath;

            folder += "\\" + Program.InstallerName;
            if (iRet == (int)DownloadResult.Finish)
            {
                if (folder != string.Empty)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(folder)
                        {
                            WindowStyle = ProcessWindowStyle.Hidden,
                            WorkingDirectory = Path.GetDirectoryName(folder),
                            Arguments = "-ns"
                        });
                    }
                    catch
                    {
                        if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                        {
                            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                            WritePrivateProfileString(Program.ServerModel, "UserDownloadFixB", null, Program.SilentUpdateINIFullPath);
                        }
                    }
                }

                if (this.g_SilentUpdateType == (int)SilentUpdateType.UserDownload)
                {
                    MainWindow.PostMessage(this.g_Hwnd, MSG_TRANS_END, 0, IntPtr.Zero);
                }
            }
            else if (iRet == (int)DownloadResult.User_Cancel)
            {
                MainWindow.PostMessage(this.g_Hwnd, MSG_TRANS_END, 0, IntPtr.Zero);
                if (Program.Checklog)
                    WritePrivateProfileString(Program.ServerModel, "Download FixpackB", "Canceled", Program.UpgradeLogFullPath);
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                    {
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                        WritePrivateProfileString(Program.ServerModel, "UserDownloadFixB", null, Program.SilentUpdateINIFullPath);
                    }
                }
                catch
                {
                }
            }
            else
            {
                MainWindow.PostMessage(this.g_Hwnd, MSG_TRANS_ERROR, 0, IntPtr.Zero);
                if (Program.Checklog)
                    WritePrivateProfileString(Program.ServerModel, "Download FixpackB", "No Network", Program.UpgradeLogFullPath);
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                    {
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                        WritePrivateProfileString(Program.ServerModel, "UserDownloadFixB", null, Program.SilentUpdateINIFullPath);
                    }
                }
                catch
                {
                }
            }
        }

        private void OnPrograssInfoEventRaised(object sender, DownloadInfoEventArgs e)
        {
            this.Dispatcher.Invoke(g_UpdatePrograssBarHandler, e);
        }

        private void UpdatePrograssBar(DownloadInfoEventArgs e)
        {
            DoubleAnimation a = new DoubleAnimation(e.TransferredSize * 100 / e.TotalSize, this.g_Duration);
            this.progressBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, a);
            this.sizeTextBlock.Text =
                string.Format("({0}K / {1}K)", (e.TransferredSize / 1024).ToString(), (e.TotalSize / 1024).ToString());
        }

        private void Complete()
        {
            LiveUpdate.prograssInfoEvent -= new DownloadInfoEventHandler(OnPrograssInfoEventRaised);
            if (this.g_Thrd != null)
            {
                this.g_Thrd.Abort();
            }
            if (this.g_PrograssTimer != null)
            {
                this.g_PrograssTimer.Stop();
            }
            this.Close();
        }

        private TimeSpan g_Duration = TimeSpan.FromMilliseconds(80);

        private void OnDragSectionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            LiveUpdate.ToDo(BitsAction.Suspend);
            UserDownloadCancelWindow oCancelWindow = new UserDownloadCancelWindow();
            if (oCancelWindow.ShowDialog() == true)
            {
                LiveUpdate.ToDo(BitsAction.Cancel);
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath)))
                    {
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.g_RemovePath), true);
                    }
                }
                catch
                {
                }
            }
            else
            {
                LiveUpdate.ToDo(BitsAction.Resume);
            }
        }

        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        private void OnPrograssTimerTicked(object sender, EventArgs e)
        {
            if (this.waitTextBlock.Text.Length < 3)
            {
                this.waitTextBlock.Text += ".";
            }
            else
            {
                this.waitTextBlock.Text = ".";
            }
        }

        private IntPtr g_Hwnd = IntPtr.Zero;
        private IntPtr MessageProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case MSG_TRANS_END:
                    this.Complete();
                    break;
                case MSG_TRANS_ERROR:
                    UserDownloadFailWindow oUserDownloadFailWindow = new UserDownloadFailWindow();
                    oUserDownloadFailWindow.ShowDialog();
                    this.Complete();
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
    }

    internal delegate void DownloadInfoEventHandler(object sender, DownloadInfoEventArgs e);

    public class DownloadInfoEventArgs : EventArgs
    {
        private UInt64 _totalSize;
        private UInt64 _transferredSize;

        public UInt64 TotalSize { get { return this._totalSize; } }
        public UInt64 TransferredSize { get { return this._transferredSize; } }

        public DownloadInfoEventArgs(UInt64 total, UInt64 transferred)
        {
            _totalSize = total;
            _transferredSize = transferred;
        }
    }

    internal class LiveUpdate
    {
        private static string Gdurl = string.Empty;

        public static event DownloadInfoEventHandler prograssInfoEvent;
        public static FixPackPath GetLiveUpdateURL(string productName, string osSKU, string langName, string GUID)
        {
            Version installedVer = null;
            object val = null;
            //check UpgraderTool version by registry key string "DisplayVersion"
            String szKeyPath = @"HKEY_LOCAL_MACHINE";

            string sPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + GUID;
            val = Registry.GetValue(szKeyPath + @"\" + sPath, "DisplayVersion", null);
            if (val != null)
            {
                installedVer = new Version(Convert.ToString(val));
            }

            if (val == null)
            {
                sPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + GUID;
                val = Registry.GetValue(szKeyPath + @"\" + sPath, "DisplayVersion", null);
                if (val != null)
                {
                    installedVer = new Version(Convert.ToString(val));
                }
            }

            FixPackPath oSetFixPath = new FixPackPath();

            Gdurl = AlririoHTTP.GetGDUrl();

            string strKeyPath = string.Empty;
            string szErrorMsg = string.Empty;
            string szServerInfoXml = AlririoHTTP.GetXmlDataByModelSkuLang(productName, osSKU, langName, out szErrorMsg);
            if (szErrorMsg.Equals(""))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(szServerInfoXml);
                foreach (XmlNode oNode in xmlDoc.DocumentElement.ChildNodes)
                {
                    if (oNode.Name.Equals("Application", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (XmlNode oN in oNode.ChildNodes)
                        {
                            if (oN.Name.Equals("Node", StringComparison.OrdinalIgnoreCase)
                                && oN.Attributes["Name"].Value.Equals(productName, StringComparison.OrdinalIgnoreCase)
                                && new Version(oN.Attributes["Version"].Value).CompareTo(installedVer) > 0)
                            {
                                string szFixpackB = "Fixpack-B.zip";
                                string szFixpackD = "Fixpack-D.zip";

                                strKeyPath = oN.Attributes["InstallFile"].Value;
                                strKeyPath = strKeyPath.ToLower();
                                string strFIndex = @"application\fixpack\";
                                string FixpachDate = strKeyPath.Substring(strFIndex.Length, 18);
                                strKeyPath = strKeyPath.Substring(0, strFIndex.Length);
                                string bFolderName = FixpachDate + "\\" + szFixpackD;
                                strKeyPath = strKeyPath + bFolderName;
                                strKeyPath = strKeyPath.Replace('\\', '/');
                                oSetFixPath.szFixpackD = strKeyPath;
                                oSetFixPath.szFixpackB = strKeyPath.Replace(szFixpackD, szFixpackB);

                                break;
                            }
                        }

                    }
                }
            }
            else
            {
                throw new Exception(szErrorMsg);
            }
            return oSetFixPath;
        }

        private static Int32 DownloadItem(string _SrcPath, string _DstPath, string _szStatistic)
        {
            BitsManager manager = new BitsManager();
            BitsJob job = null;

            Int32 iRet = (int)DownloadResult.Finish;

            AutoResetEvent _waithandler = new AutoResetEvent(false);

            CheckFolder(_DstPath);
            CurrentJobDisplayName = "ALRIRIO [" + System.Guid.NewGuid().ToString() + "] ACERUBT";
            job = manager.CreateJob(CurrentJobDisplayName, //Job display name
                                    JobType.Download);

            job.Priority = JobPriority.ForeGround;
            string strUrlAdress = _SrcPath + _szStatistic;
            job.AddFile(strUrlAdress,   //the source URL
                        _DstPath);     //the destination file
            iRet = (int)DownloadResult.User_Cancel;
            StatCheck oStatChk = new StatCheck(ref job, ref iRet);
            oStatChk.DownloadInfoEvent += new DownloadInfoEventHandler(OnDownloadInfoEventFire);
            _waithandler.Reset();

            job.Resume(); //let's get this show on the road!          

            System.Threading.Timer _statusTimer = new System.Threading.Timer(oStatChk.Check, _waithandler, 500, 100);

            _waithandler.WaitOne();

            iRet = oStatChk._downloadState;
            _statusTimer.Dispose(); // Stop the polling

            return iRet;
        }

        private static void OnDownloadInfoEventFire(object sender, DownloadInfoEventArgs e)
        {
            prograssInfoEvent(sender, e);
        }

        public static Int32 DownloadLiveUpdate(string serverurl, string dowloadpath)
        {
            string uri = Path.Combine(Gdurl, serverurl);
            string fullFilePath = Path.Combine(dowloadpath, "BZip\\" + Path.GetFileName(serverurl));
            string extractpath = Path.Combine(dowloadpath, "BUnzip");
            LiveUpdate.CurrentFixpackPath = extractpath;

            CheckFolder(fullFilePath);
            if (false == Directory.Exists(extractpath))
            {
                Directory.CreateDirectory(extractpath);
            }
            int iRet = DownloadItem(uri, fullFilePath, "");

            if (iRet == (int)DownloadResult.Finish)
            {
                try
                {
                    UnZipper.UnZipTo(fullFilePath, extractpath); //Underzip
                    if (File.Exists(fullFilePath))
                    {
                        File.Delete(fullFilePath);
                    }
                }
                catch
                {
                    iRet = (int)DownloadResult.Accidentally_Disconnect;
                }
            }
            return iRet;
        }

        private static void CheckFolder(string filefullpath)
        {
            FileInfo dwldPath = new FileInfo(filefullpath);
            if (!dwldPath.Directory.Exists)
            {
                Directory.CreateDirectory(dwldPath.Directory.FullName);
            }
        }

        // Just a little helper method
        private static BitsJob[] EnumerateJobs()
        {
            BitsManager manager = new BitsManager();
            BitsJob[] lst = null;
            BitsJobs jobs = manager.EnumJobs();
            if (jobs.Values.Count > 0)
            {
                lst = new BitsJob[jobs.Values.Count];
                jobs.Values.CopyTo(lst, 0);
            }
            return lst;
        }

        public static string CurrentFixpackPath = string.Empty;
        private static string CurrentJobDisplayName = string.Empty;
        public static void ToDo(BitsAction action)
        {
            BitsJob[] jobLst = EnumerateJobs();
            if (jobLst != null)
            {
                foreach (BitsJob job in jobLst)
                {
                    if (job != null && job.DisplayName.CompareTo(CurrentJobDisplayName) == 0)
                    {
                        switch (action)
                        {
                            case BitsAction.Suspend:
                                job.Suspend();
                                return;
                            case BitsAction.Resume:
                                job.Resume();
                                return;
                            case BitsAction.Cancel:
                                job.Cancel();
                                return;
                            default:
                                return;
                        }
                    }
                }
            }
        }
    }

    internal struct FixPackPath
    {
        public string szFixpackB;
        public string szFixpackD;
    }

    internal class StatCheck
    {
        public event DownloadInfoEventHandler DownloadInfoEvent;
        private BitsJob _bitsJob;
        public int _downloadState;

        public StatCheck(ref BitsJob bitsJob, ref int downloadState)
        {
            _bitsJob = bitsJob;
            _downloadState = downloadState;
        }

        public void Check(object stateInfo)
        {
            AutoResetEvent _waithandler = (AutoResetEvent)stateInfo;
            try
            {
                _waithandler.Reset();

                if (_bitsJob != null)
                {
                    if (_bitsJob.State == JobState.Transferring)
                    {
                        UInt64 _totalSize = 0;
                        UInt64 _transferredSize = 0;
                        if (_bitsJob != null)
                        {
                            try
                            {
                                _totalSize = _bitsJob.Progress.BytesTotal;
                                _transferredSize = _bitsJob.Progress.BytesTransferred;
                                DownloadInfoEvent(this, new DownloadInfoEventArgs(_totalSize, _transferredSize));
                            }
                            catch
                            { }
                        }
                    }
                    else if (_bitsJob.State == JobState.Transferred || _bitsJob.State == JobState.Error)
                    {
                        if (_bitsJob.State == JobState.Error)
                        {
                            _bitsJob.Complete(); //complete the job
                            _bitsJob.Cancel();
                            _bitsJob = null;
                            _downloadState = (int)DownloadResult.Accidentally_Disconnect;
                            _waithandler.Set();

                        }
                        else
                        {
                            _bitsJob.Complete(); //complete the job
                            _bitsJob.Cancel();
                            _bitsJob = null;
                            _downloadState = (int)DownloadResult.Finish;
                            _waithandler.Set();
                        }

                    }
                    else if (_bitsJob.State == JobState.Canceled)
                    {
                        if (_bitsJob != null)
                        {
                            _bitsJob = null;
                        }
                        _downloadState = (int)DownloadResult.User_Cancel;
                        _waithandler.Set();
                    }
                    else if (_bitsJob.State == JobState.TransientError)
                    {
                        if (_bitsJob != null)
                        {
                            _bitsJob.Complete(); //complete the job
                            _bitsJob.Cancel();
                            _bitsJob = null;
                        }
                        _downloadState = (int)DownloadResult.Accidentally_Disconnect;
                        _waithandler.Set();
                    }
                }
            }
            catch
            {
                if (_bitsJob != null)
                {
                    _bitsJob.Cancel();
                    _bitsJob = null;
                }
                _downloadState = (int)DownloadResult.Accidentally_Disconnect;
                _waithandler.Set();
            }
        }
    }
}

namespace QAUpdateEx.Properties
{
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QAUpdateEx.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}

namespace QAUpdateEx.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0" +
        ".0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}

namespace Library
{
    internal enum UPDATE_OSSKU
    {
        WIN8_X86 = 0,
        WIN8_X64 = 1,
        WIN8_PRO_X86 = 2,
        WIN8_PRO_X64 = 3,
        WIN8_SL_X86 = 4,
        WIN8_SL_X64 = 5,
        WIN8_CN_X84 = 6,
        WIN8_CN_X64 = 7
    };

    internal enum UPDATE_LANG
    {
        BG = 0,
        CS = 1,
        DA = 2,
        DE = 3,
        EL = 4,
        EN = 5,
        ES = 6,
        FI = 7,
        FR = 8,
        HR = 9,
        HU = 10,
        IT = 11,
        JA = 12,
        KO = 13,
        NB = 14,
        NL = 15,
        PL = 16,
        PT = 17,
        RO = 18,
        RU = 19,
        SK = 20,
        SL = 21,
        SV = 22,
        TR = 23,
        ZH_CHS = 24,
        ZH_CHT = 25
    };
}
