/*
 * Holds a static catalogue of numeric identifiers and a few helpers that read it. Byte constants
 * give small per-group product codes. The cust and mcu_type enums number customers and
 * microcontroller parts from 0 in declaration order, while prod gives 16-bit product identifiers
 * with explicit values. FlashSize and pgm256bit map an mcu_type to a flash size in bytes and to a
 * flag for the wider programming stride, and six eight-byte arrays hold fixed marker patterns.
 * IsAlternativeOf extends prod and compares two products' catalogue entries, looked up through a
 * sysinfo instance that it creates on first use and keeps in a shared static field.
 */
using System;
using System.Linq;

/// <summary>
/// The class is static, top-level and non-generic, which is what allows IsAlternativeOf to be
/// declared as an extension method, so callers can write product.IsAlternativeOf(other) on any prod
/// value.
/// </summary>
public static class eHexConst
{
    /// <summary>
    /// These byte codes match members of the prod enum below. For example, 73 equals
    /// prod.BRANELOR_AIC_BL, 76 equals prod.GSM_GM_BL and 82 equals prod.BRANELOR_6E_CFG_BL. Changing one
    /// side without the other breaks that match.
    /// </summary>
    public const byte mhe_prd_BRANELOR_AIC_BL = 73;
    public const byte mhe_prd_GSM_GM_BL = 76;
    public const byte mhe_prd_BRANELOR_6E_CFG_BL = 82;
    /// <summary>
    /// Same rule as above: 101 equals prod.IMS_PPS_PRIBOOT, 108 equals prod.BRANELOR_DMF_BOOT, 111
    /// equals prod.BRANELOR_DMF_RUN_BOOT and 124 equals prod.IMS_VIS_BOOT.
    /// </summary>
    public const byte prd_IMS_PPS_BOOT = 101;
    public const byte prd_BRANELOR_DMF_BOOT = 108;
    public const byte prd_BRANELOR_DMF_RUN_BOOT = 111;
    public const byte prd_IMS_VIS_BOOT = 124;
    /// <summary>
    /// Equals the low byte of prod.ZupaCleanse, whose value 0x200 has all eight low bits clear.
    /// </summary>
    public const byte body_prd_ZupaCleanse = 0;
    /// <summary>
    /// Each PAE code equals the low byte of the prod member with the matching suffix in the 0x500
    /// block. For example, prd_PAE_WDC200 = 0 pairs with prod.WDC200 = 0x500, and prd_PAE_TCU101 =
    /// 49 = 0x31 pairs with prod.TCU101 = 0x531. Renumbering either side alone breaks that
    /// correspondence.
    /// </summary>
    public const byte prd_PAE_WDC200 = 0;
    public const byte prd_PAE_WDC100 = 1;
    public const byte prd_PAE_TCU100 = 2;
    public const byte prd_PAE_WDC400 = 3;
    public const byte prd_PAE_WDC400c00 = 4;
    public const byte prd_PAE_WDC200RTC = 5;
    public const byte prd_PAE_WDC200c01 = 6;
    public const byte prd_PAE_WDC200c02 = 7;
    public const byte prd_PAE_WDC200BL = 8;
    /// <summary>
    /// Members named only by a number carry their value in hex. For example, prd_PAE_A is 10 (0xA),
    /// prd_PAE_17 is 23 (0x17) and prd_PAE_2F is 47 (0x2F). They fill the gaps between the named
    /// codes, so the whole run from 0 to 49 is contiguous.
    /// </summary>
    public const byte prd_PAE_9 = 9;
    public const byte prd_PAE_A = 10;
    public const byte prd_PAE_B = 11;
    public const byte prd_PAE_C = 12;
    public const byte prd_PAE_D = 13;
    public const byte prd_PAE_E = 14;
    public const byte prd_PAE_F = 15;
    /// <summary>
    /// 16 is 0x10, matching prod.WDC400BL = 0x510. The c01 to c06 codes that follow run from 17 to
    /// 22, against 0x511 to 0x516 in prod.
    /// </summary>
    public const byte prd_PAE_WDC400BL = 16;
    public const byte prd_PAE_WDC400c01 = 17;
    public const byte prd_PAE_WDC400c02 = 18;
    public const byte prd_PAE_WDC400c03 = 19;
    public const byte prd_PAE_WDC400c04 = 20;
    public const byte prd_PAE_WDC400c05 = 21;
    public const byte prd_PAE_WDC400c06 = 22;
    public const byte prd_PAE_17 = 23;
    public const byte prd_PAE_18 = 24;
    public const byte prd_PAE_19 = 25;
    public const byte prd_PAE_1A = 26;
    public const byte prd_PAE_1B = 27;
    public const byte prd_PAE_1C = 28;
    public const byte prd_PAE_1D = 29;
    public const byte prd_PAE_1E = 30;
    public const byte prd_PAE_1F = 31;
    /// <summary>
    /// 32 to 35 (0x20 to 0x23) pair with prod.WDC_EG_BL, WDC_EG, GAS1_BL and GAS1 at 0x520 to
    /// 0x523.
    /// </summary>
    public const byte prd_PAE_WDC_EG_BL = 32;
    public const byte prd_PAE_WDC_EG = 33;
    public const byte prd_PAE_GAS1_BL = 34;
    public const byte prd_PAE_GAS1 = 35;
    public const byte prd_PAE_24 = 36;
    public const byte prd_PAE_25 = 37;
    public const byte prd_PAE_26 = 38;
    public const byte prd_PAE_27 = 39;
    public const byte prd_PAE_28 = 40;
    public const byte prd_PAE_29 = 41;
    public const byte prd_PAE_2A = 42;
    public const byte prd_PAE_2B = 43;
    public const byte prd_PAE_2C = 44;
    public const byte prd_PAE_2D = 45;
    public const byte prd_PAE_2E = 46;
    public const byte prd_PAE_2F = 47;
    /// <summary>
    /// 48 is 0x30, the low byte of prod.TCU101_BL = 0x530, and the next line's 49 matches 0x531.
    /// </summary>
    public const byte prd_PAE_TCU101_BL = 48;
    public const byte prd_PAE_TCU101 = 49;
    /// <summary>
    /// 85 is 0x55, the low byte of prod.PHC_LAC (0x555). In the same way, 86, 88 and 89 match
    /// PHC_LAC_BOOT, ETAP and ETAP_BOOT at 0x556, 0x558 and 0x559.
    /// </summary>
    public const byte prd_MHEUK_PHC_LAC = 85;
    public const byte prd_MHEUK_PHC_LAC_BOOT = 86;
    public const byte prd_PAE_WDC100_6CH = 87;
    public const byte prd_MHEUK_ETAP = 88;
    public const byte prd_MHEUK_ETAP_BOOT = 89;
    /// <summary>
    /// This group starts at 1, not 0. Names for 3 to 15 carry the value in hex (prd_elite_0C is
    /// 12), and the boot code takes 16, one past that run.
    /// </summary>
    public const byte prd_elite_dp062 = 1;
    public const byte prd_elite_dp062_flap = 2;
    public const byte prd_elite_03 = 3;
    public const byte prd_elite_04 = 4;
    public const byte prd_elite_05 = 5;
    public const byte prd_elite_06 = 6;
    public const byte prd_elite_07 = 7;
    public const byte prd_elite_08 = 8;
    public const byte prd_elite_09 = 9;
    public const byte prd_elite_0A = 10;
    public const byte prd_elite_0B = 11;
    public const byte prd_elite_0C = 12;
    public const byte prd_elite_0D = 13;
    public const byte prd_elite_0E = 14;
    public const byte prd_elite_0F = 15;
    public const byte prd_elite_dp062_boot = 16;
    /// <summary>
    /// From here several groups restart at 0, so one byte value stands for different products in
    /// different groups; 0 alone is the value of five constants in this class. A byte code only
    /// identifies a product together with the group it was taken from.
    /// </summary>
    public const byte prd_RSI_CSWS = 0;
    public const byte prd_RSI_CSWS_BL = 1;
    public const byte prd_BERRY_Cable_Alarm = 0;
    public const byte prd_BERRY_Cable_Alarm_BL = 1;
    public const byte prd_BERRY_Gantry_Warning = 2;
    public const byte prd_BERRY_Gantry_Warning_BL = 3;
    public const byte prd_FTI_EE_Uploader = 0;
    public const byte prd_FTI_EE_Uploader_BL = 1;

