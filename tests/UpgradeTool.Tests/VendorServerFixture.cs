using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using SolneRen;
using Stubs;
using Xunit;

namespace UpgradeTool.Tests
{
    /// <summary>
    /// The vendor-server stand-in on a free loopback port, reached as the HTTP proxy
    /// </summary>
    public class VendorServerFixture : IDisposable
    {
        public const string FixpackDate = "201612011230450000";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "VendorServer-" + Guid.NewGuid().ToString());
        private readonly VendorServer m_Server;
        private readonly List<string> m_Products = new List<string>();

        public VendorServerFixture()
        {
            // Under Mono, the first Config.LoadConfig on a new machine creates the service INI,
            // then stops at File.GetAccessControl; later calls pass (Config stays as it is).
            try
            {
                new Config().LoadConfig(BrandName.ALRIRIO);
            }
            catch (PlatformNotSupportedException)
            {
            }

            int iPort = FreePort();
            this.m_Server = new VendorServer(this.Root, iPort);
            this.m_Server.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", iPort);
        }

        public static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return iPort;
        }

        /// <summary>
        /// Write a file under the server's root
        /// </summary>
        public string Publish(string szPath, byte[] aContent)
        {
            string szFullPath = Path.Combine(this.Root, szPath);
            Directory.CreateDirectory(Path.GetDirectoryName(szFullPath));
            File.WriteAllBytes(szFullPath, aContent);
            return szFullPath;
        }

        /// <summary>
        /// The ServerInfo file of a product with one node, and the product's installed version
        /// </summary>
        public string PublishProduct(string szNodeVersion, string szInstalledVersion)
        {
            string szModel = "M" + Guid.NewGuid().ToString("N");
            this.Publish(string.Format("ServerInfo/EN/{0}/{0}_SKU_EN.xml", szModel), System.Text.Encoding.UTF8.GetBytes(
                "<ServerInfo><Application><Node Name=\"" + szModel + "\" Version=\"" + szNodeVersion
                + "\" InstallFile=\"Application\\Fixpack\\" + FixpackDate + "\\Setup.exe\"/></Application></ServerInfo>"));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + szModel)
                                 .SetValue("DisplayVersion", szInstalledVersion);
            this.m_Products.Add(szModel);
            return szModel;
        }

        public void Dispose()
        {
            this.m_Server.Stop();
            foreach (string szModel in this.m_Products)
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + szModel);
            }
            Directory.Delete(this.Root, true);
        }
    }

    [CollectionDefinition("VendorServer")]
    public class VendorServerCollection : ICollectionFixture<VendorServerFixture>
    {
    }
}
