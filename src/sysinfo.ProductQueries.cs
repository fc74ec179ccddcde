/*
 * Keeps a catalogue of firmware products in the INFO and KEYS tables of GALLATROData, and reads
 * build details out of raw sysinfo blocks in flash images. AddProduct and add_key fill the tables.
 * Both key each row by a customer byte and a product byte, which are the high and low bytes of a
 * 16-bit product code. get_prod, isValidBoot and get_programmingInterfaces query the tables with
 * "CUST=.. AND PROD=.." filters and follow HOSTCUST/HOSTPROD links from embedded images to their
 * hosts. The static readers pick field offsets from a version byte at Offset+8, and product_info
 * and build_info carry the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;

public partial class sysinfo
    {

    /// <summary>
    /// Define a Product 
    /// </summary>
    /// <param name="Description">A simple text description of the product</param>
    /// <param name="Name">File name of the firmware image.</param>
    /// <param name="Product">Product enumerator</param>
    /// <param name="MCU">MCU type</param>
    /// <param name="Start">Offset in FLASH for the program start</param>
    /// <param name="End">Offset in FLASH of the last byte in the image</param>
    /// <param name="HostBoot">The host product code for the boot monitor stored in the Boot monitor sysinfo table</param>
    /// <param name="speed">Baud rate</param>
    /// <param name="programInterface">Interfaces that can be used to program the product</param>
    private void AddProduct(string Description, string Name,
        eHexConst.prod Product, eHexConst.mcu_type MCU, uint Start, uint End, eHexConst.prod HostBoot, uint speed = 115200,
        ProgramInterfaceFlags programInterface = ProgramInterfaceFlags.None)
        {
        // The 16-bit product code is split into its high byte (customer) and low byte (product);
        // for example 0x0312 gives cust 3 and prod 0x12. The host boot code is split the same way,
        // and these are the CUST/PROD values every query in this class filters on.
        byte cust = (byte)(((ushort)Product) >> 8);
        byte prod = (byte)((ushort)Product);
        byte hostCust = (byte)(((ushort)HostBoot) >> 8);
        byte hostProd = (byte)((ushort)HostBoot);
        uint pstart = Start % 16;
        uint pend = (End+1) % 16;

        DataTable T;
        T = GALLATROData.Tables["INFO"];


        DataRow NewRow = T.NewRow();
        NewRow["CUST"] = cust;
        NewRow["PROD"] = prod;
        NewRow["MHEID"] = (ushort)Product;
        // An empty description falls back to the file name, so LONGNAME, which get_prod returns as
        // Description, is never left blank by this method.
        if (Description == "")
            NewRow["LONGNAME"] = Name;
        else
            NewRow["LONGNAME"] = Description;
        NewRow["FILENAME"] = Name;
        // MCU is stored as the enum member's name, so get_prod has to turn the string back into a
        // value with MCUFromString.
        NewRow["MCU"] = MCU.ToString();
        NewRow["START"] = Start;
        NewRow["END"] = End;
        NewRow["HOSTCUST"] = hostCust;
        NewRow["HOSTPROD"] = hostProd;
        NewRow["BAUD"] = speed;
        NewRow["INTERFACE"] = (uint)programInterface;
        // No check for an existing CUST/PROD pair is made here; get_prod reads only the first
        // matching row, while isValidBoot and get_programmingInterfaces look at every match.
        T.Rows.Add(NewRow);

        }

    /// <summary>
    /// Replaces the key (and optional IV) for one customer/product pair, leaving one KEYS row for
    /// that pair after the call.
    /// </summary>
    public void add_key(eHexConst.cust CustomerCode, byte prod, byte[] new_key, byte[] new_iv = null)
        {
        DataTable T;
        DataRow NewRow;


        T = GALLATROData.Tables["KEYS"];
        //first delete any matching rows!
        string searchData = "CUST=" + ((byte)CustomerCode).ToString() + " AND PROD=" + prod.ToString();
        DataRow[] rows = T.Select(searchData);
        foreach (DataRow row in rows)
            row.Delete();
        // Rows marked by Delete stay in the table until AcceptChanges, so this call removes them
        // before the new row is added.
        T.AcceptChanges();

        //and then insert a new row

        NewRow = T.NewRow();
        NewRow["CUST"] = (byte)CustomerCode;
        NewRow["PROD"] = prod;
        NewRow["KEY"] = new_key;
        // When no IV is given, get_prod checks for DBNull in this column before it reads an IV.
        NewRow["IV"] = new_iv;
        T.Rows.Add(NewRow);
        T.AcceptChanges();
        }

    /// <summary>
    /// The high byte of the product code becomes the customer code and the low byte the product.
    /// For example 0x0312 calls the main overload with customer 3 and product 0x12, with no IV.
    /// </summary>
    public void add_key(eHexConst.prod ProductCode, byte[] new_key)
        {

        ushort full = (ushort)ProductCode;
        add_key((eHexConst.cust)(full >> 8), (byte)full, new_key);
        }


    /// <summary>
    /// Same split as the key-only overload, but also stores an IV for the pair.
    /// </summary>
    public void add_key_iv(eHexConst.prod ProductCode, byte[] new_key, byte[] new_iv)
        {

        ushort full = (ushort)ProductCode;
        add_key((eHexConst.cust)(full >> 8), (byte)full, new_key, new_iv);
        }


    /// <summary>
    /// Returns the eHexConst.cust member name for the byte; a byte with no matching member comes
    /// back as its decimal number.
    /// </summary>
    public string get_cust_string(byte CustCode)
        {
        return ((eHexConst.cust)CustCode).ToString();
        }

    /// <summary>
    /// Looks the pair up through get_prod and returns its LONGNAME text.
    /// </summary>
    public string get_prod_desc(byte Cust, byte Prod)
        {
        product_info p = get_prod(Cust, Prod);

        return p.Description;
        }


    /// <summary>
    /// Splits the 16-bit id as AddProduct does; for example 0x0312 looks up customer 3, product
    /// 0x12.
    /// </summary>
    public string get_prod_desc(ushort ProductId)
        {
        byte cust = (byte)(ProductId >> 8);
        byte prod = (byte)ProductId;
        product_info p = get_prod(cust, prod);

        return p.Description;
        }


    /// <summary>
    /// Converts the enum to its customer/product bytes and defers to the byte overload.
    /// </summary>
    public product_info get_prod(eHexConst.prod Product)
        {
        byte cust = (byte)(((ushort)Product) >> 8);
        byte prod = (byte)((ushort)Product);

        return get_prod(cust, prod);
        }


    /// <summary>
    /// Builds a product_info from the first INFO row for the pair, then adds the key and IV from
    /// KEYS if a row exists there. Returns null when INFO has no match.
    /// </summary>
    public product_info get_prod(byte cust_value, byte prod_value)
        {

        product_info RTN = new product_info();
        DataTable T;
        DataRow[] Res;
        string qry;


        T = GALLATROData.Tables["INFO"];


        // The same filter text is reused against KEYS below, so both tables need CUST and PROD
        // columns.
        qry = "CUST=" + cust_value.ToString() + " AND PROD=" + prod_value.ToString();
        Res = T.Select(qry);
        if (Res.Length != 0)
            {
            RTN.Description = Res[0]["LONGNAME"].ToString();
            RTN.Name = Res[0]["FILENAME"].ToString();
            RTN.MCU = MCUFromString(Res[0]["MCU"].ToString());
            // These are unboxing casts, so PROD, CUST, HOSTPROD and HOSTCUST must hold byte
            // values, and START, END and BAUD must hold uint values, or the cast throws.
            RTN.Prod = (byte)Res[0]["PROD"];
            RTN.Cust = (byte)Res[0]["CUST"];
            RTN.HostProd = (byte)Res[0]["HOSTPROD"];
            RTN.HostCust = (byte)Res[0]["HOSTCUST"];
            RTN.Start = (uint)Res[0]["START"];
            RTN.End = (uint)Res[0]["END"];
            RTN.baud = (uint)Res[0]["BAUD"];


            T = GALLATROData.Tables["KEYS"];
            Res = T.Select(qry);
            if (Res.Length != 0)
                {
                RTN.Key = (byte[])Res[0]["KEY"];
                // A missing IV comes back as DBNull; in that case IV keeps the null set by the
                // product_info constructor.
                if (Res[0]["IV"].GetType().Name != "DBNull")
                    RTN.IV = (byte[])Res[0]["IV"];
                }
            return RTN;
            }
        else
            {
            // Callers must check for null; a product that is not in INFO gives no partial object.
            return null;
            }

        }


    /// <summary>
    /// Walks host links from the application row: if its host has START 0, that host is the boot
    /// monitor compared with the target. If the host is embedded (nonzero START), its own host is
    /// tried instead. The search goes at most two host levels and returns true on the first match.
    /// Example: app A hosted by B (START 0x8000), B hosted by C (START 0) gives true only for
    /// target C.
    /// </summary>
    public bool isValidBoot(byte AppCust, byte AppProd, byte targetBootCust, byte targetBootProd)
        {
        //Are the boot monitor product codes specified here valid for the firmware indicated by
        //the product codes of the firmware file itself?

        DataTable T;
        DataRow[] Res;
        string qry;


        T = GALLATROData.Tables["INFO"];
        qry = "CUST=" + AppCust.ToString() + " AND PROD=" + AppProd.ToString();
        Res = T.Select(qry);
        // A product missing from INFO is never valid for any boot monitor.
        if (Res.Length == 0)
            return false;

        foreach (DataRow r in Res)
            {
            byte HP = (byte)r["HOSTPROD"];
            byte HC = (byte)r["HOSTCUST"];
            string qry2 = "CUST=" + HC.ToString() + " AND PROD=" + HP.ToString();

            //Get the rows in the table for the host boot monitor identified
            //searching Res didn't work, becuase it wasn't refeshed.  This is less efficient, but works.
            foreach (DataRow br in T.Select(qry2))
                {
                //If the row has a start of ZERO (i.e. is referencing an actual boot monitor image, not a host boot monitor)
                //and if the product codes match the expected target product codes, return TRUE.
                if ((uint)br["START"] == 0)
                    {
                    //Keep in mind that addresses do not go to ZERO
                    //if the end results in ZERO (BTL_CORE test), we load at OOP #2
                    //and when we talk to it, it is at address ZERO				
                    //so loading a zero END is considered a valid boot monitor
                    if (((byte)br["PROD"] == targetBootProd) && ((byte)br["CUST"] == targetBootCust))
                        return true;
                    }
                else
                    {
                    //the offset (START) was non zero, so this boot monitor is not directly executed
                    //as a boot monitor and must be embedded into a larger image
                    //find the boot monitor that this host is commended
                    byte HHP = (byte)br["HOSTPROD"];
                    byte HHC = (byte)br["HOSTCUST"];
                    string qry3 = "CUST=" + HHC.ToString() + " AND PROD=" + HHP.ToString();

                    foreach (DataRow hr in T.Select(qry3))
                        {
                        // Only a second-level host at START 0 is compared; a deeper chain is not
                        // followed, so it returns false.
                        if ((uint)hr["START"] == 0)
                            {
                            if (((byte)hr["PROD"] == targetBootProd) && ((byte)hr["CUST"] == targetBootCust))
                                return true;
                            }
                        }
                    }
                }
            }

        // Reached when no host chain from any matching application row ends at the target boot
        // monitor.
        return false;
        }





    /// <summary>
    /// Writes only the INFO table as XML. Any exception from the write is caught and discarded, so
    /// the caller gets no sign of a failed export.
    /// </summary>
    public void export_configs(string FileName)
        {
        try
            {
            GALLATROData.Tables["INFO"].WriteXml(FileName);
            }
        catch (Exception)
            {

            }
        }



    /// <summary>
    /// Reads the layout version at Offset+8, then the customer and product bytes, whose position
    /// depends on the version. Versions other than 1 and 3 to 7, including 2, leave both codes at
    /// 0xff, which callers can test for.
    /// </summary>
    public static void get_id_from_sysinfo(byte[] data, int Offset, out byte ver, out byte app_cust_code, out byte app_prod_code)
        {
        app_cust_code = 0xff;
        app_prod_code = 0xff;

        ver = data[Offset + 8];

        switch (ver)
            {
            case 1:
                app_cust_code = data[Offset + 128];
                app_prod_code = data[Offset + 129];
                break;
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
                app_cust_code = data[Offset + 9];
                app_prod_code = data[Offset + 10];
                break;

            }
        }

    /// <summary>
    /// Decodes version, build time and date fields whose offsets change by layout version. An
    /// unknown version returns a build_info with only InfoVer set and the constructor defaults.
    /// Time is always 8 characters and date 11, so in versions 6 and 7 the date at +23 directly
    /// follows the time at +15, and the options byte at +34 follows the date.
    /// </summary>
    public static build_info bi_from_sysinfo(byte[] data, int Offset)
        {
        build_info BI = new build_info();

        byte ver = data[Offset + 8];
        BI.InfoVer = ver;
        uint opts;

        switch (ver)
            {
            case 1:
                BI.VerMajor = data[Offset + 130];
                BI.VerMinor = data[Offset + 131];
                BI.Time = get_sysinfo_string(Offset + 132, 8, data);
                BI.Date = get_sysinfo_string(Offset + 140, 11, data);
                break;
            case 3:
            case 4:
                BI.VerMajor = data[Offset + 13];
                BI.VerMinor = data[Offset + 14];
                BI.Time = get_sysinfo_string(Offset + 17, 8, data);
                BI.Date = get_sysinfo_string(Offset + 25, 11, data);
                break;
            case 5:
                BI.VerMajor = data[Offset + 13];
                BI.VerMinor = data[Offset + 14];
                BI.Time = get_sysinfo_string(Offset + 17, 8, data);
                BI.Date = get_sysinfo_string(Offset + 25, 11, data);

                opts = data[Offset + 36];
                break;

            case 6:

                BI.VerMajor = data[Offset + 13];
                BI.VerMinor = data[Offset + 14];
                BI.Time = get_sysinfo_string(Offset + 15, 8, data);
                BI.Date = get_sysinfo_string(Offset + 23, 11, data);


                opts = data[Offset + 34];

                // Each option is one bit of the byte: 1 Optimized, 2 Debug, 4 NxCan. For example
                // opts 0x05 sets Optimized and NxCan and clears Debug.
                BI.Optimized = ((opts & 1) > 0);
                BI.Debug = ((opts & 2) > 0);
                BI.NxCan = ((opts & 4) > 0);
                break;

            case 7:

                BI.VerMajor = data[Offset + 13];
                BI.VerMinor = data[Offset + 14];
                BI.Time = get_sysinfo_string(Offset + 15, 8, data);
                BI.Date = get_sysinfo_string(Offset + 23, 11, data);
                // Little-endian: bytes 00 10 08 05 at +39..+42 give 0x05081000, and the mask below
                // leaves 0x081000.
                BI.End = (uint)(data[Offset + 39] | data[Offset + 40] << 8 | data[Offset + 41] << 16 | data[Offset + 42] << 24);
                BI.End &= 0x00FFFFFF;    //strip off key rev, not appicable to bootmon data

                opts = data[Offset + 34];
                BI.Optimized = ((opts & 1) > 0);
                BI.Debug = ((opts & 2) > 0);
                BI.NxCan = ((opts & 4) > 0);

                break;

            }
        return BI;
        }


    /// <summary>
    /// Reads the secondary build block; only layout version 1 is decoded, and InfoVer is left at 0
    /// for every version.
    /// </summary>
    public static build_info sec_bi_from_sysinfo(byte[] data, int Offset)
        {
        build_info BI = new build_info();


        byte ver = data[Offset + 8];

        if (ver == 1)
            {
            BI.VerMajor = data[Offset + 11];
            BI.VerMinor = data[Offset + 12];
            BI.Time = get_sysinfo_string(Offset + 13, 8, data);
            BI.Date = get_sysinfo_string(Offset + 21, 11, data);

            byte opts = data[Offset + 32];
            }


        return BI;
        }


    /// <summary>
    /// Returns the offset of every position where the 8 bytes of MagicNumber appear, overlapping
    /// hits included. MagicNumber must have at least 8 elements. A flash array of 8 bytes or fewer
    /// gives an empty list, because the bound goes to zero or below.
    /// </summary>
    public static List<uint> LocateMagicNums(byte[] flashdata, byte[] MagicNumber)
        {

        List<uint> RTN = new List<uint>();
        for (uint i = 0; i < (flashdata.Length - 8); i++)
            {
            if ((flashdata[i] == MagicNumber[0]) &&
                (flashdata[i + 1] == MagicNumber[1]) &&
                (flashdata[i + 2] == MagicNumber[2]) &&
                (flashdata[i + 3] == MagicNumber[3]) &&
                (flashdata[i + 4] == MagicNumber[4]) &&
                (flashdata[i + 5] == MagicNumber[5]) &&
                (flashdata[i + 6] == MagicNumber[6]) &&
                (flashdata[i + 7] == MagicNumber[7])
                )
                RTN.Add(i);
            }
        return RTN;
        }


    /// <summary>
    /// Each byte becomes one char with the same code value; nothing is trimmed, so embedded zero
    /// bytes stay in the result. pos+length must lie inside the array.
    /// </summary>
    public static string get_sysinfo_string(int pos, byte length, byte[] flashdata)
        {
        string sTemp = "";
        for (byte b = 0; b < length; b++)
            {
            sTemp += ((char)flashdata[pos + b]).ToString();
            }
        return sTemp;
        }

    /// <summary>
    /// Big-endian: bytes 12 34 56 78 at pos give 0x12345678. This differs from the little-endian
    /// End field in bi_from_sysinfo.
    /// </summary>
    public static uint get_u32(int pos, byte[] flashdata)
        {
        uint RTN = 0;
        for (byte b = 0; b < 4; b++)
            {
            RTN = RTN << 8;
            RTN += flashdata[pos + b];
            }
        return RTN;
        }


    /// <summary>
    /// ORs the INTERFACE flags of every INFO row for the pair; a pair with no rows gives None.
    /// </summary>
    public ProgramInterfaceFlags get_programmingInterfaces(byte AppCust, byte AppProd)
        {
        DataTable T;
        DataRow[] Res;
        string qry;


        T = GALLATROData.Tables["INFO"];
        qry = "CUST=" + AppCust.ToString() + " AND PROD=" + AppProd.ToString();
        Res = T.Select(qry);

        ProgramInterfaceFlags RTN = ProgramInterfaceFlags.None;
        foreach (DataRow r in Res)
            {
            // For example a row with USB (0x01) whose START is nonzero, hosted by a product with
            // RS485 (0x04), results in 0x05.
            RTN |= (ProgramInterfaceFlags)(uint)r["INTERFACE"];

            //an embedded image also inherits the interfaces of its host
            if ((uint)r["START"] != 0)
                RTN |= get_programmingInterfaces((byte)r["HOSTCUST"], (byte)r["HOSTPROD"]);
            }
        return RTN;
        }


    /// <summary>
    /// Filled by bi_from_sysinfo and sec_bi_from_sysinfo. End is set only for layout version 7, and
    /// the three option flags only for versions 6 and 7; otherwise they keep their default values.
    /// </summary>
    public class build_info
        {
        public byte VerMajor;
        public byte VerMinor;
        public string Time;
        public string Date;
        public uint End;

        public byte InfoVer;
        public bool Optimized;
        public bool Debug;
        public bool NxCan;
        public build_info()
            {
            VerMajor = 0;
            VerMinor = 0;
            Time = "";
            Date = "";
            }

        /// <summary>
        /// VerMajor 2 with VerMinor 7 yields "2V7".
        /// </summary>
        public string Ver
            {
            get { return VerMajor.ToString() + "V" + VerMinor.ToString(); }
            }

        public string timename// ie: 0859 AM
            {
            get
                {

                try
                    {
                    // Removes the character at index 2, then the one at index 4 of the shortened
                    // text; "08:59:00" becomes "0859:00" and then "085900". A Time shorter than 6
                    // characters throws inside the try, which is caught and gives "error".
                    return Time.Remove(2, 1).Remove(4, 1);
                    }
                catch
                    {
                    return "error";
                    }
                }
            }

        public string datename//  ie: 15FEB2022
            {
            get
                {
                try
                    {
                    string ret = Date.ToUpper();
                    // Takes characters 4-5, then 0-2, then 7-10 of the upper-cased date; "Feb 15
                    // 2022" gives "15" + "FEB" + "2022" = "15FEB2022". A date shorter than 11
                    // characters throws and is caught as "error".
                    ret = ret.Substring(4, 2) + ret.Substring(0, 3) + ret.Substring(7, 4);
                    // With a space-padded day such as "Feb  5 2022" the first piece is " 5", so
                    // the leading space is dropped to give "5FEB2022".
                    if (ret[0] == ' ')
                        ret = ret.Remove(0, 1);


                    return ret;
                    }
                catch
                    {
                    return "error";
                    }
                }
            }

        }


    /// <summary>
    /// Returned by get_prod; the constructor defaults are what the caller sees for any field a
    /// lookup did not fill, such as Key when KEYS has no row.
    /// </summary>
    public class product_info
        {
        public string Description;
        public string Name;
        public byte Prod;
        public byte Cust;
        public byte[] Key;
        public byte[] IV;
        public eHexConst.mcu_type MCU;
        public uint Start;
        public uint End;
        public byte HostProd;
        public byte HostCust;
        public uint baud;

        public product_info()
            {
            Description = "";
            Name = "";
            Prod = 0;
            Cust = 0;
            HostProd = 0;
            HostCust = 0;
            Key = null;
            IV = null;
            MCU = eHexConst.mcu_type.INVALID;
            Start = 0;
            End = 0;
            // Matches the baud default of AddProduct.
            baud = 115200;
            }

        /// <summary>
        /// Returns the flash size in bytes for the given MCU, for example 256 * 1024 = 262144 for
        /// STM32F105VC. It ignores this object's own MCU field.
        /// </summary>
        public uint getFlashSize(eHexConst.mcu_type mc)
            {
            switch (mc)
                {
                case eHexConst.mcu_type.STM32F405VG:
                    return 1024 * 1024;

                case eHexConst.mcu_type.STM32F429BG:
                    return 1024 * 1024;

                case eHexConst.mcu_type.STM32F767BG:
                    return 1024 * 1024;

                case eHexConst.mcu_type.STM32F105VC:
                    return 256 * 1024;

                case eHexConst.mcu_type.STM32F103CB:
                    return 128 * 1024;

                case eHexConst.mcu_type.STM32F303CB:
                    return 128 * 1024;

                case eHexConst.mcu_type.STM32F103VE:
                    return 512 * 1024;
                case eHexConst.mcu_type.STM32F103VC:
                    return 256 * 1024;
                case eHexConst.mcu_type.STM32F050F6:
                    return 32 * 1024;
                case eHexConst.mcu_type.STM32L010K8:
                    return 64 * 1024;
                case eHexConst.mcu_type.STM32L475RC:
                    return 256 * 1024;
                case eHexConst.mcu_type.STM32F071C8:
                    return 64 * 1024;
                case eHexConst.mcu_type.STM32L475VC:
                    return 256 * 1024;
                case eHexConst.mcu_type.STM32F496VG:
                    return 1024 * 1024;
                case eHexConst.mcu_type.STM32L496VG:
                    return 1024 * 1024;
                case eHexConst.mcu_type.STM32L433RB:
                    return 128 * 1024;
                case eHexConst.mcu_type.STM32H723ZE:
                    return 512 * 1024;
                case eHexConst.mcu_type.STM32G030C6:
                    return 32 * 1024;

                case eHexConst.mcu_type.STM32H743BI:
                    return 2048 * 1024;

                case eHexConst.mcu_type.STM32F072C8:
                    return 64 * 1024;

                case eHexConst.mcu_type.STM32F042K6:
                    return 32 * 1024;

                case eHexConst.mcu_type.STM32F205RG:
                    return 1024 * 1024;

                case eHexConst.mcu_type.STM32L433CC:
                    return 256 * 1024;

                case eHexConst.mcu_type.STM32H562RG:
                    return 1024 * 1024;
                case eHexConst.mcu_type.STM32G473CB:
                    return 128 * 1024;

                case eHexConst.mcu_type.STM32G473CC:
                    return 256 * 1024;

                case eHexConst.mcu_type.STM32H523CC:
                    return 256 * 1024;

                case eHexConst.mcu_type.STM32U5G9ZJ:
                    return 4096 * 1024;

                }
            // Any MCU not listed, including INVALID, gives a size of 0.
            return 0;
            }
        /// <summary>
        /// Maps this object's MCU to the family value below. Several listed MCUs, and every
        /// unlisted one, give 0, and the list is shorter than the one in getFlashSize.
        /// </summary>
        public ushort MCUFamily
            {
            get
                {
                switch (MCU)
                    {
                    case eHexConst.mcu_type.STM32F405VG:
                        return 0;

                    case eHexConst.mcu_type.STM32F429BG:
                        return 0x419;

                    case eHexConst.mcu_type.STM32F767BG:
                        return 0x451;

                    case eHexConst.mcu_type.STM32F105VC:
                        return 0x418;

                    case eHexConst.mcu_type.STM32F103CB:
                        return 0x410;

                    case eHexConst.mcu_type.STM32F303CB:
                        return 0x422;

                    case eHexConst.mcu_type.STM32F103VE:
                        return 0;
                    case eHexConst.mcu_type.STM32F103VC:
                        return 0;
                    case eHexConst.mcu_type.STM32F050F6:
                        return 0x444;
                    case eHexConst.mcu_type.STM32L010K8:
                        return 0;
                    case eHexConst.mcu_type.STM32L475RC:
                        return 0;
                    case eHexConst.mcu_type.STM32F071C8:
                        return 0;
                    case eHexConst.mcu_type.STM32L475VC:
                        return 0;
                    case eHexConst.mcu_type.STM32F496VG:
                        return 0;
                    case eHexConst.mcu_type.STM32L496VG:
                        return 0;

                    case eHexConst.mcu_type.STM32H743BI:
                        return 0x450;

                    case eHexConst.mcu_type.STM32F072C8:
                        return 0x448;

                    case eHexConst.mcu_type.STM32F205RG:
                        return 0x411;
                    }

                return 0;
                }
            }

        /// <summary>
        /// Holds the same table as MCUFamily, case for case, but for an MCU passed in; the
        /// parameter hides the MCU field. An edit to one table should be made in the other too.
        /// </summary>
        public ushort getMCUFamily(eHexConst.mcu_type MCU)
            {
            switch (MCU)
                {
                case eHexConst.mcu_type.STM32F405VG:
                    return 0;

                case eHexConst.mcu_type.STM32F429BG:
                    return 0x419;

                case eHexConst.mcu_type.STM32F767BG:
                    return 0x451;

                case eHexConst.mcu_type.STM32F105VC:
                    return 0x418;

                case eHexConst.mcu_type.STM32F103CB:
                    return 0x410;

                case eHexConst.mcu_type.STM32F303CB:
                    return 0x422;

                case eHexConst.mcu_type.STM32F103VE:
                    return 0;
                case eHexConst.mcu_type.STM32F103VC:
                    return 0;
                case eHexConst.mcu_type.STM32F050F6:
                    return 0x444;
                case eHexConst.mcu_type.STM32L010K8:
                    return 0;
                case eHexConst.mcu_type.STM32L475RC:
                    return 0;
                case eHexConst.mcu_type.STM32F071C8:
                    return 0;
                case eHexConst.mcu_type.STM32L475VC:
                    return 0;
                case eHexConst.mcu_type.STM32F496VG:
                    return 0;
                case eHexConst.mcu_type.STM32L496VG:
                    return 0;

                case eHexConst.mcu_type.STM32H743BI:
                    return 0x450;

                case eHexConst.mcu_type.STM32F072C8:
                    return 0x448;

                case eHexConst.mcu_type.STM32F205RG:
                    return 0x411;
                }

            return 0;
            }


        }


        /// <summary>
        /// Each interface is one bit so that values can be ORed; get_programmingInterfaces combines
        /// them, and AddProduct stores the combined value as a uint in INTERFACE.
        /// </summary>
        [Flags()]
    public enum ProgramInterfaceFlags : int
        {
        None = 0x00,
        USB = 0x01,
        TTLUSART = 0x02,
        RS485 = 0x04,

        }
    }