    /// <summary>
    /// No member has an explicit value, so they are numbered 0 to 17 in declaration order.
    /// Inserting or reordering members changes the number of every member after the change, while
    /// appending at the end keeps existing numbers.
    /// </summary>
    public enum cust : int
    {
        MHE,
        ASE,
        LANRAVIA,
        SMITHS,
        RALSATRO,
        MHEUK,
        OBNEZA,
        ELITE,
        MPI,
        RSI,
        BERRY,
        FTI,
        VAA,
        MHE2,
        CALNEDEX,
        IMS,
        PAH,
        MHE3
    };


    /// <summary>
    /// Only the first member has an explicit 0 and the rest count up from it, so the last real part
    /// is 29 and INVALID is 30. Adding a part just before INVALID keeps every existing part's
    /// number, though INVALID's own number rises by one. Each new part also needs a FlashSize case
    /// and, if it uses the wider stride, a pgm256bit test.
    /// </summary>
    public enum mcu_type : int{
        STM32F050F6=0,
        STM32F105VC,
        STM32F103CB,
        STM32F103VE,
        STM32F103VC,
        STM32F103RB,
        STM32F303CB,
        STM32F405VG,
        STM32F429BG,
        STM32F042K6,
        STM32F051K6,
        STM32F767BG,
        STM32L010K8,
        STM32L475RC,
        STM32F071C8,
        STM32L475VC,
        STM32L496VG,
        STM32L433RB,
        STM32H723ZE,
        STM32G030C6,
        STM32F496VG,
        STM32H743BI,
        STM32F072C8,
        STM32F205RG,
        STM32L433CC,
        STM32H562RG,
        STM32G473CB,
        STM32G473CC,
        STM32H523CC,
        STM32U5G9ZJ,

        /// <summary>
        /// Declared last, so it always sits one above the highest real part. FlashSize returns 0
        /// for it and pgm256bit returns false.
        /// </summary>
        INVALID
    };

    /// <summary>
    /// The enum is backed by ushort, so every value must fit in 0 to 65535. Values are explicit and
    /// not in declaration order, and some blocks are written in decimal, others in hex; for
    /// example, 0xD76 is 3446, among the decimal 3400s. C# accepts two members with the same value
    /// without error, so search both forms before adding one.
    /// </summary>
    public enum prod:ushort{
        /// <summary>
        /// Declared first but valued 25, above BRANELOR32 (23) on the next line; 24 is not assigned
        /// anywhere in this enum.
        /// </summary>
        CANFLASH_BL         =25,
        BRANELOR32               =23,
        BRANELOR32_BL            =26,
        BRANELOR_SE              =27,
        CHH06               =28,
        CHH06_BL            =29,
        BRANELOR_SE_BL           =30,
        BRANELOR_5E              =31,
        BRANELOR_5E_BL           =32,
        BRANELOR_LBC             =33,
        BRANELOR_LBC_BL          =34,
        BRANELOR_F5              =35,
        BRANELOR_F5_BL           =36,
        BRANELOR_F14             =37,
        BRANELOR_F14_BL          =38,
        BRANELOR_F16             =39,
        BRANELOR_F16_BL          =40,
        BRANELOR_T8_UK           =41,
        BRANELOR_T8_BL           =42,
        BRANELOR_T10             =43,
        BRANELOR_T10_BL          =44,
        BRANELOR_T12             =45,
        BRANELOR_T12_BL          =46,
        BRANELOR_T16             =47,
        BRANELOR_T16_BL          =48,
        BRANELOR_DTS             =49,
        BRANELOR_DTS_BL          =50,
        PDB                 =51,
        PDB_BL              =52,
        BRANELOR_TSTDGL_CAN      =53,
        BRANELOR_TSTDGL_BL       =54,
        BRANELOR_TSTDGL          =55,
        BRANELOR_TSTDGL_RF       =56,
        BRANELOR_T17             =57,
        BRANELOR_T17_BL          =58,
        BRANELOR_6E_CAN          =59,
        BRANELOR_6E_BL           =60,
        BRANELOR_6E_MCC          =61,
        BRANELOR_SSA_BL          =62,
        BRANELOR_SSA_UK_2TONE    =63,
        BRANELOR_SSA_UK_4TONE    =64,
        BRANELOR_SSA_DUTCH       =65,
        BRANELOR_SSA_RSA_STD     =66,
        BRANELOR_SSA_CAN         =67,
        /// <summary>
        /// Shares 157 with IMS_PPS2_BOOT further down. The two compare equal, a switch over prod
        /// cannot have case labels for both, and Enum.ToString or Enum.GetName on 157 may return
        /// either name.
        /// </summary>
        BRANELOR_SSA_UK_3TONE_COVERT =157,
        BRANELOR_H1              =68,
        BRANELOR_H1_BL           =69,
        BRANELOR_GDS             =70,
        BRANELOR_GDS_BL          =71,
        BRANELOR_AIC             =72,
        BRANELOR_AIC_BL          =73,
        BRANELOR_6E_WMP          =74,
        GSM_GM              =75,
        GSM_GM_BL           =76,
        BRANELOR_6E_REL          =77,
        BRANELOR_SSA_AUSTRIA     =78,
        BRANELOR_SSA_BLAST       =79,
        BRANELOR_6E_999AR        =80,
        BRANELOR_6E_CFG_100K_A0  =81,
        BRANELOR_6E_CFG_BL       =82,
        BRANELOR_6E_ADV999AR     =83,
        BRANELOR_VCI_BL          =84,
        BRANELOR_VCI_FRD_RNGR    =85,
        BRANELOR_T16_VCI_SIM     =86,
        BRANELOR_T8_RSA          =87,
        BRANELOR_T16_AIC_RMT     =88,
        IMS_RCM             =89,
        IMS_RCM_BOOT        =90,
        IMS_VDU             =91,
        IMS_VDU_BOOT        =92,
        IMS_VTI             =93,
        IMS_VTI_BOOT        =94,
        IMS_RCM_GPS_TEST    =95,
        BRANELOR_SSA_UK_3TONE    =96,
        BRANELOR_T16_GYROCAL     =97,
        IMS_RCM_RTW         =98,
        IMS_RCM_RTW_BOOT    =99,
        IMS_PPS         	=100,
        IMS_PPS_PRIBOOT     =101,
        /// <summary>
        /// Declared here but numbered 237, between BRANELOR_T6_APP (236) and BRANELOR_LBC_WAKE
        /// (238). Because declaration order does not follow value, a free number can only be found
        /// by checking the values themselves.
        /// </summary>
        BRANELOR_SE_EU           =237,
        BRANELOR_SE_RSA          =102,
        BRANELOR_6E_CFG_250K_A1  =103,
        BRANELOR_LBC_DIR         =104,
        BRANELOR_LBC_24VDIM      =105,
        BRANELOR_LBC_DQ          =106,
        BRANELOR_LBC_WAKE        =238,
        BRANELOR_DMF             =107,
        BRANELOR_DMF_BOOT        =108,
        BRANELOR32_SEC_BL        =109,
        BRANELOR_DMF_RUN         =110,   // Pri (M0 CAN) is in FastFlash, Sec (M4 XMC) is in this
        BRANELOR_DMF_RUN_BOOT    =111,   // This is the Sec boot to use with the Run version
        BRANELOR_LBC_CAN         =112,
        BRANELOR_LBC_CAN_BOOT    =113,
        BRANELOR_LBC_CAN_PGT_BOX_DSH1=114,
        IMS_VDU_BOOT_SEC    =116,
        IMS_RCM_TS          =118,
        IMS_VDU_TS          =119,
        BRANELOR16_Boot =120, //Introduce BRANELOR16 prod IDs fot lpc boot products
        BRANELOR16 = 121,  //G4LQ10 target
        BRANELOR16_Sec_Boot = 122,
        IMS_PPS_SECBOOT     =123,
        IMS_VIS_BOOT		=124,
        IMS_VIS             =125,
        IMS_RCM_RF_UG_GW    =126, //PCBG3322 RCM with RF for upgrade gateway
        IMS_VDU_MobileTS    =127,

