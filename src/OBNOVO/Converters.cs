/*
 * Packs and unpacks 32-bit addresses: the bit number sits in bits 0–4, the index from bit 5
 * upward, a logging flag in bit 30 and a NOT flag in bit 31. The same class also turns textual
 * values into display strings or typed objects. Either the uppercased type name or a DataTypeEnum
 * value chooses the conversion. CustomStylesheetHelper keeps one static list of (module, CSS
 * index) records, shared by every caller in the process, which InsertIndex, RemoveIndex,
 * CheckExists and Clear all change or read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using static System.Net.Mime.MediaTypeNames;
using System.Globalization;
using System.Security.AccessControl;
using static OBNOVO.CustomStylesheetHelper;
using System.Drawing;

namespace OBNOVO
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state and may come in any order.
    /// </summary>
    class Converters
    {
        
        /// <summary>
        /// Walks the digits from least significant to most, with multiply holding the place value
        /// of the previous digit, so each new digit weighs twice that. For "101": '1' gives 1
        /// (multiply becomes 1), '0' adds 2*0 (multiply 2), '1' adds 4*1, giving 5. Each character
        /// is parsed as a decimal digit, so a non-digit throws FormatException.
        /// </summary>
        public static uint BinaryToDec(string BinaryStr)
        {
            int multiply = 0;
            int returnvalue = 0;
            foreach (char chr in BinaryStr.Reverse())
            {
                if (multiply != 0)
                {
                    returnvalue = returnvalue + ((multiply * 2) * Convert.ToInt32(chr.ToString()));
                    multiply = multiply * 2;
                }
                else
                {
                    returnvalue = returnvalue + Convert.ToInt32(chr.ToString());
                    multiply = 1;
                }
            }
            return Convert.ToUInt32(returnvalue);

        }


        /// <summary>
        /// Combines the fields with + rather than |, so each field must stay in its range or it
        /// carries into its neighbour. Example: bit 3, index 2, logging 1, not 0 gives 3 + 64 +
        /// 1073741824 = 1073741891.
        /// </summary>
        public static uint getAddress(uint bit, uint not, uint index, uint logging)
        {
            return bit + (index << 5) + (logging << 30) + (not << 31);
        }

        /// <summary>
        /// Packs the fields the same way as getAddress, then renders the result as eight hex digits
        /// and expands them to a 32-character binary string, most significant bit first. For bit 1
        /// and all other fields 0 it returns 31 zeros followed by a 1.
        /// </summary>
        public static string getBinaryAddress(uint bit, uint not, uint index, uint logging)
        {
            var returnAddress = bit;
            returnAddress += ((uint)index << 5);
            returnAddress += ((uint)logging << 30);
            returnAddress += ((uint)not << 31);
            return hex2binary(returnAddress.ToString("X8"));
        }

        public static string hex2binary(string hexvalue)
        {
            // Expands each hex character to its 4-bit binary form padded with zeros, so "A3"
            // becomes "10100011". A character that is not a hex digit throws FormatException.
            return string.Join(string.Empty, hexvalue.Select(c => Convert.ToString(Convert.ToUInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
        }


        /// <summary>
        /// Null or empty input gives null. A "0x" prefix, in either case, selects hexadecimal.
        /// Anything else is read as decimal after trimming. So "0x1F" and "31" both give Value 31,
        /// while "1F" without a prefix fails the decimal parse and returns null.
        /// </summary>
        public static address? FromHexString(string hex)

        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }
            else if (hex.ToUpper().StartsWith("0X"))
            {
                if (uint.TryParse(hex.ToUpper().Replace("0X", ""), NumberStyles.HexNumber, null, out var result))
                {
                    return new address()
                    {
                        Value = result
                    };
                }
                return null;
            }
            else if(uint.TryParse(hex.Trim(), out var result2))
            {
                return new address()
                {
                    Value = result2
                };
            }
            else
            {
                return null;
            }
        }




        /// <summary>
        /// Gets the Address INDEX from an BRANELOR address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint getAddressIndex(uint address)
        {
            // The mask keeps bits 0–26 (2^27 − 1), and the shift drops the 5 bit-number bits. That
            // leaves a 22-bit index, so anything packed into bits 27–29 is not returned here.
            return (address & 134217727) >> 5;
        }
        /// <summary>
        /// Gets the Address BIT from an BRANELOR address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint getAddressBit(uint address)
        {
            // Keeps the low 5 bits, so the result is always 0–31.
            return address & 31;
        }
        /// <summary>
        /// Sets the Address NOT from an BRANELOR address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint setAddressNot(uint address)
        {
            uint i = 1;
            // Adds bit 31 rather than OR-ing it in, so the input should have that bit clear. If it
            // is already set, the sum carries out of the 32-bit range.
            return address + (i << 31);
        }
        /// <summary>
        /// Gets the Address NOT from an BRANELOR address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint getAddressNot(uint address)
        {
            // 2147483648 is 1 << 31, so the result is 0 or 1.
            return (address & 2147483648) >> 31;
        }

        /// <summary>
        /// Gets the Address LOGGING from an BRANELOR address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint getAddressLogging(uint address)
        {
            // 1073741824 is 1 << 30, so the result is 0 or 1.
            return (address & 1073741824) >> 30;
        }

        public static string IPStringToIP(string ip)
        {
            if(IPAddress.TryParse(ip, out var result))
            {
                return result.ToString();
            }
            return "0.0.0.0";
        }



        /// <summary>
        /// First tries a plain decimal parse of the raw value for the type's family and, if it
        /// succeeds, returns that number as text. Only when that fails, typically because of a "0x"
        /// prefix, does it use the Convert paths below with the prefix-stripped digits. Example:
        /// "0x1F" as U8 fails uint.TryParse, then Convert.ToByte("1F", 16) gives "31".
        /// </summary>
        public static string ReturnUsableValueByType(string hexVal, string type, bool DivideDecimals = true)
        {
            if(hexVal == null)
            {
                return "";
            }

            bool isHex = hexVal.ToUpper().StartsWith("0X");

            string hexValue = hexVal.ToUpper();

            string typeup = type.ToUpper();


            bool isNumber = false;

            double doubleVal = 0d;

            uint unsignedInt = 0;

            int signedInt = 0;

            double decival = 0d;

            // Prefixed values are stripped of "0x" and trimmed. Unprefixed values pass through
            // unchanged, case included.
            string hex = isHex ? hexVal.ToUpper().Replace("0X", "").Trim() : hexVal;

            switch (typeup)
            {
                case "STRING_T":
                    return hexVal.Replace("_"," ");
                case "BOOL":
                case "BOOL_T":
                    // Only the exact string "0" is False; "", "false" and any other text give
                    // True.
                    return hexVal != "0" ? "True" : "False";
                default:
                    {
                        if (typeup.Contains("DECI"))
                        {
                            // Every type name containing DECI is parsed here as a double from the
                            // raw string. A prefixed value fails and is handled further down.
                            isNumber = double.TryParse(hexVal, out decival);
                        }
                        break;
                    }
            }


            // TIMESECSU16 is absent from this list, so even a decimal TIMESECSU16 value skips this
            // parse and reaches Convert.ToUInt16 below.
            if (typeup == "U32" || typeup == "U16" || typeup == "U8" || typeup == "MSUSERLEVEL" || typeup == "DAYSECSU32" || typeup == "TIMESECSU32")
            {
                isNumber = uint.TryParse(hexVal, out unsignedInt);
            }
            else if (typeup == "S32" || typeup == "S16" || typeup == "S8")
            {
                isNumber = int.TryParse(hexVal, out signedInt);
            }
            else if(typeup == "HEXU16")
            {
                short shortval;
                // The value is parsed as a signed short only to test that it is decimal; the
                // original string is what gets returned.
                isNumber = short.TryParse(hexVal, out shortval);
            }



            if (isNumber == true)
            {
                if(typeup == "HEXU16")
                {
                    return hexVal;
                }
                else 
                if (typeup.Contains("DECI"))
                {
                    double ret = 0d;
                    if (DivideDecimals)
                    {
                        // Decimal-scaled types store tenths, so "123" becomes 12.3 and is
                        // formatted with one decimal place in the current culture.
                        ret = decival / 10f;
                        return ret.ToString("F1");
                    }
                    // Without division the parsed double is returned in its default text form, for
                    // example "123".
                    return (ret  = decival).ToString();
                }
                else if(typeup == "S32" || typeup == "S16" || typeup == "S8")
                {
                    return signedInt.ToString();
                }
                else 
                {
                    // The width is not checked on this path: "300" as U8 parses as a uint and
                    // comes back as "300".
                    return unsignedInt.ToString();
                }

            }
            else if (typeup == "U32" || typeup == "U16" || typeup == "U8" || typeup == "MSUSERLEVEL" || typeup == "DAYSECSU32" || typeup == "TIMESECSU32" || typeup == "TIMESECSU16")
            {
                if(typeup == "U8" || typeup == "MSUSERLEVEL")
                {
                    return (isHex ? Convert.ToByte(hex, 16) : Convert.ToByte(hex)).ToString();
                }
                else if(typeup == "U16" || typeup == "TIMESECSU16")
                {
                    return (isHex ? Convert.ToUInt16(hex, 16) : Convert.ToUInt16(hex)).ToString();
                }
                else if (typeup == "U32" || typeup == "DAYSECSU32" || typeup == "TIMESECSU32")
                {
                    return (isHex ? Convert.ToUInt32(hex, 16) : Convert.ToUInt32(hex)).ToString();
                }

            }
            // IPADDRESS values containing a dot are returned unchanged. Those without a dot fall
            // through to the final else and also come back unchanged.
            if (typeup == "IPADDRESS" && hex.Contains("."))
            {
                return hex;
            }
            else if (typeup == "S32" || typeup == "S16" || typeup == "S8")
            {

                // Hex digits are read as two's complement at the declared width, so "0xFF" as S8
                // gives "-1".
                if (typeup == "S8")
                {
                    return (isHex ? Convert.ToSByte(hex, 16) : Convert.ToSByte(hex)).ToString();
                }
                else if (typeup == "S16")
                {
                    return (isHex ? Convert.ToInt16(hex, 16) : Convert.ToInt16(hex)).ToString();
                }
                else if (typeup == "S32")
                {
                    return (isHex ? Convert.ToInt32(hex, 16) : Convert.ToInt32(hex)).ToString();
                }

            }
            // Only prefixed values usually get here, since decimal DECI values returned earlier.
            // Every DECIU width is converted as UInt32, so "0x7B" gives 123 and then "12.3".
            if (typeup.Contains("DECIU"))
            {
                doubleVal = Convert.ToDouble((isHex ? Convert.ToUInt32(hex, 16) : Convert.ToUInt32(hex)));
                if (DivideDecimals)
                {
                    doubleVal = doubleVal / 10f;
                    return doubleVal.ToString("F1");
                }
                return doubleVal.ToString();
            }
            else if (typeup.Contains("DECIS"))
            {

                // Type names containing DECIS other than these three leave doubleVal at 0 and
                // return "0.0" or "0". "0xFF" as DECIS8 gives -1, then "-0.1".
                if (typeup == "DECIS8")
                {
                    doubleVal = Convert.ToDouble((isHex ? Convert.ToSByte(hex, 16) : Convert.ToSByte(hex)));
                }
                if (typeup == "DECIS16")
                {
                    doubleVal = Convert.ToDouble((isHex ? Convert.ToInt16(hex, 16) : Convert.ToInt16(hex)));
                }
                if (typeup == "DECIS32")
                {
                    doubleVal = Convert.ToDouble((isHex ? Convert.ToInt32(hex, 16) : Convert.ToInt32(hex)));
                }

                if (DivideDecimals)
                {
                    doubleVal = doubleVal / 10f;
                    return doubleVal.ToString("F1");
                }
                return doubleVal.ToString();

            }

            else
            {
                // Unknown type names, IPADDRESS without a dot and HEXU16 values that are not
                // decimal (such as "0x1F") are all returned exactly as given.
                return hexVal;
            }
        }

        /// <summary>
        /// Maps each DataTypeEnum member to a typed CLR value. A failed TryParse is ignored and
        /// leaves the default (0), so bad text reads as zero. Members without a case return null.
        /// </summary>
        public static object ReturnUsableValueByType(string value, DataTypeEnum type)
        {
            switch (type)
            {
                case DataTypeEnum.u8:
                case DataTypeEnum.enum_t:
                case DataTypeEnum.msUserLevel:
                    byte byteVal;
                    byte.TryParse(value, out byteVal);
                    return byteVal;

                case DataTypeEnum.u16:
                case DataTypeEnum.timeSecsU16:
                case DataTypeEnum.branelorScreenID:
                    ushort ushortVal;
                    ushort.TryParse(value, out ushortVal);

                    return ushortVal;

                case DataTypeEnum.u32:
                case DataTypeEnum.daySecsU32:
                case DataTypeEnum.timeSecsU32:
                    uint uintVal;
                    uint.TryParse(value, out uintVal);
                    return uintVal;

                case DataTypeEnum.s8:
                    sbyte sbyteVal;
                    sbyte.TryParse(value, out sbyteVal);
                    return sbyteVal;

                case DataTypeEnum.s16:
                    short shortVal;
                    short.TryParse(value, out shortVal);
                    return shortVal;

                case DataTypeEnum.s32:
                    int intVal;
                    int.TryParse(value, out intVal);
                    return intVal;

                case DataTypeEnum.deciU32:
                case DataTypeEnum.deciU16:
                case DataTypeEnum.deciU8:
                case DataTypeEnum.timeSecsDeciU16:
                    double doubleValu;
                    double.TryParse(value, out doubleValu);
                    // Unsigned deci types are parsed as a double and then divided, so "123" gives
                    // 12.3 with no width check.
                    doubleValu /= 10;
                    return doubleValu;

                case DataTypeEnum.deciS8:
                    sbyte deciSbyte;
                    sbyte.TryParse(value, out deciSbyte);
                    // Signed deci types parse at their declared width first, so an out-of-range
                    // value such as "200" as deciS8 becomes 0 before dividing.
                    return deciSbyte / 10d;

                case DataTypeEnum.deciS16:
                    short shortVals;
                    short.TryParse(value, out shortVals);
                    return shortVals / 10d;

                case DataTypeEnum.deciS32:
                    int intVals;
                    int.TryParse(value, out intVals);
                    return intVals / 10d;

                case DataTypeEnum.hexU8:
                    byte hexu8;
                    // Strips a "0x" prefix in either case, then parses as hex, so "0xff" gives
                    // 255.
                    byte.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out hexu8);
                    return hexu8;
                case DataTypeEnum.hexU16:
                    ushort hexu16;
                    ushort.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out hexu16);
                    return hexu16;
                case DataTypeEnum.hexU32:
                    uint hexu32;
                    uint.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out hexu32);
                    return hexu32;

                case DataTypeEnum.bool_t:
                case DataTypeEnum.msStyleGroup:
                    // Any value but the exact string "0" yields true, including null.
                    return value == "0" ? false : true;

                case DataTypeEnum.colour:
                case DataTypeEnum.hsColour:
                    int colourVal;
                    // Color.FromArgb(int) takes the top byte as alpha. So "FFFF0000" parses to
                    // -65536 and gives opaque red, while "0xFF0000" gives red with alpha 0.
                    int.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out colourVal);
                    return Color.FromArgb(colourVal);


                case DataTypeEnum.buttonGroup:
                case DataTypeEnum.globalOPFuncIDsChan:
                case DataTypeEnum.globalOPFuncIDs:
                case DataTypeEnum.branelorButtonIDs:
                case DataTypeEnum.arrU16:
                    // Reads a comma-separated list and skips entries that fail to parse, so
                    // "1,x,3" gives {1, 3} and null gives an empty array.
                    List<ushort> arrayVal = new List<ushort>();
                    if (value != null)
                    {
                        foreach (string arr in value.Split(new char[] { ',' }))
                        {
                            ushort entry;
                            if (ushort.TryParse(arr, out entry))
                            {
                                arrayVal.Add(entry);
                            }
                        }
                    }
                    return arrayVal.ToArray();

                case DataTypeEnum.string_t:
                    return value;


                default:
                    break;
            }
            return null;
        }

        public static int getTypeNumber(string TypeName)
        {
            DataTypeEnum result;
            // Matches enum names case-insensitively, and Enum.TryParse also accepts numeric
            // strings. Anything unmatched gives -1.
            if (Enum.TryParse(TypeName, true, out result))
                return (int)result;
            else
                return -1;



        }

        public static DataTypeEnum getTypeName(int TypeNumber)
        {



            // The cast does not check that the number is a defined member; an undefined number
            // produces an enum value with no name.
            return (DataTypeEnum)TypeNumber;
        }


    }





    /// <summary>
    /// Tracks which CSS indices each module has claimed, in one static list shared by all callers.
    /// </summary>
    public class CustomStylesheetHelper
    {
        /// <summary>
        /// Initialized once and never reassigned in the code shown, so the null checks below always
        /// find it set.
        /// </summary>
        private static List<CustomStyleSheetRecord> usedCSSIndices = new List<CustomStyleSheetRecord>();

        /// <summary>
        /// Record class for storing the CSS index and  module.
        /// </summary>
        public class CustomStyleSheetRecord
        {
            public int ModuleID { get; set; }
            public int CSSIndex { get; set; }
        }
        
        /// <summary>
        /// Inserts a CSS index into the list of used indices.
        /// </summary>
        /// <param name="index">The CSS index.</param>
        /// <param name="moduleID">The module ID.</param>
        public static void InsertIndex(int index, int moduleID)
        {

            // No duplicate check happens here, so the same (index, module) pair can be stored more
            // than once. Call CheckExists first if each index should be claimed only once.
            var add = new CustomStyleSheetRecord();


            add.CSSIndex = index;
            add.ModuleID = moduleID;
                

            usedCSSIndices.Add(add);
        }
        
        /// <summary>
        /// Removes a CSS index from the list of used indices.
        /// </summary>
        /// <param name="index">The CSS index.</param>
        /// <param name="moduleID">The module ID.</param>
        public static void RemoveIndex(int index, int moduleID)
        {
            if(usedCSSIndices != null)
            {
                // Find returns the first match, so each call removes a single record even when
                // duplicates exist. An unmatched pair is ignored.
                CustomStyleSheetRecord match = usedCSSIndices.Find(x => x.CSSIndex == index && x.ModuleID == moduleID);
                if (match != null)
                {
                    usedCSSIndices.Remove(match);
                }
            }

        }
        
        /// <summary>
        /// Gets the list of used CSS indices.
        /// </summary>
        /// <returns>The list of custom style sheet records.</returns>
        public static List<CustomStyleSheetRecord> GetList()
        {
            if (usedCSSIndices != null)
            {
                // Returns the live list rather than a copy, so changes made by a caller alter the
                // shared registry.
                return usedCSSIndices;
            }
            return null;
        }
        
        /// <summary>
        /// Checks whether a specific CSS index already exists.
        /// </summary>
        /// <param name="index">The CSS index.</param>
        /// <returns>True if the index exists, false otherwise.</returns>
        public static bool CheckExists(int index)
        {
            if(usedCSSIndices != null)
            {
                // Matches on the index alone, across all modules, so an index held by any module
                // counts as existing.
                return usedCSSIndices.Exists(x => x.CSSIndex == index);
            }
            return false;
        }
        
        /// <summary>
        /// Clears the list of used CSS indices.
        /// </summary>
        public static void Clear()
        {
            // Drops every module's records at once.
            usedCSSIndices.Clear();
        }
    }
}
