/*
 * Checks Program.ReadXml, which reads a fixpack info XML and writes it out as the upgrade XML with
 * its version and items intact. A malformed info XML must throw XmlException before any upgrade
 * file is written.
 */
using System;
using System.IO;
using System.Xml;
using QAUpdateEx;
using Xunit;

namespace UpgradeTool.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ReadXmlKeepsTheInfoXmlAsTheUpgradeXml()
        {
            string szFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(szFolder);
            string szInfo = Path.Combine(szFolder, Program.FixPackInfoXMLname);
            string szUpgrade = Path.Combine(szFolder, Program.UpgradeXMLname);
            File.WriteAllText(szInfo, "<FixPack Version=\"1.2.0.0\"><Item Name=\"Setup.exe\"/></FixPack>");

            Program.ReadXml(szInfo, szUpgrade, false);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(szUpgrade);
            Assert.Equal("1.2.0.0", xmlDoc.DocumentElement.GetAttribute("Version"));
            Assert.Equal("Setup.exe", xmlDoc.DocumentElement.FirstChild.Attributes["Name"].Value);
        }

        [Fact]
        public void ReadXmlThrowsOnAMalformedInfoXml()
        {
            // GetTempFileName creates an empty file, which is then given a root element that never
            // closes.
            string szInfo = Path.GetTempFileName();
            File.WriteAllText(szInfo, "<FixPack Version=\"1.2.0.0\">");
            string szUpgrade = szInfo + ".upgrade.xml";

            Assert.ThrowsAny<XmlException>(() => Program.ReadXml(szInfo, szUpgrade, false));
            // No partial upgrade file is left behind after the failure.
            Assert.False(File.Exists(szUpgrade));
        }
    }
}