        IMS_RCM_PPSTS       =128,
        BRANELOR_DMF_IND_INH     =129,
        BRANELOR_SSA_SLAVE       =130,
        IMS_RTLS_PPS2_BOOT  =131,
        IMS_RTLS_PPS2_RP    =132,
        IMS_RTD_BOOT        =133,
        IMS_RTD             =134,
        BRANELOR_6E_QUATTRO      =135,   // 4 test in 1 wall East Quatrro
        BRANELOR32_AS_SLAVE32    =136,
        MCSSLAVE_PRIBOOT    =137,
        MCSSLAVE_SECBOOT    =144,
        MCSSLAVE_32         =145,
        MCSBR_PRIBOOT   	=146,
        MCSBR_SECBOOT   	=147,
        MCSBR_REPEAT    	=148,
        MCSBR_ELBC      	=149,
        MCSDGL_PRIBOOT  	=150,
        MCSDGL_SECBOOT  	=151,
        MCSDGL_APP      	=152,
        BRANELOR_SSA_UK_2TONE_IAH=153,
        IMS_VDU_RTLS        =154,
        IMS_RTD_CRANE       =155,
        BRANELOR_LBC_250K        =156,
        /// <summary>
        /// Same value as BRANELOR_SSA_UK_3TONE_COVERT, so IMS_PPS2_BOOT ==
        /// BRANELOR_SSA_UK_3TONE_COVERT is true.
        /// </summary>
        IMS_PPS2_BOOT       =157,
        IMS_PPS2_P          =158,
        IMS_RTLS_BOOT       =159,
        IMS_RTLS_PPS2_R     =160,
        IMS_RTLS_R          =161,
        BRANELOR_G17_APP         =162,
        BRANELOR_G17_PRIBOOT     =163,
        BRANELOR_G17_SECBOOT     =164,
        IMS_RCM_SYNC        =166,
        IMS_RCM_SYNC_BOOT   =167,
        IMS_LDV             =168,
        IMS_LDV_BOOT        =169,
        IMS_RCM_UDR         =170,
        IMS_RCM_UDR_BOOT    =171,

        BRANELOR_LBC_CANIO        =172,
        BRANELOR_5E_CANIO        =175,
        BRANELOR_6E_CANIO        =176,
        BRANELOR_LBC_FRD_TRNST16 =177,
        BRANELOR_5E_CANIO_SECBOOT=178,
        BRANELOR_6E_CANIO_SECBOOT=179,
        BRANELOR_LBC_CANIO_SECBOOT=180,
        BRANELOR_SSA_FR          =181,
        BRANELOR_P16_APP         =182,
        BRANELOR_P16_PRIBOOT     =183,
        BRANELOR_P16_SECBOOT     =184,
        BRANELOR_8_APP           =185,
        BRANELOR_8_PRIBOOT       =186,
        BRANELOR_8_SECBOOT       =187,
        BRANELOR_SSA_UK_3TONE_IAH=188,
        BRANELOR_SSA_UK_4TONE_IAH=189,
        CRANE_CTRL          =190,
        CRANE_CTRL_BOOT     =191,
        BRANELOR_SSA_DE          =192,
        BRANELOR_SSA_IT          =193, // similar to UK4
        BRANELOR_SSA_BE          =194, // similar to FR
        BRANELOR_SSA_TONEDEMO    =195,
        BRANELOR_SE_ZA           =202,
        MCSBR_MDT_PRIBOOT   =203,
        MCSBR_MDT_SECBOOT   =204,
        MCSBR_MDT_APP       =205,
        BRANELOR_SSA_NL         =206,    // 3 tone NL based on FR version
        BRANELOR_SSA_UK_W_Y_STDBY = 207,
        BRANELOR_P12             =208,
        BRANELOR_P12_PRIBOOT     =209,
        BRANELOR_P12_SECBOOT     =210,
        IMS_VIS2_BOOT       =211,
        IMS_VIS2            =212,
        IMS_CDM_PRIBOOT     =213,
        IMS_CDM_SECBOOT     =214,
        IMS_CDM_APP         =215,
        IMSBR_RADAR         =216,
        MCSBR_TELECAN100    =217,
        BRANELOR_SSA_BOT_WYP     =218,
        IMS_RCM_UDR_TS      =219,
        BRANELOR_T16_TEST        =220,
        BRANELOR_F5_LSA          =221,
        MCSBR_TELE232       =222,
        BRANELOR_T8_LSA          =223,
        BRANELOR_DMF_DIM_FL      =224,
        BRANELOR_DMF_PMW_DIM1    =225,
        BRANELOR_DMF_PMW_DIM2    =226,
        BRANELOR_DMF_PMW_MAN_DIM1=227,
        BRANELOR_6E_CAN_10V7     =228,
        BRANELOR_LBC_CANIO_SPEC1 =229,
        MCSBR_TELECAN125    =230,
        BRANELOR_6E_CAN_20V0     =231,
        MCSBR_TELECANUSB_APP=232,
        MCSBR_USB_CAN_APP   =233,
        BRANELOR_T8_EU           =234,
        BRANELOR_T6_PRIBOOT      =235,
        BRANELOR_T6_APP          =236,
        /// <summary>
        /// By value, 243 sits between BRANELOR_6E_BL_N6 (242) and BRANELOR_6E_MB1 (244), though it
        /// is declared ahead of 239.
        /// </summary>
        MCSBR_USB232_APP    =243,
        BRANELOR_RCM_SYNC_TX     =239,
        BRANELOR_RCM_SYNC_RX     =240,
        BRANELOR_6E_ADV999AR2    =241,
        BRANELOR_6E_BL_N6        =242,
        BRANELOR_6E_MB1          =244,

        /// <summary>
        /// Four-digit identifiers begin here at 3329, which is 0xD01. The hex-written entries from
        /// 0xD76 to 0xDB7 (3446 to 3511) fall in among these decimal ones by value.
        /// </summary>
        BRANELOR_MATRIX_APP          =3329, //CMD246=1,  CMD245=205  // based on BRANELOR_5E_CAN_APP
        BRANELOR_MATRIX_26_PRIBOOT   =3330,
        BRANELOR_MATRIX_SECBOOT      =3331,
        BRANELOR_MATRIX_FIX_APP      =3379,     // early version no longer used

        BRANELOR_DDSA200_APP  =3332,  // DDSA UK based on BRANELOR_MATRIX_APP
        BRANELOR_DDSA200_PRIBOOT=3333,
        BRANELOR_DDSA200_SECBOOT=3334,

        BRANELOR_G4_APP          =3335,  //CMD246=1,  CMD245=215  // based on BRANELOR_5E_CAN_APP for SE4
        BRANELOR_G4_PRIBOOT      =3336,
        BRANELOR_G4_SECBOOT      =3337,

        BRANELOR_LBC20_APP       =3338,  // based on 32s and will select an LBC20 process
        BRANELOR_LBC20_PRIBOOT   =3339,
        BRANELOR_LBC20_SECBOOT   =3340,

        BRANELOR_H16_APP         =3341,  // based on BRANELOR_5E_CAN_APP for H16
        BRANELOR_H16_PRIBOOT     =3342,
        BRANELOR_H16_SECBOOT     =3343,

