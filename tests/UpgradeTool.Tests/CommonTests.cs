/*
 * Tests Common's version comparison, its splitting of a command line into file and parameters, and
 * repeated web checks made through the VendorServer fixture.
 */
using System.Text;
using SolneRen;
using Xunit;

namespace UpgradeTool.Tests
{
    [Collection("VendorServer")]
    public class CommonTests
    {
        private readonly VendorServerFixture m_Server;

        public CommonTests(VendorServerFixture oServer)
        {
            this.m_Server = oServer;
        }

        [Fact]
        public void IsVersionNewerComparesSectionBySection()
        {
            // The third section, 1 against 0, decides the result before the fourth section, 0
            // against 1000, is compared.
            Assert.True(Common.IsVersionNewer("1.0.1.0", "1.0.0.1000"));
            Assert.False(Common.IsVersionNewer("1.0.0.1000", "1.0.1.0"));
        }

        [Fact]
        public void SplitFileCmdSplitsAfterTheFilesExtension()
        {
            string szParam;
            // The path ends after ".exe", and the rest, with the leading space dropped, becomes
            // the parameters.
            Assert.Equal(@"C:\Setup\setup.exe", Common.SplitFileCmd(@"C:\Setup\setup.exe -s -f C:\Temp\a.inf", out szParam));
            Assert.Equal(@"-s -f C:\Temp\a.inf", szParam);
            // With no extension, the split falls at the first space.
            Assert.Equal("cmd", Common.SplitFileCmd("cmd /c dir", out szParam));
            Assert.Equal("/c dir", szParam);
        }

        [Fact]
        public void RepeatedWebChecksReleaseTheirConnections()
        {
            this.m_Server.Publish("public/home.jsp", Encoding.ASCII.GetBytes("<html/>"));
            // Three calls in a row should each succeed; connections that are never released could
            // make the later calls fail.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Common.CheckNetwork());
            }
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Common.WebResponseTime("http://www.vendor.example/public/home.jsp") < 9999);
            }
        }
    }
}
