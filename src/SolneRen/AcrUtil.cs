/*
 * Declares two enumerations, one naming four brands and the other naming the fields an item record
 * can carry.
 */
using System.Management;
using System.Net.NetworkInformation;

namespace SolneRen
{
  public enum BrandName
  {
    ALRIRIO,
    GATEWAY,
    CALMELIXBELL,
    PELRAVO
  }

  public enum ItemField
  {
    TYPE,
    VERSION,
    DOWNLOAD_PATH,
    FILE_SIZE,
    REBOOT,
    CLASS,
    DISPLAY_NAME,
    INSTALL_COMMAND,

    TMP,
    DESCRIPTION,
    CURRENT_USER,
    LOCAL_PATH,
    STATUS,
    GUID,
    ACTION,
    PRIORITY,
    SNRANGE
  }
}
