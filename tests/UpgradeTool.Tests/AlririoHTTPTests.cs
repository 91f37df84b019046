using System;
using System.IO;
using System.Text;
using SolneRen;
using Xunit;

namespace UpgradeTool.Tests
{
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
            byte[] aBom = new byte[] { 0xEF, 0xBB, 0xBF };
            byte[] aXml = Encoding.UTF8.GetBytes(szXml);
            byte[] aContent = new byte[aBom.Length + aXml.Length];
            aBom.CopyTo(aContent, 0);
            aXml.CopyTo(aContent, aBom.Length);
            this.m_Server.Publish("ServerInfo/EN/BomModel/BomModel_SKU_EN.xml", aContent);

            string szError;
            Assert.Equal(szXml, AlririoHTTP.GetXmlDataByModelSkuLang("BomModel", "SKU", "EN", out szError));
            Assert.Equal(string.Empty, szError);
        }

        [Fact]
        public void PostDataDeliversTheBody()
        {
            string szName = Guid.NewGuid().ToString() + ".bin";
            byte[] aData = Encoding.ASCII.GetBytes("posted data");

            string szError;
            Assert.Equal(0, AlririoHTTP.PostData("http://ws.vendor.example/Upload/" + szName, aData, out szError));
            Assert.Equal("0", szError);
            Assert.Equal(aData, File.ReadAllBytes(Path.Combine(this.m_Server.Root, "Upload", szName)));
        }
    }
}