        /// <summary>
        /// 3457 and 3458 are 0xD81 and 0xD82. They fill part of the gap between
        /// BRANELOR_NX_S1_SECBOOT (0xD7F) and BRANELOR_NX_8_PCB441_477_S1_PRIBOOT (0xD83). 0xD80,
        /// which is 3456, is BRANELOR_DSA_APP_ZA_LOUDCRUISER.
        /// </summary>
        BRANELOR_H16SLAVE_APP    =3457,  // based new
        BRANELOR_H16SLAVE_SECBOOT=3458,

        BRANELOR_DSA60_APP       =3344,  //CMD246=1,  CMD245=213  // based on BRANELOR_5e_CAN_APP for DSA60
        BRANELOR_DSA60_PRIBOOT   =3345,
        BRANELOR_DSA60_SECBOOT   =3346,

        BRANELOR_LSA_APP         =3347,  //CMD246=1,  CMD245=216  // based on BRANELOR_F5_APP and will select an LSA process
        BRANELOR_LSA_PRIBOOT     =3348,
        BRANELOR_LSA_SECBOOT     =3349,

        BRANELOR_ARC_APP         =3350,   // Area light controller
        BRANELOR_ARC_PRIBOOT     =3351,             
        BRANELOR_ARC_SECBOOT     =3352,

        BRANELOR_TSC_APP         =3353,              
        BRANELOR_TSC_PRIBOOT_767 =3354,
        /// <summary>
        /// 3490 is 0xDA2, the single value between BRANELOR_C7_APP (0xDA1) and BRANELOR_H25_PRIBOOT
        /// (0xDA3).
        /// </summary>
        BRANELOR_TSC_PRIBOOT_777 =3490,
        BRANELOR_TSC_SECBOOT     =3355,

        /// <summary>
        /// 3507 to 3509 are 0xDB3 to 0xDB5, directly after BRANELOR_NX_S0_SECBOOT (0xDB2).
        /// </summary>
        BRANELOR_GDU_APP         =3507,      // Green Light Module GDU
        BRANELOR_GDU_PRIBOOT     =3508,
        BRANELOR_GDU_SECBOOT     =3509,

        BRANELOR_GDU43_NX_APP    =3543,
        BRANELOR_GDU43_TSTNX_APP =3544,

        BRANELOR_S4_APP          =3356,
        BRANELOR_S4_PRIBOOT      =3357,
        BRANELOR_S4_SECBOOT      =3358,

        BRANELOR_VOC_APP         =3359,
        BRANELOR_VOC_PRIBOOT     =3360,
        BRANELOR_VOC_SECBOOT     =3361,

        BRANELOR_CIM_APP         =3362,  //cabin interface module - SE4 speaker control
        BRANELOR_CIM_PRIBOOT     =3363,
        BRANELOR_CIM_SECBOOT     =3364,

        /// <summary>
        /// In this group the app has the highest of the three values (3367), unlike groups above
        /// where the app comes first; IMS_TSCT below does the same. A boot value therefore cannot
        /// be derived from an app value by a fixed offset.
        /// </summary>
        IMS_TVDU_APP        =3367,  //based on ET Courier with added features
        IMS_TVDU_PRIBOOT    =3365,
        IMS_TVDU_SECBOOT    =3366,

        IMS_TSCT_APP        =3370,  //based on Courier with added features
        IMS_TSCT_PRIBOOT    =3368,
        IMS_TSCT_SECBOOT    =3369,
        
        BRANELOR_DSA60_APP_UK2   =3371,   // variant of UK2Tone
        BRANELOR_DSA60_APP_UK3   =3372,   // variant of UK3Tone
        BRANELOR_DSA60_APP_UK4   =3373,   // variant of UK4Tone

        IMS_CRP_PRIBOOT     =3374,
        IMS_CRP_SECBOOT     =3375,
        IMS_CRP_APP         =3376,

        BRANELOR_DSA60_APP_METROPOS =3377,   // variant of METROPOS
        BRANELOR_DSA60_APP_METRONEG =3378,   // variant of METRONEG

        FAL_T6_PRIBOOT      =3380,          
        FAL_T6_APP          =3381,      //based on BRANELOR_6E_CAN_APP

        IMS_CCU_PRIBOOT     =3382,
        IMS_CCU_SECBOOT     =3383,
        IMS_CCU_APP         =3384,

        BRANELOR_DSA60_APP_PA    =3385,  
        BRANELOR_DSA60_APP_PA2   =3510,  //Port Authority version with TWIM support
        /// <summary>
        /// 3464 is 0xD88, between BRANELOR_DDSA_APP_UK3 (3463) and BRANELOR_E6_PRIBOOT (3465).
        /// </summary>
        BRANELOR_DSA60_APP_GTV1  =3464,  //Green Tone Version 1

        IMS_URD_PRIBOOT     =3386,   // Universal Remote Display
        IMS_URD_APP         =3387,
        
        IMS_PBS_PRIBOOT     =3388,
        IMS_PBS_APP         =3389,

        BRANELOR_DDSA200_APP_CAN =3390,      // BRANELOR_DDSA200_APP deprecated but brought back for CAN pinout
        BRANELOR_DDSA200_APP_UK  =3391,
        BRANELOR_DDSA200_APP_ZA  =3392,

        IMS_RCM_UDR_RTLS    =3393,      // Same process as RCM_UDR but allows User Config into RTLS slot
        IMS_RCM_UDR_RTLS_BOOT =3394,

        IMS_GSM             =3395,   // Gate SCHEDULE Indciation process
        IMS_GSM_PRIBOOT     =3396,
        IMS_GSM_SECBOOT     =3397,

        BRANELOR_DSA80_PRIBOOT   =3398,
        BRANELOR_DSA80_SECBOOT   =3399,
        BRANELOR_DSA80_APP_AU    =3400,   // development for aussie aic
        BRANELOR_DSA80_APP_UK2   =3401,   // UV2Tone
        BRANELOR_DSA80_APP_UK3   =3402,   // UK3Tone
        BRANELOR_DSA80_APP_UK4   =3403,   // UK4Tone
        BRANELOR_DSA80_APP_METROPOS =3404,   // variant of METROPOS
        BRANELOR_DSA80_APP_METRONEG =3405,   // variant of METRONEG
        BRANELOR_DSA80_APP_CAN   =3406,      // From UK3Tone for CAN pinout
        BRANELOR_DSA80_APP_DE    =3407,      // DE is from UKFlyer but will work on UKGround also
        /// <summary>
        /// Declared after BRANELOR_DSA80_APP_DE (3407), but the values 3408 to 3414 between them
        /// belong to the IMS VAM, VUBB and LDU entries below.
        /// </summary>
        BRANELOR_DSA80_APP_MPIR  =3415,      // MPI with 2 x Red lamps
        
        IMS_VAM_APP         =3408,      // part of ISS
        IMS_VAM_PRIBOOT     =3409,
        
        IMS_VUBB_APP        =3410,      // part of ISS
        IMS_VUBB_PRIBOOT    =3411,

        IMS_LDU_APP         =3412,      // locator display unit
        IMS_LDU_PRIBOOT     =3413,
        IMS_LDU_SECBOOT     =3414,
    
        BRANELOR_MBC_APP         =3416,      // new reduced board lamp controller
        BRANELOR_MBC_PRIBOOT     =3417,
        BRANELOR_MBC_SECBOOT     =3418,

        // 3419 TO 3429 inclusive are BRANELOR_LPF8... 8 lamps & battery low power flasher
        BRANELOR_LPF8_PRIBOOT    =3419,
        /// <summary>
        /// 3478 lies outside the 3419 to 3429 block named in the comment above. It follows
        /// BRANELOR_B5_APP7 (3477), and the LPF10 PCB481 entries continue from 3479 to 3484.
        /// </summary>
        BRANELOR_LPF8_PCB481_PRIBOOT    =3478,
        BRANELOR_LPF8_APP0       =3420,
        BRANELOR_LPF8_APP1       =3421,
        BRANELOR_LPF8_APP2       =3422,
        BRANELOR_LPF8_APP3       =3423,
        BRANELOR_LPF8_APP4       =3424,
        BRANELOR_LPF8_APP5       =3425,
        BRANELOR_LPF8_APP6       =3426,
        BRANELOR_LPF8_APP7       =3427,
        BRANELOR_LPF8_APP8       =3428,
        BRANELOR_LPF8_APP9       =3429,

