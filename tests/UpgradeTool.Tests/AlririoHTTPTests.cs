/*
 * Tests AlririoHTTP through the shared VendorServer fixture, which acts as the proxy. One test
 * checks that ServerInfo XML is fetched and decoded, one that an answer with no body leaves the
 * next request unaffected, and one that posted data reaches the server intact. The empty answers
 * come from a one-shot TCP listener that is swapped in as the process-wide proxy for a single
 * call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolneRen;
using Xunit;

namespace UpgradeTool.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel, which matters
    /// because GetXmlDataFromAnEmptyAnswer swaps the process-wide DefaultWebProxy.
    /// </summary>
    [Collection("VendorServer")]
    public class AlririoHTTPTests
    {
        private readonly VendorServerFixture m_Server;

        public AlririoHTTPTests(VendorServerFixture oServer)
        {
            this.m_Server = oServer;
        }

        [Fact]
        public void GetXmlDataByModelSkuLangUnzipsAndDropsTheBom()
        {
            string szXml = "<ServerInfo><Application/></ServerInfo>";
            // The UTF-8 byte order mark goes in front of the published XML; the expected result is
            // the XML text without it.
            byte[] aBom = new byte[] { 0xEF, 0xBB, 0xBF };
            byte[] aXml = Encoding.UTF8.GetBytes(szXml);
            byte[] aContent = new byte[aBom.Length + aXml.Length];
            aBom.CopyTo(aContent, 0);
            aXml.CopyTo(aContent, aBom.Length);
            // For model BomModel, SKU "SKU" and language EN, the call is expected to request this
            // path.
            this.m_Server.Publish("ServerInfo/EN/BomModel/BomModel_SKU_EN.xml", aContent);

            string szError;
            Assert.Equal(szXml, AlririoHTTP.GetXmlDataByModelSkuLang("BomModel", "SKU", "EN", out szError));
            Assert.Equal(string.Empty, szError);
        }

        /// <summary>
        /// GetXmlDataByModelSkuLang through a proxy that answers 200 with the given ALURC and no body
        /// </summary>
        private static string GetXmlDataFromAnEmptyAnswer(string szAlurc, string szModel)
        {
            IWebProxy oServerProxy = WebRequest.DefaultWebProxy;
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)oListener.LocalEndpoint).Port);
            Thread oAnswer = new Thread(() =>
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    StreamReader oReader = new StreamReader(oClient.GetStream());
                    // Reads the request headers up to the blank line and ignores them.
                    while (!string.IsNullOrEmpty(oReader.ReadLine()))
                    {
                    }
                    byte[] aAnswer = Encoding.ASCII.GetBytes(
                        "HTTP/1.1 200 OK\r\nALURC: " + szAlurc + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    oClient.GetStream().Write(aAnswer, 0, aAnswer.Length);
                }
            });
            oAnswer.Start();
            try
            {
                string szError;
                return AlririoHTTP.GetXmlDataByModelSkuLang(szModel, "SKU", "EN", out szError);
            }
            finally
            {
                // Runs even when the call throws, so the fixture's proxy is always put back for
                // later tests.
                oAnswer.Join();
                oListener.Stop();
                WebRequest.DefaultWebProxy = oServerProxy;
            }
        }

        [Fact]
        public void AnAnswerWithNoXmlLeavesTheNextRequestFree()
        {
            string szXml = "<ServerInfo><Application/></ServerInfo>";
            this.m_Server.Publish("ServerInfo/EN/FreeModel/FreeModel_SKU_EN.xml", Encoding.UTF8.GetBytes(szXml));

            // "0" with an empty body: nothing new; "1": the local copy is the latest
            foreach (string szAlurc in new[] { "0", "1" })
            {
                // Both ALURC values, with no body, must give an empty string.
                Assert.Equal(string.Empty, GetXmlDataFromAnEmptyAnswer(szAlurc, "FreeModel"));

                string szError;
                // The very next request through the fixture must still get the whole XML.
                Assert.Equal(szXml, AlririoHTTP.GetXmlDataByModelSkuLang("FreeModel", "SKU", "EN", out szError));
                Assert.Equal(string.Empty, szError);
            }
        }

        [Fact]
        public void PostDataDeliversTheBody()
        {
            // A fresh GUID name keeps runs from reading a file left by an earlier run.
            string szName = Guid.NewGuid().ToString() + ".bin";
            byte[] aData = Encoding.ASCII.GetBytes("posted data");

            string szError;
            // The proxy answers for any host, so this host is never resolved; the fixture stores
            // the body under Root/Upload.
            Assert.Equal(0, AlririoHTTP.PostData("http://ws.vendor.example/Upload/" + szName, aData, out szError));
            Assert.Equal("0", szError);
            Assert.Equal(aData, File.ReadAllBytes(Path.Combine(this.m_Server.Root, "Upload", szName)));
        }
    }
}
