/*
 * Checks how Config.LoadConfig finds the install folder and reads its OS mapping, and that reading
 * the hidden and history lists leaves their files writable. The first test loads once before it
 * sets any InstalledPath. It then writes an ALU_Config.xml into a temp folder, points the registry
 * at that folder and loads again before calling GetOSCode. Each test undoes its registry and file
 * changes in finally.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SolneRen;
using Xunit;

namespace UpgradeTool.Tests
{
    /// <summary>
    /// Same xUnit collection as the server tests, so these never run in parallel with them, and the
    /// shared fixture has already called LoadConfig once.
    /// </summary>
    [Collection("VendorServer")]
    public class ConfigTests
    {
        private const string REG_ALU = @"SOFTWARE\Alririo\Live Updater";

        [Fact]
        public void LoadConfigFindsTheInstallFolderAndItsOSMapping()
        {
            Config oConfig = new Config();
            oConfig.LoadConfig(BrandName.ALRIRIO);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "Alririo\\Alririo Updater"), oConfig.sInstalledDir);

            // the stand-in's Win32_OperatingSystem has an empty SKU
            string szInstallDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(szInstallDir);
            Version oOS = Environment.OSVersion.Version;
            // MajorMinor and Type follow the running process, so the mapping matches this machine:
            // a 64-bit process on 10.0 writes MajorMinor 10.0 and Type 64, since IntPtr.Size is 8.
            File.WriteAllText(Path.Combine(szInstallDir, "ALU_Config.xml"), string.Format(
                "<ALU><OSMapping_VistaHigher><OS MajorMinor=\"{0}.{1}\" Type=\"{2}\" SKU=\"\">W10M</OS></OSMapping_VistaHigher></ALU>",
                oOS.Major, oOS.Minor, IntPtr.Size * 8));
            Registry.LocalMachine.CreateSubKey(REG_ALU).SetValue("InstalledPath", szInstallDir);
            try
            {
                // A second load is needed because the first one ran before the registry named this
                // folder.
                oConfig.LoadConfig(BrandName.ALRIRIO);
                Assert.Equal("W10M", oConfig.GetOSCode());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(REG_ALU);
                Directory.Delete(szInstallDir, true);
            }
        }

        [Fact]
        public void ReadingTheHiddenAndHistoryListsLeavesThemWritable()
        {
            Config oConfig = new Config();
            oConfig.LoadConfig(BrandName.ALRIRIO);
            string szItems = "<Items><Item Type=\"Driver\" Version=\"1.0\" Download=\"a.zip\" Size=\"1\"/></Items>";
            File.WriteAllText(oConfig.sHiddenFile, szItems);
            File.WriteAllText(oConfig.sHistoryFile, szItems);
            try
            {
                oConfig.GetHidden_forChk();
                oConfig.GetHistory_forChk();
                Assert.Single(oConfig.alHidden);

                // Rewriting both files fails here if either read left its file locked.
                File.WriteAllText(oConfig.sHiddenFile, "<Items/>");
                File.WriteAllText(oConfig.sHistoryFile, "<Items/>");
            }
            finally
            {
                File.Delete(oConfig.sHiddenFile);
                File.Delete(oConfig.sHistoryFile);
            }
        }
    }
}
