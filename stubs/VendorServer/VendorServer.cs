/******************************************************************************
    Stand-in for the vendor's ServerInfo and download servers.

    The tool reaches it as its HTTP proxy, so it answers for every host:
    a GET serves the file at the URL's path under the root folder (200 with
    "ALURC: 0" and Content-Length; XML files gzip-compressed with
    "Content-Encoding: gzip"), a missing file is a 404, and a POST stores
    its body at the URL's path under the root and answers 200 with "ALURC: 0".

    Start:  mono VendorServer.exe <root> <port>
    and point the tool's proxy at 127.0.0.1:<port> (http_proxy under Mono).
******************************************************************************/
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace Stubs
{
    public class VendorServer
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_szRoot;

        public VendorServer(string root, int port)
        {
            this.m_szRoot = root;
            this.m_Listener.Prefixes.Add("http://+:" + port + "/");
        }

        public void Start()
        {
            this.m_Listener.Start();
            Thread oThread = new Thread(this.Serve);
            oThread.IsBackground = true;
            oThread.Start();
        }

        public void Stop()
        {
            this.m_Listener.Close();
        }

        private void Serve()
        {
            while (this.m_Listener.IsListening)
            {
                HttpListenerContext oContext;
                try
                {
                    oContext = this.m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    this.Answer(oContext.Request, oContext.Response);
                }
                catch (Exception)
                {
                    // the client went away
                }
                finally
                {
                    oContext.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerRequest oRequest, HttpListenerResponse oResponse)
        {
            string szPath = Path.Combine(this.m_szRoot, Uri.UnescapeDataString(oRequest.Url.AbsolutePath).TrimStart('/'));
            byte[] aBody;
            if (oRequest.HttpMethod == "POST")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(szPath));
                using (FileStream oFile = File.Create(szPath))
                {
                    oRequest.InputStream.CopyTo(oFile);
                }
                aBody = new byte[0];
            }
            else if (File.Exists(szPath))
            {
                aBody = File.ReadAllBytes(szPath);
                if (szPath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    MemoryStream oCompressed = new MemoryStream();
                    using (GZipStream oZip = new GZipStream(oCompressed, CompressionMode.Compress))
                    {
                        oZip.Write(aBody, 0, aBody.Length);
                    }
                    aBody = oCompressed.ToArray();
                    oResponse.AddHeader("Content-Encoding", "gzip");
                }
            }
            else
            {
                oResponse.StatusCode = 404;
                return;
            }
            oResponse.AddHeader("ALURC", "0");
            oResponse.ContentLength64 = aBody.Length;
            oResponse.OutputStream.Write(aBody, 0, aBody.Length);
        }

        public static void Main(string[] args)
        {
            VendorServer oServer = new VendorServer(args[0], Convert.ToInt32(args[1]));
            oServer.Start();
            Console.WriteLine("Serving " + args[0] + " on port " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
