using System;
using System.IO;
using System.Net;
using System.IO.Compression;
using Microsoft.Win32;
using System.Text;

namespace SolneRen
{
    /// <summary>
    /// Provides methods for the Alririo Windows Live Updater
    /// </summary>
    public static class AlririoHTTP
    {
        public const string szClientVersion = "1";
        private static HttpWebResponse HttpWResponse = null;
        // decompress buffer size
        private const int buffer_size = 100;
        private static Config oConfig = new Config();
        private static RegistryKey AHKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Alririo\\SolneRen");
        private static string UAT_VALUE = "UAT";

        /// <summary>
        /// Get the server URL for GD (Windows Live Updater)
        /// </summary>
        /// <returns>URL String</returns>
        public static string GetGDUrl()
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            return oConfig.sAlririoDownloadServer;
        }

        /// <summary>
        /// Build URL string for Alririo Live Site
        /// </summary>
        /// <remarks>
        /// return URL string, ex:
        /// (server)/ServerInfo/(culture)/(model)/(model)_(os)_(culture).xml
        /// </remarks>
        /// <returns>URL string</returns>
        private static string BuildUrl()
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);

            // New server URL - from 1.9.0.3
            string url = "";
            if (AHKey != null && AHKey.GetValue(UAT_VALUE) != null)
            {
                url = Path.Combine("http://203.0.113.73/ServerInfo", string.Format("{0}/{1}", oConfig.sCulture_T, oConfig.sSystemModel.Trim()));
            }
            else
            {
                url = Path.Combine("http://ws.vendor.example/ServerInfo", string.Format("{0}/{1}", oConfig.sCulture_T, oConfig.sSystemModel.Trim()));
            }

            string szCompleteURL = string.Format("{0}/{1}_{2}_{3}.xml", 
                url,
                oConfig.sSystemModel.Trim(),
                oConfig.GetOSCode(),
                oConfig.sCulture_T);

            return szCompleteURL;
        }

        /******************************************************************************
        Function Name:

            BuildUrlByMSN

        Description:

            Build URL by Model, Sku, Lang

        Parameters:

            _modelName : Model Name
            _osSKU     : OS SKU
            _lang      : lang

        Return Values:

            return url string

        ******************************************************************************/
        private static string BuildUrlByMSN(string _modelName, string _osSKU, string _lang)
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);

            // New server URL - from 1.9.0.3
            string url = "";
            if (AHKey != null && AHKey.GetValue(UAT_VALUE) != null)
            {
                url = Path.Combine("http://203.0.113.73/ServerInfo", string.Format("{0}/{1}", _lang, _modelName));
            }
            else
            {
                url = Path.Combine("http://ws.vendor.example/ServerInfo", string.Format("{0}/{1}", _lang, _modelName));
            }

            string szCompleteURL = string.Format("{0}/{1}_{2}_{3}.xml",
                url,
                _modelName,
                _osSKU,
                _lang);

            return szCompleteURL;
        }

        /******************************************************************************
        Function Name:

            BuildAlririoStr

        Description:

            Build acerstr

        Parameters:

            _szSN : Serial Number

        Return Values:

            return alririo string

        ******************************************************************************/
        private static string BuildAlririoStr(string _szSN)
        {
            return BuildStr_Alririo_V2(BuildServerHash(), _szSN);
        }

        /******************************************************************************
        Function Name:

            BuildServerHash

        Description:

            Build server hash string

        Return Values:

            return hash string

        ******************************************************************************/
        private static string BuildServerHash()
        {
            string szRet = "";
            string szData = string.Empty;

            byte[] szBytes = Common.GetStringSHA1HashCode(szData);
            foreach (byte bytetmp in szBytes)
            {
                szRet += string.Format("{0:X2}", bytetmp);
            }

            return szRet;
        }

        /******************************************************************************
        Function Name:

            BuildStr_UserAgent_V2

        Description:

            Build head of user agent string for Get ServerInfo

        Parameters:

            _szCurrentVersion  (current software version)

        Return Values:

            return head of user agent string 

        ******************************************************************************/
        private static string BuildStr_UserAgent_V2(string _szCurrentVersion)
        {
            if (!_szCurrentVersion.StartsWith("ALU"))
            {
                _szCurrentVersion = "ALU_" + _szCurrentVersion;
            }
            Random r = new Random();
            string r1 = string.Format("{0:X4}", r.Next(0xFFFF));
            string r2 = string.Format("{0:X4}", r.Next(0xFFFF));
            string r1r2 = r1 + r2;

            byte[] bSha1 = Common.GetStringSHA1HashCode(_szCurrentVersion + "_1" + r1r2 + "*ALU");
            string tmp5 = string.Empty;
            for (int x = 0; x < 5; x++)
            {
                tmp5 += string.Format("{0:X2}", bSha1[x]);
            }
            return _szCurrentVersion + "_1" + r1r2 + tmp5;
        }

        /******************************************************************************
        Function Name:

            BuildStr_Alririo_V2

        Description:

            Build Alririo string for Get Server Info

        Parameters:

            _szXmlFileHash (XML file hash)
            _szSN          (Serial Number)

        Return Values:

            return Alririo string

        ******************************************************************************/
        private static string BuildStr_Alririo_V2(string _szXmlFileHash, string _szSN)
        {
            string szRet = string.Empty;
            Random r = new Random();
            string r1 = string.Format("{0:X4}", r.Next(0xFFFF));
            string r2 = string.Format("{0:X4}", r.Next(0xFFFF));
            string rtmp = r1 + r2;
            rtmp = rtmp.Substring(1);
            byte[] bSha1 = Common.GetStringSHA1HashCode("1" + _szXmlFileHash + rtmp + _szSN + "1");
            string tmp5 = string.Empty;
            for (int x = 0; x < 5; x++)
            {
                tmp5 += string.Format("{0:X2}", bSha1[x]);
            }
            szRet = "1" + _szXmlFileHash + rtmp + tmp5;
            return szRet;
        }


        /******************************************************************************
        Function Name:

            GetXmlData

        Description:

            Get Xml Data

        Parameters:

            out _szErrorMsg (Error Message)

        Return Values:

            return Xml Updates document

        ******************************************************************************/
        public static string GetXmlData(out string _szErrorMsg)
        {
            return GetUpdateXml(BuildUrl(), BuildAlririoStr(oConfig.sSerialNo), oConfig.sSerialNo, out _szErrorMsg);
        }

        /******************************************************************************
        Function Name:

            GetXmlDataByModelSkuLang

        Description:

            Get Xml Data Through Model, OSSKU, Lang

        Parameters:

            _modelName : Model Name
            _osSKU     : OS SKU
            _lang      : lang
            out _errorMsg (Error Message)

        Return Values:

            return Xml Updates document (string)

        ******************************************************************************/
        public static string GetXmlDataByModelSkuLang(string _modelName, string _osSKU, string _lang, out string _errorMsg)
        {
            return GetUpdateXml(BuildUrlByMSN(_modelName, _osSKU, _lang), BuildAlririoStr(oConfig.sSerialNo), oConfig.sSerialNo, out _errorMsg);
        }


        /******************************************************************************
        Function Name:

            GetUpdateXml

        Description:

            Get Update Xml String

        Parameters:

            _szUrl (url of server_info)
            _szAlririo (Alririo string)
            _szSN (Serial Number)
            _szErrorMsg (Error Message)

        Return Values:

            return Update Xml string

        ******************************************************************************/
        private static string GetUpdateXml(string _szUrl, string _szAlririo, string _szSN, out string _szErrorMsg)
        {
            string szNotUsed;
            string userAgent = BuildStr_UserAgent_V2("99.99.9999");
            string reqType = AlririoHTTP.szClientVersion;
            string szLocalPath = string.Empty;
            return AlririoHTTP.GetPlatformInfo_V2(_szUrl, userAgent, _szAlririo, _szSN, reqType, szLocalPath, out _szErrorMsg, out szNotUsed);
        }

        /******************************************************************************
        Function Name:

            PostData

        Description:

            Post data to server

        Parameters:

            _szUrl (url of server_info)
            _data (posting body data)
            _szErrMsg (Error Message)

        Return Values:

            0: posted, -1: fail

        ******************************************************************************/
        public static int PostData(string _szUrl, byte[] _data, out string _szErrMsg)
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            string userAgent = BuildStr_UserAgent_V2("99.99.9999");
            string szAlririoStr = BuildAlririoStr(oConfig.sSerialNo);
            string szSN = oConfig.sSerialNo;
            Uri u = new Uri(_szUrl);
            HttpWebRequest hWReq = (HttpWebRequest)WebRequest.Create(u);
            _szErrMsg = string.Empty;

            // Set User Agent header
            hWReq.UserAgent = userAgent;
            // Set Alririo header
            hWReq.Headers.Set("Alririo", szAlririoStr);
            // Set SN
            hWReq.Headers.Set("SN", szSN);
            // Set RT (Request Type)
            hWReq.Headers.Set("RT", AlririoHTTP.szClientVersion);
            hWReq.KeepAlive = true;
            // Set Pragma: no-cache
            hWReq.Headers.Set("Pragma", "no-cache");
            hWReq.Timeout = 30000;
            hWReq.Method = "POST";

            if(HttpWResponse != null)
            {
                HttpWResponse.Close();
                HttpWResponse = null;

                _szErrMsg = "Fail to connect to server.";
                return -1;
            }
            // Get the request stream, write the data to it and close it.
            using (Stream dataStream = hWReq.GetRequestStream())
            {
                dataStream.Write(_data, 0, _data.Length);
            }
            // Get the response.
            try
            {
                HttpWResponse = (HttpWebResponse)hWReq.GetResponse();
            }
            catch (ProtocolViolationException e)
            {
                if(HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = e.Message + "\r\n";
                return -1;
            }
            catch (NotSupportedException e)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = e.Message + "\r\n";
                return -1;
            }
            catch (WebException e)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                _szErrMsg = e.Message + "\r\n";
                _szErrMsg += "Status = " + e.Status.ToString();
                return -1;
            }

            int iStatus = (int)HttpWResponse.StatusCode;
            if (iStatus == 200) {
                if (HttpWResponse.Headers.Get("ALURC") != null) {
                    if (HttpWResponse.Headers["ALURC"] == "0") {
                        _szErrMsg = "0";
                    }
                }
                else {
                    _szErrMsg = "506";
                }

            }

            // clean
            if (HttpWResponse != null) {
                HttpWResponse.Close();
                HttpWResponse = null;
            }

            return 0;
        }

        /******************************************************************************
        Function Name:

            GetPlatformInfo_V2

        Description:

            Connect to ServerInfo URL, Get the Platform Info
            Check Server response header: ALURC
                0: platform info update, get the ServerInfo XML content
                1: local platform info is already the lastest, return empty string
                others: Error (return error status string)

        Parameters:

            _szUrl (URL of ServerInfo XML file)
            _szUserAgent (User Agent String)
            _szAlririo (Alririo String)
            _szSN (Serial Number)
            _szReqType (Request Type)
            _szLocalXmlInfoPath (Non used in V2)
            _szErrMsg (Get back Error Message)
            _szReSeq (Get back Error redirect url)

        Return Values:

            Updates in Xml Document, please refer to CA_ManifestDTD.txt
            503: http request fail

        ******************************************************************************/
        private static string GetPlatformInfo_V2(string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szReqType, string _szLocalXmlInfoPath, out string _szErrMsg, out string _szReSeq)
        {
            Uri u = new Uri(_szUrl);
            HttpWebRequest hWReq = (HttpWebRequest)WebRequest.Create(u);
            string szRet = string.Empty;
            _szErrMsg = string.Empty;
            _szReSeq = string.Empty;

            // Set User Agent header
            hWReq.UserAgent = _szUserAgent;
            // Set Alririo header
            hWReq.Headers.Set("Alririo", _szAlririo);
            // Set SN
            hWReq.Headers.Set("SN", _szSN);
            // Set RT (Request Type)
            hWReq.Headers.Set("RT", _szReqType);
            hWReq.KeepAlive = true;
            // Set Pragma: no-cache
            hWReq.Headers.Set("Pragma", "no-cache");
            hWReq.Timeout = 30000;
            hWReq.Method = "GET";

            if (HttpWResponse != null)
            {
                HttpWResponse.Close();
                HttpWResponse = null;

                _szErrMsg = "503 Fail to connect to server.";
                return szRet;
            }
            
            try
            {
                HttpWResponse = (HttpWebResponse)hWReq.GetResponse();
            }
            catch (ProtocolViolationException e)
            {
                if(HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = "503 " + e.Message + "\r\n";
                return szRet;
            }
            catch (NotSupportedException e)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = "503 " + e.Message + "\r\n";
                return szRet;
            }
            catch (WebException e)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                _szErrMsg = e.Message + "\r\n";
                _szErrMsg = "503 " + _szErrMsg + "Status = " + e.Status.ToString();
                return szRet;
            }

            int iStatus = (int)HttpWResponse.StatusCode;
            if (iStatus == 200)
            {
                if (HttpWResponse.Headers.Get("ALURC") != null)
                {
                    if (HttpWResponse.Headers["ALURC"] == "0" || HttpWResponse.Headers["ALURC"] == "2")
                    {
                        int dataLen = (int)HttpWResponse.ContentLength;
						
						// When SA-Plus has updated file, the response would be blank. (Return 1.)
						if (dataLen == 0)
						{
							HttpWResponse.Close();
							HttpWResponse = null;
							return szRet;
						}
						
                        Encoding readingEncoding = System.Text.Encoding.UTF8;
                        Stream receiveStream = HttpWResponse.GetResponseStream();
                        // Read all bytes
                        MemoryStream responseData = new MemoryStream();
                        receiveStream.CopyTo(responseData);
                        byte[] tmpBytes = responseData.ToArray();
                        if (HttpWResponse.ContentEncoding.ToLower(Common.stCultureInfo_enUS) == "gzip") // if compress with gzip
                        {
                            try
                            {
                                MemoryStream memoryStream = new MemoryStream(tmpBytes);
                                GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
                                MemoryStream uncompressedData = new MemoryStream();
                                gZipStream.CopyTo(uncompressedData);
                                gZipStream.Close();
                                byte[] uncompressedBytes = uncompressedData.ToArray();
                                // Skip BOM file header
                                if (uncompressedBytes.Length >= 3 && uncompressedBytes[0] == 239 && uncompressedBytes[1] == 187)
                                {
                                    int iLen = uncompressedBytes.Length - 3;
                                    szRet = readingEncoding.GetString(uncompressedBytes, 3, iLen);
                                }
                                else
                                {
                                    szRet = readingEncoding.GetString(uncompressedBytes);
                                }
                            }
                            catch (Exception ex)
                            {
                                HttpWResponse.Close();
                                HttpWResponse = null;
                                _szErrMsg = ex.Message + "\r\n";
                                return szRet;
                            }

                        }
                        else
                        {
                            szRet = readingEncoding.GetString(tmpBytes);
                        }
                    }
                    else if (HttpWResponse.Headers["ALURC"] == "1")
                    {
                        string szFile = _szLocalXmlInfoPath;
                        string fileContent = string.Empty;
                        if (!File.Exists(szFile))
                        {
                            HttpWResponse.Close();
                            HttpWResponse = null;
                            szRet = string.Empty;
                            return szRet;
                        }
                        FileStream fileStream = null;
                        StreamReader sr = null;
                        try
                        {
                            fileStream = new FileStream(szFile, FileMode.Open, FileAccess.Read);
                            sr = new StreamReader(fileStream);
                            fileContent = sr.ReadToEnd();
                        }
                        catch
                        {
                            fileContent = string.Empty;
                        }
                        finally
                        {
                            szRet = fileContent;
                            if (sr != null)
                                sr.Close();
                            if (fileStream != null)
                                fileStream.Close();
                        }
                    }
                    else
                    {
                        _szErrMsg = HttpWResponse.Headers["ALURC"].ToString();
                        if (_szErrMsg.Contains("302"))
                        {
                            _szReSeq = HttpWResponse.Headers["RSEQ"].ToString();
                        }
                    }
                }

            }

            // clean
            if (HttpWResponse != null)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
            }

            return szRet.Trim('\0');
        } // GetPlatformInfo_V2

        /******************************************************************************
        Function Name:

            ReadAllBytesFromStream

        Description:

            Read the stream into the buffer until the end

        Parameters:

            stream  
            buffer  

        Return Values:

            return count of bytes read

        ******************************************************************************/
        private static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            int offset = 0;
            int total = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, Math.Min(buffer_size, buffer.Length - offset));
                if (read == 0)
                    break;
                offset += read;
                total += read;
            }
            return total;
        }

    }
}
