using System;
using System.Globalization;
using System.Runtime;
using System.Windows;
using System.Collections;
using System.IO;
using System.Text;
using System.Net;
using System.Management;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using SolneRen;

namespace SolneRen 
{
    /// <summary>
    /// Common methods
    /// </summary>
    class Common 
    {
        public static CultureInfo stCultureInfo_enUS = new CultureInfo("en-US", false);

        /******************************************************************************
        Function Name:

            ConvertBytes

        Description:

            Convert bytes to GB/MB/Bytes
            3GB    = 3221225472
            1GB    = 1073741824
            512MB  = 536870912
            1MB    = 1048576
            2KB    = 2048        
        
        Parameters:

            _lBytes (bytes)

        Return Values:

            return convert bytes

        ******************************************************************************/
        public static string ConvertBytes(double _lBytes)
        {
            double dBytes = 0;
            if (_lBytes >= 1073741824) // 1GB
            {
                dBytes = _lBytes / 1024 / 1024 / 1024;
                return dBytes.ToString("#0.00") + " GB";
            }
            else if (_lBytes >= 1048576) // 1MB
            {
                dBytes = _lBytes / 1024 / 1024;
                return dBytes.ToString("#0.00") + " MB";
            }
            else if (_lBytes >= 1024) // 1KB
            {
                dBytes = _lBytes / 1024;
                return dBytes.ToString("#0.00") + " KB";
            }
            else
            {
                return _lBytes.ToString("#0.00") + " Bytes";
            }
        }

        /******************************************************************************
        Function Name:

            ConvertBytes

        Description:

            Convert bytes to GB/MB/Bytes
            3GB    = 3221225472
            1GB    = 1073741824
            512MB  = 536870912
            1MB    = 1048576
            2KB    = 2048
        
        Parameters:


            _lBytes  (_lBytes level)

        Return Values:


            return convert bytes

        ******************************************************************************/
        public static string ConvertBytes(ulong _lBytes)
        {
            double uBytes = 0;
            if (_lBytes >= 1073741824) // 1GB
            {
                uBytes = (double)_lBytes / 1024 / 1024 / 1024;
                return uBytes.ToString("#0.00") + " GB";
            }
            else if (_lBytes >= 1048576) // 1MB
            {
                uBytes = (double)_lBytes / 1024 / 1024;
                return uBytes.ToString("#0.00") + " MB";
            }
            else if (_lBytes >= 1024) // 1KB
            {
                uBytes = (double)_lBytes / 1024;
                return uBytes.ToString("#0.00") + " KB";
            }
            else
            {
                return _lBytes.ToString("#0.00") + " Bytes";
            }
        }


        public static string DisplayBytes(double _lBytes)
        {
            double dBytes = 0;
            if (_lBytes >= 1073741824) // 1GB
            {
                dBytes = _lBytes / 1024 / 1024 / 1024;
                return string.Format("{0} ( {1:N0} bytes)", dBytes.ToString("#0.00") + " GB", _lBytes);
            }
            else if (_lBytes >= 1048576) // 1MB
            {
                dBytes = _lBytes / 1024 / 1024;
                return string.Format("{0} ( {1:N0} bytes)", dBytes.ToString("#0.00") + " MB", _lBytes);
            }
            else if (_lBytes >= 1024) // 1KB
            {
                dBytes = _lBytes / 1024;
                return string.Format("{0} ( {1:N0} bytes)", dBytes.ToString("#0.00") + " KB", _lBytes);
            }
            else
            {
                return string.Format("{0} ( {1:N0} bytes)", _lBytes.ToString("#0.00") + " Bytes", _lBytes);
            }
        }

