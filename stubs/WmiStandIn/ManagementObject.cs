/******************************************************************************
    Stand-in for System.Management (WMI) on machines without Windows.

    Mono's own System.Management throws NotImplementedException, so SolneRen
    and UpgradeTool reference this assembly (WmiStandIn) in its place when
    they are built off Windows. It holds only the types and members that
    Config and MainWindow.GetBrandName call, and answers from this machine:

        Win32_ComputerSystem   Model, Manufacturer     /sys/class/dmi/id
        Win32_BIOS             SerialNumber,
                               SMBIOSBIOSVersion       /sys/class/dmi/id
        Win32_OperatingSystem  Caption                 /etc/os-release
                               OperatingSystemSKU      empty (Linux has none)
        Win32_LogicalDisk      FreeSpace               the root file system

    A value that the machine does not have is an empty string.
******************************************************************************/
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly string m_szClass;
        private PropertyDataCollection m_Properties = new PropertyDataCollection();

        /// <summary>
        /// path: "win32_logicaldisk.deviceid=\"c:\"" or a class name
        /// </summary>
        public ManagementObject(string path)
        {
            this.m_szClass = path.Split('.')[0];
        }

        public PropertyDataCollection Properties
        {
            get { return this.m_Properties; }
        }

        public object this[string propertyName]
        {
            get { return this.m_Properties[propertyName].Value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }

        public void Get()
        {
            this.m_Properties = new PropertyDataCollection();
            switch (this.m_szClass.ToLowerInvariant())
            {
                case "win32_computersystem":
                    this.m_Properties.Add("Model", ReadDmi("product_name"));
                    this.m_Properties.Add("Manufacturer", ReadDmi("sys_vendor"));
                    break;
                case "win32_bios":
                    this.m_Properties.Add("SerialNumber", ReadDmi("product_serial"));
                    this.m_Properties.Add("SMBIOSBIOSVersion", ReadDmi("bios_version"));
                    break;
                case "win32_operatingsystem":
                    this.m_Properties.Add("Caption", ReadOsCaption());
                    this.m_Properties.Add("OperatingSystemSKU", string.Empty);
                    break;
                case "win32_logicaldisk":
                    this.m_Properties.Add("FreeSpace", (ulong)new DriveInfo("/").AvailableFreeSpace);
                    break;
                default:
                    throw new ArgumentException("Invalid class " + this.m_szClass);
            }
        }

        private static string ReadDmi(string szName)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", szName)).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string ReadOsCaption()
        {
            try
            {
                foreach (string szLine in File.ReadAllLines("/etc/os-release"))
                {
                    if (szLine.StartsWith("PRETTY_NAME="))
                    {
                        return szLine.Substring("PRETTY_NAME=".Length).Trim('"');
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }

    public class ManagementClass
    {
        private readonly string m_szClass;

        /// <summary>
        /// path: "\\machine\root\cimv2:Win32_BIOS"
        /// </summary>
        public ManagementClass(string path)
        {
            this.m_szClass = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(this.m_szClass);
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string m_szClass;

        /// <summary>
        /// queryString: "select * from Win32_ComputerSystem"
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            string[] saWords = queryString.Trim().Split(' ');
            this.m_szClass = saWords[saWords.Length - 1];
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(this.m_szClass);
        }

        // nothing to release: the answers are read from files at once
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The single instance of a class on this machine
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementObject[] m_aObjects;

        internal ManagementObjectCollection(string szClass)
        {
            ManagementObject oObject = new ManagementObject(szClass);
            oObject.Get();
            this.m_aObjects = new ManagementObject[] { oObject };
        }

        public IEnumerator GetEnumerator()
        {
            return this.m_aObjects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> m_Properties =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string szName, object oValue)
        {
            this.m_Properties[szName] = new PropertyData(oValue);
        }

        public PropertyData this[string propertyName]
        {
            get { return this.m_Properties[propertyName]; }
        }
    }

    public class PropertyData
    {
        private readonly object m_Value;

        internal PropertyData(object oValue)
        {
            this.m_Value = oValue;
        }

        public object Value
        {
            get { return this.m_Value; }
        }
    }
}
