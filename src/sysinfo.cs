/*
 * Defines byte constants grouped by name prefix, plus a DataSet field and a lookup that turns a
 * string into an mcu_type member. The constant groups reuse the same numbers, so a value only has
 * meaning with its own prefix. The lookup matches the text against each enum member's name and
 * falls back to INVALID.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;

using System.Runtime.CompilerServices;
using System.Resources;
using System.Windows.Forms;
using static eHexConst;

public partial class sysinfo
{
  /// <summary>
  /// Values repeat across prefixes (s3_5_nvm_pages, s6_time and s7_time are all 15), so only
  /// constants sharing a prefix belong together; the bib_ values run up to 126 and the aib_ values
  /// from 128 to 254.
  /// </summary>
  public const byte sx_search = 0,
             sx_sys_ver = 8,
             sx_app_client_code = 9,
             sx_app_product_code = 10,
             sx_boot_client_code = 11,
             sx_boot_product_code = 12,
             sx_ver_major = 13,
             sx_ver_minor = 14,
             s3_5_nvm_pages = 15,
             s3_5_nvm_copies = 16,
             s3_5_time = 17,
             s3_5_date = 25,
             s3_end = 52,
             s5_flags = 36,
             s5_end = 53,
             s6_time = 15,
             s6_date = 23,
             s6_flags = 34,
             s6_type_variant = 35,
             s6_end = 51,
             s7_time = 15,
             s7_date = 23,
             s7_flags = 34,
             s7_app_start_0 = 35,
             s7_app_start_1 = 36,
             s7_app_start_2 = 37,
             s7_app_start_3 = 38,
             s7_app_end_0 = 39,
             s7_app_end_1 = 40,
             s7_app_end_2 = 41,
             s7_app_end_3 = 42,
             b1_client_code = 9,
             b1_product_code = 10,
             b1_ver_major = 11,
             b1_ver_minor = 12,
             b1_time = 13,
             b1_date = 21,
             b1_flags = 32,
             bib_search = 0,
             bib_sys_ver = 8,
             bib_mhe_client_code = 9,
             bib_mhe_product_code = 10,
             bib_hardware_version_major = 11,
             bib_hardware_version_minor = 12,
             bib_time = 13,
             bib_date = 21,
             bib_serial = 32,
             bib_processor = 48,
             bib_app_start = 64,
             bib_mcu_flash = 68,
             bib_mcu_ram = 72,
             bib_mcu_page = 76,
             bib_crc = 126,
             aib_mhe_client_code = 128,
             aib_mhe_product_code = 129,
             aib_firmware_version_major = 130,
             aib_firmware_version_minor = 131,
             aib_time = 132,
             aib_date = 140,
             aib_nvm_hi = 251,
             aib_nvm_lo = 252,
             aib_nvm_copies = 253,
             aib_crc = 254;

  /// <summary>
  /// Declared without an initializer, so it holds null until assigned.
  /// </summary>
  public DataSet GALLATROData;

  /// <summary>
  /// The match is exact and case-sensitive, so "invalid" does not match INVALID; null, empty or
  /// unknown text also ends at the INVALID fallback.
  /// </summary>
  public static mcu_type MCUFromString(string Value)
  {
    // Each call walks every enum value in turn, with no caching.
    foreach (mcu_type mcu in System.Enum.GetValues(typeof(mcu_type)))
    {
      if (mcu.ToString() == Value)
      {
        return mcu;
      }
    }
    return mcu_type.INVALID;
  }
}
