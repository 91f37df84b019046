/*
 * Exercises LiveUpdate against the shared fixture's HTTP server, which the process reaches through
 * WebRequest.DefaultWebProxy. Each lookup first publishes a product, so GetLiveUpdateURL can
 * compare the node version with the installed version and return relative fixpack paths.
 * DownloadLiveUpdate then fetches one of them into a folder, returns a DownloadResult as an int
 * and sets the static CurrentFixpackPath. The cancel test swaps the process-wide proxy, which is
 * one reason the class stays in the serial collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QAUpdateEx;
using Xunit;

namespace UpgradeTool.Tests
{
    [Collection("VendorServer")]
    public class LiveUpdateTests
    {
        private readonly VendorServerFixture m_Server;

        public LiveUpdateTests(VendorServerFixture oServer)
        {
            this.m_Server = oServer;
        }

        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "Fixpack-" + Guid.NewGuid().ToString());
        }

        private FixPackPath LookUpNewerFixpack()
        {
            // The node version is newer than the installed one, under a fresh model name, so each
            // lookup gets its own ServerInfo file and registry entry.
            string szModel = this.m_Server.PublishProduct("1.2.0.0", "1.1.0.0");
            return LiveUpdate.GetLiveUpdateURL(szModel, "SKU", "EN", szModel);
        }

        private void PublishFixpackB(byte[] aZip)
        {
            // The file sits at GDFiles/ plus the relative path that the lookup returns for fixpack
            // B.
            this.m_Server.Publish("GDFiles/application/fixpack/" + VendorServerFixture.FixpackDate + "/Fixpack-B.zip", aZip);
        }

        private static byte[] BuildFixpackZip()
        {
            MemoryStream oStream = new MemoryStream();
            using (ZipArchive oZip = new ZipArchive(oStream, ZipArchiveMode.Create))
            {
                using (StreamWriter oWriter = new StreamWriter(oZip.CreateEntry(Program.InstallerName).Open()))
                {
                    oWriter.Write("installer");
                }
                using (StreamWriter oWriter = new StreamWriter(oZip.CreateEntry(Program.FixPackInfoXMLname).Open()))
                {
                    oWriter.Write("<FixPack Version=\"1.2.0.0\"/>");
                }
            }
            // ToArray runs after the archive is disposed, because the zip's central directory is
            // only written then; ToArray still works on a closed MemoryStream.
            return oStream.ToArray();
        }

        [Fact]
        public void LookupFindsOnlyANewerFixpack()
        {
            FixPackPath oPath = this.LookUpNewerFixpack();
            // From the InstallFile Application\Fixpack\<date>\Setup.exe, the lookup derives a
            // lower-case folder with forward slashes and two zip names inside it.
            Assert.Equal("application/fixpack/" + VendorServerFixture.FixpackDate + "/Fixpack-B.zip", oPath.szFixpackB);
            Assert.Equal("application/fixpack/" + VendorServerFixture.FixpackDate + "/Fixpack-D.zip", oPath.szFixpackD);

            // Equal versions mean there is nothing newer, so both paths are null.
            string szModel = this.m_Server.PublishProduct("1.2.0.0", "1.2.0.0");
            oPath = LiveUpdate.GetLiveUpdateURL(szModel, "SKU", "EN", szModel);
            Assert.Null(oPath.szFixpackB);
            Assert.Null(oPath.szFixpackD);
        }

        [Fact]
        public void LookupThrowsWhenTheServerHasNoServerInfo()
        {
            Exception oError = Assert.ThrowsAny<Exception>(() => LiveUpdate.GetLiveUpdateURL("NoSuchModel", "SKU", "EN", "NoSuchModel"));
            // A failed lookup throws instead of returning null, and the message starts with the
            // HTTP status.
            Assert.StartsWith("503 ", oError.Message);
        }

        [Fact]
        public void DownloadAsProgramJoinsItFinishesAndUnzips()
        {
            this.PublishFixpackB(BuildFixpackZip());
            FixPackPath oPath = this.LookUpNewerFixpack();
            string szFolder = NewFolder();

            // The second pass reuses the same folder, so a repeated download must also finish and
            // replace the earlier result.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal((int)DownloadResult.Finish, LiveUpdate.DownloadLiveUpdate(oPath.szFixpackB, szFolder));
                Assert.Equal(Path.Combine(szFolder, "BUnzip"), LiveUpdate.CurrentFixpackPath);
                Assert.Equal("installer", File.ReadAllText(Path.Combine(LiveUpdate.CurrentFixpackPath, Program.InstallerName)));
                Assert.True(File.Exists(Path.Combine(LiveUpdate.CurrentFixpackPath, Program.FixPackInfoXMLname)));
                // Afterwards the folder holds only BUnzip, with no downloaded zip left beside it.
                Assert.Equal(new[] { LiveUpdate.CurrentFixpackPath }, Directory.GetFileSystemEntries(szFolder));
            }
            Directory.Delete(szFolder, true);
        }

        [Fact]
        public void DownloadOfAMissingOrBrokenZipIsADisconnect()
        {
            FixPackPath oPath = this.LookUpNewerFixpack();
            string szFolder = NewFolder();

            Assert.Equal((int)DownloadResult.Accidentally_Disconnect,
                         LiveUpdate.DownloadLiveUpdate(oPath.szFixpackB.Replace(VendorServerFixture.FixpackDate, "missing"), szFolder));

            // Four bytes that are not a zip give the same result as a missing file.
            this.PublishFixpackB(new byte[] { 1, 2, 3, 4 });
            Assert.Equal((int)DownloadResult.Accidentally_Disconnect, LiveUpdate.DownloadLiveUpdate(oPath.szFixpackB, szFolder));
            Directory.Delete(szFolder, true);
        }

        [Fact]
        public void CancelDuringADownloadIsAUserCancel()
        {
            FixPackPath oPath = this.LookUpNewerFixpack();
            string szFolder = NewFolder();

            // a proxy that takes the connection and never answers: the job is surely under way
            IWebProxy oServerProxy = WebRequest.DefaultWebProxy;
            TcpListener oSilent = new TcpListener(IPAddress.Loopback, 0);
            oSilent.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)oSilent.LocalEndpoint).Port);
            try
            {
                int iRet = -1;
                // The download blocks, so it runs on its own thread; iRet stays -1 if the thread
                // never assigns it.
                Thread oDownload = new Thread(() => iRet = LiveUpdate.DownloadLiveUpdate(oPath.szFixpackB, szFolder));
                oDownload.Start();
                // AcceptTcpClient returns only once the download has connected, so the cancel
                // below arrives mid-transfer; the client stays open until the thread has ended.
                using (TcpClient oClient = oSilent.AcceptTcpClient())
                {
                    LiveUpdate.ToDo(BitsAction.Cancel);
                    oDownload.Join();
                }
                Assert.Equal((int)DownloadResult.User_Cancel, iRet);
            }
            finally
            {
                oSilent.Stop();
                WebRequest.DefaultWebProxy = oServerProxy;
            }
            Directory.Delete(szFolder, true);
        }
    }
}