        public static string DisplayBytes(string sBytes)
        {
            double dBytes = 0;
            double lBytes = 0;
            try
            {
                lBytes = Convert.ToDouble(sBytes.Replace(",", string.Empty));
            }
            catch (Exception)
            {
                return "";
            }

            if (lBytes >= 1073741824) // 1GB
            {
                dBytes = lBytes / 1024 / 1024 / 1024;
                return dBytes.ToString("#0.00") + " GB";
            }
            else if (lBytes >= 1048576) // 1MB
            {
                dBytes = lBytes / 1024 / 1024;
                return dBytes.ToString("#0.00") + " MB";
            }
            else if (lBytes >= 1024) // 1KB
            {
                dBytes = lBytes / 1024;
                return dBytes.ToString("#0.00") + " KB";
            }
            else
            {
                return lBytes.ToString("#0.00") + " Bytes";
            }

        } //String DisplayBytes()

        /******************************************************************************
        Function Name:

            DisplayDateTime

        Description:

            Translate file time into DateTime format to display

        Parameters:

            sUTCTime (file time)

        Return Values:

            return convert time

        ******************************************************************************/
        public static string DisplayDateTime(string sUTCTime)
        {
            string sTime = string.Empty;
            try 
            {
                long lFileTime = Convert.ToInt64(sUTCTime);
                sTime = DateTime.FromFileTimeUtc(lFileTime).ToLocalTime().ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            return sTime;
        }

        /******************************************************************************
        Function Name:

            SA_Equals

        Description:

            Check if last string section is equal in 2 string[] section controller string
            true : is equal
            false : not equal

        Parameters:


            com_src  
            com_tgt  

        ******************************************************************************/
        public static bool SA_Equals(ref string[] com_src, ref string[] com_tgt)
        {
            int i;
            if (com_src.Length != com_tgt.Length) 
            {
                return false;
            }
            for (i = 0; (i < com_src.Length) && (i < 10); i++) 
            {
                if (com_src[i] != com_tgt[i])
                {
                    return false;
                }
            }

            return true;
        }


        /******************************************************************************
        Function Name:

            SAAL_Contains_SA

        Description:

            Check if last string section is exist in the  string[] section controller string
            true : exist
            false : not exist

        Parameters:


            SA_AL  
            saCom_tgt 

        ******************************************************************************/
        public static bool SAAL_Contains_SA(ref ArrayList SA_AL, ref string[] saCom_tgt)
        {
            int i;
            for (i = 0; i < SA_AL.Count; i++) 
            {
                string[] saCompare = SA_AL[i] as string[];
                if (Common.SA_Equals (ref saCompare, ref saCom_tgt))
                {
                    return true;
                }
            }
            return false;
        }

        /******************************************************************************
        Function Name:

            InitStringArray

        Description:

            Clear all element in string[]

        Parameters:


            SA  

        ******************************************************************************/
        public static void InitStringArray(ref string[] SA)
        {
            try
            {
                for (int i = 0; i < SA.Length; i++)
                {
                    SA[i] = string.Empty;
                }
            }
            catch (Exception)
            {
            }

        }



        /******************************************************************************
        Function Name:

            CheckDownloadDriver

        Description:

            Check if it's necessary to download driver xml from server

        Return Values:

            true  : Need download
            false : not Need download

        ******************************************************************************/
        public static bool CheckDownloadDriver()
        {
            string szGDPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Alririo\Alririo Live Updater");
            string szDiskDriveFile = Path.Combine(szGDPath, "DownloadDriver.txt");
            // check if the xml exist
            if (!File.Exists(szDiskDriveFile))
            {
                return false;
            }

            // open the xml 
            FileStream fileStream = new FileStream(szDiskDriveFile, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fileStream);
            string szContext = string.Empty;
            while ((szContext = sr.ReadLine()) != null && szContext != string.Empty) 
            {
                sr.ReadLine();
                sr.Close ();
                fileStream.Close ();
                return true;
   
            }
            sr.Close ();
            fileStream.Close ();
            return false;
        }


        /******************************************************************************
        Function Name:

            GetDownloadDrive

        Description:

            Get the list of Drive which user is asked to download driver

        Parameters:

            alDriveList  (DriveList arrary)

        Required:

            DownloadDriver.txt

        ******************************************************************************/
        public static void GetDownloadDrive(ref ArrayList alDriveList)
        {
            alDriveList = new ArrayList();
            string szGDPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Alririo\Alririo Live Updater");
            string szDiskDriveFile = Path.Combine(szGDPath, "DownloadDriver.txt");
            if (!File.Exists(szDiskDriveFile))
                return;

            // open the xml
            FileStream fileStream = new FileStream(szDiskDriveFile, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fileStream);
            string szContext = string.Empty;
            try
            {
                while ((szContext = sr.ReadLine()) != null)
                {
                    alDriveList.Add(szContext);
                } //while
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                if (sr != null) 
                {
                    sr.Close();
                    sr = null;
                }
            }
        }


        /******************************************************************************
        Function Name:

            CheckNetwork

        Description:

            Check if network is connected

        Return Values:

            true  : connected 
            false : not connected

        ******************************************************************************/
        public static bool CheckNetwork() 
        {
            try
            {
                WebRequest req = WebRequest.Create("http://www.vendor.example/public/home.jsp");
                // Get credentials of current user
                req.Credentials = CredentialCache.DefaultCredentials;
                req.Timeout = 6000;
                using (WebResponse resp = req.GetResponse())
                {
                    if (((HttpWebResponse)resp).StatusDescription == "OK")
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        /******************************************************************************
        Function Name:

            PingServer

        Description:

            Check if server is connected

        Parameters:

            sIp  

        Return Values:

            true  : connected 
            false : not connected

        ******************************************************************************/
        public static bool PingServer(string sIp)
        {
            return true;
        }




        /******************************************************************************
        Function Name:

            SearchJob

        Description:

            Search the Job file (ALRIRIO[]*.xml) in the directory

        Parameters:


            sJobDir  (the directory)

        Return Values:

            return the job file path

        ******************************************************************************/
        public static string SearchJob(string sJobDir)
        {

            try
            {
                string[] ss = System.IO.Directory.GetFileSystemEntries(sJobDir, "ALRIRIO [*].xml");
                if (ss.Length == 1)
                    return ss[0];
                else
                    return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        /******************************************************************************
        Function Name:

            GetJobItems

        Description:

            Load items in the Job

        Parameters:


            sFilePath    (the Job file path)
            alDownload   (will store the job items)

        Required:

            SOFTWARE ITEM

        ******************************************************************************/
        public static void GetJobItems(string sFilePath, ref ArrayList alDownload)
        {

        }


        /******************************************************************************
        Function Name:

            CheckFileExist

        Description:

            Check if file has to be downloaded
            Case1: File not exist -> TRUE
            Case2: File exist, but wrong size, file will be deleted ->TRUE 
            Case3: File exist, and exist, file will be reuse --> FALSE

        Parameters:


            sFilePath  (the downloaded file will be store the path)
            sSize      (required file size)

        Return Values:

            true  : files already exist
            false : files not exist

        Required:

            File_SIZE

        ******************************************************************************/
        public static bool CheckFileExist(string sFilePath, string sSize)
        {
            bool bIsExist = false;

            try
            {
                if (File.Exists(sFilePath))
                {
                    FileInfo fi = new FileInfo(sFilePath);
                    if (fi.Length == Convert.ToInt64(sSize.Replace(",", string.Empty)))
                    {
                        bIsExist = true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return bIsExist;
        } //boolCheckFileExist()


        /******************************************************************************
        Function Name:

            FormatVersion

        Description:

            Remove heading 0 in version
            ex:	1.71.16.00 -> 1.71.16.0
                01.71.16.01 -> 1.71.16.1

        Parameters:


            sStr 

        Return Values:

            Remove heading 0 in version

        ******************************************************************************/
        public static string FormatVersion(string sStr)
        {
            string[] sArray = sStr.Split('.');
            string[] sArray2 = new string[sArray.Length];
            try
            {
                for (int i = 0; i < sArray.Length; i++)
                {
                    sArray2[i] = Convert.ToInt32(sArray[i]).ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Join(".", sArray2);
        }



        /******************************************************************************
        Function Name:

            FormatVersion_Driver

        Description:

            Pad driver version to 4 sections and remove heading 0
            ex:	1.71.16 -> 1.71.16.0

        Parameters:


            sStr 

        Return Values:

            Formatted driver version

        ******************************************************************************/
        public static string FormatVersion_Driver(string sStr)
        {
            List<string> tmp = new List<string>(sStr.Split('.'));
            switch (tmp.Count)
            {
                case 1:
                    tmp.Add("0");
                    tmp.Add("0");
                    tmp.Add("0");
                    break;
                case 2:
                    tmp.Add("0");
                    tmp.Add("0");
                    break;
                case 3:
                    tmp.Add("0");
                    break;
            }
            
            string[] sArray2 = new string[tmp.Count];
            try
            {
                for (int i = 0; i < tmp.Count; i++)
                {
                    sArray2[i] = Convert.ToInt32(tmp[i]).ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Join(".", sArray2);
        }

        /******************************************************************************
        Function Name:

            GetFileSHA1HashCode

        Description:

            Create SHA 1 Hash code from a file
            this is used to check file integrity

        Parameters:


            szFilename   (File to create the code)
            szHashCode   (code)

        ******************************************************************************/
        public static bool GetFileSHA1HashCode(string szFilename, ref string szHashCode )
        {
            FileStream  fs = new FileStream(szFilename, FileMode.Open, FileAccess.Read);

            HashAlgorithm hCode = HashAlgorithm.Create("SHA1");
            byte[] hArray = hCode.ComputeHash (fs);
            szHashCode = string.Empty;
            foreach(byte tmp in hArray)
            {
                szHashCode += string.Format("{0:X2}", tmp);
            }    
 
            fs.Close();

            return true;
        }


        /******************************************************************************
        Function Name:

            GetStringSHA1HashCode

        Description:

            Create SHA 1 Hash code from a string

        Parameters:


            szInString  (String to create code)


        Return Values:

            szHashCode  (code)

        ******************************************************************************/
        public static byte[] GetStringSHA1HashCode(string szInString)
        {
            ASCIIEncoding tmpEncoding = new ASCIIEncoding();
            byte[] tmpBytes = tmpEncoding.GetBytes(szInString);
            HashAlgorithm hCode = HashAlgorithm.Create("SHA1");
            byte[] hArray = hCode.ComputeHash (tmpBytes);            

            return hArray;
        }




        /******************************************************************************
        Function Name:

            GetVersionString

        Description:

            Get the version info from the uninstall registry key

        Return Values:

            return version info

        ******************************************************************************/
        public static string GetVersionString()
        {
            string szaRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
            string szaWOW64RegPath = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";

            string strRet = string.Empty;

            try
            {
                RegistryKey rkeyWOW64 = Registry.LocalMachine.OpenSubKey(szaWOW64RegPath);
                RegistryKey rkeyNative = Registry.LocalMachine.OpenSubKey(szaRegPath);
                if (rkeyWOW64 != null) 
                {
                    strRet = rkeyWOW64.GetValue("DisplayVersion") as string;
                }
                else 
                {
                    strRet = rkeyNative.GetValue("DisplayVersion") as string;
                }
                if (rkeyWOW64 != null)
                    rkeyWOW64.Close();
                if (rkeyNative != null)
                    rkeyNative.Close();
            }
            catch (Exception)
            {
                strRet = string.Empty;
            }

            return strRet == null ? string.Empty : strRet.Trim();

        }



        /******************************************************************************
        Function Name:

            SplitFileCmd

        Description:

            Seperate File and Param from full command
            from command  : C:\Windows\System32\drivers\pnputil.exe  -ia -m "C:\Alririo\AlririoGD\download\Platform1\asbt_5.5.53599.70_w764_5.5.53580.47.inf"

            get back file : C:\Windows\System32\drivers\pnputil.exe
            get back param: -ia -m "C:\Alririo\AlririoGD\download\Platform1\asbt_5.5.53599.70_w764_5.5.53580.47.inf" (include Space)

        Parameters:


            sFullCmd  (Full Command)
            out sCmd   Param

        ******************************************************************************/
        public static string SplitFileCmd(string sFullCmd, out string sCmd)
        {
            // parse sInstallCommand , ex: C:\Windows\System32\drivers\pnputil.exe  -ia -m "C:\Alririo\AlririoGD\download\Platform1\asbt_5.5.53599.70_w764_5.5.53580.47.inf"
            // C:\Windows\System32\drivers\pnputil.exe is Execution File
            // -ia -m "C:\Alririo\AlririoGD\download\Platform1\asbt_5.5.53599.70_w764_5.5.53580.47.inf" is sCmd
            string sExt = string.Empty;
            sCmd = string.Empty;
            int iPos = 0;
            string sFront = string.Empty;
            string sBack = string.Empty;
            if (sFullCmd.ToLower(Common.stCultureInfo_enUS).Contains("pnputil.exe"))
            {
                iPos = sFullCmd.ToLower(Common.stCultureInfo_enUS).LastIndexOf("pnputil.exe");
                sFront = sFullCmd.Substring(0, iPos + 11);
                sBack = sFullCmd.Substring(iPos + 11);
            }
            else if (sFullCmd.ToLower(Common.stCultureInfo_enUS).Contains("pnputil"))
            {
                iPos = sFullCmd.ToLower(Common.stCultureInfo_enUS).LastIndexOf("pnputil");
                sFront = sFullCmd.Substring(0, iPos + 7);
                sBack = sFullCmd.Substring(iPos + 7);
            }
            else
            {
                // the dot of the file's extension: the first one whose word ends the command or meets a space
                Match oExtDot = Regex.Match(sFullCmd, "\\.\\w+\"?( |$)");
                iPos = oExtDot.Success ? oExtDot.Index : 0;
                sFront = sFullCmd.Substring(0, iPos);
                sBack = sFullCmd.Substring(iPos);
            }

            if (sBack.Contains(" "))
            {
                iPos = sBack.IndexOf(" ");
                sExt = sFront + sBack.Substring(0, iPos);
                sCmd = sBack.Substring(iPos + 1);
            }
            else
            {
                sExt = sFullCmd;
            }
            return sExt;
        }

        /******************************************************************************
        Function Name:

            WebResponseTime

        Description:

            Getting the response time from a url, if get response error, return 9999 sec

        Parameters:


            sURL  



        Return Values:

            web time (response sec) 

        ******************************************************************************/
        public static double WebResponseTime(string sURL) 
        {
            TimeSpan tmpResult;
            DateTime dStart = DateTime.Now;
            double dWebTime = 0;

            try
            {
                WebRequest req = WebRequest.Create(sURL);
                req.Timeout = 10000;    // 10s
                // Get credentials of current user
                req.Credentials = CredentialCache.DefaultCredentials;
                WebResponse resp = req.GetResponse();

                if (((HttpWebResponse)resp).StatusDescription == "OK")
                {
                    tmpResult = DateTime.Now.Subtract(dStart);
                    dWebTime = tmpResult.TotalSeconds;
                }
                else
                {
                    dWebTime = 9999;    // set web time very big
                }
                resp.Close();
            }
            catch (Exception)
            {
                dWebTime = 9999;    // set web time very big
            }
   
            return dWebTime;
        }


        /******************************************************************************
        Function Name:

            IsVersionNewer

        Description:

            compare if v1 newer than v2
            (ex: v1 : 1.75.18.00
                 v2 : 1.75.13.00 --> return true (v1 newer) )
                     

        Parameters:


            string v1  
            string v2 

        ******************************************************************************/
        public static bool IsVersionNewer(string v1, string v2)
        {
            string[] b1 = v1.Split('.');
            string[] b2 = v2.Split('.');

            Int64 i1 = 0;
            Int64 i2 = 0;

            if (b1.Length != b2.Length || b1.Length > 4)
            {
                return false;
            }

            // compare section by section: the first section that differs decides
            for (int i = 0; i < b1.Length && i1 == i2; i++)
            {
                i1 = Convert.ToInt64(b1[i]);
                i2 = Convert.ToInt64(b2[i]);
            }

            if (i1 > i2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