        // 3430 TO 3439 ML10... 10 lamps & low power flasher
        BRANELOR_LPF10_PRIBOOT   =3430,
        BRANELOR_LPF10_APP0      =3431,
        BRANELOR_LPF10_APP1      =3432,
        BRANELOR_LPF10_APP2      =3433,
        BRANELOR_LPF10_APP3      =3434,
        BRANELOR_LPF10_APP4      =3435,
        BRANELOR_LPF10_PCB481_PRIBOOT    =3479,
        BRANELOR_LPF10_PCB481_APP0       =3480,
        BRANELOR_LPF10_PCB481_APP1       =3481,
        BRANELOR_LPF10_PCB481_APP2       =3482,
        BRANELOR_LPF10_PCB481_APP3       =3483,
        BRANELOR_LPF10_PCB481_APP4       =3484,
        /// <summary>
        /// Declared after the PCB481 entries but valued 3436, directly after BRANELOR_LPF10_APP4
        /// (3435).
        /// </summary>
        BRANELOR_LPF10_SECBOOT   =3436,

        // 3437 TO 3439 ML12... 12 lamps & low power flasher
        BRANELOR_LPF12_APP       =3437,
        BRANELOR_LPF12_PRIBOOT   =3438,
        BRANELOR_LPF12_SECBOOT   =3439,

        BRANELOR_DDSA200_APP_AU1 =3440,      // BRANELOR_DDSA200_APP deprecated but brought back for AIC-AU1 pinout  PCB00316
        BRANELOR_DDSA200_APP_DE1 =3441,      // Access control terminal DE1 pinout PCB00408

        IMS_RCM_UDR_PPSTS   =3442,      // Variant of UDR with PPSTS sent to MCG3015

        IMS_LDU_AP_APP      =3443,      // Primary version of LDU for all lamps running MPH primary code

        BRANELOR_DDSA200_APP_EE1 =3444,  // Taxi Low Power (Green AV activated by EEFR_AV or Ext Cmd 251)  PCB589

        BRANELOR_DDSA200_APP_UK2 =3445, // DDSA UK 2-tone based on BRANELOR_MATRIX_APP for PCB426 with AUX on LM7

        BRANELOR_DDSA200_APP_OP1 =3524, // OP1 or Orange Pilot Light temporarily using BRANELOR_DDSA200_APP_CAN pinout while final pinouts are defined

        BRANELOR_NX_INT_SLAVE_PRIBOOT = 3525,
        BRANELOR_NX_INT_SLAVE_APP = 3526,

        BRANELOR_T18_PRIBOOT = 3527,
        BRANELOR_T18_SECBOOT = 3528,
        BRANELOR_T18_APP = 3529,

        BRANELOR_PTS70_PRIBOOT = 3536,
        BRANELOR_PTS70_SECBOOT = 3537,
        BRANELOR_PTS70_APP = 3538,

        BRANELOR_NX_PTS70_TSTNX_APP = 3545,

        BRANELOR_NX_INT_PRIBOOT = 3546,
        BRANELOR_NX_INT_SECBOOT = 3547,
        BRANELOR_NX_INT_APP = 3548,

        MSP15_PRIBOOT = 3539,
        MSP15_SECBOOT = 3540,
        MSP15_APP = 3541,

        BRANELOR_NX_64_PCB506_S2_A1_APP = 3542,

        /// <summary>
        /// 0xD76 to 0xD78 are 3446 to 3448, directly after BRANELOR_DDSA200_APP_UK2 (3445).
        /// </summary>
        BRANELOR_DSA100_APP          = 0xD76,
        BRANELOR_DSA100_PRIBOOT      = 0xD77,
        BRANELOR_DSA100_SECBOOT      = 0xD78,

        BRANELOR_NX_080_APP          = 0xD79,
        BRANELOR_NX_080_PRIBOOT      = 0xD7A,
        /// <summary>
        /// 0xD8C is 3468, which lies between BRANELOR_E6_APP (3466) and BRANELOR_MATRIX_48_PRIBOOT (3467).
        /// </summary>
        BRANELOR_NX_080_LF_PRIBOOT   = 0xD8C,

        BRANELOR_NX_440_APP          = 0xD7B,
        BRANELOR_NX_440_PRIBOOT      = 0xD7C,

        BRANELOR_NX_S1_APP           = 0xD7D,
        BRANELOR_NX_16_PCB441_477_S1_PRIBOOT = 0xD7E,
        BRANELOR_NX_S1_SECBOOT       = 0xD7F,

        BRANELOR_NX_8_PCB441_477_S1_PRIBOOT   = 0xD83,	
        BRANELOR_NX_24_PCB441_477_S1_PRIBOOT = 0xD84,
        BRANELOR_NX_32_PCB441_477_S1_PRIBOOT = 0xD85,
        BRANELOR_NX_64_PCB441_477_S1_PRIBOOT = 0xD86,

        /// <summary>
        /// 0xD9E is 3486. The span 0xD87 to 0xD9D (3463 to 3485) is held by decimal-written entries
        /// such as BRANELOR_DDSA_APP_UK3 and the E6, B5 and PCB481 lamp entries.
        /// </summary>
        BRANELOR_U28_PRIBOOT         = 0xD9E,
        BRANELOR_U28_APP             = 0xD9F,

        BRANELOR_C7_PRIBOOT          = 0xDA0,
        BRANELOR_C7_APP              = 0xDA1,

        BRANELOR_H25_PRIBOOT         = 0xDA3,
        BRANELOR_H25_APP             = 0xDA4,

        /// <summary>
        /// 0xDB7 is 3511, between BRANELOR_DSA60_APP_PA2 (3510) and BRANELOR_NXE_APP (3512).
        /// </summary>
        BRANELOR_H25_PRIBOOT_PCB509 = 0xDB7,

        /// <summary>
        /// 0xDA5 to 0xDAB are 3493 to 3499, and the S0 group below continues from 0xDAC (3500) to
        /// 0xDB2 (3506).
        /// </summary>
        BRANELOR_NX_S2_APP = 0xDA5,
        BRANELOR_NX_8_PCB506_S2_PRIBOOT = 0xDA6,
        BRANELOR_NX_16_PCB506_S2_PRIBOOT = 0xDA7,
        BRANELOR_NX_24_PCB506_S2_PRIBOOT = 0xDA8,
        BRANELOR_NX_32_PCB506_S2_PRIBOOT = 0xDA9,
        BRANELOR_NX_64_PCB506_S2_PRIBOOT = 0xDAA,
        BRANELOR_NX_S2_SECBOOT = 0xDAB,

        BRANELOR_NX_S0_APP = 0xDAC,
        BRANELOR_NX_8_PCB441_477_S0_PRIBOOT = 0xDAD,
        BRANELOR_NX_16_PCB441_477_S0_PRIBOOT = 0xDAE,
        BRANELOR_NX_24_PCB441_477_S0_PRIBOOT = 0xDAF,
        BRANELOR_NX_32_PCB441_477_S0_PRIBOOT = 0xDB0,
        BRANELOR_NX_64_PCB441_477_S0_PRIBOOT = 0xDB1,
        BRANELOR_NX_S0_SECBOOT = 0xDB2,

        /// <summary>
        /// 3512 is 0xDB8, one above BRANELOR_H25_PRIBOOT_PCB509 at 0xDB7.
        /// </summary>
        BRANELOR_NXE_APP                 = 3512,
        BRANELOR_NXE_12_A0_PRIBOOT       = 3513,

