/*
 * Builds a firmware catalogue in memory each time a sysinfo is constructed. It creates a DataSet
 * with a "KEYS" table that receives only its columns, and an "INFO" table, then fills the
 * catalogue through a long run of AddProduct calls, one per image and host pairing. Each call
 * passes a display name, a prod code, an mcu_type, an inclusive start and end flash address, the
 * prod code of the image it sits on (prod.NONE for a primary bootloader), a baud rate and, for a
 * few primaries, a ProgramInterfaceFlags value. Following host codes from an application back to
 * prod.NONE gives its chain: usually primary, then secondary, then application. The NX primaries
 * and their images come from a nested loop over parallel arrays, and an image that fits several
 * hosts is passed once for each host.
 */
using System;
using System.Data;
using System.Windows.Forms;
using static eHexConst;

public partial class sysinfo
{
    /// <summary>
    /// Builds the whole catalogue in one pass, so every lookup made afterwards sees a fully
    /// populated table. Row order follows call order, and several images appear more than once with
    /// different host bootloaders.
    /// </summary>
    public sysinfo()
    {
        // The data set name is only a label. Code reaches the tables by the string names "KEYS"
        // and "INFO", so renaming a table breaks every lookup that uses the old name.
        GALLATROData = new DataSet("GALLATRO");

        // "KEYS" gets its columns here but no rows anywhere in this constructor. It is keyed by
        // the same CUST/PROD byte pair as "INFO", so the two tables can be joined on that pair.
        GALLATROData.Tables.Add("KEYS");
        // CUST is typed byte, so a stored value must lie in 0..255. A DataTable rejects an
        // out-of-range value when the cell is assigned; it does not truncate it.
        GALLATROData.Tables["KEYS"].Columns.Add("CUST", typeof(byte));
        // PROD has the same byte range as CUST, so the CUST/PROD pair can take at most 256 × 256 =
        // 65,536 distinct values.
        GALLATROData.Tables["KEYS"].Columns.Add("PROD", typeof(byte));
        // "KEY" and "IV" are typed as byte arrays. Their length is not fixed by the column type.
        GALLATROData.Tables["KEYS"].Columns.Add("KEY", typeof(byte[]));
        // Nothing here sets AllowDBNull to false on KEY or IV, so a KEYS row may leave either cell
        // as DBNull. A reader has to test for that before casting the cell to byte[].
        GALLATROData.Tables["KEYS"].Columns.Add("IV", typeof(byte[]));

        // "INFO" holds one row per image and host-bootloader pairing. The pair CUST/PROD alone is
        // not unique here, because one image can be listed under several host bootloaders.
        GALLATROData.Tables.Add("INFO");
        // INFO repeats the byte-typed CUST/PROD pair from KEYS. Neither table gets a PrimaryKey or
        // a unique constraint here, so repeated pairs are allowed in both.
        GALLATROData.Tables["INFO"].Columns.Add("CUST", typeof(byte));
        // PROD identifies the image itself. The same PROD value recurs whenever one image is
        // listed under several hosts, as the NXE, PTS24 and LPF8 applications are below.
        GALLATROData.Tables["INFO"].Columns.Add("PROD", typeof(byte));
        // LONGNAME is free text and is not unique. Several pairs of calls below share a display
        // name but carry different prod codes, so the name can label a row but cannot identify it.
        GALLATROData.Tables["INFO"].Columns.Add("LONGNAME", typeof(string));
        // FILENAME is a string column with no MaxLength, default value or constraint set on it
        // here.
        GALLATROData.Tables["INFO"].Columns.Add("FILENAME", typeof(string));
        // MCU is declared as string, although every call below passes an mcu_type value. Any value
        // read back from this column is therefore text, not an mcu_type.
        GALLATROData.Tables["INFO"].Columns.Add("MCU", typeof(string));
        // "START" and "END" are both inclusive flash addresses. For example,
        // 0x00004000..0x00006FFF is 0x3000 bytes, which is 12 KiB.
        GALLATROData.Tables["INFO"].Columns.Add("START", typeof(UInt32));
        // END is inclusive, so the image size is END - START + 1. For 0x00008000..0x0001EFFF that
        // gives 0x17000 bytes, which is 92 KiB.
        GALLATROData.Tables["INFO"].Columns.Add("END", typeof(UInt32));
        // "HOSTCUST"/"HOSTPROD" name the image that must already be on the chip. A primary
        // bootloader passes prod.NONE here, which marks it as the root of its chain.
        GALLATROData.Tables["INFO"].Columns.Add("HOSTCUST", typeof(byte));
        // HOSTPROD has the same byte type as PROD. A row's host value can therefore be compared
        // directly with another row's PROD when walking a chain down to prod.NONE.
        GALLATROData.Tables["INFO"].Columns.Add("HOSTPROD", typeof(byte));
        // "BAUD" is a UInt32. The calls below pass int literals such as 115200 or 38400, which
        // convert implicitly.
        GALLATROData.Tables["INFO"].Columns.Add("BAUD", typeof(UInt32));
        // MHEID is UInt16, so it spans 0 to 65535, a wider range than the byte-typed code columns.
        GALLATROData.Tables["INFO"].Columns.Add("MHEID", typeof(UInt16));
        // "INTERFACE" is UInt32 so that it can hold ProgramInterfaceFlags values. Most calls leave
        // that argument out and rely on AddProduct's default.
        GALLATROData.Tables["INFO"].Columns.Add("INTERFACE", typeof(UInt32));

        // ============================================================= Bootload =========================================================
        AddProduct("", "BRANELOR32 Bootloader", prod.BRANELOR32_BL, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // Secondary bootloaders start at the byte right after the primary's END. Here 0x3FFF + 1 =
        // 0x4000, so the regions never overlap.
        AddProduct("", "BRANELOR32 Secondary Bootloader", prod.BRANELOR32_SEC_BL, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.BRANELOR32_BL, 115200);
        // The application begins right after the secondary (0x6FFF + 1 = 0x7000). It spans
        // 0x7000..0x3DFFF, which is 0x37000 bytes, or 220 KiB.
        AddProduct("", "BRANELOR32", prod.BRANELOR32, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR32_SEC_BL, 115200);
        // This variant shares the BRANELOR32 address range and host secondary bootloader. Only the
        // product code and the name tell it apart.
        AddProduct("", "BRANELOR32 AS SLAVE32", prod.BRANELOR32_AS_SLAVE32, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR32_SEC_BL, 115200);

        // This is the same layout as the BRANELOR32 chain but a separate product code. Its chain links
        // only to MCSSLAVE images.
        AddProduct("", "MCSSLAVE32 Bootloader", prod.MCSSLAVE_PRIBOOT, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The MCSSLAVE secondary takes 0x4000..0x6FFF, which is 0x3000 bytes or 12 KiB. It starts
        // one byte past the MCSSLAVE primary's END of 0x3FFF.
        AddProduct("", "MCSSLAVE32 Secondary Bootloader", prod.MCSSLAVE_SECBOOT, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.MCSSLAVE_PRIBOOT, 115200);
        // The MCSSLAVE application is hosted by MCSSLAVE_SECBOOT, which gives the chain
        // MCSSLAVE_PRIBOOT, then MCSSLAVE_SECBOOT, then this image, all on mcu_type.STM32F105VC.
        AddProduct("", "MCSSLAVE32", prod.MCSSLAVE_32, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSSLAVE_SECBOOT, 115200);

        // BRANELOR16 repeats the 16 KiB primary region 0x0000..0x3FFF and passes prod.NONE as
        // host, so it is the root of its own chain.
        AddProduct("", "BRANELOR16 Bootloader", prod.BRANELOR16_Boot, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // Its host is BRANELOR16_Boot, the primary just above. It is not the BRANELOR32 primary,
        // even though the two have identical address ranges.
        AddProduct("", "BRANELOR16 Secondary Bootloader", prod.BRANELOR16_Sec_Boot, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.BRANELOR16_Boot, 115200);
        // The application sits on BRANELOR16_Sec_Boot in the usual 0x7000..0x3DFFF slot of 220
        // KiB.
        AddProduct("", "BRANELOR16", prod.BRANELOR16, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR16_Sec_Boot, 115200);

        // BRANELOR8 switches to the PRIBOOT/SECBOOT/APP naming pattern but keeps the same three
        // address ranges as the chains above.
        AddProduct("", "BRANELOR8 Bootloader", prod.BRANELOR_8_PRIBOOT, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The secondary names BRANELOR_8_PRIBOOT as host. Changing only this host argument would
        // move the secondary into another chain without touching its addresses.
        AddProduct("", "BRANELOR8 Secondary Bootloader", prod.BRANELOR_8_SECBOOT, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.BRANELOR_8_PRIBOOT, 115200);
        // The BRANELOR8 application ends at 0x3DFFF, like the other mcu_type.STM32F105VC
        // applications in this block.
        AddProduct("", "BRANELOR8", prod.BRANELOR_8_APP, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR_8_SECBOOT, 115200);

        // The MCSH16 display names go with BRANELOR_H16_* prod codes. Name and code do not match
        // textually, so a search by one will not find the other.
        AddProduct("", "MCSH16 Bootloader", prod.BRANELOR_H16_PRIBOOT, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // This secondary hosts the plain H16 application. A separate H16SLAVE secondary below also
        // names the same H16 primary as host.
        AddProduct("", "MCSH16 Secondary Bootloader", prod.BRANELOR_H16_SECBOOT, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.BRANELOR_H16_PRIBOOT, 115200);
        // The H16 application sits on BRANELOR_H16_SECBOOT, not on the H16SLAVE secondary. The two
        // applications share a primary but not a secondary.
        AddProduct("", "MCSH16", prod.BRANELOR_H16_APP, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR_H16_SECBOOT, 115200);
        // The H16SLAVE secondary bootloader sits on the ordinary H16 primary. Only the secondary
        // and application levels have their own codes.
        AddProduct("", "MCSH16SLAVE Secondary Bootloader", prod.BRANELOR_H16SLAVE_SECBOOT, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.BRANELOR_H16_PRIBOOT, 115200);
        // The H16SLAVE application names BRANELOR_H16SLAVE_SECBOOT as host, giving the chain H16
        // primary, then H16SLAVE secondary, then this image.
        AddProduct("", "MCSH16SLAVE", prod.BRANELOR_H16SLAVE_APP, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.BRANELOR_H16SLAVE_SECBOOT, 115200);

        // The DGL chain is the first here on mcu_type.STM32F103CB. It still uses the 16 KiB
        // primary of the mcu_type.STM32F105VC chains, not the 20 KiB one the later F103CB chains
        // use.
        AddProduct("", "BRANELOR-DGL Bootloader", prod.MCSDGL_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The DGL secondary takes 0x4000..0x6FFF, the same 12 KiB window as the F105VC
        // secondaries.
        AddProduct("", "BRANELOR-DGL Secondary Bootloader", prod.MCSDGL_SECBOOT, mcu_type.STM32F103CB, 0x00004000, 0x00006FFF, prod.MCSDGL_PRIBOOT, 115200);
        // The DGL application ends at 0x3DFFF, while the later F103CB applications end at 0x1EFFF.
        // The range comes from each call's arguments, not from the mcu_type.
        AddProduct("", "BRANELOR-DGL", prod.MCSDGL_APP, mcu_type.STM32F103CB, 0x00007000, 0x0003DFFF, prod.MCSDGL_SECBOOT, 115200);

        // F103CB families from here on reserve a larger primary bootloader: 0x0000..0x4FFF is 20
        // KiB, against 16 KiB for the F105VC chains above.
        AddProduct("", "BRANELOR-G17 Bootloader", prod.BRANELOR_G17_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The G17 secondary runs 0x5000..0x7FFF, which is 12 KiB, and starts at the primary's END
        // of 0x4FFF plus one.
        AddProduct("", "BRANELOR-G17 Secondary Bootloader", prod.BRANELOR_G17_SECBOOT, mcu_type.STM32F103CB, 0x00005000, 0x00007FFF, prod.BRANELOR_G17_PRIBOOT, 115200);
        // This application ends at 0x1EFFF, which leaves 0x1F000 upward out of the image range.
        AddProduct("", "BRANELOR-G17", prod.BRANELOR_G17_APP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_G17_SECBOOT, 115200);

        // The U28 primary takes 0x0000..0x4FFF, which is 0x5000 bytes or 20 KiB.
        AddProduct("", "BRANELOR-U28 Bootloader", prod.BRANELOR_U28_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The U28 chain has no secondary bootloader, so the application sits directly on the
        // primary at 0x5000.
        AddProduct("", "BRANELOR-U28", prod.BRANELOR_U28_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.BRANELOR_U28_PRIBOOT, 115200);

        // The plain H25 primary uses the same 20 KiB region that the PCB509 primary below also
        // uses.
        AddProduct("", "BRANELOR-H25 Bootloader", prod.BRANELOR_H25_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The H25 application spans 0x5000..0x1EFFF, which is 0x1A000 bytes or 104 KiB. No
        // secondary sits between it and the primary.
        AddProduct("", "BRANELOR-H25", prod.BRANELOR_H25_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.BRANELOR_H25_PRIBOOT, 115200);
        // The PCB509 primary bootloader uses the same region as the plain H25 one. It gets its own
        // product code so that the application can be listed under either host.
        AddProduct("", "BRANELOR-H25 Bootloader PCB509", prod.BRANELOR_H25_PRIBOOT_PCB509, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The display name and product code repeat line 72. Only the host bootloader differs,
        // which lets the tool accept either primary under this application.
        AddProduct("", "BRANELOR-H25", prod.BRANELOR_H25_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.BRANELOR_H25_PRIBOOT_PCB509, 115200);

        // The C7 chain has only two levels: this primary at 0x0000..0x4FFF and an application
        // directly on top of it.
        AddProduct("", "BRANELOR-C7 Bootloader", prod.BRANELOR_C7_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // Like U28 and H25, the C7 application starts at 0x5000, right after the 20 KiB primary.
        AddProduct("", "BRANELOR-C7", prod.BRANELOR_C7_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.BRANELOR_C7_PRIBOOT, 115200);

        //ims-CRP Fire Extinguisher
        AddProduct("", "IMS-CRP Bootloader", prod.IMS_CRP_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The secondary region is 0x5000..0x7FFF, which is 12 KiB.
        AddProduct("", "IMS-CRP Secondary Bootloader", prod.IMS_CRP_SECBOOT, mcu_type.STM32F103CB, 0x00005000, 0x00007FFF, prod.IMS_CRP_PRIBOOT, 115200);
        // The IMS-CRP application spans 0x8000..0x1EFFF, which is 0x17000 bytes or 92 KiB, and
        // sits on the 12 KiB secondary.
        AddProduct("", "IMS-CRP", prod.IMS_CRP_APP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.IMS_CRP_SECBOOT, 115200);

        // IMS-URD has no secondary, so its primary is the direct host of the application on the
        // next line.
        AddProduct("", "IMS-URD Bootloader", prod.IMS_URD_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // Without a secondary, the URD application starts at 0x5000 and gets 104 KiB. That is 12
        // KiB more than the IMS-CRP application, which starts at 0x8000.
        AddProduct("", "IMS-URD", prod.IMS_URD_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.IMS_URD_PRIBOOT, 115200);

        // DDSA200 is the first chain here on mcu_type.STM32F303CB. It uses the 20 KiB primary
        // region 0x0000..0x4FFF.
        AddProduct("", "BRANELOR-DDSA200 Primary Bootloader", prod.BRANELOR_DDSA200_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The DDSA200 secondary sits at 0x5000..0x7FFF (12 KiB). Every DDSA200 application call
        // below names it as host.
        AddProduct("", "BRANELOR-DDSA200 Secondary Bootloader", prod.BRANELOR_DDSA200_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_DDSA200_PRIBOOT, 115200);
        // The base DDSA200 application fills 0x8000..0x1EFFF (92 KiB), the slot that all of its
        // variants below reuse.
        AddProduct("", "BRANELOR-DDSA200_APP", prod.BRANELOR_DDSA200_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // The DDSA200 application variants below all share one address range and one secondary
        // bootloader. The product code is what separates them.
        AddProduct("", "BRANELOR-DDSA200_CAN", prod.BRANELOR_DDSA200_APP_CAN, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // Each variant call differs from its siblings only in display name and prod code. Adding a
        // variant means copying this call and changing those two arguments.
        AddProduct("", "BRANELOR-DDSA200_UK", prod.BRANELOR_DDSA200_APP_UK, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // Because the variants share one address range, only one of them can fill that flash range
        // on a chip at a time.
        AddProduct("", "BRANELOR-DDSA200_ZA", prod.BRANELOR_DDSA200_APP_ZA, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // The AU1 variant keeps BRANELOR_DDSA200_SECBOOT as host, so it is reached through the
        // same primary and secondary as the base application.
        AddProduct("", "BRANELOR-DDSA200_AU1", prod.BRANELOR_DDSA200_APP_AU1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // EE1 follows the same pattern. Its END of 0x1EFFF leaves 0x1F000 and above outside every
        // DDSA200 image.
        AddProduct("", "BRANELOR-DDSA200_EE1", prod.BRANELOR_DDSA200_APP_EE1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // UK2 passes prod.BRANELOR_DDSA200_APP_UK2. Passing a code that is already used in this
        // block would give two entries for the same image and host.
        AddProduct("", "BRANELOR-DDSA200_UK2", prod.BRANELOR_DDSA200_APP_UK2, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // DE1 is another region variant in the shared 92 KiB slot under the DDSA200 secondary.
        AddProduct("", "BRANELOR-DDSA200_DE1", prod.BRANELOR_DDSA200_APP_DE1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // This entry uses prod.BRANELOR_DDSA_APP_UK3, not the BRANELOR_DDSA200_ prefix the neighbouring
        // lines use.
        AddProduct("", "BRANELOR-DDSA200_UK3", prod.BRANELOR_DDSA_APP_UK3, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // OP1 goes back to the BRANELOR_DDSA200_APP_ prefix after the UK3 entry.
        AddProduct("", "BRANELOR-DDSA200_OP1", prod.BRANELOR_DDSA200_APP_OP1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // The code prod.BRANELOR_DDSA200_UK4 leaves out the APP_ part that the earlier variants
        // use, so the enum member has to be written exactly as shown.
        AddProduct("", "BRANELOR-DDSA200_UK4", prod.BRANELOR_DDSA200_UK4, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // APPB is written without an underscore before the letter. Apart from that, its call
        // matches the other variants.
        AddProduct("", "BRANELOR-DDSA200_APPB", prod.BRANELOR_DDSA200_APPB, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);
        // APPC is the last DDSA200 call. The next chain, DSA100, runs on a different mcu_type.
        AddProduct("", "BRANELOR-DDSA200_APPC", prod.BRANELOR_DDSA200_APPC, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DDSA200_SECBOOT, 115200);

        // The L433RB layout uses a 32 KiB primary (0x0000..0x7FFF) and a 32 KiB secondary
        // (0x8000..0xFFFF). The application starts at 0x10000.
        AddProduct("", "BRANELOR-DSA100 Primary Bootloader", prod.BRANELOR_DSA100_PRIBOOT, mcu_type.STM32L433RB, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The DSA100 secondary runs 0x8000..0xFFFF, which is 32 KiB, directly after the 32 KiB
        // primary.
        AddProduct("", "BRANELOR-DSA100 Secondary Bootloader", prod.BRANELOR_DSA100_SECBOOT, mcu_type.STM32L433RB, 0x00008000, 0x0000FFFF, prod.BRANELOR_DSA100_PRIBOOT, 115200);
        // The DSA100 application spans 0x10000..0x1EFFF, which is 0xF000 bytes or 60 KiB.
        AddProduct("", "BRANELOR-DSA100_APP", prod.BRANELOR_DSA100_APP, mcu_type.STM32L433RB, 0x00010000, 0x0001EFFF, prod.BRANELOR_DSA100_SECBOOT, 115200);

        // T100 BOOTS
        string[] t100 = new string[]{ "BRANELOR-NX-8-NS Primary Bootloader",  "BRANELOR-NX-16-NS Primary Bootloader",  "BRANELOR-NX-24-NS Primary Bootloader",  "BRANELOR-NX-32-NS Primary Bootloader",  "BRANELOR-NX-64-NS Primary Bootloader",
                                "BRANELOR-NX-8-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader",  "BRANELOR-NX-24-S100 Primary Bootloader",  "BRANELOR-NX-32-S100 Primary Bootloader",  "BRANELOR-NX-64-S100 Primary Bootloader",
                                "BRANELOR-NX-8-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader",  "BRANELOR-NX-24-S100 Primary Bootloader",  "BRANELOR-NX-32-S100 Primary Bootloader",  "BRANELOR-NX-64-S100 Primary Bootloader",
                                "BRANELOR-NX-8-S200 Primary Bootloader",  "BRANELOR-NX-16-S200 Primary Bootloader",  "BRANELOR-NX-24-S200 Primary Bootloader",  "BRANELOR-NX-32-S200 Primary Bootloader",  "BRANELOR-NX-64-S200 Primary Bootloader",
                                "BRANELOR-NX-8-NS Primary Bootloader",  "BRANELOR-NX-16-NS Primary Bootloader",  "BRANELOR-NX-32-NS Primary Bootloader",
                                "BRANELOR-NX-8-NS Primary Bootloader",  "BRANELOR-NX-16-NS Primary Bootloader",  "BRANELOR-NX-32-NS Primary Bootloader",
                                "BRANELOR-NX-32-NS Primary Bootloader",
                                "BRANELOR-NX-32-NS Primary Bootloader",
                                "BRANELOR-NX-8-S200 Primary Bootloader",  "BRANELOR-NX-16-S200 Primary Bootloader",  "BRANELOR-NX-24-S200 Primary Bootloader",  "BRANELOR-NX-32-S200 Primary Bootloader",  "BRANELOR-NX-64-S200 Primary Bootloader",
                                "BRANELOR-NX-8-S200 Primary Bootloader",  "BRANELOR-NX-16-S200 Primary Bootloader",  "BRANELOR-NX-24-S200 Primary Bootloader",  "BRANELOR-NX-32-S200 Primary Bootloader",  "BRANELOR-NX-64-S200 Primary Bootloader",
                                "BRANELOR-NX-32-S200 Primary Bootloader",  "BRANELOR-NX-64-S200 Primary Bootloader",
                                "BRANELOR-NX-32-S200 Primary Bootloader",  "BRANELOR-NX-64-S200 Primary Bootloader",
                                "BRANELOR-NX-8-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader",  "BRANELOR-NX-24-S100 Primary Bootloader",  "BRANELOR-NX-32-S100 Primary Bootloader",
                                "BRANELOR-NX-8-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader",  "BRANELOR-NX-24-S100 Primary Bootloader",  "BRANELOR-NX-32-S100 Primary Bootloader",
                                "BRANELOR-NX-32-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader",
                                "BRANELOR-NX-32-S100 Primary Bootloader",  "BRANELOR-NX-16-S100 Primary Bootloader" };
        // hex1 runs in parallel with t100: index i pairs a name with a product code. The loop
        // bounds on hex1.Length, so t100 must have at least as many entries; both currently hold
        // 54.
        int[] hex1 = new int[] { 3501, 3502, 3503, 3504, 3505,
                                 3459, 3454, 3460, 3461, 3462,
                                 3514, 3515, 3516, 3517, 3518,
                                 3494, 3495, 3496, 3497, 3498,
                                 4440, 4441, 4442, 4386, 4385, 4409, 4443, 4421,
                                 4450, 4451, 4452, 4453, 4454,
                                 4380, 4379, 4378, 4377, 3560,
                                 4455, 4456, 4438, 3559,
                                 4444, 4445, 4446, 4447,
                                 4384, 4383, 4382, 4381,
                                 4449, 4448,
                                 4406, 4407};

        // Each row is {display name, product code as decimal text}. The code is parsed at run
        // time, and every one of these images is listed under every primary bootloader in hex1.
        string[,] t100hex_2 = new string[,]{    {"BRANELOR-NX_APP-S100", "3453"},
                                                {"BRANELOR-NX_APP-S200", "3493"},
                                                {"BRANELOR-NX_APP-S200", "3542"},
                                                {"BRANELOR-NX_APP-NS", "3500"},
                                                {"BRANELOR-NX_APP-T00", "4413" },
                                                {"BRANELOR-NX_APP-T01", "4414" },
                                                {"BRANELOR-NX_APP-T02", "4415" },
                                                {"BRANELOR-NX_APP-T03", "4416" },
                                                {"BRANELOR-NX_APP-T04", "4417" },
                                                {"BRANELOR-NX_APP-T05", "4418" },
                                                {"BRANELOR-NX_APP-T06", "4419" },
                                                { "BRANELOR-NX_APP-T07", "4420" }};

        // BRANELOR-NX-XX-XXX Primary Bootloader
        for (int i = 0; i < hex1.Length; i++) //loop over each T100 boot
        {
            // Insert T100 Primary Bootloader
            AddProduct("", t100[i], (prod)hex1[i], mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);

            // Secondary Bootloaders
            for (int j = 0; j < t100hex_2.GetLength(0); j++)
            {
                // int.Parse throws a FormatException during construction if a code string is not a
                // plain integer. The cast to prod accepts any int, whether or not the enum defines
                // it. With 54 primaries and 12 rows this adds 54 × 12 = 648 entries.
                AddProduct("", t100hex_2[j, 0], (prod)int.Parse(t100hex_2[j, 1]), mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, (prod)hex1[i], 115200);
            }
        }

        // T18 BOOTS
        AddProduct("", "BRANELOR-T18 Primary Bootloader", prod.BRANELOR_T18_PRIBOOT, mcu_type.STM32L433CC, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // The T18 secondary region runs 0x10000..0x12FFF, which is 12 KiB.
        AddProduct("", "BRANELOR-T18 Secondary Bootloader", prod.BRANELOR_T18_SECBOOT, mcu_type.STM32L433CC, 0x00010000, 0x00012FFF, prod.BRANELOR_T18_PRIBOOT, 115200);
        // The application spans 0x13000..0x3EFFF.
        AddProduct("", "BRANELOR-T18_APP", prod.BRANELOR_T18_APP, mcu_type.STM32L433CC, 0x00013000, 0x0003EFFF, prod.BRANELOR_T18_SECBOOT, 115200);

        // NXE BOOTS

        AddProduct("", "BRANELOR-NXE-12-A0 Primary Bootloader", prod.BRANELOR_NXE_12_A0_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The eight NXE primaries share one region, 0x0000..0x1FFFF (128 KiB). They differ only by
        // product code.
        AddProduct("", "BRANELOR-NXE-12-A1 Primary Bootloader", prod.BRANELOR_NXE_12_A1_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The NXE-20M-A0 primary reuses the NXE-12 region and mcu_type. Only its prod code and
        // display name change.
        AddProduct("", "BRANELOR-NXE-20M-A0 Primary Bootloader", prod.BRANELOR_NXE_20M_A0_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // Each NXE primary passes prod.NONE as host, so all eight are roots of their own chains.
        AddProduct("", "BRANELOR-NXE-20M-A1 Primary Bootloader", prod.BRANELOR_NXE_20M_A1_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The 20H primaries are a third pair, after the 12 and 20M pairs, each with A0 and A1
        // codes.
        AddProduct("", "BRANELOR-NXE-20H-A0 Primary Bootloader", prod.BRANELOR_NXE_20H_A0_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // Each A1 primary pairs with an A0 primary, and each of them later hosts its own copy of
        // the NXE application.
        AddProduct("", "BRANELOR-NXE-20H-A1 Primary Bootloader", prod.BRANELOR_NXE_20H_A1_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The 28-A0 primary keeps the 128 KiB region (0x20000 bytes), which puts the application
        // slot at 0x20000.
        AddProduct("", "BRANELOR-NXE-28-A0 Primary Bootloader", prod.BRANELOR_NXE_28_A0_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The 28-A1 primary is the last of the eight NXE primaries that the application calls
        // below refer to.
        AddProduct("", "BRANELOR-NXE-28-A1 Primary Bootloader", prod.BRANELOR_NXE_28_A1_PRIBOOT, mcu_type.STM32H723ZE, 0x0000000, 0x0001FFFF, prod.NONE, 115200);

        // One application is listed once per NXE primary, so it validates against whichever of the
        // eight primaries is installed. There is no secondary bootloader in this chain.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_12_A0_PRIBOOT, 115200);
        // The NXE application spans 0x20000..0x7FFFF, which is 0x60000 bytes or 384 KiB. This copy
        // names the 12-A1 primary as host.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_12_A1_PRIBOOT, 115200);
        // The copies differ only in the host argument. Name, code, mcu_type and range are
        // identical across all eight.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_20M_A0_PRIBOOT, 115200);
        // This copy covers the 20M-A1 primary. A ninth NXE primary would need its own application
        // call like this one.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_20M_A1_PRIBOOT, 115200);
        // This copy names the 20H-A0 primary. The application starts at the byte after the
        // primary's END: 0x1FFFF + 1 = 0x20000.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_20H_A0_PRIBOOT, 115200);
        // This copy points at the 20H-A1 primary and matches the A1 primary call above.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_20H_A1_PRIBOOT, 115200);
        // This copy points at the 28-A0 primary, with the same 384 KiB range as the others.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_28_A0_PRIBOOT, 115200);
        // The last copy covers the 28-A1 primary, so each of the eight NXE primaries has an
        // application entry.
        AddProduct("", "BRANELOR-NXE_APP", prod.BRANELOR_NXE_APP, mcu_type.STM32H723ZE, 0x00020000, 0x0007FFFF, prod.BRANELOR_NXE_28_A1_PRIBOOT, 115200);

        // G030C6 images use a 12 KiB primary (0x0000..0x2FFF) and an application of
        // 0x3000..0x7FFF, which is 20 KiB.
        AddProduct("", "BRANELOR-NX_080 Primary Bootloader", prod.BRANELOR_NX_080_PRIBOOT, mcu_type.STM32G030C6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The LF primary shares the 12 KiB region 0x0000..0x2FFF with the NX_080 primary above it.
        AddProduct("", "BRANELOR-NX_080_LF Primary Bootloader", prod.BRANELOR_NX_080_LF_PRIBOOT, mcu_type.STM32G030C6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The NX_080 application fills 0x3000..0x7FFF (20 KiB) directly on the NX_080 primary,
        // with no secondary.
        AddProduct("", "BRANELOR-NX_080_APP", prod.BRANELOR_NX_080_APP, mcu_type.STM32G030C6, 0x00003000, 0x00007FFF, prod.BRANELOR_NX_080_PRIBOOT, 115200);
        // The same application is listed again under the LF primary.
        AddProduct("", "BRANELOR-NX_080_APP", prod.BRANELOR_NX_080_APP, mcu_type.STM32G030C6, 0x00003000, 0x00007FFF, prod.BRANELOR_NX_080_LF_PRIBOOT, 115200);
        // NX_440 has its own primary code but the same mcu_type.STM32G030C6 layout as NX_080.
        AddProduct("", "BRANELOR-NX_440 Primary Bootloader", prod.BRANELOR_NX_440_PRIBOOT, mcu_type.STM32G030C6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The NX_440 application gets only this one host call, under the NX_440 primary.
        AddProduct("", "BRANELOR-NX_440_APP", prod.BRANELOR_NX_440_APP, mcu_type.STM32G030C6, 0x00003000, 0x00007FFF, prod.BRANELOR_NX_440_PRIBOOT, 115200);

        // The INT_SLAVE primary reserves 0x0000..0x4FFF (20 KiB) on mcu_type.STM32L433CC.
        AddProduct("", "BRANELOR-NX_INT_SLAVE Primary Bootloader", prod.BRANELOR_NX_INT_SLAVE_PRIBOOT, mcu_type.STM32L433CC, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The INT_SLAVE application spans 0x5000..0x3EFFF, which is 0x3A000 bytes or 232 KiB.
        AddProduct("", "BRANELOR-NX_INT_SLAVE_APP", prod.BRANELOR_NX_INT_SLAVE_APP, mcu_type.STM32L433CC, 0x00005000, 0x0003EFFF, prod.BRANELOR_NX_INT_SLAVE_PRIBOOT, 115200);
        // The PCB00552 primary reuses the display name of line 195. Only its product code differs.
        AddProduct("", "BRANELOR-NX_INT_SLAVE Primary Bootloader", prod.BRANELOR_NX_INT_SLAVE_PCB00552_PRIBOOT, mcu_type.STM32L433CC, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The application is repeated so that it is accepted over either INT_SLAVE primary.
        AddProduct("", "BRANELOR-NX_INT_SLAVE_APP", prod.BRANELOR_NX_INT_SLAVE_APP, mcu_type.STM32L433CC, 0x00005000, 0x0003EFFF, prod.BRANELOR_NX_INT_SLAVE_PCB00552_PRIBOOT, 115200);

        // These three calls add rows with the same values as lines 164-166.
        AddProduct("", "BRANELOR-T18 Primary Bootloader", prod.BRANELOR_T18_PRIBOOT, mcu_type.STM32L433CC, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // This secondary call matches the earlier T18 secondary in every argument. Code that
        // expects one entry per product and host pair has to allow for two.
        AddProduct("", "BRANELOR-T18 Secondary Bootloader", prod.BRANELOR_T18_SECBOOT, mcu_type.STM32L433CC, 0x00010000, 0x00012FFF, prod.BRANELOR_T18_PRIBOOT, 115200);
        // The T18 application is repeated the same way, with host BRANELOR_T18_SECBOOT and the
        // range 0x13000..0x3EFFF.
        AddProduct("", "BRANELOR-T18_APP", prod.BRANELOR_T18_APP, mcu_type.STM32L433CC, 0x00013000, 0x0003EFFF, prod.BRANELOR_T18_SECBOOT, 115200);

        // The G2 primary takes 0x0000..0x1FFFF (128 KiB) on mcu_type.STM32H562RG.
        AddProduct("", "BRANELOR-G2 Primary Bootloader", prod.BRANELOR_G2_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // H562RG chains: a 128 KiB primary, a 64 KiB secondary (0x20000..0x2FFFF), and an
        // application from 0x30000 to 0xFBFFF.
        AddProduct("", "BRANELOR-G2 Secondary Bootloader", prod.BRANELOR_G2_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_G2_PRIBOOT, 115200);
        // The G2 application spans 0x30000..0xFBFFF, which is 0xCC000 bytes or 816 KiB.
        AddProduct("", "BRANELOR-G2_APP", prod.BRANELOR_G2_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_G2_SECBOOT, 115200);                // G2_APP
        // The matrix application shares the G2 secondary and address range.
        AddProduct("", "BRANELOR-G2-MATRIX-APP", prod.BRANELOR_G2_MATRIX_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_G2_SECBOOT, 115200);  // Matrix_APP

        // G6 copies the G2 layout exactly but has its own three codes.
        AddProduct("", "BRANELOR-G6 Primary Bootloader", prod.BRANELOR_G6_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The G6 secondary names the G6 primary as host. G6 and G2 images therefore never share a
        // chain, even though their ranges are identical.
        AddProduct("", "BRANELOR-G6 Secondary Bootloader", prod.BRANELOR_G6_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_G6_PRIBOOT, 115200);
        // The G6 application, hosted by G6_SECBOOT, fills the same 816 KiB slot as G2_APP.
        AddProduct("", "BRANELOR-G6_APP", prod.BRANELOR_G6_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_G6_SECBOOT, 115200);

        // GX10 is a third chain with the same mcu_type.STM32H562RG layout.
        AddProduct("", "BRANELOR-GX10 Primary Bootloader", prod.BRANELOR_GX10_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The GX10 secondary is host to two applications, GX10_APP and GX10_COM.
        AddProduct("", "BRANELOR-GX10 Secondary Bootloader", prod.BRANELOR_GX10_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_GX10_PRIBOOT, 115200);
        // GX10_APP and GX10_COM both cover 0x30000..0xFBFFF, so only one of them can occupy that
        // range at a time.
        AddProduct("", "BRANELOR-GX10_APP", prod.BRANELOR_GX10_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_GX10_SECBOOT, 115200);
        // GX10_COM is a second application under the GX10 secondary.
        AddProduct("", "GX10_COM", prod.GX10_COM, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_GX10_SECBOOT, 115200);

        // GX16 is the last chain in this group with the 128 KiB / 64 KiB / 816 KiB split.
        AddProduct("", "BRANELOR-GX16 Primary Bootloader", prod.BRANELOR_GX16_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The GX16 secondary sits on the GX16 primary at 0x20000..0x2FFFF.
        AddProduct("", "BRANELOR-GX16 Secondary Bootloader", prod.BRANELOR_GX16_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_GX16_PRIBOOT, 115200);
        // The GX16 application has only this one call, hosted by GX16_SECBOOT.
        AddProduct("", "BRANELOR-GX16_APP", prod.BRANELOR_GX16_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_GX16_SECBOOT, 115200);

        // ============================================================= BRANELOR-PTS24 =========================================================
        AddProduct("", "BRANELOR-PTS24-15 Primary Bootloader", prod.BRANELOR_PTS24_15_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // All six PTS24 primaries carry the same secondary code. Each pairing gets its own row, so
        // the secondary is accepted over any of them.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_15_PRIBOOT, 115200);
        // The application rows repeat per primary group but always name BRANELOR_PTS24_SECBOOT as host,
        // so these rows are identical to one another.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // The PTS24-12 primary uses the same 128 KiB region as the PTS24-15 primary. The two
        // differ only by code.
        AddProduct("", "BRANELOR-PTS24-12 Primary Bootloader", prod.BRANELOR_PTS24_12_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // This secondary call pairs it with the -12 primary. It repeats the -15 call except for
        // the host code.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_12_PRIBOOT, 115200);
        // This application call is identical to the one in the -15 group, with host
        // BRANELOR_PTS24_SECBOOT.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // The -9 primary is the third of six PTS24 primaries, each passing prod.NONE.
        AddProduct("", "BRANELOR-PTS24-9 Primary Bootloader", prod.BRANELOR_PTS24_9_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // This call pairs the PTS24 secondary with the -9 primary, at 0x20000..0x2FFFF.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_9_PRIBOOT, 115200);
        // The application call is repeated once more with the same host and the 816 KiB range.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // The -6 primary keeps the shared 0x0000..0x1FFFF region.
        AddProduct("", "BRANELOR-PTS24-6 Primary Bootloader", prod.BRANELOR_PTS24_6_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // This call adds the -6 pairing of the PTS24 secondary.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_6_PRIBOOT, 115200);
        // This is an identical copy of the PTS24 application call.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // The -3 primary is the fifth PTS24 primary.
        AddProduct("", "BRANELOR-PTS24-3 Primary Bootloader", prod.BRANELOR_PTS24_3_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // This call pairs the PTS24 secondary with the -3 primary.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_3_PRIBOOT, 115200);
        // The application call is unchanged from the other groups.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // The -0 primary is the last of the six PTS24 primaries.
        AddProduct("", "BRANELOR-PTS24-0 Primary Bootloader", prod.BRANELOR_PTS24_0_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // This call pairs the secondary with the -0 primary, so each of the six primaries now has
        // a secondary entry.
        AddProduct("", "BRANELOR-PTS24 Secondary Bootloader", prod.BRANELOR_PTS24_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS24_0_PRIBOOT, 115200);
        // This sixth application call is the same as the other five.
        AddProduct("", "BRANELOR-PTS24_APP", prod.BRANELOR_PTS24_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_PTS24_SECBOOT, 115200);

        // ============================================================= Mega(Matrix) =========================================================
        AddProduct("", "BRANELOR-MEGA MATRIX Primary Bootloader", prod.BRANELOR_MEGA_MATRIX_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // Only the primaries in this section pass ProgramInterfaceFlags.USB. The secondary and
        // application rows take the default interface.
        AddProduct("", "BRANELOR-MEGA MATRIX Secondary Bootloader", prod.BRANELOR_MEGA_MATRIX_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_MEGA_MATRIX_PRIBOOT, 115200);
        // The EXT primary also passes ProgramInterfaceFlags.USB, while the secondary calls for it
        // leave the interface argument out.
        AddProduct("", "BRANELOR-MEGA MATRIX Primary EXT Bootloader", prod.BRANELOR_MEGA_MATRIX_EXT_PRIBOOT, mcu_type.STM32H562RG, 0x0000000, 0x0001FFFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // The secondary is listed again so that it is also accepted over the EXT primary.
        AddProduct("", "BRANELOR-MEGA MATRIX Secondary Bootloader", prod.BRANELOR_MEGA_MATRIX_SECBOOT, mcu_type.STM32H562RG, 0x00020000, 0x0002FFFF, prod.BRANELOR_MEGA_MATRIX_EXT_PRIBOOT, 115200);
        // The application names BRANELOR_MEGA_MATRIX_SECBOOT as host. That secondary is listed
        // under both the plain and the EXT primary, so one application call serves both paths.
        AddProduct("", "BRANELOR-MEGA MATRIX_APP", prod.BRANELOR_MEGA_MATRIX_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_MEGA_MATRIX_SECBOOT, 115200);
        // FIX is an alternative application in the same region under the same secondary.
        AddProduct("", "BRANELOR-MEGA MATRIX_FIX", prod.BRANELOR_MEGA_MATRIX_FIX_APP, mcu_type.STM32H562RG, 0x00030000, 0x000FBFFF, prod.BRANELOR_MEGA_MATRIX_SECBOOT, 115200);

        // ============================================================= THERMOBOX =========================================================
        AddProduct("", "THERMOBOX Primary Bootloader", prod.THERMOBOX_PRIBOOT, mcu_type.STM32H523CC, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // H523CC chains: a 64 KiB primary, a 12 KiB secondary (0x10000..0x12FFF), and an
        // application of 0x13000..0x3BFFF.
        AddProduct("", "THERMOBOX Secondary Bootloader", prod.THERMOBOX_SECBOOT, mcu_type.STM32H523CC, 0x00010000, 0x00012FFF, prod.THERMOBOX_PRIBOOT, 115200);
        // The THERMOBOX application spans 0x13000..0x3BFFF, which is 0x29000 bytes or 164 KiB.
        AddProduct("", "THERMOBOX_APP", prod.THERMOBOX_APP, mcu_type.STM32H523CC, 0x00013000, 0x0003BFFF, prod.THERMOBOX_SECBOOT, 115200);

        //BRANELOR-FDCAN  Receiver
        AddProduct("", "BRANELOR-FDCAN Primary Bootloader", prod.BRANELOR_FDCAN_PRIBOOT, mcu_type.STM32H523CC, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // The FDCAN chain copies the THERMOBOX layout on mcu_type.STM32H523CC, with the secondary
        // again at 0x10000..0x12FFF.
        AddProduct("", "BRANELOR-FDCAN Secondary Bootloader", prod.BRANELOR_FDCAN_SECBOOT, mcu_type.STM32H523CC, 0x00010000, 0x00012FFF, prod.BRANELOR_FDCAN_PRIBOOT, 115200);
        // The FDCAN application ends at 0x3BFFF, like THERMOBOX_APP.
        AddProduct("", "BRANELOR-FDCAN_APP", prod.BRANELOR_FDCAN_APP, mcu_type.STM32H523CC, 0x00013000, 0x0003BFFF, prod.BRANELOR_FDCAN_SECBOOT, 115200);

        // ============================================================= NXINT =========================================================
        AddProduct("", "BRANELOR-NX-INT Primary Bootloader", prod.BRANELOR_NX_INT_PRIBOOT, mcu_type.STM32L433CC, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // The display name here contains a double space.
        AddProduct("", "BRANELOR-NX-INT  Secondary Bootloader", prod.BRANELOR_NX_INT_SECBOOT, mcu_type.STM32L433CC, 0x00010000, 0x00012FFF, prod.BRANELOR_NX_INT_PRIBOOT, 115200);
        // The NX-INT application spans 0x13000..0x3EFFF, which is 0x2C000 bytes or 176 KiB. That
        // is 12 KiB more than the H523CC applications, which end at 0x3BFFF.
        AddProduct("", "BRANELOR-NX-INT_APP", prod.BRANELOR_NX_INT_APP, mcu_type.STM32L433CC, 0x00013000, 0x0003EFFF, prod.BRANELOR_NX_INT_SECBOOT, 115200);

        // ============================================================= MSP15 =========================================================

        AddProduct("", "MSP15 Primary Bootloader", prod.MSP15_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // MSP15 follows the F303CB split: a 20 KiB primary, then a 12 KiB secondary at
        // 0x5000..0x7FFF.
        AddProduct("", "MSP15 Secondary Bootloader", prod.MSP15_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.MSP15_PRIBOOT, 115200);
        // The MSP15 application gets the 92 KiB slot 0x8000..0x1EFFF.
        AddProduct("", "MSP15_APP", prod.MSP15_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.MSP15_SECBOOT, 115200);

        // ============================================================= G4 MONITORING =======================================================
        AddProduct("", "BRANELOR-G4 Primary Bootloader", prod.BRANELOR_G4_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The G4 secondary sits on the G4 primary at 0x5000..0x7FFF.
        AddProduct("", "BRANELOR-G4 Secondary Bootloader", prod.BRANELOR_G4_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_G4_PRIBOOT, 115200);
        // The G4 application's display name is "BRANELOR-G4" with no APP suffix. Only the prod
        // code marks it as the application.
        AddProduct("", "BRANELOR-G4", prod.BRANELOR_G4_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_G4_SECBOOT, 115200);

        // ============================================================= F10 MONITORING =======================================================
        AddProduct("", "BRANELOR-F10 Primary Bootloader", prod.BRANELOR_F10_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The F10 primary is 32 KiB here, against 20 KiB for the other F303CB chains, so the
        // secondary moves to 0x8000..0xBFFF.
        AddProduct("", "BRANELOR-F10 Secondary Bootloader", prod.BRANELOR_F10_SECBOOT, mcu_type.STM32F303CB, 0x00008000, 0x0000BFFF, prod.BRANELOR_F10_PRIBOOT, 115200);
        // The application starts at 0xC000.
        AddProduct("", "BRANELOR-F10_APP", prod.BRANELOR_F10_APP, mcu_type.STM32F303CB, 0x0000C000, 0x0001EFFF, prod.BRANELOR_F10_SECBOOT, 115200);

        // ============================================================= BRANELOR-GATEWAY =======================================================
        AddProduct("", "BRANELOR-GATEWAY Primary Bootloader", prod.BRANELOR_GATEWAY_PRIBOOT, mcu_type.STM32G473CC, 0x0000000, 0x00006FFF, prod.NONE, 115200);
        // The G473CC secondary region is 0x7000..0x9FFF, which is 12 KiB.
        AddProduct("", "BRANELOR-GATEWAY Secondary Bootloader", prod.BRANELOR_GATEWAY_SECBOOT, mcu_type.STM32G473CC, 0x00007000, 0x00009FFF, prod.BRANELOR_GATEWAY_PRIBOOT, 115200);
        // The GATEWAY application spans 0xA000..0x3EFFF, which is 0x35000 bytes or 212 KiB. It
        // follows a 28 KiB primary and a 12 KiB secondary.
        AddProduct("", "BRANELOR-GATEWAY", prod.BRANELOR_GATEWAY_APP, mcu_type.STM32G473CC, 0x0000A000, 0x0003EFFF, prod.BRANELOR_GATEWAY_SECBOOT, 115200);

        // ============================================================= Internal MCU Flash LoaderUpdater =======================================================
        AddProduct("", "IFUT Primary Bootloader", prod.IFUT_PRIBOOT, mcu_type.STM32L496VG, 0x0000000, 0x0000BFFF, prod.NONE, 115200);
        // The IFUT secondary region is 0xC000..0xFFFF, which is 16 KiB.
        AddProduct("", "IFUT Secondary Bootloader", prod.IFUT_SECBOOT, mcu_type.STM32L496VG, 0x0000C000, 0x0000FFFF, prod.IFUT_PRIBOOT, 115200);
        // The application spans 0x10000..0x7EFFF.
        AddProduct("", "IFUT", prod.IFUT_APP, mcu_type.STM32L496VG, 0x00010000, 0x0007EFFF, prod.IFUT_SECBOOT, 115200);


        // ============================================================= BRANELOR-LPF10 =========================================================
        AddProduct("", "BRANELOR-LPF10 Primary Bootloader", prod.BRANELOR_LPF10_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The LPF10 secondary takes 0x5000..0x7FFF and is host to all five LPF10 applications
        // below.
        AddProduct("", "BRANELOR-LPF10 Secondary Bootloader", prod.BRANELOR_LPF10_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_LPF10_PRIBOOT, 115200);
        // LPF10 APP_0..APP_4 are alternative applications. They share one region and one
        // secondary.
        AddProduct("", "BRANELOR-LPF10-APP_0", prod.BRANELOR_LPF10_APP0, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF10_SECBOOT, 115200);
        // APP_1 differs from APP_0 only by code and display name.
        AddProduct("", "BRANELOR-LPF10-APP_1", prod.BRANELOR_LPF10_APP1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF10_SECBOOT, 115200);
        // APP_2 fills the same 92 KiB slot under the same host.
        AddProduct("", "BRANELOR-LPF10-APP_2", prod.BRANELOR_LPF10_APP2, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF10_SECBOOT, 115200);
        // APP_3 keeps the LPF10 secondary as host.
        AddProduct("", "BRANELOR-LPF10-APP_3", prod.BRANELOR_LPF10_APP3, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF10_SECBOOT, 115200);
        // APP_4 is the last of the five. A sixth would copy this call with a new code.
        AddProduct("", "BRANELOR-LPF10-APP_4", prod.BRANELOR_LPF10_APP4, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF10_SECBOOT, 115200);
        // ============================================================= BRANELOR-LPF10 PCB481 =========================================================
        AddProduct("", "BRANELOR-LPF10 PCB481 Bootloader", prod.BRANELOR_LPF10_PCB481_PRIBOOT, mcu_type.STM32F071C8, 0x0000000, 0x000037FF, prod.NONE, 115200);
        // The PCB481 chain has no secondary. The primary holds 0x0000..0x37FF (14 KiB) and the
        // applications start at 0x3800.
        AddProduct("", "BRANELOR-LPF10-PCB481-APP_0", prod.BRANELOR_LPF10_PCB481_APP0, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF10_PCB481_PRIBOOT, 115200);
        // Each PCB481 application spans 0x3800..0xEFFF, which is 0xB800 bytes or 46 KiB, on
        // mcu_type.STM32F071C8.
        AddProduct("", "BRANELOR-LPF10-PCB481-APP_1", prod.BRANELOR_LPF10_PCB481_APP1, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF10_PCB481_PRIBOOT, 115200);
        // These applications use their own PCB481 codes rather than the LPF10 application codes,
        // so they do not match the LPF10 entries.
        AddProduct("", "BRANELOR-LPF10-PCB481-APP_2", prod.BRANELOR_LPF10_PCB481_APP2, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF10_PCB481_PRIBOOT, 115200);
        // APP_3 is hosted directly by the PCB481 primary.
        AddProduct("", "BRANELOR-LPF10-PCB481-APP_3", prod.BRANELOR_LPF10_PCB481_APP3, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF10_PCB481_PRIBOOT, 115200);
        // APP_4 ends the PCB481 block.
        AddProduct("", "BRANELOR-LPF10-PCB481-APP_4", prod.BRANELOR_LPF10_PCB481_APP4, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF10_PCB481_PRIBOOT, 115200);

        // ============================================================= BRANELOR-LPF12 =========================================================
        AddProduct("", "BRANELOR-LPF12 Primary Bootloader", prod.BRANELOR_LPF12_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The LPF12 secondary follows the usual F303CB three-level layout.
        AddProduct("", "BRANELOR-LPF12 Secondary Bootloader", prod.BRANELOR_LPF12_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_LPF12_PRIBOOT, 115200);
        // The LPF12 application fills 0x8000..0x1EFFF under the LPF12 secondary.
        AddProduct("", "BRANELOR-LPF12", prod.BRANELOR_LPF12_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LPF12_SECBOOT, 115200);

        // ============================================================= BRANELOR-MBC =========================================================
        AddProduct("", "BRANELOR-MBC Primary Bootloader", prod.BRANELOR_MBC_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The MBC secondary is the 12 KiB image at 0x5000 on the MBC primary.
        AddProduct("", "BRANELOR-MBC Secondary Bootloader", prod.BRANELOR_MBC_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MBC_PRIBOOT, 115200);
        // The MBC application gets the 92 KiB slot under the MBC secondary.
        AddProduct("", "BRANELOR-MBC", prod.BRANELOR_MBC_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MBC_SECBOOT, 115200);

        // ============================================================= BRANELOR-S4 =========================================================
        AddProduct("", "BRANELOR-S4 Primary Bootloader", prod.BRANELOR_S4_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The S4 secondary repeats the 0x5000..0x7FFF window under its own primary.
        AddProduct("", "BRANELOR-S4 Secondary Bootloader", prod.BRANELOR_S4_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_S4_PRIBOOT, 115200);
        // The S4 application is hosted by BRANELOR_S4_SECBOOT.
        AddProduct("", "BRANELOR-S4", prod.BRANELOR_S4_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_S4_SECBOOT, 115200);

        // ============================================================= BRANELOR-LBC20 =========================================================
        AddProduct("", "BRANELOR-LBC20 Primary Bootloader", prod.BRANELOR_LBC20_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The LBC20 secondary names the LBC20 primary as host.
        AddProduct("", "BRANELOR-LBC20 Secondary Bootloader", prod.BRANELOR_LBC20_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_LBC20_PRIBOOT, 115200);
        // The LBC20 application spans 0x8000..0x1EFFF.
        AddProduct("", "BRANELOR-LBC20", prod.BRANELOR_LBC20_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LBC20_SECBOOT, 115200);

        // ============================================================= BRANELOR-VOC =========================================================
        AddProduct("", "BRANELOR-VOC Primary Bootloader", prod.BRANELOR_VOC_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The VOC secondary uses the same 12 KiB window.
        AddProduct("", "BRANELOR-VOC Secondary Bootloader", prod.BRANELOR_VOC_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_VOC_PRIBOOT, 115200);
        // The VOC application sits on the VOC secondary.
        AddProduct("", "BRANELOR-VOC", prod.BRANELOR_VOC_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_VOC_SECBOOT, 115200);

        // ============================================================= BRANELOR-CIM =========================================================
        AddProduct("", "BRANELOR-CIM Primary Bootloader", prod.BRANELOR_CIM_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The CIM secondary sits on the CIM primary.
        AddProduct("", "BRANELOR-CIM Secondary Bootloader", prod.BRANELOR_CIM_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_CIM_PRIBOOT, 115200);
        // The CIM application ends this run of identical F303CB chains.
        AddProduct("", "BRANELOR-CIM", prod.BRANELOR_CIM_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_CIM_SECBOOT, 115200);

        // ============================================================= BRANELOR-MATRIX =========================================================
        AddProduct("", "BRANELOR-MATRIX_26 Primary Bootloader", prod.BRANELOR_MATRIX_26_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // MATRIX_48 is the second USB-flagged primary in this block and shares the 20 KiB region
        // with MATRIX_26.
        AddProduct("", "BRANELOR-MATRIX_48 Primary Bootloader", prod.BRANELOR_MATRIX_48_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // One secondary code is listed once per matrix primary, so it is accepted over either of
        // them.
        AddProduct("", "BRANELOR-MATRIX Secondary Bootloader", prod.BRANELOR_MATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MATRIX_26_PRIBOOT, 115200);
        // This second secondary call differs from the first only in its host,
        // BRANELOR_MATRIX_48_PRIBOOT.
        AddProduct("", "BRANELOR-MATRIX Secondary Bootloader", prod.BRANELOR_MATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MATRIX_48_PRIBOOT, 115200);
        // These applications name BRANELOR_MATRIX_SECBOOT as host, whichever primary sits under it.
        AddProduct("", "BRANELOR-MATRIX-FLIP", prod.BRANELOR_MATRIX_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MATRIX_SECBOOT, 115200);
        // FIX_APP uses the same 0x8000..0x1EFFF slot and the same host as the FLIP application.
        AddProduct("", "BRANELOR-MATRIX-FIX", prod.BRANELOR_MATRIX_FIX_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MATRIX_SECBOOT, 115200);

        // ============================================================= BRANELOR-MINI-MATRIX  =========================================================
        AddProduct("", "BRANELOR-MINI-MATRIX-8 Primary Bootloader", prod.BRANELOR_MINIMATRIX_8_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // MINIMATRIX_9 is also USB-flagged and passes prod.NONE, so it roots its own chain.
        AddProduct("", "BRANELOR-MINI-MATRIX-9 Primary Bootloader", prod.BRANELOR_MINIMATRIX_9_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200, ProgramInterfaceFlags.USB);
        // The mini-matrix primaries can host either MINIMATRIX_SECBOOT or MATRIX_SECBOOT. Lines
        // 354-357 list all four pairings.
        AddProduct("", "BRANELOR-MINI-MATRIX Secondary Bootloader", prod.BRANELOR_MINIMATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MINIMATRIX_8_PRIBOOT, 115200);
        // This call pairs MINIMATRIX_SECBOOT with the -9 mini primary.
        AddProduct("", "BRANELOR-MINI-MATRIX Secondary Bootloader", prod.BRANELOR_MINIMATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MINIMATRIX_9_PRIBOOT, 115200);
        // Here BRANELOR_MATRIX_SECBOOT is paired with the -8 mini primary. That gives this code a
        // third host, after MATRIX_26 and MATRIX_48.
        AddProduct("", "BRANELOR-MATRIX Secondary Bootloader", prod.BRANELOR_MATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MINIMATRIX_8_PRIBOOT, 115200);
        // The matrix secondary is paired with the -9 mini primary, which is its fourth host.
        AddProduct("", "BRANELOR-MATRIX Secondary Bootloader", prod.BRANELOR_MATRIX_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_MINIMATRIX_9_PRIBOOT, 115200);
        // The mini-matrix applications are listed under both secondaries (here and in lines
        // 360-361), so either secondary accepts them.
        AddProduct("", "BRANELOR-MINI-MATRIX-8", prod.BRANELOR_MINIMATRIX_8_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MATRIX_SECBOOT, 115200);
        // The MINI-MATRIX-9 application is listed under the matrix secondary.
        AddProduct("", "BRANELOR-MINI-MATRIX-9", prod.BRANELOR_MINIMATRIX_9_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MATRIX_SECBOOT, 115200);
        // The -8 application is listed again under MINIMATRIX_SECBOOT, which gives it a second
        // host.
        AddProduct("", "BRANELOR-MINI-MATRIX-8", prod.BRANELOR_MINIMATRIX_8_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MINIMATRIX_SECBOOT, 115200);
        // The -9 application is listed under MINIMATRIX_SECBOOT.
        AddProduct("", "BRANELOR-MINI-MATRIX-9", prod.BRANELOR_MINIMATRIX_9_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MINIMATRIX_SECBOOT, 115200);
        // The matrix FIX application is also accepted over the mini-matrix secondary.
        AddProduct("", "BRANELOR-MATRIX-FIX", prod.BRANELOR_MATRIX_FIX_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_MINIMATRIX_SECBOOT, 115200);

        // ============================================================= BRANELOR-DSA60 =========================================================
        AddProduct("", "BRANELOR-DSA60 Primary Bootloader", prod.BRANELOR_DSA60_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The DSA60 secondary is host to the ten DSA60 application calls that follow.
        AddProduct("", "BRANELOR-DSA60 Secondary Bootloader", prod.BRANELOR_DSA60_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_DSA60_PRIBOOT, 115200);
        // The DSA60 variants share one region under one secondary, so the product code alone
        // selects the variant.
        AddProduct("", "BRANELOR-DSA60_CAN", prod.BRANELOR_DSA60_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // UK2_W-Y passes its own code, BRANELOR_DSA60_APP_UK2.
        AddProduct("", "BRANELOR-DSA60_UK2_W-Y", prod.BRANELOR_DSA60_APP_UK2, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // UK3 keeps the DSA60 host and the 92 KiB slot.
        AddProduct("", "BRANELOR-DSA60_UK3_W-Y-2T", prod.BRANELOR_DSA60_APP_UK3, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // UK4 passes prod.BRANELOR_DSA60_APP_UK4.
        AddProduct("", "BRANELOR-DSA60_UK4_W-Y-2T-P", prod.BRANELOR_DSA60_APP_UK4, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // The display name says METPOS, while the prod code says METROPOS. The two are not derived
        // from each other.
        AddProduct("", "BRANELOR-DSA60_ZA_METPOS_W-Y-P", prod.BRANELOR_DSA60_APP_METROPOS, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // METNEG likewise pairs with prod.BRANELOR_DSA60_APP_METRONEG.
        AddProduct("", "BRANELOR-DSA60_ZA_METNEG_W-Y-P", prod.BRANELOR_DSA60_APP_METRONEG, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // PA passes its own code in the shared slot.
        AddProduct("", "BRANELOR-DSA60_ZA_PA", prod.BRANELOR_DSA60_APP_PA, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // PA2 follows PA with a separate code.
        AddProduct("", "BRANELOR-DSA60_ZA_PA2", prod.BRANELOR_DSA60_APP_PA2, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // This variant's code is prod.BRANELOR_DSA_APP_ZA_LOUDCRUISER, with no 60 in its prefix,
        // while its host is still BRANELOR_DSA60_SECBOOT.
        AddProduct("", "BRANELOR-DSA60_ZA_LOUDCRUISER", prod.BRANELOR_DSA_APP_ZA_LOUDCRUISER, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);
        // GTV1 is the last DSA60 variant.
        AddProduct("", "BRANELOR-DSA60_APP_GTV1", prod.BRANELOR_DSA60_APP_GTV1, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA60_SECBOOT, 115200);

        // ============================================================= BRANELOR-DSA80 =========================================================
        AddProduct("", "BRANELOR-DSA80 Primary Bootloader", prod.BRANELOR_DSA80_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The DSA80 secondary mirrors the DSA60 one at 0x5000..0x7FFF.
        AddProduct("", "BRANELOR-DSA80 Secondary Bootloader", prod.BRANELOR_DSA80_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_DSA80_PRIBOOT, 115200);
        // The DSA80 CAN application opens a run of nine variants under the DSA80 secondary.
        AddProduct("", "BRANELOR-DSA80_CAN", prod.BRANELOR_DSA80_APP_CAN, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // UK2 for DSA80 passes BRANELOR_DSA80_APP_UK2.
        AddProduct("", "BRANELOR-DSA80_UK2_W-Y", prod.BRANELOR_DSA80_APP_UK2, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // UK3 shares the 92 KiB slot.
        AddProduct("", "BRANELOR-DSA80_UK3_W-Y-2T", prod.BRANELOR_DSA80_APP_UK3, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // UK4 is hosted by BRANELOR_DSA80_SECBOOT.
        AddProduct("", "BRANELOR-DSA80_UK4_W-Y-2T-P", prod.BRANELOR_DSA80_APP_UK4, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // METPOS pairs with the METROPOS code, as in the DSA60 block.
        AddProduct("", "BRANELOR-DSA80_ZA_METPOS_W-Y-P", prod.BRANELOR_DSA80_APP_METROPOS, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // METNEG pairs with the METRONEG code.
        AddProduct("", "BRANELOR-DSA80_ZA_METNEG_W-Y-P", prod.BRANELOR_DSA80_APP_METRONEG, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // AU is a DSA80-only variant with no DSA60 counterpart here.
        AddProduct("", "BRANELOR-DSA80_AU", prod.BRANELOR_DSA80_APP_AU, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // DE likewise appears only in the DSA80 block.
        AddProduct("", "BRANELOR-DSA80_DE", prod.BRANELOR_DSA80_APP_DE, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);
        // MPIR is the last DSA80 variant.
        AddProduct("", "BRANELOR-DSA80_MPIR", prod.BRANELOR_DSA80_APP_MPIR, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_DSA80_SECBOOT, 115200);

        // ============================================================= IMS-PBS =========================================================
        AddProduct("", "IMS-PBS Bootloader", prod.IMS_PBS_PRIBOOT, mcu_type.STM32L010K8, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The L010K8 application spans 0x4000..0xFFFF, which is 48 KiB.
        AddProduct("", "IMS-PBS", prod.IMS_PBS_APP, mcu_type.STM32L010K8, 0x00004000, 0x0000FFFF, prod.IMS_PBS_PRIBOOT, 115200);

        // ============================================================= BRANELOR-LSA  =========================================================
        AddProduct("", "BRANELOR-LSA Primary Bootloader", prod.BRANELOR_LSA_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The LSA secondary sits at 0x5000..0x7FFF.
        AddProduct("", "BRANELOR-LSA Secondary Bootloader", prod.BRANELOR_LSA_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_LSA_PRIBOOT, 115200);
        // The LSA application is hosted by the LSA secondary.
        AddProduct("", "BRANELOR-LSA", prod.BRANELOR_LSA_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_LSA_SECBOOT, 115200);

        // ============================================================= BRANELOR-ARC =========================================================
        AddProduct("", "BRANELOR-ARC Primary Bootloader", prod.BRANELOR_ARC_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The ARC secondary sits on the ARC primary.
        AddProduct("", "BRANELOR-ARC Secondary Bootloader", prod.BRANELOR_ARC_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.BRANELOR_ARC_PRIBOOT, 115200);
        // The ARC application fills 0x8000..0x1EFFF.
        AddProduct("", "BRANELOR-ARC", prod.BRANELOR_ARC_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_ARC_SECBOOT, 115200);

        // ============================================================= BRANELOR-Siren LBC =========================================================
        AddProduct("", "BRANELOR-SE_SIREN_BOOT", prod.BRANELOR_SE_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The siren applications end at 0x1F7FF, not at the 0x1EFFF that most F103CB applications
        // use.
        AddProduct("", "BRANELOR-SE_SIREN_UK", prod.BRANELOR_SE, mcu_type.STM32F103CB, 0x00004000, 0x0001F7FF, prod.BRANELOR_SE_BL, 115200);
        // The siren applications span 0x4000..0x1F7FF, which is 0x1B800 bytes or 110 KiB, directly
        // on the 16 KiB siren primary.
        AddProduct("", "BRANELOR-SE_SIREN_RSA", prod.BRANELOR_SE_RSA, mcu_type.STM32F103CB, 0x00004000, 0x0001F7FF, prod.BRANELOR_SE_BL, 115200);
        // The ZA siren application shares the RSA application's range and host but has its own
        // code.
        AddProduct("", "BRANELOR-SE_SIREN_ZA", prod.BRANELOR_SE_ZA, mcu_type.STM32F103CB, 0x00004000, 0x0001F7FF, prod.BRANELOR_SE_BL, 115200);
        // EU is the last siren variant.
        AddProduct("", "BRANELOR-SE_SIREN_EU", prod.BRANELOR_SE_EU, mcu_type.STM32F103CB, 0x00004000, 0x0001F7FF, prod.BRANELOR_SE_BL, 115200);

        // ============================================================= BRANELOR-5E (ULS) =========================================================
        AddProduct("", "BRANELOR-5E_ULS_BOOT", prod.BRANELOR_5E_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The 5E application also ends at 0x1F7FF, the same 110 KiB slot as the siren images.
        AddProduct("", "BRANELOR-5E_ULS", prod.BRANELOR_5E, mcu_type.STM32F103CB, 0x00004000, 0x0001F7FF, prod.BRANELOR_5E_BL, 115200);

        // ============================================================= BRANELOR-LBC =========================================================
        AddProduct("", "BRANELOR-LBC Bootloader", prod.BRANELOR_LBC_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The LBC applications span 0x4000..0x1EFFF, which is 0x1B000 bytes or 108 KiB, 2 KiB less
        // than the siren slot.
        AddProduct("", "BRANELOR-LBC", prod.BRANELOR_LBC, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // DIR passes its own code under the LBC primary.
        AddProduct("", "BRANELOR-LBC-DIR", prod.BRANELOR_LBC_DIR, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // 24VDIM shares the 108 KiB slot.
        AddProduct("", "BRANELOR-LBC-24VDIM", prod.BRANELOR_LBC_24VDIM, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // The display name says DQC, while the code is BRANELOR_LBC_DQ.
        AddProduct("", "BRANELOR-LBC-DQC", prod.BRANELOR_LBC_DQ, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // 250K is hosted by BRANELOR_LBC_BL.
        AddProduct("", "BRANELOR-LBC-250K", prod.BRANELOR_LBC_250K, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // The display name FORDTRN16 goes with the code BRANELOR_LBC_FRD_TRNST16.
        AddProduct("", "BRANELOR-LBC-FORDTRN16", prod.BRANELOR_LBC_FRD_TRNST16, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);
        // WAKE is the last LBC application on this primary.
        AddProduct("", "BRANELOR-LBC-WAKE", prod.BRANELOR_LBC_WAKE, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_BL, 115200);

        // ============================================================= BDY-TSC =========================================================
        AddProduct("", "BDY-TSC-EXP Primary Bootloader", prod.BDY_TSCEXP_PRIBOOT, mcu_type.STM32F051K6, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The F051K6 application spans 0x4000..0x7BFF, which leaves 0x7C00..0x7FFF outside the
        // image.
        AddProduct("", "BDY-TSC-EXP_CLEANSE", prod.BDY_TSCEXP_CLEANSE, mcu_type.STM32F051K6, 0x00004000, 0x00007BFF, prod.BDY_TSCEXP_PRIBOOT, 115200);

        // ============================================================= BDY-TSC  =========================================================
        AddProduct("", "BDY-TSC Primary Bootloader", prod.BDY_TSC_PRIBOOT, mcu_type.STM32F767BG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The BDY-TSC secondary runs 0x8000..0xFFFF, which is 32 KiB, right after the 32 KiB
        // primary.
        AddProduct("", "BDY-TSC Secondary Bootloader", prod.BDY_TSC_SECBOOT, mcu_type.STM32F767BG, 0x00008000, 0x0000FFFF, prod.BDY_TSC_PRIBOOT, 115200);
        // The BDY-TSC application spans 0x10000..0xFFFFF, which is 0xF0000 bytes or 960 KiB. Its
        // prod code is BDY_TSC_CLEANSE.
        AddProduct("", "BDY-TSC", prod.BDY_TSC_CLEANSE, mcu_type.STM32F767BG, 0x00010000, 0x000FFFFF, prod.BDY_TSC_SECBOOT, 115200);

        // ============================================================= IMS-CCU  =========================================================
        AddProduct("", "IMS-CCU Primary Bootloader", prod.IMS_CCU_PRIBOOT, mcu_type.STM32F767BG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The CCU secondary starts at 0x18000, not right after the primary's END of 0x7FFF. The
        // range 0x8000..0x17FFF belongs to no image in this chain.
        AddProduct("", "IMS-CCU Secondary Bootloader", prod.IMS_CCU_SECBOOT, mcu_type.STM32F767BG, 0x00018000, 0x0001FFFF, prod.IMS_CCU_PRIBOOT, 115200);
        // The CCU application spans 0x20000..0xFFFFF, which is 0xE0000 bytes or 896 KiB. It
        // follows the 32 KiB secondary at 0x18000..0x1FFFF.
        AddProduct("", "IMS-CCU", prod.IMS_CCU_APP, mcu_type.STM32F767BG, 0x00020000, 0x000FFFFF, prod.IMS_CCU_SECBOOT, 115200);

        // ============================================================= IMS-TVDU =========================================================
        AddProduct("", "IMS-TVDU Primary Bootloader", prod.IMS_TVDU_PRIBOOT, mcu_type.STM32F767BG, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The secondary starts at 0xC000, which leaves 0x4000..0xBFFF outside this chain.
        AddProduct("", "IMS-TVDU Secondary Bootloader", prod.IMS_TVDU_SECBOOT, mcu_type.STM32F767BG, 0x0000C000, 0x0000FFFF, prod.IMS_TVDU_PRIBOOT, 115200);
        // The TVDU application runs from 0x10000 to 0xFFFFF (960 KiB), after the 16 KiB secondary.
        AddProduct("", "IMS-TVDU", prod.IMS_TVDU_APP, mcu_type.STM32F767BG, 0x00010000, 0x000FFFFF, prod.IMS_TVDU_SECBOOT, 115200);

        // ============================================================= IMS-TVDU TEST=========================================================
        AddProduct("", "IMS-TVDUTEST Primary Bootloader", prod.IMS_TSCT_PRIBOOT, mcu_type.STM32F767BG, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The TVDUTEST chain uses IMS_TSCT codes with exactly the TVDU ranges, so only the codes
        // tell it apart from TVDU.
        AddProduct("", "IMS-TVDUTEST Secondary Bootloader", prod.IMS_TSCT_SECBOOT, mcu_type.STM32F767BG, 0x0000C000, 0x0000FFFF, prod.IMS_TSCT_PRIBOOT, 115200);
        // The TVDUTEST application is hosted by IMS_TSCT_SECBOOT.
        AddProduct("", "IMS-TVDUTEST", prod.IMS_TSCT_APP, mcu_type.STM32F767BG, 0x00010000, 0x000FFFFF, prod.IMS_TSCT_SECBOOT, 115200);

        // ============================================================= BRANELOR-TSC =========================================================
        AddProduct("", "BRANELOR-TSC Primary Bootloader", prod.BRANELOR_TSC_PRIBOOT_767, mcu_type.STM32F767BG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The 777 primary reuses the 767 display name and the same mcu_type. Only the product code
        // separates them.
        AddProduct("", "BRANELOR-TSC Primary Bootloader", prod.BRANELOR_TSC_PRIBOOT_777, mcu_type.STM32F767BG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The TSC secondary sits at 0x18000..0x1FFFF (32 KiB), which leaves 0x8000..0x17FFF
        // outside the chain, as in the CCU layout.
        AddProduct("", "BRANELOR-TSC Secondary Bootloader", prod.BRANELOR_TSC_SECBOOT, mcu_type.STM32F767BG, 0x00018000, 0x0001FFFF, prod.BRANELOR_TSC_PRIBOOT_767, 115200);
        // The secondary is listed once per TSC primary.
        AddProduct("", "BRANELOR-TSC Secondary Bootloader", prod.BRANELOR_TSC_SECBOOT, mcu_type.STM32F767BG, 0x00018000, 0x0001FFFF, prod.BRANELOR_TSC_PRIBOOT_777, 115200);
        // The TSC application names the secondary as host, so one call serves both the 767 and the
        // 777 primary.
        AddProduct("", "BRANELOR-TSC", prod.BRANELOR_TSC_APP, mcu_type.STM32F767BG, 0x00020000, 0x000FFFFF, prod.BRANELOR_TSC_SECBOOT, 115200);

        // ============================================================= BRANELOR-GDU =========================================================
        AddProduct("", "BRANELOR-GDU Primary Bootloader", prod.BRANELOR_GDU_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The H743BI secondary is 128 KiB (0x20000..0x3FFFF). The application runs from 0x40000 to
        // 0x1FFFFF.
        AddProduct("", "BRANELOR-GDU Secondary Bootloader", prod.BRANELOR_GDU_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.BRANELOR_GDU_PRIBOOT, 115200);
        // The GDU application spans 0x40000..0x1FFFFF, which is 0x1C0000 bytes or 1792 KiB.
        AddProduct("", "BRANELOR-GDU", prod.BRANELOR_GDU_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);
        // PTEST shares the GDU application slot and secondary.
        AddProduct("", "BRANELOR-GDU43-PTEST", prod.BRANELOR_GDU43_PTEST, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);
        // The NX-APP variant is hosted by BRANELOR_GDU_SECBOOT.
        AddProduct("", "BRANELOR-GDU43-NX-APP", prod.BRANELOR_GDU43_NX_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);
        // The display name NX-TST goes with the code BRANELOR_GDU43_TSTNX_APP.
        AddProduct("", "BRANELOR-GDU43-NX-TST", prod.BRANELOR_GDU43_TSTNX_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);
        // BURN fills the same 1792 KiB slot.
        AddProduct("", "BRANELOR-GDU43-NX-BURN", prod.BRANELOR_GDU43_BURN, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);
        // The display name TIME-MAN goes with the code BRANELOR_GDU43_TM.
        AddProduct("", "BRANELOR-GDU43-TIME-MAN", prod.BRANELOR_GDU43_TM, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_GDU_SECBOOT, 115200);

        // ============================================================= BRANELOR-PTS70 =========================================================
        AddProduct("", "BRANELOR-PTS70 Primary Bootloader", prod.BRANELOR_PTS70_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The PTS70 secondary is 128 KiB at 0x20000..0x3FFFF, the same as GDU.
        AddProduct("", "BRANELOR-PTS70 Secondary Bootloader", prod.BRANELOR_PTS70_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.BRANELOR_PTS70_PRIBOOT, 115200);
        // PTEST is the first of six PTS70 applications under this secondary.
        AddProduct("", "BRANELOR-PTS70-PTEST", prod.BRANELOR_PTS70_PTEST, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);
        // The display name NX-APP goes with the code BRANELOR_PTS70_APP.
        AddProduct("", "BRANELOR-PTS70-NX-APP", prod.BRANELOR_PTS70_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);
        // This code is BRANELOR_NX_PTS70_TSTNX_APP, which puts NX_ before PTS70.
        AddProduct("", "BRANELOR-PTS70-NX-TST", prod.BRANELOR_NX_PTS70_TSTNX_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);
        // BURN passes BRANELOR_PTS70_BURN.
        AddProduct("", "BRANELOR-PTS70-NX-BURN", prod.BRANELOR_PTS70_BURN, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);
        // TIME-MAN passes BRANELOR_PTS70_TM.
        AddProduct("", "BRANELOR-PTS70-TIME-MAN", prod.BRANELOR_PTS70_TM, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);
        // BOOTMANAGER is the last PTS70 application, in the same 1792 KiB slot.
        AddProduct("", "BRANELOR-PTS70-BOOTMANAGER-APP", prod.BRANELOR_PTS70_BOOTMAN_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.BRANELOR_PTS70_SECBOOT, 115200);

        // ============================================================= BRANELOR-LBC =========================================================
        AddProduct("", "BRANELOR-LBC CANIO Secondary Bootloader", prod.BRANELOR_LBC_CANIO_SECBOOT, mcu_type.STM32F103CB, 0x00004000, 0x00007FFF, prod.BRANELOR_LBC_BL, 115200);
        // The CANIO application ends at 0x137FF, which is shorter than the other applications
        // under this MCU.
        AddProduct("", "BRANELOR-LBC CANIO", prod.BRANELOR_LBC_CANIO, mcu_type.STM32F103CB, 0x00008000, 0x000137FF, prod.BRANELOR_LBC_CANIO_SECBOOT, 115200);
        // CANIO_SPEC1 fills the same 0x8000..0x137FF slot, which is 0xB800 bytes or 46 KiB. Its
        // CANIO secondary takes 0x4000..0x7FFF, the start of the range the LBC applications use
        // under the same primary, so a chip holds one or the other.
        AddProduct("", "BRANELOR-LBC_CANIO_SPEC1", prod.BRANELOR_LBC_CANIO_SPEC1, mcu_type.STM32F103CB, 0x00008000, 0x000137FF, prod.BRANELOR_LBC_CANIO_SECBOOT, 115200);

        // ============================================================= BRANELOR-LBC-CAN =========================================================
        AddProduct("", "BRANELOR-LBC-CAN Bootloader", prod.BRANELOR_LBC_CAN_BOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The LBC-CAN application sits directly on its primary at 0x4000..0x1EFFF.
        AddProduct("", "BRANELOR-LBC-CAN", prod.BRANELOR_LBC_CAN, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_CAN_BOOT, 115200);
        // The PBD1 display name uses underscores, and the prod code spells PGT_BOX_DSH1. Neither
        // is derived from the other.
        AddProduct("", "BRANELOR_LBC_CAN_PBD1", prod.BRANELOR_LBC_CAN_PGT_BOX_DSH1, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_LBC_CAN_BOOT, 115200);

        // ============================================================= BRANELOR-F5 =========================================================
        AddProduct("", "BRANELOR-F5 Bootloader", prod.BRANELOR_F5_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The F5 application sits on the 16 KiB F5 primary.
        AddProduct("", "BRANELOR-F5", prod.BRANELOR_F5, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_F5_BL, 115200);
        // F5-LSA shares the F5 range and host.
        AddProduct("", "BRANELOR-F5-LSA", prod.BRANELOR_F5_LSA, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_F5_BL, 115200);

        // ============================================================= BRANELOR-F14 =========================================================
        AddProduct("", "BRANELOR-F14 Bootloader", prod.BRANELOR_F14_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The F14 application is the only image on the F14 primary.
        AddProduct("", "BRANELOR-F14", prod.BRANELOR_F14, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_F14_BL, 115200);

        // ============================================================= BRANELOR-F16 =========================================================
        AddProduct("", "BRANELOR-F16 Bootloader", prod.BRANELOR_F16_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The F16 application is the only image on the F16 primary.
        AddProduct("", "BRANELOR-F16", prod.BRANELOR_F16, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_F16_BL, 115200);

        // ============================================================= BRANELOR-T8 =========================================================
        AddProduct("", "BRANELOR-T8 Bootloader", prod.BRANELOR_T8_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200, ProgramInterfaceFlags.RS485);
        // The T8 applications leave out the interface argument that their primary passes as
        // ProgramInterfaceFlags.RS485.
        AddProduct("", "BRANELOR-T8_UK", prod.BRANELOR_T8_UK, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T8_BL, 115200);
        // RSA shares the T8 slot and host.
        AddProduct("", "BRANELOR-T8_RSA", prod.BRANELOR_T8_RSA, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T8_BL, 115200);
        // LSA is another region variant on the T8 primary.
        AddProduct("", "BRANELOR-T8_LSA", prod.BRANELOR_T8_LSA, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T8_BL, 115200);
        // EU is the last T8 variant.
        AddProduct("", "BRANELOR-T8_EU", prod.BRANELOR_T8_EU, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T8_BL, 115200);

        // ============================================================= BRANELOR-T6 =========================================================
        AddProduct("", "BRANELOR-T6_BOOT", prod.BRANELOR_T6_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The T6 application sits on BRANELOR_T6_PRIBOOT, while the display name says T6_EU.
        AddProduct("", "BRANELOR-T6_EU", prod.BRANELOR_T6_APP, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T6_PRIBOOT, 115200);

        // ============================================================= FAL-T6 =========================================================
        AddProduct("", "FAL-T6 Bootloader", prod.FAL_T6_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // FAL-T6 repeats the T6 layout under its own primary.
        AddProduct("", "FAL-T6", prod.FAL_T6_APP, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.FAL_T6_PRIBOOT, 115200);

        // ============================================================= BRANELOR-E6 =========================================================
        AddProduct("", "BRANELOR-E6_BOOT", prod.BRANELOR_E6_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The E6 chain runs on mcu_type.STM32F303CB but uses a 16 KiB primary and no secondary, so
        // its application starts at 0x4000, not 0x8000.
        AddProduct("", "BRANELOR-E6", prod.BRANELOR_E6_APP, mcu_type.STM32F303CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_E6_PRIBOOT, 115200);

        // ============================================================= BRANELOR-T10 =========================================================
        AddProduct("", "BRANELOR-T10 Bootloader", prod.BRANELOR_T10_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200, ProgramInterfaceFlags.RS485);
        // T10 is the second RS485-flagged primary. Its one application leaves the interface
        // argument out.
        AddProduct("", "BRANELOR-T10", prod.BRANELOR_T10, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T10_BL, 115200);

        // ============================================================= BRANELOR-T16 =========================================================
        AddProduct("", "BRANELOR-T16 Bootloader", prod.BRANELOR_T16_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200, ProgramInterfaceFlags.RS485);
        // T16 is the third RS485-flagged primary. The T16 application is the first of five images
        // on it.
        AddProduct("", "BRANELOR-T16", prod.BRANELOR_T16, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T16_BL, 115200);
        // VCI_SIM shares the T16 slot.
        AddProduct("", "BRANELOR-T16_VCI_SIM", prod.BRANELOR_T16_VCI_SIM, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T16_BL, 115200);
        // AIC_RMT is hosted by BRANELOR_T16_BL.
        AddProduct("", "BRANELOR-T16_AIC_RMT", prod.BRANELOR_T16_AIC_RMT, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T16_BL, 115200);
        // GYROCAL passes its own code in the same range.
        AddProduct("", "BRANELOR-T16_GYROCAL", prod.BRANELOR_T16_GYROCAL, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T16_BL, 115200);
        // The display name says MHETEST, while the code is BRANELOR_T16_TEST.
        AddProduct("", "BRANELOR-T16_MHETEST", prod.BRANELOR_T16_TEST, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_T16_BL, 115200);

        // ============================================================= BRANELOR-T17 =========================================================
        AddProduct("", "BRANELOR-T17_BOOT", prod.BRANELOR_T17_BL, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // With a 20 KiB primary, the T17 application starts at 0x5000 and spans 104 KiB.
        AddProduct("", "BRANELOR-T17", prod.BRANELOR_T17, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.BRANELOR_T17_BL, 115200);

        // ============================================================= BRANELOR-TST-DGL =========================================================
        AddProduct("", "BRANELOR-TST-DGL_BOOT", prod.BRANELOR_TSTDGL_BL, mcu_type.STM32F105VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The TST-DGL primary reserves 32 KiB, so the CAN application starts at 0x8000 and spans
        // 0x36000 bytes, or 216 KiB.
        AddProduct("", "BRANELOR-TST-DGL_CAN", prod.BRANELOR_TSTDGL_CAN, mcu_type.STM32F105VC, 0x00008000, 0x0003DFFF, prod.BRANELOR_TSTDGL_BL, 115200);
        // The plain TST-DGL application shares that range and host.
        AddProduct("", "BRANELOR-TST-DGL", prod.BRANELOR_TSTDGL, mcu_type.STM32F105VC, 0x00008000, 0x0003DFFF, prod.BRANELOR_TSTDGL_BL, 115200);
        // The RF variant is the third application on the TST-DGL primary.
        AddProduct("", "BRANELOR-TST-DGL_RF", prod.BRANELOR_TSTDGL_RF, mcu_type.STM32F105VC, 0x00008000, 0x0003DFFF, prod.BRANELOR_TSTDGL_BL, 115200);

        // ============================================================= BRANELOR-6E =========================================================
        AddProduct("", "BRANELOR-6E_BOOT", prod.BRANELOR_6E_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200, ProgramInterfaceFlags.TTLUSART);
        // The display name "BRANELOR-6E" goes with the code BRANELOR_6E_CAN.
        AddProduct("", "BRANELOR-6E", prod.BRANELOR_6E_CAN, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // MCC is hosted by BRANELOR_6E_BL, the TTLUSART-flagged primary.
        AddProduct("", "BRANELOR-6E_MCC", prod.BRANELOR_6E_MCC, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // REL shares the 108 KiB slot at 0x4000..0x1EFFF.
        AddProduct("", "BRANELOR-6E_REL", prod.BRANELOR_6E_REL, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // WMP passes its own code in that slot.
        AddProduct("", "BRANELOR-6E_WMP", prod.BRANELOR_6E_WMP, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // 999AR is another variant on the 6E primary.
        AddProduct("", "BRANELOR-6E_999AR", prod.BRANELOR_6E_999AR, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // ADV999AR sits beside 999AR. An ADV999AR2 variant is added much further down.
        AddProduct("", "BRANELOR-6E_ADV999AR", prod.BRANELOR_6E_ADV999AR, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // QUATTRO passes BRANELOR_6E_QUATTRO.
        AddProduct("", "BRANELOR-6E_QUATTRO", prod.BRANELOR_6E_QUATTRO, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // The display name says 10DV7, while the code is BRANELOR_6E_CAN_10V7.
        AddProduct("", "BRANELOR-6E_CAN_10DV7", prod.BRANELOR_6E_CAN_10V7, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // The display name says 20DV0, while the code is BRANELOR_6E_CAN_20V0.
        AddProduct("", "BRANELOR-6E_CAN_20DV0", prod.BRANELOR_6E_CAN_20V0, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);

        // The N6 primary is also flagged ProgramInterfaceFlags.TTLUSART and covers the same 16 KiB
        // region as BRANELOR_6E_BL.
        AddProduct("", "BRANELOR-6E_BOOT_N6", prod.BRANELOR_6E_BL_N6, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200, ProgramInterfaceFlags.TTLUSART);
        // The CAN application is repeated under the N6 primary so that it validates over either
        // primary.
        AddProduct("", "BRANELOR-6E", prod.BRANELOR_6E_CAN, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL_N6, 115200);

        // The 6E configuration primary passes no interface flag, unlike the other two 6E
        // primaries.
        AddProduct("", "BRANELOR-6E_CFG_BOOT", prod.BRANELOR_6E_CFG_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The 100K_A0 configuration image sits on the CFG primary.
        AddProduct("", "BRANELOR-6E_CFG_100K_A0", prod.BRANELOR_6E_CFG_100K_A0, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_CFG_BL, 115200);
        // 250K_A1 is the second configuration image on that primary.
        AddProduct("", "BRANELOR-6E_CFG_250K_A1", prod.BRANELOR_6E_CFG_250K_A1, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_CFG_BL, 115200);


        // ============================================================= BRANELOR-SSA =========================================================
        AddProduct("", "BRANELOR-SSA-BOOT", prod.BRANELOR_SSA_BL, mcu_type.STM32F103CB, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The SSA primary takes 32 KiB, so each SSA application starts at 0x8000 and is 92 KiB.
        AddProduct("", "BRANELOR-SSA-UK2_W-Y", prod.BRANELOR_SSA_UK_2TONE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // The IAH twin of UK2 has its own code.
        AddProduct("", "BRANELOR-SSA-UK2_W-Y_IAH", prod.BRANELOR_SSA_UK_2TONE_IAH, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // UK3 passes BRANELOR_SSA_UK_3TONE.
        AddProduct("", "BRANELOR-SSA-UK3_W-Y-2T", prod.BRANELOR_SSA_UK_3TONE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // UK3 IAH passes a separate _IAH code.
        AddProduct("", "BRANELOR-SSA-UK3_W-Y-2T_IAH", prod.BRANELOR_SSA_UK_3TONE_IAH, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // UK4 passes BRANELOR_SSA_UK_4TONE.
        AddProduct("", "BRANELOR-SSA-UK4_W-Y-2T-P", prod.BRANELOR_SSA_UK_4TONE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // UK4 IAH follows the same _IAH pattern.
        AddProduct("", "BRANELOR-SSA-UK4_W-Y-2T-P_IAH", prod.BRANELOR_SSA_UK_4TONE_IAH, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // STDBY passes BRANELOR_SSA_UK_W_Y_STDBY.
        AddProduct("", "BRANELOR-SSA-UK_W-Y-STDBY", prod.BRANELOR_SSA_UK_W_Y_STDBY, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // BOT passes BRANELOR_SSA_BOT_WYP.
        AddProduct("", "BRANELOR-SSA-BOT_W-Y-P", prod.BRANELOR_SSA_BOT_WYP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // The display name "BRANELOR-SSA-NL" goes with BRANELOR_SSA_DUTCH here. A later call
        // reuses the name with a different code.
        AddProduct("", "BRANELOR-SSA-NL", prod.BRANELOR_SSA_DUTCH, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // The display name says ZA_STD, while the code says RSA_STD.
        AddProduct("", "BRANELOR-SSA-ZA_STD", prod.BRANELOR_SSA_RSA_STD, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // CAN is hosted by BRANELOR_SSA_BL.
        AddProduct("", "BRANELOR-SSA-CAN", prod.BRANELOR_SSA_CAN, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // The display name AT goes with the code BRANELOR_SSA_AUSTRIA.
        AddProduct("", "BRANELOR-SSA-AT", prod.BRANELOR_SSA_AUSTRIA, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // The display name BLASTING goes with the code BRANELOR_SSA_BLAST.
        AddProduct("", "BRANELOR-SSA-BLASTING", prod.BRANELOR_SSA_BLAST, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // SLAVE shares the 92 KiB SSA slot.
        AddProduct("", "BRANELOR-SSA-SLAVE", prod.BRANELOR_SSA_SLAVE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // FR passes BRANELOR_SSA_FR.
        AddProduct("", "BRANELOR-SSA-FR", prod.BRANELOR_SSA_FR, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // DE passes BRANELOR_SSA_DE.
        AddProduct("", "BRANELOR-SSA-DE", prod.BRANELOR_SSA_DE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // IT passes BRANELOR_SSA_IT.
        AddProduct("", "BRANELOR-SSA-IT", prod.BRANELOR_SSA_IT, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // BE passes BRANELOR_SSA_BE.
        AddProduct("", "BRANELOR-SSA-BE", prod.BRANELOR_SSA_BE, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // TONEDEMO is another image on the SSA primary.
        AddProduct("", "BRANELOR-SSA-TONEDEMO", prod.BRANELOR_SSA_TONEDEMO, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // This call has the same display name as the DUTCH call but the code BRANELOR_SSA_NL, so a
        // lookup by name finds two different images.
        AddProduct("", "BRANELOR-SSA-NL", prod.BRANELOR_SSA_NL, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);
        // UK-3TONE-COVERT is the last SSA application.
        AddProduct("", "BRANELOR-SSA-UK-3TONE-COVERT", prod.BRANELOR_SSA_UK_3TONE_COVERT, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_SSA_BL, 115200);

        // =============================================================BRANELOR-GDS =========================================================
        AddProduct("", "BRANELOR-GDS_BOOT", prod.BRANELOR_GDS_BL, mcu_type.STM32F103VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // GDS uses mcu_type.STM32F103VC with a 32 KiB primary and an application at
        // 0x8000..0x3DFFF, which is 216 KiB.
        AddProduct("", "BRANELOR-GDS", prod.BRANELOR_GDS, mcu_type.STM32F103VC, 0x00008000, 0x0003DFFF, prod.BRANELOR_GDS_BL, 115200);

        // =============================================================BRANELOR-AIC =========================================================
        AddProduct("", "BRANELOR-AIC_BOOT", prod.BRANELOR_AIC_BL, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // The AIC primary is 36 KiB (0x0000..0x8FFF), so the application starts at 0x9000 and
        // spans 0x35000 bytes, or 212 KiB.
        AddProduct("", "BRANELOR-AIC", prod.BRANELOR_AIC, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.BRANELOR_AIC_BL, 115200);

        // ===========================================================GSM_GM===============================================================
        AddProduct("", "GSM-GM_Bootloader", prod.GSM_GM_BL, mcu_type.STM32F103CB, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // GSM-GM uses the same 36 KiB primary on mcu_type.STM32F103CB. Its application runs
        // 0x9000..0x1EFFF, which is 88 KiB.
        AddProduct("", "GSM-GM", prod.GSM_GM, mcu_type.STM32F103CB, 0x00009000, 0x0001EFFF, prod.GSM_GM_BL, 115200);

        // ============================================================= IMS-RCM =========================================================
        AddProduct("", "IMS-RCM_BOOT", prod.IMS_RCM_BOOT, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // The RCM application sits on the 36 KiB RCM boot and spans 212 KiB.
        AddProduct("", "IMS-RCM", prod.IMS_RCM, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_BOOT, 115200);

        // The remaining RCM variants share the 0x9000..0x3DFFF range under the RCM boot, except
        // where another host is named.
        AddProduct("", "IMS-RCM_DEV_TEST", prod.IMS_RCM_GPS_TEST, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_BOOT, 115200);

        // TS is an RCM variant on IMS_RCM_BOOT.
        AddProduct("", "IMS-RCM_TS", prod.IMS_RCM_TS, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_BOOT, 115200);
        // RF_UG_GW shares that range and host.
        AddProduct("", "IMS-RCM_RF_UG_GW", prod.IMS_RCM_RF_UG_GW, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_BOOT, 115200);

        // PPSTS is hosted by IMS_RCM_BOOT, unlike UDR_PPSTS on the next line.
        AddProduct("", "IMS-RCM_PPSTS", prod.IMS_RCM_PPSTS, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_BOOT, 115200);
        // This is the one call in this RCM group whose host is IMS_RCM_UDR_BOOT. That primary's
        // own call comes further down in the constructor.
        AddProduct("", "IMS-RCM_UDR_PPSTS", prod.IMS_RCM_UDR_PPSTS, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_BOOT, 115200);

        // The PPS primary holds 32 KiB on mcu_type.STM32F103VC.
        AddProduct("", "IMS-PPS_BOOT", prod.IMS_PPS_PRIBOOT, mcu_type.STM32F103VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The secondary row lists STM32F103VE, while the primary and the application in this chain
        // list STM32F103VC.
        AddProduct("", "IMS-PPS_BOOT_SEC", prod.IMS_PPS_SECBOOT, mcu_type.STM32F103VE, 0x00008000, 0x0000EFFF, prod.IMS_PPS_PRIBOOT, 115200);
        // The PPS application spans 0xF000..0x3DFFF, which is 0x2F000 bytes or 188 KiB. It follows
        // the 28 KiB secondary at 0x8000..0xEFFF.
        AddProduct("", "IMS-PPS", prod.IMS_PPS, mcu_type.STM32F103VC, 0x0000F000, 0x0003DFFF, prod.IMS_PPS_SECBOOT, 115200);

        // The VIS primary is 32 KiB, 0x0000..0x7FFF.
        AddProduct("", "IMS-VIS_BOOT", prod.IMS_VIS_BOOT, mcu_type.STM32F103VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The VIS application spans 0x8000..0x3DFFF, which is 216 KiB, with no secondary.
        AddProduct("", "IMS-VIS", prod.IMS_VIS, mcu_type.STM32F103VC, 0x00008000, 0x0003DFFF, prod.IMS_VIS_BOOT, 115200);

        // VIS2 repeats the VIS layout under its own codes.
        AddProduct("", "IMS-VIS2_BOOT", prod.IMS_VIS2_BOOT, mcu_type.STM32F103VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The VIS2 application is hosted by IMS_VIS2_BOOT.
        AddProduct("", "IMS-VIS2", prod.IMS_VIS2, mcu_type.STM32F103VC, 0x00008000, 0x0003DFFF, prod.IMS_VIS2_BOOT, 115200);

        // The VDU primary is 48 KiB, 0x0000..0xBFFF, on mcu_type.STM32F103VE.
        AddProduct("", "IMS-VDU_BOOT", prod.IMS_VDU_BOOT, mcu_type.STM32F103VE, 0x0000000, 0x0000BFFF, prod.NONE, 115200);
        // The VDU secondary is 12 KiB, 0xC000..0xEFFF.
        AddProduct("", "IMS-VDU_BOOT_SEC", prod.IMS_VDU_BOOT_SEC, mcu_type.STM32F103VE, 0x0000C000, 0x0000EFFF, prod.IMS_VDU_BOOT, 115200);
        // The VDU application spans 0xF000..0x7DFFF, which is 0x6F000 bytes or 444 KiB.
        AddProduct("", "IMS-VDU", prod.IMS_VDU, mcu_type.STM32F103VE, 0x0000F000, 0x0007DFFF, prod.IMS_VDU_BOOT_SEC, 115200);

        // VDU-TS shares the VDU application range and secondary.
        AddProduct("", "IMS-VDU-TS", prod.IMS_VDU_TS, mcu_type.STM32F103VE, 0x0000F000, 0x0007DFFF, prod.IMS_VDU_BOOT_SEC, 115200);
        // MobileTS is another variant on IMS_VDU_BOOT_SEC.
        AddProduct("", "IMS-VDU-MobileTS", prod.IMS_VDU_MobileTS, mcu_type.STM32F103VE, 0x0000F000, 0x0007DFFF, prod.IMS_VDU_BOOT_SEC, 115200);
        // Convert.ToUInt32 gives the same value as the plain literal that the other calls pass.
        AddProduct("", "IMS-VDU-RTLS", prod.IMS_VDU_RTLS, mcu_type.STM32F103VE, 0x0000F000, 0x0007DFFF, prod.IMS_VDU_BOOT_SEC, Convert.ToUInt32(115200));

        // The VTI primary is 16 KiB on mcu_type.STM32F103CB.
        AddProduct("", "IMS-VTI_BOOT", prod.IMS_VTI_BOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The VTI application spans 0x4000..0x1EFFF, which is 108 KiB.
        AddProduct("", "IMS-VTI", prod.IMS_VTI, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.IMS_VTI_BOOT, 115200);

        // The RTD primary uses the 36 KiB layout of the RCM boots.
        AddProduct("", "IMS-RTD_BOOT", prod.IMS_RTD_BOOT, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // The RTD application starts at 0x9000.
        AddProduct("", "IMS-RTD", prod.IMS_RTD, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RTD_BOOT, 115200);
        // RTD_CRANE shares the RTD range and host.
        AddProduct("", "IMS-RTD_CRANE", prod.IMS_RTD_CRANE, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RTD_BOOT, 115200);

        // The RTLS-PPS2 primary holds 32 KiB on mcu_type.STM32F103VE.
        AddProduct("", "IMS-RTLS-PPS2_BOOT", prod.IMS_RTLS_PPS2_BOOT, mcu_type.STM32F103VE, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The RP application runs 0x8000..0x3DFFF.
        AddProduct("", "IMS-RTLS-PPS2_RP", prod.IMS_RTLS_PPS2_RP, mcu_type.STM32F103VE, 0x00008000, 0x0003DFFF, prod.IMS_RTLS_PPS2_BOOT, 115200);
        // The R application shares the RP range on the same primary.
        AddProduct("", "IMS-RTLS-PPS2_R", prod.IMS_RTLS_PPS2_R, mcu_type.STM32F103VE, 0x00008000, 0x0003DFFF, prod.IMS_RTLS_PPS2_BOOT, 115200);

        // The PPS2 primary repeats the 32 KiB region.
        AddProduct("", "IMS-PPS2_BOOT", prod.IMS_PPS2_BOOT, mcu_type.STM32F103VE, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The PPS2_P application is the only image on that primary.
        AddProduct("", "IMS-PPS2_P", prod.IMS_PPS2_P, mcu_type.STM32F103VE, 0x00008000, 0x0003DFFF, prod.IMS_PPS2_BOOT, 115200);

        // The RTLS primary holds 32 KiB.
        AddProduct("", "IMS-RTLS_BOOT", prod.IMS_RTLS_BOOT, mcu_type.STM32F103VE, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // RTLS_R is hosted by IMS_RTLS_BOOT.
        AddProduct("", "IMS-RTLS_R", prod.IMS_RTLS_R, mcu_type.STM32F103VE, 0x00008000, 0x0003DFFF, prod.IMS_RTLS_BOOT, 115200);

        // The RCM_SYNC primary uses the 36 KiB RCM region.
        AddProduct("", "IMS-RCM_SYNC_BOOT", prod.IMS_RCM_SYNC_BOOT, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // RCM_SYNC is hosted by its own SYNC boot, while the TX/RX images below name a different
        // primary.
        AddProduct("", "IMS-RCM_SYNC", prod.IMS_RCM_SYNC, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_SYNC_BOOT, 115200);

        // The LDV primary is 16 KiB on mcu_type.STM32F103CB.
        AddProduct("", "IMS-LDV_BOOT", prod.IMS_LDV_BOOT, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The LDV application spans 108 KiB from 0x4000.
        AddProduct("", "IMS-LDV", prod.IMS_LDV, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.IMS_LDV_BOOT, 115200);

        // This is the UDR primary that the earlier UDR_PPSTS call already named as host.
        AddProduct("", "IMS-RCM_UDR_BOOT", prod.IMS_RCM_UDR_BOOT, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // RCM_UDR sits on that primary.
        AddProduct("", "IMS-RCM_UDR", prod.IMS_RCM_UDR, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_BOOT, 115200);
        // UDR_TS shares the UDR range and host.
        AddProduct("", "IMS-RCM_UDR_TS", prod.IMS_RCM_UDR_TS, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_BOOT, 115200);

        // These TX/RX images name the RCM UDR boot as host, not an RCM SYNC boot.
        AddProduct("", "BRANELOR_RCM_SYNC_TX", prod.BRANELOR_RCM_SYNC_TX, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_BOOT, 115200);
        // RX pairs with TX, using the same host and range.
        AddProduct("", "BRANELOR_RCM_SYNC_RX", prod.BRANELOR_RCM_SYNC_RX, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_BOOT, 115200);

        // These 6E variants are added here, away from the main 6E block, and also sit on
        // BRANELOR_6E_BL.
        AddProduct("", "BRANELOR-6E_ADV999AR2", prod.BRANELOR_6E_ADV999AR2, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);
        // MB1 is also hosted by BRANELOR_6E_BL, not by the N6 or CFG primary.
        AddProduct("", "BRANELOR-6E_MB1", prod.BRANELOR_6E_MB1, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.BRANELOR_6E_BL, 115200);

        // The UDR_RTLS primary is another 36 KiB RCM-style boot.
        AddProduct("", "IMS-RCM_UDR_RTLS_BOOT", prod.IMS_RCM_UDR_RTLS_BOOT, mcu_type.STM32F105VC, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // UDR_RTLS is the only application on that primary.
        AddProduct("", "IMS-RCM_UDR_RTLS", prod.IMS_RCM_UDR_RTLS, mcu_type.STM32F105VC, 0x00009000, 0x0003DFFF, prod.IMS_RCM_UDR_RTLS_BOOT, 115200);

        // The DMF primary is 12 KiB, 0x0000..0x2FFF, on mcu_type.STM32F050F6.
        AddProduct("", "BRANELOR-DMF_BOOT", prod.BRANELOR_DMF_BOOT, mcu_type.STM32F050F6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The F050F6 application spans 0x3000..0x77FF, which is 18 KiB.
        AddProduct("", "BRANELOR-DMF", prod.BRANELOR_DMF, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // IND-INH shares the 18 KiB DMF slot.
        AddProduct("", "BRANELOR-DMF_IND-INH", prod.BRANELOR_DMF_IND_INH, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // The display name says DMF_VS, while the code is BRANELOR_DMF_DIM_FL.
        AddProduct("", "BRANELOR-DMF_VS", prod.BRANELOR_DMF_DIM_FL, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // The display name says PWM, while the code spells PMW: BRANELOR_DMF_PMW_DIM1.
        AddProduct("", "BRANELOR-DMF_PWM-DIM1", prod.BRANELOR_DMF_PMW_DIM1, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // PWM-DIM2 passes BRANELOR_DMF_PMW_DIM2.
        AddProduct("", "BRANELOR-DMF_PWM-DIM2", prod.BRANELOR_DMF_PMW_DIM2, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // The display name MAN-DIM1 goes with the code BRANELOR_DMF_PMW_MAN_DIM1.
        AddProduct("", "BRANELOR-DMF_MAN-DIM1", prod.BRANELOR_DMF_PMW_MAN_DIM1, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_BOOT, 115200);
        // The RUNBOOT primary writes its start address with eight hex digits. The value still
        // equals 0 like the others.
        AddProduct("", "BRANELOR-DMF_RUNBOOT", prod.BRANELOR_DMF_RUN_BOOT, mcu_type.STM32F050F6, 0x00000000, 0x00002FFF, prod.NONE, 115200);
        // DMF_RUN is the only application hosted by the RUNBOOT primary.
        AddProduct("", "BRANELOR-DMF_RUN", prod.BRANELOR_DMF_RUN, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.BRANELOR_DMF_RUN_BOOT, 115200);

        // ============================================================= BRANELOR-BRIDGE =========================================================
        AddProduct("", "BRANELOR-BRIDGE Primary Bootloader", prod.MCSBR_PRIBOOT, mcu_type.STM32F105VC, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The BRIDGE secondary uses the F105VC window 0x4000..0x6FFF.
        AddProduct("", "BRANELOR-BRIDGE Secondary Bootloader", prod.MCSBR_SECBOOT, mcu_type.STM32F105VC, 0x00004000, 0x00006FFF, prod.MCSBR_PRIBOOT, 115200);
        // REPEAT opens the run of bridge applications at 0x7000..0x3DFFF.
        AddProduct("", "BRANELOR-BRIDGE_REPEAT", prod.MCSBR_REPEAT, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // ELBC shares the bridge slot and secondary.
        AddProduct("", "BRANELOR-BRIDGE_ELBC", prod.MCSBR_ELBC, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // The display name TELECAN goes with the code MCSBR_TELECAN100.
        AddProduct("", "BRANELOR-BRIDGE_TELECAN", prod.MCSBR_TELECAN100, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // TELECAN125 passes MCSBR_TELECAN125.
        AddProduct("", "BRANELOR-BRIDGE_TELECAN125", prod.MCSBR_TELECAN125, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // This display name starts with IMS- but the host is the BRANELOR bridge secondary.
        AddProduct("", "IMS-BRIDGE_RADAR", prod.IMSBR_RADAR, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // TELE_CANUSB passes MCSBR_TELECANUSB_APP.
        AddProduct("", "BRANELOR-BRIDGE_TELE_CANUSB", prod.MCSBR_TELECANUSB_APP, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);
        // USB2CAN is the last bridge application.
        AddProduct("", "BRANELOR-BRIDGE_USB2CAN", prod.MCSBR_USB_CAN_APP, mcu_type.STM32F105VC, 0x00007000, 0x0003DFFF, prod.MCSBR_SECBOOT, 115200);

        // ============================================================= IMS-CDM =========================================================
        AddProduct("", "IMS-CDM Primary Bootloader", prod.IMS_CDM_PRIBOOT, mcu_type.STM32F405VG, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The CDM secondary starts at 0xC000, which leaves 0x4000..0xBFFF outside this chain.
        AddProduct("", "IMS-CDM Secondary Bootloader", prod.IMS_CDM_SECBOOT, mcu_type.STM32F405VG, 0x0000C000, 0x0000FFFF, prod.IMS_CDM_PRIBOOT, 115200);
        // The CDM application spans 0x10000..0xFFFFF, which is 960 KiB, on mcu_type.STM32F405VG.
        AddProduct("", "IMS-CDM", prod.IMS_CDM_APP, mcu_type.STM32F405VG, 0x00010000, 0x000FFFFF, prod.IMS_CDM_SECBOOT, 115200);

        // ============================================================= WDC =========================================================
        AddProduct("", "WDC-EG2 Primary Bootloader", prod.EG2_PRIBOOT, mcu_type.STM32F429BG, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The EG2 primary ends at 0x3FFF and the secondary starts at 0xC000, which leaves
        // 0x4000..0xBFFF outside the chain.
        AddProduct("", "WDC-EG2 Secondary Bootloader", prod.EG2_SECBOOT, mcu_type.STM32F429BG, 0x0000C000, 0x0000FFFF, prod.EG2_PRIBOOT, 115200);
        // The EG2 application spans 960 KiB from 0x10000.
        AddProduct("", "WDC-EG2", prod.EG2_APP, mcu_type.STM32F429BG, 0x00010000, 0x000FFFFF, prod.EG2_SECBOOT, 115200);

        //WDC-NX_1_2
        AddProduct("", "WDC-NX_1_2 Primary Bootloader", prod.NX_1_2_PRIBOOT, mcu_type.STM32F429BG, 0x0000000, 0x0000BFFF, prod.NONE, 115200);
        // The NX_1_2 primary ends at 0xBFFF, so its secondary starts right after it at 0xC000, on
        // the same mcu_type as EG2.
        AddProduct("", "WDC-NX_1_2 Secondary Bootloader", prod.NX_1_2_SECBOOT, mcu_type.STM32F429BG, 0x0000C000, 0x0000FFFF, prod.NX_1_2_PRIBOOT, 115200);
        // The NX_1_2 application has the same 960 KiB range as EG2_APP.
        AddProduct("", "WDC-NX_1_2", prod.NX_1_2_APP, mcu_type.STM32F429BG, 0x00010000, 0x000FFFFF, prod.NX_1_2_SECBOOT, 115200);

        // ============================================================= BRANELOR-CTRL =========================================================
        AddProduct("", "WEX300-CTRL Primary Bootloader", prod.WEX300_CTRL_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The WEX300-CTRL secondary uses the F303CB window 0x5000..0x7FFF.
        AddProduct("", "WEX300-CTRL Secondary Bootloader", prod.WEX300_CTRL_SECBOOT, mcu_type.STM32F303CB, 0x00005000, 0x00007FFF, prod.WEX300_CTRL_PRIBOOT, 115200);
        // The CTRL application fills 0x8000..0x1EFFF.
        AddProduct("", "WEX300-CTRL", prod.WEX300_CTRL_APP, mcu_type.STM32F303CB, 0x00008000, 0x0001EFFF, prod.WEX300_CTRL_SECBOOT, 115200);
        // ============================================================= BRANELOR-REL =========================================================
        AddProduct("", "WEX300-REL Bootloader", prod.WEX300_REL_PRIBOOT, mcu_type.STM32F042K6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The REL application spans 0x3000..0x7FFF, which is 20 KiB, on mcu_type.STM32F042K6.
        AddProduct("", "WEX300-REL", prod.WEX300_REL_APP, mcu_type.STM32F042K6, 0x00003000, 0x00007FFF, prod.WEX300_REL_PRIBOOT, 115200);

        // The PCB00546 primary shares its display name and region with line 704. The application
        // is listed under each of them.
        AddProduct("", "WEX300-REL Bootloader", prod.WEX300_REL_PRIBOOT_PCB00546, mcu_type.STM32F042K6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // This call repeats the REL application with the PCB00546 primary as host.
        AddProduct("", "WEX300-REL", prod.WEX300_REL_APP, mcu_type.STM32F042K6, 0x00003000, 0x00007FFF, prod.WEX300_REL_PRIBOOT_PCB00546, 115200);

        // ============================================================= BRANELOR-MTR =========================================================
        AddProduct("", "WEX300-MTR Bootloader", prod.WEX300_MTR_PRIBOOT, mcu_type.STM32L010K8, 0x0000000, 0x00002FFF, prod.NONE, 38400);
        // The MTR primary passes 38400 while its application passes 115200. The two MTR primaries
        // are the only calls here that pass 38400. The application spans 0x3000..0xBFFF, which is
        // 36 KiB.
        AddProduct("", "WEX300-MTR", prod.WEX300_MTR_APP, mcu_type.STM32L010K8, 0x00003000, 0x0000BFFF, prod.WEX300_MTR_PRIBOOT, 115200);

        // The PCB00546 MTR primary keeps the 38400 baud of the first MTR primary.
        AddProduct("", "WEX300-MTR Bootloader", prod.WEX300_MTR_PRIBOOT_PCB00546, mcu_type.STM32L010K8, 0x0000000, 0x00002FFF, prod.NONE, 38400);
        // The MTR application is repeated under the PCB00546 primary, again at 115200.
        AddProduct("", "WEX300-MTR", prod.WEX300_MTR_APP, mcu_type.STM32L010K8, 0x00003000, 0x0000BFFF, prod.WEX300_MTR_PRIBOOT_PCB00546, 115200);

        // ============================================================= TCU-NX =========================================================
        AddProduct("", "TCU-NX Primary Bootloader", prod.TCU_NX_PRIBOOT, mcu_type.STM32U5G9ZJ, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The TCU-NX secondary runs 0x20000..0x2FFFF, which is 64 KiB.
        AddProduct("", "TCU-NX Secondary Bootloader", prod.TCU_NX_SECBOOT, mcu_type.STM32U5G9ZJ, 0x00020000, 0x0002FFFF, prod.TCU_NX_PRIBOOT, 115200);
        // The U5 applications span 0x30000..0x3FBFFF. The start address is written with seven hex
        // digits but equals 0x00030000.
        AddProduct("", "TCU-NX", prod.TCU_NX_APP, mcu_type.STM32U5G9ZJ, 0x0030000, 0x003FBFFF, prod.TCU_NX_SECBOOT, 115200);

        // The G50 primary repeats the 128 KiB U5 region.
        AddProduct("", "BRANELOR_G50 Primary Bootloader", prod.BRANELOR_G50_PRIBOOT, mcu_type.STM32U5G9ZJ, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The G50 secondary sits at 0x20000..0x2FFFF.
        AddProduct("", "BRANELOR_G50 Secondary Bootloader", prod.BRANELOR_G50_SECBOOT, mcu_type.STM32U5G9ZJ, 0x00020000, 0x0002FFFF, prod.BRANELOR_G50_PRIBOOT, 115200);
        // The U5 application range 0x30000..0x3FBFFF is 0x3CC000 bytes, or 3888 KiB.
        AddProduct("", "BRANELOR-G50-APP", prod.BRANELOR_G50_APP, mcu_type.STM32U5G9ZJ, 0x0030000, 0x003FBFFF, prod.BRANELOR_G50_SECBOOT, 115200);

        // The PTS70U5 primary uses the same U5 layout.
        AddProduct("", "PTS70U5 Primary Bootloader", prod.BRANELOR_PTS70U5_PRIBOOT, mcu_type.STM32U5G9ZJ, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The PTS70U5 secondary names its own primary as host.
        AddProduct("", "PTS70U5 Secondary Bootloader", prod.BRANELOR_PTS70U5_SECBOOT, mcu_type.STM32U5G9ZJ, 0x00020000, 0x0002FFFF, prod.BRANELOR_PTS70U5_PRIBOOT, 115200);
        // The PTS70U5 application is hosted by BRANELOR_PTS70U5_SECBOOT.
        AddProduct("", "PTS70U5_APP", prod.BRANELOR_PTS70U5_APP, mcu_type.STM32U5G9ZJ, 0x0030000, 0x003FBFFF, prod.BRANELOR_PTS70U5_SECBOOT, 115200);

        // GDU43U5 is the fourth chain with the U5 layout.
        AddProduct("", "GDU43U5 Primary Bootloader", prod.BRANELOR_GDU43U5_PRIBOOT, mcu_type.STM32U5G9ZJ, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The GDU43U5 secondary is 64 KiB.
        AddProduct("", "GDU43U5 Secondary Bootloader", prod.BRANELOR_GDU43U5_SECBOOT, mcu_type.STM32U5G9ZJ, 0x00020000, 0x0002FFFF, prod.BRANELOR_GDU43U5_PRIBOOT, 115200);
        // The GDU43U5 application fills the same 3888 KiB slot.
        AddProduct("", "GDU43U5_APP", prod.BRANELOR_GDU43U5_APP, mcu_type.STM32U5G9ZJ, 0x0030000, 0x003FBFFF, prod.BRANELOR_GDU43U5_SECBOOT, 115200);

        // ============================================================= WG-ET2 =========================================================
        AddProduct("", "WG-ET2 Primary Bootloader", prod.ETAP2_PRIBOOT, mcu_type.STM32F042K6, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The application ends at 0x7BFF, which leaves the last 1 KiB of the 32 KiB range outside
        // the image.
        AddProduct("", "WG_ET2", prod.ETAP2_APP, mcu_type.STM32F042K6, 0x00004000, 0x00007BFF, prod.ETAP2_PRIBOOT, 115200);

        // ============================================================= BRANELOR-P16 =========================================================
        AddProduct("", "BRANELOR-P16 Primary Bootloader", prod.BRANELOR_P16_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The P16 secondary is 12 KiB at 0x5000 on a 20 KiB primary.
        AddProduct("", "BRANELOR-P16 Secondary Bootloader", prod.BRANELOR_P16_SECBOOT, mcu_type.STM32F103CB, 0x00005000, 0x00007FFF, prod.BRANELOR_P16_PRIBOOT, 115200);
        // The P16 application spans 92 KiB from 0x8000.
        AddProduct("", "BRANELOR-P16", prod.BRANELOR_P16_APP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_P16_SECBOOT, 115200);

        // ============================================================= BRANELOR-P12 =========================================================
        AddProduct("", "BRANELOR-P12 Primary Bootloader", prod.BRANELOR_P12_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The P12 secondary follows the same window.
        AddProduct("", "BRANELOR-P12 Secondary Bootloader", prod.BRANELOR_P12_SECBOOT, mcu_type.STM32F103CB, 0x00005000, 0x00007FFF, prod.BRANELOR_P12_PRIBOOT, 115200);
        // The P12 application's code has no _APP suffix: BRANELOR_P12.
        AddProduct("", "BRANELOR-P12", prod.BRANELOR_P12, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.BRANELOR_P12_SECBOOT, 115200);

        // ============================================================= BRANELOR-BR-MDT =========================================================
        AddProduct("", "BRANELOR-BR-MDT Primary Bootloader", prod.MCSBR_MDT_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The BR-MDT secondary sits on the MDT primary.
        AddProduct("", "BRANELOR-BR-MDT Secondary Bootloader", prod.MCSBR_MDT_SECBOOT, mcu_type.STM32F103CB, 0x00005000, 0x00007FFF, prod.MCSBR_MDT_PRIBOOT, 115200);
        // MDT is the first of three applications under this secondary.
        AddProduct("", "BRANELOR-BR-MDT", prod.MCSBR_MDT_APP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.MCSBR_MDT_SECBOOT, 115200);
        // TELE232 shares the MDT slot.
        AddProduct("", "BRANELOR-BR-TELE232", prod.MCSBR_TELE232, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.MCSBR_MDT_SECBOOT, 115200);
        // USB232 is the third MDT-hosted application.
        AddProduct("", "BRANELOR-BR-USB232", prod.MCSBR_USB232_APP, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.MCSBR_MDT_SECBOOT, 115200);

        // ============================================================= CRANE-CTRL =========================================================
        AddProduct("", "CRANE-CTRL_BOOT", prod.CRANE_CTRL_BOOT, mcu_type.STM32F103RB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // CRANE-CTRL is the only chain here on mcu_type.STM32F103RB. Its application spans 108 KiB
        // from 0x4000.
        AddProduct("", "CRANE-CTRL", prod.CRANE_CTRL, mcu_type.STM32F103RB, 0x00004000, 0x0001EFFF, prod.CRANE_CTRL_BOOT, 115200);

        // ============================================================= GAS1 =========================================================
        AddProduct("", "GAS1_BL", prod.GAS1_BL, mcu_type.STM32F103CB, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The GAS1 primary takes 32 KiB, so the application starts at 0x8000 and is 92 KiB.
        AddProduct("", "GAS1", prod.GAS1, mcu_type.STM32F103CB, 0x00008000, 0x0001EFFF, prod.GAS1_BL, 115200);

        // ============================================================= Telecom TCU101 =========================================================
        AddProduct("", "TCU101 BL", prod.TCU101_BL, mcu_type.STM32F103CB, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // The TCU101 application sits on a 16 KiB primary.
        AddProduct("", "TCU101", prod.TCU101, mcu_type.STM32F103CB, 0x00004000, 0x0001EFFF, prod.TCU101_BL, 115200);
        // ============================================================= PHC-LAC-BL ========================================================
        AddProduct("", "PHC-LAC-BOOT", prod.PHC_LAC_BOOT, mcu_type.STM32F050F6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The PHC-LAC application uses the 18 KiB F050F6 slot 0x3000..0x77FF.
        AddProduct("", "PHC-LAC", prod.PHC_LAC, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.PHC_LAC_BOOT, 115200);
        // WALKAWAY shares that slot and host.
        AddProduct("", "PHC-LAC-WALKAWAY", prod.PHC_LAC_WALKAWAY, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.PHC_LAC_BOOT, 115200);

        // ============================================================= ETAP-BL ========================================================
        AddProduct("", "ETAP-BOOT", prod.ETAP_BOOT, mcu_type.STM32F050F6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // ETAP is the only image on the ETAP primary.
        AddProduct("", "ETAP", prod.ETAP, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.ETAP_BOOT, 115200);

        // ============================================================= ETAP-VALVE-BL ========================================================
        AddProduct("", "ETAP-VALVE-BOOT", prod.ETAP_VALVE_BOOT, mcu_type.STM32F050F6, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // The ETAP-VALVE application uses the same F050F6 layout.
        AddProduct("", "ETAP-VALVE", prod.ETAP_VALVE, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.ETAP_VALVE_BOOT, 115200);
        // ETAP-PGM is a second application on the valve primary.
        AddProduct("", "ETAP-VALVE-ETAP-PGM", prod.ETAP_VALVE_ETAP_PGM, mcu_type.STM32F050F6, 0x00003000, 0x000077FF, prod.ETAP_VALVE_BOOT, 115200);

        // ============================================================= KLEER CONTROL ========================================================
        AddProduct("", "KLEERCTRL-BOOT", prod.KLEERCONTROL_BOOT, mcu_type.STM32F103CB, 0x0000000, 0x00008FFF, prod.NONE, 115200);
        // The KLEERCTRL primary is 36 KiB, so the application spans 0x9000..0x1EFFF, which is
        // 0x16000 bytes or 88 KiB.
        AddProduct("", "KLEERCTRL", prod.KLEERCONTROL_APP, mcu_type.STM32F103CB, 0x00009000, 0x0001EFFF, prod.KLEERCONTROL_BOOT, 115200);

        // ============================================================= IMS-GSM ========================================================
        AddProduct("", "IMS-GSM_PRIBOOT", prod.IMS_GSM_PRIBOOT, mcu_type.STM32F103VC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The IMS-GSM secondary is 28 KiB at 0x8000..0xEFFF.
        AddProduct("", "IMS-GSM_SECBOOT", prod.IMS_GSM_SECBOOT, mcu_type.STM32F103VC, 0x00008000, 0x0000EFFF, prod.IMS_GSM_PRIBOOT, 115200);
        // The IMS-GSM application matches the PPS range 0xF000..0x3DFFF.
        AddProduct("", "IMS-GSM", prod.IMS_GSM, mcu_type.STM32F103VC, 0x0000F000, 0x0003DFFF, prod.IMS_GSM_SECBOOT, 115200);

        // ============================================================= IMS-VAM ========================================================
        AddProduct("", "IMS-VAM Bootloader", prod.IMS_VAM_PRIBOOT, mcu_type.STM32F103CB, 0x0000000, 0x00004FFF, prod.NONE, 115200);
        // The VAM application starts at 0x5000 after a 20 KiB primary.
        AddProduct("", "IMS-VAM", prod.IMS_VAM_APP, mcu_type.STM32F103CB, 0x00005000, 0x0001EFFF, prod.IMS_VAM_PRIBOOT, 115200);

        // =============================================================IMS-VUBB =========================================================
        AddProduct("", "IMS-VUBB Bootloader", prod.IMS_VUBB_PRIBOOT, mcu_type.STM32L010K8, 0x0000000, 0x00003FFF, prod.NONE, 115200);
        // VUBB repeats the IMS-PBS layout, with an application of 48 KiB from 0x4000.
        AddProduct("", "IMS-VUBB", prod.IMS_VUBB_APP, mcu_type.STM32L010K8, 0x00004000, 0x0000FFFF, prod.IMS_VUBB_PRIBOOT, 115200);

        // ============================================================= IMS-LDU =========================================================
        AddProduct("", "IMS-LDU Primary Bootloader", prod.IMS_LDU_PRIBOOT, mcu_type.STM32L475RC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The LDU secondary is 32 KiB at 0x8000..0xFFFF.
        AddProduct("", "IMS-LDU Secondary Bootloader", prod.IMS_LDU_SECBOOT, mcu_type.STM32L475RC, 0x00008000, 0x0000FFFF, prod.IMS_LDU_PRIBOOT, 115200);
        // The LDU application spans 0x10000..0x3DFFF, which is 0x2E000 bytes or 184 KiB.
        AddProduct("", "IMS-LDU", prod.IMS_LDU_APP, mcu_type.STM32L475RC, 0x00010000, 0x0003DFFF, prod.IMS_LDU_SECBOOT, 115200);
        // LDU-AP shares the LDU range and secondary.
        AddProduct("", "IMS-LDU-AP", prod.IMS_LDU_AP_APP, mcu_type.STM32L475RC, 0x00010000, 0x0003DFFF, prod.IMS_LDU_SECBOOT, 115200);

        // ============================================================= BRANELOR-LPF8 =========================================================
        AddProduct("", "BRANELOR-LPF8 Bootloader", prod.BRANELOR_LPF8_PRIBOOT, mcu_type.STM32F071C8, 0x0000000, 0x000037FF, prod.NONE, 115200);
        // The LPF8 applications span 0x3800..0xEFFF, which is 46 KiB, directly on the 14 KiB
        // primary.
        AddProduct("", "BRANELOR-LPF8-APP_0", prod.BRANELOR_LPF8_APP0, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_1 passes BRANELOR_LPF8_APP1.
        AddProduct("", "BRANELOR-LPF8-APP_1", prod.BRANELOR_LPF8_APP1, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_2 shares the slot and host.
        AddProduct("", "BRANELOR-LPF8-APP_2", prod.BRANELOR_LPF8_APP2, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_3 is hosted by BRANELOR_LPF8_PRIBOOT.
        AddProduct("", "BRANELOR-LPF8-APP_3", prod.BRANELOR_LPF8_APP3, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_4 passes its own code.
        AddProduct("", "BRANELOR-LPF8-APP_4", prod.BRANELOR_LPF8_APP4, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_5 is in the same 46 KiB range.
        AddProduct("", "BRANELOR-LPF8-APP_5", prod.BRANELOR_LPF8_APP5, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_6 keeps the LPF8 primary as host.
        AddProduct("", "BRANELOR-LPF8-APP_6", prod.BRANELOR_LPF8_APP6, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_7 passes BRANELOR_LPF8_APP7.
        AddProduct("", "BRANELOR-LPF8-APP_7", prod.BRANELOR_LPF8_APP7, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_8 shares the slot.
        AddProduct("", "BRANELOR-LPF8-APP_8", prod.BRANELOR_LPF8_APP8, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // APP_9 is the tenth LPF8 application on the plain primary.
        AddProduct("", "BRANELOR-LPF8-APP_9", prod.BRANELOR_LPF8_APP9, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PRIBOOT, 115200);
        // ============================================================= BRANELOR-LPF8  PCB481 =========================================================
        AddProduct("", "BRANELOR-LPF8 PCB481 Bootloader", prod.BRANELOR_LPF8_PCB481_PRIBOOT, mcu_type.STM32F071C8, 0x0000000, 0x000037FF, prod.NONE, 115200);
        // The LPF8 applications are listed again under the PCB481 primary, so all ten are accepted
        // over either primary.
        AddProduct("", "BRANELOR-LPF8-APP_0", prod.BRANELOR_LPF8_APP0, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_1 is listed again under the PCB481 primary.
        AddProduct("", "BRANELOR-LPF8-APP_1", prod.BRANELOR_LPF8_APP1, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_2 gets its PCB481 host call.
        AddProduct("", "BRANELOR-LPF8-APP_2", prod.BRANELOR_LPF8_APP2, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_3 is repeated with host BRANELOR_LPF8_PCB481_PRIBOOT.
        AddProduct("", "BRANELOR-LPF8-APP_3", prod.BRANELOR_LPF8_APP3, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_4 is listed under PCB481.
        AddProduct("", "BRANELOR-LPF8-APP_4", prod.BRANELOR_LPF8_APP4, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_5 is listed under PCB481.
        AddProduct("", "BRANELOR-LPF8-APP_5", prod.BRANELOR_LPF8_APP5, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_6 is listed under PCB481.
        AddProduct("", "BRANELOR-LPF8-APP_6", prod.BRANELOR_LPF8_APP6, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_7 is listed under PCB481.
        AddProduct("", "BRANELOR-LPF8-APP_7", prod.BRANELOR_LPF8_APP7, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_8 is listed under PCB481.
        AddProduct("", "BRANELOR-LPF8-APP_8", prod.BRANELOR_LPF8_APP8, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);
        // APP_9 completes the ten PCB481 copies.
        AddProduct("", "BRANELOR-LPF8-APP_9", prod.BRANELOR_LPF8_APP9, mcu_type.STM32F071C8, 0x00003800, 0x0000EFFF, prod.BRANELOR_LPF8_PCB481_PRIBOOT, 115200);

        // ============================================================= BRANELOR-B5 =========================================================
        AddProduct("", "BRANELOR-B5 Bootloader", prod.BRANELOR_B5_PRIBOOT, mcu_type.STM32F072C8, 0x0000000, 0x00002FFF, prod.NONE, 115200);
        // "BRANELOR-B5-SEC" is an application-slot image (code APP0) directly on the primary. It shares
        // the region of the APP_1..APP_7 rows.
        AddProduct("", "BRANELOR-B5-SEC", prod.BRANELOR_B5_APP0, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // The B5 primary is 12 KiB on mcu_type.STM32F072C8. Each application spans 0x3000..0xEFFF,
        // which is 0xC000 bytes or 48 KiB.
        AddProduct("", "BRANELOR-B5-APP_1", prod.BRANELOR_B5_APP1, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_2 shares the B5 slot.
        AddProduct("", "BRANELOR-B5-APP_2", prod.BRANELOR_B5_APP2, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_3 is hosted by BRANELOR_B5_PRIBOOT.
        AddProduct("", "BRANELOR-B5-APP_3", prod.BRANELOR_B5_APP3, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_4 passes its own code.
        AddProduct("", "BRANELOR-B5-APP_4", prod.BRANELOR_B5_APP4, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_5 shares the 48 KiB range.
        AddProduct("", "BRANELOR-B5-APP_5", prod.BRANELOR_B5_APP5, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_6 keeps the B5 primary as host.
        AddProduct("", "BRANELOR-B5-APP_6", prod.BRANELOR_B5_APP6, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);
        // APP_7 is the last B5 application.
        AddProduct("", "BRANELOR-B5-APP_7", prod.BRANELOR_B5_APP7, mcu_type.STM32F072C8, 0x00003000, 0x0000EFFF, prod.BRANELOR_B5_PRIBOOT, 115200);

        // ============================================================= IMS-PPS3-PRWG =========================================================
        AddProduct("", "IMS-PPS3-PRWG Primary Bootloader", prod.IMS_PPS3_PRWG_PRIBOOT, mcu_type.STM32L475VC, 0x0000000, 0x00006FFF, prod.NONE, 115200);
        // The PPS3 secondary code has no PRWG in its name, but its host is the PRWG primary.
        AddProduct("", "IMS-PPS3 Secondary Bootloader", prod.IMS_PPS3_SECBOOT, mcu_type.STM32L475VC, 0x00007000, 0x0000DFFF, prod.IMS_PPS3_PRWG_PRIBOOT, 115200);
        // The PRWG application spans 0xE000..0x3EFFF, which is 0x31000 bytes or 196 KiB. It
        // follows the 28 KiB secondary at 0x7000..0xDFFF.
        AddProduct("", "IMS-PPS3-PRWG", prod.IMS_PPS3_PRWG_APP, mcu_type.STM32L475VC, 0x0000E000, 0x0003EFFF, prod.IMS_PPS3_SECBOOT, 115200);

        // ============================================================= IMS-PPS3-PRWL =========================================================
        AddProduct("", "IMS-PPS3-PRWL Primary Bootloader", prod.IMS_PPS3_PRWL_PRIBOOT, mcu_type.STM32L496VG, 0x0000000, 0x00006FFF, prod.NONE, 115200);
        // The PRWL secondary copies the PRWG window on mcu_type.STM32L496VG.
        AddProduct("", "IMS-PPS3-PRWL Secondary Bootloader", prod.IMS_PPS3_PRWL_SECBOOT, mcu_type.STM32L496VG, 0x00007000, 0x0000DFFF, prod.IMS_PPS3_PRWL_PRIBOOT, 115200);
        // The PRWL application uses the same 196 KiB range as PRWG.
        AddProduct("", "IMS-PPS3-PRWL", prod.IMS_PPS3_PRWL_APP, mcu_type.STM32L496VG, 0x0000E000, 0x0003EFFF, prod.IMS_PPS3_PRWL_SECBOOT, 115200);

        // ============================================================= IMS-GDU_SPEED =========================================================
        AddProduct("", "IMS-GDU_SPEED Primary Bootloader", prod.IMS_GDU_SPEED_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The GDU_SPEED secondary is 128 KiB.
        AddProduct("", "IMS-GDU_SPEED Secondary Bootloader", prod.IMS_GDU_SPEED_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.IMS_GDU_SPEED_PRIBOOT, 115200);
        // The GDU_SPEED application has the 1792 KiB H743BI slot.
        AddProduct("", "IMS-GDU_SPEED", prod.IMS_GDU_SPEED_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.IMS_GDU_SPEED_SECBOOT, 115200);

        // ============================================================= IMS-GDU =========================================================
        AddProduct("", "IMS-GDU Primary Bootloader", prod.IMS_GDU_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The IMS-GDU secondary repeats that layout.
        AddProduct("", "IMS-GDU Secondary Bootloader", prod.IMS_GDU_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.IMS_GDU_PRIBOOT, 115200);
        // IMS-GDU is the first of two applications on this secondary.
        AddProduct("", "IMS-GDU", prod.IMS_GDU_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.IMS_GDU_SECBOOT, 115200);
        // GDU-TEST shares the IMS-GDU range and host.
        AddProduct("", "IMS-GDU-TEST", prod.IMS_GDUTEST_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.IMS_GDU_SECBOOT, 115200);

        // ============================================================= IMS-RCM2 =========================================================
        AddProduct("", "IMS-RCM2 Primary Bootloader", prod.IMS_RCM2_PRIBOOT, mcu_type.STM32L496VG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The RCM2 secondary is 32 KiB at 0x8000..0xFFFF.
        AddProduct("", "IMS-RCM2 Secondary Bootloader", prod.IMS_RCM2_SECBOOT, mcu_type.STM32L496VG, 0x00008000, 0x0000FFFF, prod.IMS_RCM2_PRIBOOT, 115200);
        // The RCM2 application spans 0x10000..0xFDFFF, which is 0xEE000 bytes or 952 KiB.
        AddProduct("", "IMS-RCM2", prod.IMS_RCM2_APP, mcu_type.STM32L496VG, 0x00010000, 0x000FDFFF, prod.IMS_RCM2_SECBOOT, 115200);

        // ============================================================= IMS-LDU2 =========================================================
        AddProduct("", "IMS-LDU2 Primary Bootloader", prod.IMS_LDU2_PRIBOOT, mcu_type.STM32L475RC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The LDU2 secondary copies the LDU layout.
        AddProduct("", "IMS-LDU2 Secondary Bootloader", prod.IMS_LDU2_SECBOOT, mcu_type.STM32L475RC, 0x00008000, 0x0000FFFF, prod.IMS_LDU2_PRIBOOT, 115200);
        // The LDU2 application spans 184 KiB, like LDU.
        AddProduct("", "IMS-LDU2", prod.IMS_LDU2_APP, mcu_type.STM32L475RC, 0x00010000, 0x0003DFFF, prod.IMS_LDU2_SECBOOT, 115200);
        // LDU2-AP shares that range and host.
        AddProduct("", "IMS-LDU2-AP", prod.IMS_LDU2_AP_APP, mcu_type.STM32L475RC, 0x00010000, 0x0003DFFF, prod.IMS_LDU2_SECBOOT, 115200);

        // ============================================================= IMS-UPPS =========================================================
        AddProduct("", "IMS-UPPS Primary Bootloader", prod.IMS_UPPS_PRIBOOT, mcu_type.STM32L475RC, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The UPPS secondary is 32 KiB.
        AddProduct("", "IMS-UPPS Secondary Bootloader", prod.IMS_UPPS_SECBOOT, mcu_type.STM32L475RC, 0x00008000, 0x0000FFFF, prod.IMS_UPPS_PRIBOOT, 115200);
        // The UPPS application ends at 0x3EFFF, not 0x3DFFF, which gives 0x2F000 bytes or 188 KiB.
        AddProduct("", "IMS-UPPS", prod.IMS_UPPS_APP, mcu_type.STM32L475RC, 0x00010000, 0x0003EFFF, prod.IMS_UPPS_SECBOOT, 115200);

        // ============================================================= PAH_GDU =========================================================
        AddProduct("", "PAH-GDU-PRIBOOT_PCB00454", prod.PAH_GDU_PRIBOOT_00454, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The PAH-GDU secondary sits on the PCB00454 primary.
        AddProduct("", "PAH-GDU-SECBOOT", prod.PAH_GDU_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.PAH_GDU_PRIBOOT_00454, 115200);
        // The PAH-GDU application uses the 1792 KiB H743BI slot.
        AddProduct("", "PAH-GDU", prod.PAH_GDU_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.PAH_GDU_SECBOOT, 115200);

        // ============================================================= IMS-RTD2 =========================================================
        AddProduct("", "IMS-RTD2 Primary Bootloader", prod.IMS_RTD2_PRIBOOT, mcu_type.STM32F205RG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The RTD2 secondary is 32 KiB on mcu_type.STM32F205RG.
        AddProduct("", "IMS-RTD2 Secondary Bootloader", prod.IMS_RTD2_SECBOOT, mcu_type.STM32F205RG, 0x00008000, 0x0000FFFF, prod.IMS_RTD2_PRIBOOT, 115200);
        // The RTD2 application spans 960 KiB from 0x10000.
        AddProduct("", "IMS-RTD2", prod.IMS_RTD2_APP, mcu_type.STM32F205RG, 0x00010000, 0x000FFFFF, prod.IMS_RTD2_SECBOOT, 115200);
        // RTD2-SYNC shares the RTD2 range and host.
        AddProduct("", "RTD2-SYNC", prod.IMS_RTD2_SYNCAPP, mcu_type.STM32F205RG, 0x00010000, 0x000FFFFF, prod.IMS_RTD2_SECBOOT, 115200);

        // ============================================================= IMS-GDU7 =========================================================
        AddProduct("", "IMS-GDU7 Primary Bootloader", prod.IMS_GDU7_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The GDU7 secondary is 128 KiB.
        AddProduct("", "IMS-GDU7 Secondary Bootloader", prod.IMS_GDU7_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.IMS_GDU7_PRIBOOT, 115200);
        // The GDU7 application uses the 1792 KiB slot.
        AddProduct("", "IMS-GDU7", prod.IMS_GDU7_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.IMS_GDU7_SECBOOT, 115200);

        // ============================================================= PHC_OPC =========================================================
        AddProduct("", "PHC-OPC Bootloader", prod.PHC_OPC_PRIBOOT, mcu_type.STM32F072C8, 0x0000000, 0x00005FFF, prod.NONE, 115200);
        // The OPC primary is 24 KiB, so the application spans 0x6000..0xEFFF, which is 36 KiB.
        AddProduct("", "PHC-OPC-APP", prod.PHC_OPC_APP, mcu_type.STM32F072C8, 0x00006000, 0x0000EFFF, prod.PHC_OPC_PRIBOOT, 115200);

        // The PCB00545 primary uses the same 24 KiB region as the plain OPC primary.
        AddProduct("", "PHC-OPC_PCB00545 Bootloader", prod.PHC_OPC_PCB00545_PRIBOOT, mcu_type.STM32F072C8, 0x0000000, 0x00005FFF, prod.NONE, 115200);
        // This primary hosts PHC_OPC2_APP, not PHC_OPC_APP, so the two OPC chains share no
        // application.
        AddProduct("", "PHC-OPC2-APP", prod.PHC_OPC2_APP, mcu_type.STM32F072C8, 0x00006000, 0x0000EFFF, prod.PHC_OPC_PCB00545_PRIBOOT, 115200);

        // ============================================================= WEX-CBP =========================================================
        AddProduct("", "WEX-CBP Bootloader", prod.WEX_CBP_PRIBOOT, mcu_type.STM32F303CB, 0x0000000, 0x00006FFF, prod.NONE, 115200);
        // The CBP application spans 0x7000..0x1DFFF, which is 92 KiB, and ends at 0x1DFFF rather
        // than 0x1EFFF.
        AddProduct("", "WEX-CBP-APP", prod.WEX_CBP_APP, mcu_type.STM32F303CB, 0x00007000, 0x0001DFFF, prod.WEX_CBP_PRIBOOT, 115200);

        // ============================================================= IMS-PPSTS3 =========================================================
        AddProduct("", "IMS-PPSTS3 Primary Bootloader", prod.IMS_PPSTS3_PRIBOOT, mcu_type.STM32L496VG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The PPSTS3 secondary is 32 KiB.
        AddProduct("", "IMS-PPSTS3 Secondary Bootloader", prod.IMS_PPSTS3_SECBOOT, mcu_type.STM32L496VG, 0x00008000, 0x0000FFFF, prod.IMS_PPSTS3_PRIBOOT, 115200);
        // The PPSTS3 application matches the RCM2 range of 952 KiB.
        AddProduct("", "IMS-PPSTS3", prod.IMS_PPSTS3_APP, mcu_type.STM32L496VG, 0x00010000, 0x000FDFFF, prod.IMS_PPSTS3_SECBOOT, 115200);

        // ============================================================= IMS-PPS3_LO =========================================================
        AddProduct("", "IMS-PPS3-PRWLO Primary Bootloader", prod.IMS_PPS3_PRWLO_PRIBOOT, mcu_type.STM32L496VG, 0x0000000, 0x0000FFFF, prod.NONE, 115200);
        // The PRWLO layout doubles the usual L496VG split: a 64 KiB primary and a 64 KiB
        // secondary. The application starts at 0x20000.
        AddProduct("", "IMS-PPS3-PRWLO Secondary Bootloader", prod.IMS_PPS3_PRWLO_SECBOOT, mcu_type.STM32L496VG, 0x00010000, 0x0001FFFF, prod.IMS_PPS3_PRWLO_PRIBOOT, 115200);
        // The PRWLO application spans 0x20000..0xFCFFF, which is 0xDD000 bytes or 884 KiB.
        AddProduct("", "IMS-PPS3-PRWLO", prod.IMS_PPS3_PRWLO_APP, mcu_type.STM32L496VG, 0x00020000, 0x000FCFFF, prod.IMS_PPS3_PRWLO_SECBOOT, 115200);

        // ============================================================= IMS-PVU =========================================================
        AddProduct("", "IMS-PVU Primary Bootloader", prod.IMS_PVU_PRIBOOT, mcu_type.STM32H743BI, 0x0000000, 0x0001FFFF, prod.NONE, 115200);
        // The PVU secondary is 128 KiB.
        AddProduct("", "IMS-PVU Secondary Bootloader", prod.IMS_PVU_SECBOOT, mcu_type.STM32H743BI, 0x00020000, 0x0003FFFF, prod.IMS_PVU_PRIBOOT, 115200);
        // The PVU application uses the 1792 KiB slot.
        AddProduct("", "IMS-PVU", prod.IMS_PVU_APP, mcu_type.STM32H743BI, 0x00040000, 0x001FFFFF, prod.IMS_PVU_SECBOOT, 115200);

        // ============================================================= IMS-FTSCCU =========================================================
        AddProduct("", "IMS-FTSCCU Primary Bootloader", prod.IMS_FTSCCU_PRIBOOT, mcu_type.STM32F767BG, 0x0000000, 0x00007FFF, prod.NONE, 115200);
        // The secondary starts at 0x18000, which leaves a gap after the 32 KiB primary, as in the
        // CCU chain.
        AddProduct("", "IMS-FTSCCU Secondary Bootloader", prod.IMS_FTSCCU_SECBOOT, mcu_type.STM32F767BG, 0x00018000, 0x0001FFFF, prod.IMS_FTSCCU_PRIBOOT, 115200);
        // The FTSCCU application spans 0x20000..0xFFFFF, which is 896 KiB, like the CCU
        // application.
        AddProduct("", "IMS-FTSCCU", prod.IMS_FTSCCU_APP, mcu_type.STM32F767BG, 0x00020000, 0x000FFFFF, prod.IMS_FTSCCU_SECBOOT, 115200);
    }
}
