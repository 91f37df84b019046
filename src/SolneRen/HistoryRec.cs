/*
 * Holds one record in public fields, with every string field starting empty rather than null.
 */
namespace SolneRen 
{
    /// <summary>
    /// HistoryRec
    /// </summary>
    public class HistoryRec
    {
        /// <summary>
        /// Unlike the string fields, this array starts null, so check it before reading its length
        /// or elements.
        /// </summary>
        public string[] m_saNodeInfo = null;
        public string m_szOpDate = string.Empty;
        public string m_szOpDateDetail = string.Empty;
        public string m_szReInstallable = string.Empty;
        public string m_szHide = string.Empty;
        public string m_szLocalFilePath = string.Empty;
    }
}