        BRANELOR_DSA_APP_ZA_LOUDCRUISER  = 3456,
        BRANELOR_DDSA_APP_UK3            = 3463,

        BRANELOR_E6_PRIBOOT =3465,
        BRANELOR_E6_APP     =3466,

        BRANELOR_MATRIX_48_PRIBOOT  = 3467,

        BRANELOR_B5_PRIBOOT  = 3469,
        BRANELOR_B5_APP0     = 3470,
        BRANELOR_B5_APP1     = 3471,
        BRANELOR_B5_APP2     = 3472,
        BRANELOR_B5_APP3     = 3473,
        BRANELOR_B5_APP4     = 3474,
        BRANELOR_B5_APP5     = 3475,
        BRANELOR_B5_APP6     = 3476,
        BRANELOR_B5_APP7     = 3477,

        BRANELOR_NX_8_PCB506_S1_PRIBOOT  = 3514,
        BRANELOR_NX_16_PCB506_S1_PRIBOOT = 3515,
        BRANELOR_NX_24_PCB506_S1_PRIBOOT = 3516,
        BRANELOR_NX_32_PCB506_S1_PRIBOOT = 3517,
        BRANELOR_NX_64_PCB506_S1_PRIBOOT = 3518,

        BRANELOR_MINIMATRIX_8_PRIBOOT    = 3519,
        BRANELOR_MINIMATRIX_SECBOOT      = 3520,
        BRANELOR_MINIMATRIX_8_APP        = 3521,

        BRANELOR_MINIMATRIX_9_PRIBOOT    = 3522,
        BRANELOR_MINIMATRIX_9_APP        = 3523,

        BRANELOR_DDSA200_UK4             = 3549,
        BRANELOR_DDSA200_APPB            = 3550, // DDSA APPB if required (used for M5 customer)
        BRANELOR_DDSA200_APPC            = 3551, // DDSA APPC if required (used for M5 customer)

        BRANELOR_PTS70_PTEST             = 3552,
        BRANELOR_GDU43_PTEST             = 3553,
        BRANELOR_PTS70_BURN              = 3554,
        BRANELOR_GDU43_BURN              = 3555,
        BRANELOR_PTS70_TM                = 3556,
        BRANELOR_GDU43_TM                = 3557,

        BRANELOR_NX_INT_SLAVE_PCB00552_PRIBOOT = 3558,

        BRANELOR_NX_64_PCB511_S2_G1_A1_PRIBOOT = 3559,
        BRANELOR_NX_64_PCB511_S2_G1_A0_PRIBOOT = 3560, // 509

        /// <summary>
        /// 4352 is 0x1100. This block runs up to 4456 (0x1168) and is declared in value order apart
        /// from a few entries.
        /// </summary>
        BRANELOR_G2_PRIBOOT      = 4352,
        BRANELOR_G2_SECBOOT      = 4353,
        BRANELOR_G2_APP          = 4354,

        BRANELOR_G6_PRIBOOT      = 4355,
        BRANELOR_G6_SECBOOT      = 4356,
        BRANELOR_G6_APP          = 4357,

        BRANELOR_GX10_PRIBOOT    = 4358,
        BRANELOR_GX10_SECBOOT    = 4359,
        BRANELOR_GX10_APP        = 4360,

        BRANELOR_GX16_PRIBOOT    = 4361,
        BRANELOR_GX16_SECBOOT    = 4362,
        BRANELOR_GX16_APP        = 4363,

        BRANELOR_PTS24_15_PRIBOOT = 4364,
        BRANELOR_PTS24_SECBOOT   = 4365,
        BRANELOR_PTS24_APP       = 4366,

        BRANELOR_F10_PRIBOOT     = 4367,
        BRANELOR_F10_SECBOOT     = 4368,
        BRANELOR_F10_APP         = 4369,

        BRANELOR_GATEWAY_PRIBOOT = 4370,
        BRANELOR_GATEWAY_SECBOOT = 4371,
        BRANELOR_GATEWAY_APP     = 4372,

        BRANELOR_NX_32_PCB511_S2_G1_PRIBOOT = 4377,
        BRANELOR_NX_24_PCB511_S2_G1_PRIBOOT = 4378,
        BRANELOR_NX_16_PCB511_S2_G1_PRIBOOT = 4379,
        BRANELOR_NX_8_PCB511_S2_G1_PRIBOOT = 4380,

        BRANELOR_NX_32_PCB511_S1_G1_PRIBOOT = 4381,
        BRANELOR_NX_24_PCB511_S1_G1_PRIBOOT = 4382,
        BRANELOR_NX_16_PCB511_S1_G1_PRIBOOT = 4383,
        BRANELOR_NX_8_PCB511_S1_G1_PRIBOOT = 4384,

        BRANELOR_NX_16_PCB511_S0_G1_PRIBOOT = 4385,
        BRANELOR_NX_8_PCB511_S0_G1_PRIBOOT = 4386,

        THERMOBOX_PRIBOOT = 4387,
        THERMOBOX_SECBOOT = 4388,
        THERMOBOX_APP = 4389,

        BRANELOR_FDCAN_PRIBOOT = 4390,
        BRANELOR_FDCAN_SECBOOT = 4391,
        BRANELOR_FDCAN_APP = 4392,

        BRANELOR_NXE_12_A1_PRIBOOT       = 4393,
        BRANELOR_NXE_20M_A0_PRIBOOT = 4394,
        BRANELOR_NXE_20M_A1_PRIBOOT = 4395,
        BRANELOR_NXE_20H_A0_PRIBOOT = 4396,
        BRANELOR_NXE_20H_A1_PRIBOOT = 4397,
        BRANELOR_NXE_28_A0_PRIBOOT = 4398,
        BRANELOR_NXE_28_A1_PRIBOOT = 4399,

        IFUT_PRIBOOT = 4400,
        IFUT_SECBOOT = 4401,
        IFUT_APP = 4402,

        BRANELOR_MEGA_MATRIX_PRIBOOT = 4403,
        BRANELOR_MEGA_MATRIX_SECBOOT = 4404,
        BRANELOR_MEGA_MATRIX_APP = 4405,

        BRANELOR_NX_32_PCB511_S1_G1_A1_PRIBOOT = 4406,
        BRANELOR_NX_16_PCB511_S1_G1_A1_PRIBOOT = 4407,

        /// <summary>
        /// A separate value from GX10_COM_APP, which is 0x57E (1406) in the 0x500 block.
        /// </summary>
        GX10_COM = 4408,

        BRANELOR_NX_32_PCB511_S0_G1_PRIBOOT = 4409,

        BRANELOR_G50_PRIBOOT = 4410,
        BRANELOR_G50_SECBOOT = 4411,
        BRANELOR_G50_APP = 4412,

        BRANELOR_NX_T00_APP = 4413,
        BRANELOR_NX_T01_APP = 4414,
        BRANELOR_NX_T02_APP = 4415,
        BRANELOR_NX_T03_APP = 4416,
        BRANELOR_NX_T04_APP = 4417,
        BRANELOR_NX_T05_APP = 4418,
        BRANELOR_NX_T06_APP = 4419,
        BRANELOR_NX_T07_APP = 4420,

        BRANELOR_NX_32_PCB511_S0_G1_A1_PRIBOOT = 4421,

        BRANELOR_PTS70U5_PRIBOOT = 4422,
        BRANELOR_PTS70U5_SECBOOT = 4423,
        BRANELOR_PTS70U5_APP = 4424,

        BRANELOR_GDU43U5_PRIBOOT = 4425,
        BRANELOR_GDU43U5_SECBOOT = 4426,
        BRANELOR_GDU43U5_APP = 4427,

        BRANELOR_MEGA_MATRIX_FIX_APP = 4428,

        BRANELOR_MEGA_MATRIX_EXT_PRIBOOT = 4429,
        BRANELOR_PTS24_12_PRIBOOT = 4430,
        /// <summary>
        /// The value jumps from 4430 on the line above to 4432, so 4431 is not assigned in this
        /// enum.
        /// </summary>
        BRANELOR_PTS24_9_PRIBOOT = 4432,
        BRANELOR_PTS24_6_PRIBOOT = 4433,
        BRANELOR_PTS24_3_PRIBOOT = 4434,
        BRANELOR_PTS24_0_PRIBOOT = 4435,
        BRANELOR_G2_MATRIX_APP = 4436,
        BRANELOR_PTS70_BOOTMAN_APP = 4437,

        BRANELOR_NX_32_PCB511_S2_G1_A1_PRIBOOT = 4438, // 509
        BRANELOR_PTS70_NXTESTFIRSTOFF_APP = 4439,

        BRANELOR_NX_8_PCB511_S0_PRIBOOT = 4440, // 441
        BRANELOR_NX_16_PCB511_S0_PRIBOOT = 4441, // 441
        BRANELOR_NX_32_PCB511_S0_PRIBOOT = 4442,
        BRANELOR_NX_32_PCB511_S0_A1_PRIBOOT = 4443,

        BRANELOR_NX_8_PCB511_S1_PRIBOOT = 4444, // 441
        BRANELOR_NX_16_PCB511_S1_PRIBOOT = 4445, // 441
        BRANELOR_NX_24_PCB511_S1_PRIBOOT = 4446,
        BRANELOR_NX_32_PCB511_S1_PRIBOOT = 4447,
        BRANELOR_NX_16_PCB511_S1_A1_PRIBOOT = 4448,
        BRANELOR_NX_32_PCB511_S1_A1_PRIBOOT = 4449,

        BRANELOR_NX_8_PCB511_S2_PRIBOOT = 4450, // 441
        BRANELOR_NX_16_PCB511_S2_PRIBOOT = 4451, // 441
        BRANELOR_NX_24_PCB511_S2_PRIBOOT = 4452,
        BRANELOR_NX_32_PCB511_S2_PRIBOOT = 4453,
        BRANELOR_NX_64_PCB511_S2_A0_PRIBOOT = 4454, // 509
        BRANELOR_NX_32_PCB511_S2_A1_PRIBOOT = 4455,
        BRANELOR_NX_64_PCB511_S2_A1_PRIBOOT = 4456, // 509

        /// <summary>
        /// 3584 is 0xE00, just above the 0xD00 span used by the four-digit decimal entries,
        /// although it is declared after the 4400s.
        /// </summary>
        CALNEDEX_DAS_APP = 3584,
        CALNEDEX_DAS_PRIBOOT = 3585,

        /// <summary>
        /// 0x200 to 0x217 (512 to 535) form the lowest hex block, and the BDY entries take 0x210
        /// upward in two groups of four.
        /// </summary>
        ZupaCleanse         =0x200,

        BDY_TSC_PRIBOOT     =  0x210,
        BDY_TSC_SECBOOT     =  0x211,
        BDY_TSC_CLEANSE     =  0x212,
        BDY_ZEST            =  0x213,

        BDY_TSCEXP_PRIBOOT  =  0x214,
        BDY_TSCEXP_SECBOOT  =  0x215,
        BDY_TSCEXP_CLEANSE  =  0x216,
        BDY_TSCEXP_ZEST     =  0x217,

        /// <summary>
        /// The block runs from 0x500 to 0x581 (1280 to 1409). The entries from 0x500 to 0x531, plus
        /// PHC_LAC, PHC_LAC_BOOT, ETAP and ETAP_BOOT, have byte counterparts near the top of the
        /// class, so renumbering them means changing those constants too.
        /// </summary>
        WDC200              =0x500,
        WDC100              =0x501,
        TCU100              =0x502,
        WDC400              =0x503,
        WDC400c00           =0x504,
        WDC200RTC           =0x505,
        WDC200c01           =0x506,
        WDC200c02           =0x507,
        WDC200BL            =0x508,

        WDC400BL            =0x510,
        WDC400c01           =0x511,
        WDC400c02           =0x512,
        WDC400c03           =0x513,
        WDC400c04           =0x514,
        WDC400c05           =0x515,
        WDC400c06           =0x516,

        WDC_EG_BL           =0x520,
        WDC_EG              =0x521,
        GAS1_BL             =0x522,
        GAS1                =0x523,

        TCU101_BL           =0x530,
        TCU101              =0x531,

        PHC_LAC             = 0x555,
        PHC_LAC_BOOT        = 0x556,
        /// <summary>
        /// 0x575 lies between WDC100C11_APP (0x574) and PHC_OPC_PRIBOOT (0x576), far from the
        /// entries it is declared beside.
        /// </summary>
        PHC_LAC_WALKAWAY	= 0x575,

        ETAP                = 0x558,
        ETAP_BOOT           = 0x559,

        ETAP_VALVE          = 0x55A,
        ETAP_VALVE_BOOT     = 0x55B,
        ETAP_VALVE_ETAP_PGM = 0x55C,

        EG2_PRIBOOT         = 0x560,
        EG2_SECBOOT         = 0x561,
        EG2_APP             = 0x562,

        ETAP2_PRIBOOT       = 0x563,
        ETAP2_SECBOOT       = 0x564,
        ETAP2_APP           = 0x565,
        
        NX_1_2_PRIBOOT      = 0x568,
        NX_1_2_SECBOOT      = 0x569,
        NX_1_2_APP          = 0x56a,

        WEX300_CTRL_PRIBOOT = 0x56b,
        /// <summary>
        /// 0x571 follows WEX300_MTR_APP (0x570) by value, not the 0x56b and 0x56c pair it is
        /// declared between.
        /// </summary>
        WEX300_CTRL_SECBOOT = 0x571,
        WEX300_CTRL_APP     = 0x56c,
        WEX300_REL_PRIBOOT  = 0x56d,
        WEX300_REL_APP      = 0x56e,
        WEX300_MTR_PRIBOOT  = 0x56f,
        WEX300_MTR_APP      = 0x570,

        WDC200HD_PRIBOOT    = 0x572,
        WDC400HD_PRIBOOT    = 0x573,

        WDC100C11_APP       = 0x574,

        PHC_OPC_PRIBOOT     =  0x576,
        PHC_OPC_APP         =  0x577,

        PHC_OPC_PCB00545_PRIBOOT = 0x578,
        PHC_OPC2_APP        =  0x579,

        WEX_CBP_PRIBOOT     =  0x57a,
        WEX_CBP_APP         =  0x57b,

        WEX300_REL_PRIBOOT_PCB00546 = 0x57c,
        WEX300_MTR_PRIBOOT_PCB00546 = 0x57d,

        GX10_COM_APP = 0x57e,

        TCU_NX_PRIBOOT = 0x57f,
        TCU_NX_SECBOOT = 0x580,
        TCU_NX_APP = 0x581,

        ISS                 =0x800,
        ISS_BOOT            =0x801,

        KLEERCONTROL_APP    =0xC00,
        KLEERCONTROL_BOOT   =0xC01,

        /// <summary>
        /// 0xF01 to 0xF2A are 3841 to 3882. Hex digits appear in both cases here (0xf1a, 0xF1d),
        /// which C# reads the same way.
        /// </summary>
        IMS_PPS3_PRWG_PRIBOOT = 0xf01,
        IMS_PPS3_SECBOOT    =0xf02,
        IMS_PPS3_PRWG_APP   =0xf03,

        IMS_GDU_SPEED_APP   =0xf04,
        IMS_GDU_SPEED_PRIBOOT=0xf05,
        IMS_GDU_SPEED_SECBOOT=0xf06,

        IMS_GDU_APP         =0xf07,
        IMS_GDU_PRIBOOT     =0xf08,
        IMS_GDU_SECBOOT     =0xf09,

        IMS_RCM2_APP        =0xf0a,
        IMS_RCM2_PRIBOOT    =0xf0b,
        IMS_RCM2_SECBOOT    =0xf0c,

        IMS_PPS3_PRWL_PRIBOOT=0xf0d,
        IMS_PPS3_PRWL_SECBOOT=0xf0e,
        IMS_PPS3_PRWL_APP   =0xf0f,

        IMS_LDU2_APP        =0xf10,
        IMS_LDU2_PRIBOOT    =0xf11,
        IMS_LDU2_SECBOOT    =0xf12,
        IMS_LDU2_AP_APP     =0xf13,

        IMS_UPPS_APP        =0xf14,
        IMS_UPPS_PRIBOOT    =0xf15,
        IMS_UPPS_SECBOOT    =0xf16,

        IMS_GDUTEST_APP     =0xf17,

        IMS_RTD2_APP        =0xf18,
        IMS_RTD2_PRIBOOT    =0xf19,
        IMS_RTD2_SECBOOT    =0xf1a,

        IMS_GDU7_APP        =0xF1B,
        IMS_GDU7_PRIBOOT    =0xF1C,
        IMS_GDU7_SECBOOT    =0xF1d,

        IMS_PPSTS3_APP      =0xF1E,
        IMS_PPSTS3_PRIBOOT  =0xF1F,
        IMS_PPSTS3_SECBOOT  =0xF20,

        IMS_RTD2_SYNCAPP    =0xf21,

        IMS_PPS3_PRWLO_PRIBOOT =0xF22,
        IMS_PPS3_PRWLO_SECBOOT =0xF23,
        IMS_PPS3_PRWLO_APP  =0xf24,

        IMS_PVU_APP         =0xf25,
        IMS_PVU_PRIBOOT     =0xf26,
        IMS_PVU_SECBOOT     =0xf27,

        IMS_FTSCCU_PRIBOOT  =0xf28,
        IMS_FTSCCU_SECBOOT  =0xf29,
        IMS_FTSCCU_APP      =0xf2a,

        /// <summary>
        /// 0x1000 to 0x1002 are 4096 to 4098, below the 4352 block.
        /// </summary>
        PAH_GDU_APP         =0x1000,
        PAH_GDU_PRIBOOT_00454=0x1001,
        PAH_GDU_SECBOOT     =0x1002,

        /// <summary>
        /// 0xffff is 65535, the largest value a ushort can hold, so every other product value must
        /// lie below it.
        /// </summary>
        NONE =0xffff
    };

    // Special Note for 256-bit devices :-
    //  NOTE there are some devices that need a line stride of 32 rather than 16
    //  These are PGM=2 devices. This includes the STM32H7 devices.
    public static bool pgm256bit(eHexConst.mcu_type an_mcu)
    {
        // Only these two members return true. Every other mcu_type, INVALID included, returns
        // false, so a new part that needs the wider stride must be added to this test as well as
        // to FlashSize.
        return ((an_mcu == eHexConst.mcu_type.STM32H723ZE) || (an_mcu == eHexConst.mcu_type.STM32H743BI));
    }

    public static uint FlashSize(eHexConst.mcu_type MCU)
    {
        // Returns the flash size in bytes as kilobytes times 1024: 128 * 1024 gives 131,072 and
        // 4096 * 1024 gives 4,194,304, well within uint. Cases follow no particular order, and a
        // part without a case gets no compile error, only the default.
        switch (MCU)
        {
            case eHexConst.mcu_type.STM32F405VG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32F429BG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32F767BG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32F105VC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32F103CB:
                return (128 * 1024);
            case eHexConst.mcu_type.STM32F303CB:
                return (128 * 1024);
            case eHexConst.mcu_type.STM32F103VE:
                return (512 * 1024);
            case eHexConst.mcu_type.STM32F103VC:
                return (256 * 1024);

            case eHexConst.mcu_type.STM32F050F6:
                return (32 * 1024);
            case eHexConst.mcu_type.STM32L010K8:
                return (64 * 1024);
            case eHexConst.mcu_type.STM32L475RC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32F071C8:
                return (64 * 1024);
            case eHexConst.mcu_type.STM32L475VC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32F496VG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32L496VG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32L433RB:
                return (128 * 1024);
            // One of the two parts that pgm256bit marks for the 32-byte stride; 512 * 1024 gives
            // 524,288 bytes.
            case eHexConst.mcu_type.STM32H723ZE:
                return (512 * 1024);
            case eHexConst.mcu_type.STM32G030C6:
                return (32 * 1024);
            case eHexConst.mcu_type.STM32H743BI:
                // The other wide-stride part; 2048 * 1024 gives 2,097,152 bytes.
                return (2048 * 1024);
            case eHexConst.mcu_type.STM32F072C8:
                return (64 * 1024);
            case eHexConst.mcu_type.STM32F042K6:
                return (32 * 1024);
            case eHexConst.mcu_type.STM32F205RG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32L433CC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32H562RG:
                return (1024 * 1024);
            case eHexConst.mcu_type.STM32G473CB:
                return (128 * 1024);
            case eHexConst.mcu_type.STM32G473CC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32H523CC:
                return (256 * 1024);
            case eHexConst.mcu_type.STM32U5G9ZJ:
                return (4096 * 1024);

            default:
                // Reached for every member not listed above, INVALID included. Since no listed
                // part has 0 bytes of flash, a caller can test for 0 to detect an unsupported part
                // rather than use it as a size.
                return 0; //PANIC
        }
    }
    /// <summary>
    /// Each of these six arrays is eight bytes long. static readonly fixes only the array
    /// reference, so any code can still overwrite elements, and the change would be seen by every
    /// later reader. Copy an array before altering it.
    /// </summary>
    public static readonly byte[] AppMagic = { 0x80, 1, 0x40, 2, 0x20, 4, 0x10, 8 }; // Primary or Secondary Application in Row62
    public static readonly byte[] priSuffMagic = { 0x2b, 5, 0xda, 0x45, 0xf4, 3, 0xea, 18 };         // Primary SUFFOLD 
    public static readonly byte[] ModSuffMagic = { 0x14, 0x91, 0x4e, 0xaa, 0xf0, 0x11, 0x22, 0x4e };   // Module SUFFOLD
    public static readonly byte[] CustSuffMagic = { 0x8a, 0xb1, 0x4c, 0xd2, 0xef, 0xf4, 0x1a, 0xb8 };  // Custom SUFFOLD
    public static readonly byte[] SecsMagic = { 0x4f, 0x81, 0x91, 0x32, 0x78, 0x00, 0xf1, 0xaa };      // SECS Module (1 Meg)
    public static readonly byte[] dynInfoMagic = { 0x40, 0x10, 1, 2, 4, 8, 0x20, 8 };   // this is not written to on Device

    /// <summary>
    /// Shared by all calls to IsAlternativeOf. It stays null until the first call with two
    /// different products, then holds one sysinfo that later calls reuse; calls with equal
    /// arguments return before touching it.
    /// </summary>
    private static sysinfo products;

    /// <summary>
    /// True for the product itself and for alternative applications of it: catalogue entries that
    /// share its flash region and its host bootloader.
    /// </summary>
    public static bool IsAlternativeOf(this prod product, prod other)
    {
        // Tested first, so a product always counts as an alternative of itself even when the
        // catalogue has no entry for it. For example, prod.NONE.IsAlternativeOf(prod.NONE) is true
        // without any lookup.
        if (product == other) return true;
        // Builds the catalogue only when first needed, then keeps reusing the same instance
        // through the static field.
        products = products ?? new sysinfo();
        // Both lookups run before either result is tested, and the next line shows that get_prod
        // may return null.
        sysinfo.product_info a = products.get_prod(product), b = products.get_prod(other);
        // If either lookup gives null, the result is false. Otherwise Start, End, HostCust and
        // HostProd must all match under ==, so a product that shares only the region, or only the
        // host, gives false. Each test compares the same field on both sides, so swapping the two
        // arguments gives the same answer.
        return a != null && b != null && a.Start == b.Start && a.End == b.End && a.HostCust == b.HostCust && a.HostProd == b.HostProd;
    }

}
