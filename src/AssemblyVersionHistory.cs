/*
 * Keeps a fixed, hand-written release log as an array of version entries and answers simple
 * lookups over it. Each entry is built from a major and minor number, a compact day-month-year
 * text that the constructor turns into a DateTime, an initials string and an array of note lines.
 * The static array is the one shared store: the runtime fills it once when the class is first
 * used, and every lookup scans it from the front and returns the first entry that fits. So which
 * entry counts as latest, and which of two entries with the same number or date comes back,
 * depends only on array order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// One release entry. The constructor fills every property, but each has a public setter, so any
/// code holding an entry can change it afterwards. The lookup methods hand out the same instances
/// that sit in the shared array, so such a change is seen by every later lookup and by ToString.
/// Nothing makes the version number unique or keeps the date in step with it; those relationships
/// exist only in how the table is written.
/// </summary>
public class AssemblyVersionInformation
{
    /// <summary>
    /// First part of the version number, printed before the dot by ToString and matched exactly by
    /// GetVersionByNumber. Every entry in VersionHistory passes 2 here, so in practice only Minor
    /// tells entries apart, and even that is not unique.
    /// </summary>
    public int Major { get; set; }
    /// <summary>
    /// Second part of the version number. It is not a unique key: in VersionHistory the values 127,
    /// 125, 116 and 99 each appear on two entries. That matters for GetVersionByNumber, because it
    /// only ever reaches the first of such a pair. No range check is made; any int, including a
    /// negative one, is stored as given.
    /// </summary>
    public int Minor { get; set; }
    /// <summary>
    /// Release day produced by ParseStamp. As the constructor sets it, the time part is midnight
    /// and the Kind is Unspecified, because the accepted patterns carry no time or zone. When the
    /// text could not be parsed, this holds DateTime.MinValue rather than signalling an error.
    /// GetVersionByDate compares only the Date part of this value, and ToString prints it back as
    /// day, short month and two-digit year.
    /// </summary>
    public DateTime Stamp { get; set; }
    /// <summary>
    /// Initials string, stored exactly as given with no check for null or empty. ToString inserts
    /// it between the date and the notes. A null value prints as nothing, which leaves two spaces
    /// side by side in the output.
    /// </summary>
    public string Developer { get; set; }
    /// <summary>
    /// Note lines for the entry, in display order. A line with no leading whitespace acts as a
    /// heading or a standalone item. Lines that begin with spaces or tabs and then a marker such as
    /// '*', 'o' or '-' act as sub-points under it. That indentation and those markers are plain
    /// text and are not parsed anywhere here. The constructor stores the caller's array reference,
    /// so later edits to that array's elements show up in this entry.
    /// </summary>
    public string[] Note { get; set; }

    /// <summary>
    /// Builds an entry from literal table values. Only the stamp is transformed. The other
    /// arguments are assigned unchecked, so a null note array or developer is accepted here and
    /// only matters later, for example when ToString joins the notes. A stamp that fits neither
    /// accepted pattern does not throw; it quietly becomes DateTime.MinValue.
    /// </summary>
    public AssemblyVersionInformation(int major, int minor, string stamp, string developer, string[] note)
    {
        // Major and minor are copied as given. The pair is what GetVersionByNumber matches on, and
        // nothing stops it from repeating another entry's pair.
        Major = major;
        // Not compared with neighbouring entries. Nothing checks that this value is lower than the
        // one listed above it, so keeping the table ordered is up to whoever edits it.
        Minor = minor;
        // Worked example: "30Apr26" matches the short-month pattern (day 30, month Apr, two-digit
        // year 26) and gives 30 April 2026 at midnight. "26June24" does not fit the three-letter
        // pattern, because after "Jun" the next character is 'e' rather than a digit. The
        // full-month pattern then takes it and yields 26 June 2024.
        Stamp = ParseStamp(stamp);
        // Stored verbatim. It is the text that ToString prints between the date and the notes.
        Developer = developer;
        // The reference is stored, not a copy of the array, so the entry and whoever built the
        // array share the same string slots. The entries in VersionHistory each pass a freshly
        // created array literal, so there each entry is the only holder of its notes.
        Note = note;
    }

    /// <summary>
    /// Converts compact table dates to DateTime. Two exact patterns are tried. The first is a
    /// two-digit day, three-letter month and two-digit year, as in "12Feb26". The second is the
    /// same with the full month name, as in "29July24" or "03June24". A name such as "May" fits
    /// both patterns and gives the same date either way, so the order of the two patterns does not
    /// change any result.
    /// </summary>
    private static DateTime ParseStamp(string stamp)
    {
        // Needs no initial value, because the out argument below always assigns it, whether
        // parsing succeeds or not.
        DateTime result;
        // The boolean result is discarded, so success and failure are not told apart; on failure
        // the out value is DateTime.MinValue. The invariant culture fixes the month names to
        // English ones whatever the machine's culture settings. DateTimeStyles.None allows no
        // surrounding whitespace, so " 30Apr26" would fail. A null stamp also fails rather than
        // throwing. The invariant calendar's two-digit-year rule places the year in a century,
        // which turns 23 through 26 into 2023 through 2026.
        DateTime.TryParseExact(stamp, new[] { "ddMMMyy", "ddMMMMyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        // Returned even when parsing failed. A two-digit year can never produce year 1, so a Stamp
        // equal to DateTime.MinValue reliably marks text that did not parse.
        return result;
    }

    /// <summary>
    /// Produces a one-line summary: version, date, initials, then all notes. Nothing else in this
    /// class calls it, so its format only matters to outside callers. Multi-line notes are
    /// flattened onto that single line.
    /// </summary>
    public override string ToString()
    {
        // Worked example for the 2.154 entry: "2.154 12Feb26 RS Added global undo/redo tool using
        // Ctrl+Z and Ctrl+Y". The date is reformatted, not echoed, and interpolation formats it
        // with the current culture. Under an English culture "29July24" comes back as "29Jul24",
        // other cultures may print a different month abbreviation, and an unparsed stamp shows as
        // "01Jan01". Notes are joined with ", " and keep their leading spaces, tabs and bullet
        // marks. A null Note array makes string.Join throw ArgumentNullException.
        return $"{Major}.{Minor} {Stamp:ddMMMyy} {Developer} {string.Join(", ", Note)}";
    }
}

/// <summary>
/// Static holder for the release log and its queries. There is no instance state, only the shared
/// array. The runtime builds that array once, when the class is first touched, before any of the
/// methods below can read it.
/// </summary>
public static class AssemblyVersionHistory
{
    /// <summary>
    /// The release log, highest version first, from 2.161 down to 2.3, with stamps that never rise
    /// from one slot to the next. It is a public field that is not readonly, so outside code can
    /// replace the array or overwrite slots, and every method below reads whatever it holds at the
    /// time of the call. Order is the only ranking the methods use: GetLatestVersion takes slot 0,
    /// and both lookups return the earliest matching slot. Version numbers repeat (2.127, 2.125,
    /// 2.116 and 2.99 twice each), and some days carry several entries, such as 19May25 with 2.112,
    /// 2.111 and 2.110.
    /// </summary>
    public static AssemblyVersionInformation[] VersionHistory = new[]
    {
        new AssemblyVersionInformation(2, 161, "30Apr26", "JK", new[] { "TELE Bespoke Control module now supports ability to repeat transmission of CAN" }),
        new AssemblyVersionInformation(2, 160, "21Apr26", "RS", new[] { "Handset Graphic Display Editor Enhancements:",
                                                                        "   * Resize handles on the four corners of the selected button with live snap feedback",
                                                                        "   * Selection respects button layering — the topmost button is selected when overlapping",
                                                                        "   * Right-click an empty area to add a new PTS button at that location",
                                                                        "   * Zoom to mouse added for handset view",
                                                                        "Mouse Shortcuts in the handset/screen view:",
                                                                        "   * Left-click       : Select a PTS button",
                                                                        "   * Double-click     : Inline-edit the button's text",
                                                                        "   * Middle-click drag: Pan the handset/screen view",
                                                                        "   * Ctrl + Wheel     : Zoom the handset/screen view in/out around the cursor" }),
        new AssemblyVersionInformation(2, 159, "27Mar26", "JK", new[] { "Firmware Update : MHE2_BRANELOR-NX_APP-S100_1V202_27MAR2026_105926",
                                                                        "\t* PTS50 now receiving the list of images from the NX unit" }),
        new AssemblyVersionInformation(2, 158, "11Mar26", "JK", new[] { "Added new sound file: SND167_Invalid_Start_Stop_System_must_be_deactivated_first" }),
        new AssemblyVersionInformation(2, 157, "09Mar26", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V189_9MAR2026_122121",
                                                                        "   * Added support for BRANELOR-NX-32-S2-A1 hardware",
                                                                        "   * Audio current calibration no longer stopping audio that has been set to start immediately" }),
        new AssemblyVersionInformation(2, 156, "26Feb26", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V186_26FEB2026_120738",
                                                                        "   * TELE module now supports the option to group all 256 simple event states together into 8 CAN packets",
                                                                        "   * TELE now supports the option to use fixed CAN identifiers for TELE Analog Events with IDs 0 - 15" }),
        new AssemblyVersionInformation(2, 155, "13Feb26", "JK", new[] { "Added new audio sound files:",
                                                                        "   * Scene Lights Active",
                                                                        "   * Cancel Lights",
                                                                        "   * Lights Cancelled" }),
        new AssemblyVersionInformation(2, 154, "12Feb26", "RS", new[] { "Added global undo/redo tool using Ctrl+Z and Ctrl+Y" }),
        new AssemblyVersionInformation(2, 153, "12Feb26", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V185_11FEB2026_124230",
                                                                        "   * Added producer for GPS Speed in kmph and mph, as well as GPS Speed Valid producer" }),
        new AssemblyVersionInformation(2, 152, "29Jan26", "RS", new[] { "PTS Screen Editor Enhancements:",
                                                                        "   * Drag-drop with snap-align functionality",
                                                                        "   * Resize handles with visual feedback",
                                                                        "   * Selection border respecting button layering (topmost selected when overlapping)",
                                                                        "   * Right-click context menu to add buttons",
                                                                        "   * Copy/paste PTS buttons",
                                                                        "   * Organize submenu with 'Bring to Front' and 'Send to Back' options",
                                                                        "PTS Buttons:",
                                                                        "   * Double-click to edit text inline with font/color from settings",
                                                                        "Preferences:",
                                                                        "   * Optional Diagnostic Button Creator setting" }),
        new AssemblyVersionInformation(2, 151, "23Jan26", "JK", new[] { "New audio files: ",
                                                                        "     o Front Scene",
                                                                        "     o Driver ID Required",
                                                                        "     o Driver ID OK" }),
        new AssemblyVersionInformation(2, 150, "20Jan26", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V182_20JAN2026_143412/MHE2_BRANELOR-NXE_APP_1V182_20JAN2026_143023",
                                                                        "   * 'Time of Day' and 'Day of Week' producers added the NX and NXE device modules." }),
        new AssemblyVersionInformation(2, 149, "20Jan26", "RS", new[] { "Added Export as Zip File option." }),
        new AssemblyVersionInformation(2, 148, "19Jan26", "RS", new[] { "Added warning when handset button has Clear consumer connected while using Groups.",
                                                                        "   * Groups must be cleared separately, otherwise buttons will remain ON." }),
        new AssemblyVersionInformation(2, 147, "16Jan26", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V181_16JAN2026_130955",
                                                                        "Firmware update: MHE2_BRANELOR-NXE_APP_1V181_16JAN2026_130817",
                                                                        "   * Added producer for second bank on supporting NXE devices" }),
        new AssemblyVersionInformation(2, 146, "15Jan26", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V180_15JAN2026_101404",
                                                                        "   * Firmware size reduced",
                                                                        "Firmware update: MHE2_BRANELOR-NXE_APP_1V180_15JAN2026_090913",
                                                                        "   * Firmware size reduced",
                                                                        "   * PTS analog text now working" }),
        new AssemblyVersionInformation(2, 145, "14Jan26", "RS", new[] { "Added WAV to BIN converter utility for preparing NX SD card audio files." }),
        new AssemblyVersionInformation(2, 144, "01Jan26", "RS", new[] { "Added Conversion Function for controllers. Devices can now be converted to larger controllers." }),
        new AssemblyVersionInformation(2, 143, "08Dec25", "RS", new[] { "Introduced context menu options for viewing modules by group and by collection.",
                                                                        "Implemented a context menu action for adding modules to a collection." }),
        new AssemblyVersionInformation(2, 142, "02Dec25", "JK", new[] { "Icons added:",
                                                                        "\to ICO078_down_arrow1_m.jpg",
                                                                        "\to ICO079_down_arrow1_s.jpg",
                                                                        "\to ICO080_seatBelt_m.jpg" }),
        new AssemblyVersionInformation(2, 141, "21Nov25", "JK", new[] { "Standby T4 firmware update: 60554013_V1.3.13" }),
        new AssemblyVersionInformation(2, 140, "20Nov25", "JK", new[] { "Added new siren tones:",
                                                                        "\tUK TwoTone (410-660)",
                                                                        "\tUK Wail (380-1200)",
                                                                        "\tUK Yelp (380-1200)",
                                                                        "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V170_20NOV2025_111630 / MHE2_BRANELOR-NXE_APP_1V170_20NOV2025_111502",
                                                                        "   * Added new Triple R65 and Triple SAE flash patterns" }),
        new AssemblyVersionInformation(2, 139, "11Nov25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V168_11NOV2025_154157 / MHE2_BRANELOR-NXE_APP_1V168_11NOV2025_153831",
                                                                        "   * Added support for PTS50 device" }),
        new AssemblyVersionInformation(2, 138, "10Nov25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V167_10NOV2025_154236",
                                                                        "   * Added support for NX-32-S0-A1 hardware" }),
        new AssemblyVersionInformation(2, 137, "10Nov25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V166_10NOV2025_123616 & MHE2_BRANELOR-NXE_APP_1V166_10NOV2025_123325",
                                                                        "   * Power LED to pulse 4 times when CAN set to \"Wake On CAN Resumed\" and CAN has not yet stopped" }),
        new AssemblyVersionInformation(2, 136, "31Oct25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V163_31OCT2025_114824",
                                                                        "   * Increased the supported range of CAN data baud rates" }),
        new AssemblyVersionInformation(2, 135, "30Oct25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V162_30OCT2025_091230",
                                                                        "   * Safe mode improvements" }),
        new AssemblyVersionInformation(2, 134, "06Oct25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V156_6OCT2025_074550",
                                                                        "   * Thermobox module added" }),
        new AssemblyVersionInformation(2, 133, "02Oct25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V154_2OCT2025_135644",
                                                                        "   * Added support for CANLIB bit rate switched baud rates of 2Mpbs and 4Mbps" }),
        new AssemblyVersionInformation(2, 132, "01Oct25", "RS", new[] { "Added PTS24 Handset graphical preview and PTS Button GUI." }),
        new AssemblyVersionInformation(2, 131, "30Sep25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V153_30SEP2025_093556",
                                                                        "   * PTS disable functionality added" }),
        new AssemblyVersionInformation(2, 130, "25Sep25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V152_25SEP2025_090000",
                                                                        "   * SD Card tooltip improvements",
                                                                        "   * SD Card playback now accepts SND files with any extension",
                                                                        "   * Intercom audio playback no longer playing with full volume when starting up muted" }),
        new AssemblyVersionInformation(2, 129, "08Sep25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V149_8SEP2025_104847",
                                                                        "   * PTS device and PTS screen can now be excluded from the TELE system" }),
        new AssemblyVersionInformation(2, 128, "03Sep25", "RS", new[] { "Implemented the copy paste feature." }),
        new AssemblyVersionInformation(2, 127, "02Sep25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V144_2SEP2025_142632",
                                                                        "   * Added a new Expansion module for NXE-28",
                                                                        "\t* TELE VALUE module now includes a setting to limit the CAN transmit frequency. Defaulted to 1 second",
                                                                        "\t* PTS Buttons whose background colour consumer is connected to a group will now return that group state over TELE",
                                                                        "Firmware update: MHE2_BRANELOR-NXE_APP_1V144_2SEP2025_142654", 
                                                                        "   * Can now be configured in expansion mode to another NX device" }),
        new AssemblyVersionInformation(2, 127, "29Aug25", "JK", new[] { "Added image files:",
                                                                        "\t* ICO065_230PWR_m.jpg",
                                                                        "\t* ICO066_intercom_s.jpg",
                                                                        "\t* ICO067_intercom_m.jpg",
                                                                        "\t* ICO068_lamp_bi_s.jpg",
                                                                        "\t* ICO069_lamp_bi_m.jpg",
                                                                        "\t* ICO070_panic_s.jpg",
                                                                        "\t* ICO071_panic_m.jpg",
                                                                        "\t* ICO072_speaker_s.jpg",
                                                                        "\t* ICO073_speaker_m.jpg",
                                                                        "\t* ICO074_230PWR_s.jpg" }),
        new AssemblyVersionInformation(2, 126, "29Aug25", "JK", new[] { "Added audio file : SND140_System_Reset.wav",
                                                                        "Added audio file : SND141_CCTV_In_Operation.wav",
                                                                        "Added audio file : SND142_Require_Ignition_360_Blues.wav",
                                                                        "Added audio file : SND143_Require_Engine_running.wav",
                                                                        "Added audio file : SND144_Warning_Battery_Extremely_Low_shutdown_imminent.wav",
                                                                        "Added audio file : SND145_Reverse_Alarm_Mute.wav",
                                                                        "Added audio file : SND146_Extreme_Caution_Tail_Lift_Deployed.wav",
                                                                        "Added audio file : SND147_Extreme_Caution_Fire_Trace_Active_Evacuate_Vehicle_Immediately.wav",
                                                                        "Added audio file : SND148_Please_fasten_your_seatbelts.wav" }),
        new AssemblyVersionInformation(2, 125, "16Jul25", "JK", new[] { "Added audio file : SND139_locker_door_open.wav",
                                                                        "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V139_16JUL2025_075408",
                                                                        "   * PTT module now supports producer to indicate when actively playing on the speaker",
                                                                        "\t* RADIO module now supports producer to indicate when actively playing on the speaker",
                                                                        "\t* SPEAKER module now supports producer to indicate when actively playing on the speaker",
                                                                        "\t* Siren audio system indicator updated to indicate faulty hardware with cyan flashing LED" }),
        new AssemblyVersionInformation(2, 125, "11Jul25", "RS", new[] { "Added new audio files:",
                                                                        "   * SND132_back_seat_attendant_please_fasten_seatbelt.wav",
                                                                        "   * SND133_partition_seat_attendant_please_fasten_seatbelt.wav",
                                                                        "   * SND134_front_seat_attendant_please_fasten_seatbelt.wav",
                                                                        "   * SND135_saloon_light_bright.wav",
                                                                        "   * SND136_saloon_light_dim.wav",
                                                                        "   * SND137_low_power_mode.wav",
                                                                        "   * SND138_invalid_requires_running_engine.wav" }),
        new AssemblyVersionInformation(2, 124, "11Jul25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V138_11JUL2025_080202",
                                                                        "   * Handset button primary and secondary states now more fully independent of each other" }),
        new AssemblyVersionInformation(2, 123, "09Jul25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V137_9JUL2025_100414",
                                                                        "   * PTS module now supports more than 256 buttons" }),
        new AssemblyVersionInformation(2, 122, "08Jul25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V136_8JUL2025_113925",
                                                                        "   * Upgrade to siren tones allowing them to be triggered to play a number of tone cycles" }),
        new AssemblyVersionInformation(2, 121, "07Jul25", "JK", new[] { "Firmware update: MHE2_BRANELOR-NX_APP-S100_1V135_7JUL2025_103247",
                                                                        "   * Updated to support configuration files larger than 2MB" }),
        new AssemblyVersionInformation(2, 120, "20Jun25", "RS", new[] { "Added new audio files:",
                                                                        "   * SND128_CabDoorOpen.wav",
                                                                        "   * SND129_RunlockEngaged.wav",
                                                                        "   * SND130_WarningRecordingInProgress.wav",
                                                                        "   * SND131_360Blues.wav" }),
        new AssemblyVersionInformation(2, 119, "19Jun25", "RS", new[] { "Added search feature for tree view (ctrl + f to use)." }),
        new AssemblyVersionInformation(2, 118, "13Jun25", "JK", new[] { "Added support for BRANELOR-NX-16 with intercom",
                                                                        "Added support for BRANELOR-NX-32 with intercom" }),
        new AssemblyVersionInformation(2, 117, "11Jun25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V128_11JUN2025_112710",
                                                                        "   * NX HANDSET, and PTS now support the option to automatically subscribe to TELE state changes",
                                                                        "   * NX HANDSET, and PTS now support the option to automatically subscribe to TELE colour changes",
                                                                        "   * PTS now supports the option to automatically subscribe to TELE text changes" }),
        new AssemblyVersionInformation(2, 116, "06Jun25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V127_6JUN2025_135013",
                                                                        "   * Improved PTS/Handset/TELE modules with colour dimming",
                                                                        "Added new audio files:",
                                                                        "   * SND125_DarkModeEnabled.wav",
                                                                        "   * SND126_TacticalModeEnabled.wav",
                                                                        "   * SND127_ConvoyModeEnabled.wav" }),
        new AssemblyVersionInformation(2, 116, "05Jun25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V125_5JUN2025_084000",
                                                                        "   * Added support for new CANLIB vehicle signal process" }),
        new AssemblyVersionInformation(2, 115, "29May25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V123_29MAY2025_102803",
                                                                        "   * Improved support for FDCAN in CANLIB system" }),
        new AssemblyVersionInformation(2, 114, "27May25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V122_27MAY2025_133326",
                                                                        "   * Now polling T4 device when communications timeout exceeded" }),
        new AssemblyVersionInformation(2, 113, "22May25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NXE_APP_1V121_22MAY2025_083028",
                                                                        "   * Increased high power output current limit to 20A" }),
        new AssemblyVersionInformation(2, 112, "19May25", "JK", new[] { "New Audio for OverCurrentDetected released" }),
        new AssemblyVersionInformation(2, 111, "19May25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V120_19MAY2025_132708",
                                                                        "   * Over current producers on outputs now working",
                                                                        "   * Under voltage producers on outputs now working" }),
        new AssemblyVersionInformation(2, 110, "19May25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V119_19MAY2025_073302",
                                                                        "   * Added GPS locked state producer to DEVICE module",
                                                                        "   * Added GPS lock state colour producer to DEVICE module",
                                                                        "   * Added flash pattern synced state producer to DEVICE module",
                                                                        "   * Added flash pattern synced state colour producer to DEVICE module",
                                                                        "   * Added producers to Traffic Advisor module for channel states",
                                                                        "   * PTS device will now update an icon colour as it chances",
                                                                        "   * LED indicating the siren/audio state working",
                                                                        "      o RED - Audio playing with over current or fault",
                                                                        "      o FLASH MAGENTA - Audio playing with thermal volume reduction",
                                                                        "      o AMBER - Any Siren module enabled and under voltage",
                                                                        "      o GREEN - Audio playing",
                                                                        "      o OFF - Nothing playing and no issues",
                                                                        "   * Corrected Siren Auto Airhorn functionality",
                                                                        "   * Airhorn can now select between airhorn and bullhorn tones",
                                                                        "   * Siren Auto Airhorn feature can now select between airhorn and bullhorn tones" }),
        new AssemblyVersionInformation(2, 109, "12May25", "JK", new[] { "Improved integrity of internal communication bus" }),
        new AssemblyVersionInformation(2, 108, "29Apr25", "JK", new[] { "Solution programmer now has support for updated siren system" }),
        new AssemblyVersionInformation(2, 107, "25Apr25", "JK", new[] { "Improved the PTS editor" }),
        new AssemblyVersionInformation(2, 106, "24Apr25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V115_29APR2025_074848",
                                                                        "   * Added analog scaling module",
                                                                        "\t* Added support for simple tones in handset module" }),
        new AssemblyVersionInformation(2, 105, "10Apr25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V114_10APR2025_113640",
                                                                        "   * Siren can now be used again after voltage returns after a dropout" }),
        new AssemblyVersionInformation(2, 104, "26Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V111_26MAR2025_082700",
                                                                        "   * Temperature Control module start in Auto mode unless no thermometers connected" }),
        new AssemblyVersionInformation(2, 103, "25Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V110_25MAR2025_115005",
                                                                        "   * PTS Time Manager UI Clock/Timer Switch button text changed to \"Clock/Timer",
                                                                        "   * PTS Time Manager buttons now follow their \"Use Indicator when ON/OFF\" settings" }),
        new AssemblyVersionInformation(2, 102, "11Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NXE_APP_1V109_19MAR2025_152456",
                                                                        "   * Added support for BRANELOR-NXE-12-A1",
                                                                        "   * Added support for BRANELOR-NXE-20M-A0",
                                                                        "   * Added support for BRANELOR-NXE-20M-A1",
                                                                        "   * Added support for BRANELOR-NXE-20H-A0",
                                                                        "   * Added support for BRANELOR-NXE-20H-A1",
                                                                        "   * Added support for BRANELOR-NXE-28-A0",
                                                                        "   * Added support for BRANELOR-NXE-28-A1"}),
        new AssemblyVersionInformation(2, 101, "11Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V108_17MAR2025_073956_ADV",
                                                                        "\t* Added support for Dutch Two Tone alternate",
                                                                        "\t* Added support for Dutch Two Tone alternate rapid" }),
        new AssemblyVersionInformation(2, 100, "11Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V107_11MAR2025_150034_ADV",
                                                                        "\t* Change to startup procedure" }),
        new AssemblyVersionInformation(2, 99, "06Mar25", "JK", new[] { "Improved updating process when updating from version before 1V101 to latest" }),
        new AssemblyVersionInformation(2, 99, "06Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V105_6MAR2025_072322_ADV",
                                                                       "\t* CANLIB now supports simultaneous 11bit and 29bit CAN" }),
        new AssemblyVersionInformation(2, 98, "04Mar25", "JK", new[] { "Firmware Rolled back: MHE2_BRANELOR-NX_APP-S100_1V104_4MAR2025_120304_ADV",
                                                                       "\t* Standby T4 module now has \"Active\" producer indicating when connected" }),
        new AssemblyVersionInformation(2, 97, "04Mar25", "JK", new[] { "Improved update process to remove requirement for \" Critical Update\" message",
                                                                       "Software now working with a device in safe mode",
                                                                       "Firmware Rolled back: MHE2_BRANELOR-NX_APP-S100_1V103_4MAR2025_090428_ADV",
                                                                       "\t* BRANELOR-MATRIX now working with improved CAN feedback system" }),
        new AssemblyVersionInformation(2, 96, "03Mar25", "JK", new[] { "Firmware Rolled back: MHE2_BRANELOR-NX_APP-S100_1V100_27FEB2025_133426_ADV" }),
        new AssemblyVersionInformation(2, 95, "03Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V102_3MAR2025_102627_ADV",
                                                                       "     * TELE voice command now has dedicated acknowledgment packet" }),
        new AssemblyVersionInformation(2, 94, "03Mar25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V101_3MAR2025_085739_ADV",
                                                                       "     * File system improvements" }),
        new AssemblyVersionInformation(2, 93, "25Feb25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V100_27FEB2025_133426_ADV",
                                                                       "     * LED Colour changes to GPS: CYAN - Attaining GPS lock; GREEN - GPS time pulse",
                                                                       "     * LED Colour changes to CAN",
                                                                       "\t\t* RED - No expected devices connected",
                                                                       "\t\t* CYAN - Some expected devices connected",
                                                                       "\t\t* GREEN - All expected devices connected",
                                                                       "     * LED Colour changes to power LED: Over temperature indicated by magenta colour",
                                                                       "     * Temperature control module changes with additional settings" }),
        new AssemblyVersionInformation(2, 92, "25Feb25", "JK", new[] { "Added new Standby T4 symbols" }),
        new AssemblyVersionInformation(2, 91, "25Feb25", "RS", new[] { "Added New Audio Play Files",
                                                                       "     * SND119_Exterior_Light_Activated",
                                                                       "     * SND120_Boost_And_RDT_Armed"}),
        new AssemblyVersionInformation(2, 90, "25Feb25", "RS", new[] { "Added New Audio Play Files",
                                                                       "     * SND117_Banksman_Activated",
                                                                       "     * SND118_Rear_Reds_Armed"}),
        new AssemblyVersionInformation(2, 89, "24Feb25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V97_24FEB2025_124121_ADV",
                                                                       "     * BRANELOR-LBC, BRANELOR-6E, BRANELOR-LBC20 improvements on startup output control" }),
        new AssemblyVersionInformation(2, 88, "13Feb25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V92_13FEB2025_093209",
                                                                       "     * Added support for a generic lightbar controller",
                                                                       "     * Temperature Control module updated with cooling mode",
                                                                       "     * Added new siren tones:",
                                                                       "\t      - French Police",
                                                                       "\t      - French Gendamerie",
                                                                       "\t      - French Pompiers",
                                                                       "\t      - French UMH",
                                                                       "\t      - Austrian Ambulance",
                                                                       "\t      - Norwegian Wail",
                                                                       "\t      - Norwegian Yelp",
                                                                       "\t      - Dutch Two Tone",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V93_13FEB2025_094233_ADV",
                                                                       "     * Siren tones can now be set to play to end of tone",
                                                                       "     * Can now handle siren tones set to \"None\"",
                                                                       "     * Added support for a generic lightbar controller",
                                                                       "     * Temperature Control module updated with cooling mode",
                                                                       "     * Added new siren tones:",
                                                                       "\t      - French Police",
                                                                       "\t      - French Gendamerie",
                                                                       "\t      - French Pompiers",
                                                                       "\t      - French UMH",
                                                                       "\t      - Austrian Ambulance",
                                                                       "\t      - Norwegian Wail",
                                                                       "\t      - Norwegian Yelp",
                                                                       "\t      - Dutch Two Tone" }),
        new AssemblyVersionInformation(2, 87, "01Feb25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V88_7FEB2025_094655_ADV",
                                                                       "     * Support for tones playing to end" }),
        new AssemblyVersionInformation(2, 86, "31Jan25", "JK", new[] { "Updated Standby T4 firmware to 1.3.11" }),
        new AssemblyVersionInformation(2, 85, "28Jan25", "JK", new[] { "Updated Standby T4 firmware to 1.3.10",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V85_28JAN2025_135439",
                                                                       "     * Basic support for PTS Time Manager",
                                                                       "     * Added 'C' and 'D' channels to the QuadR65 flash pattern which are an inversion of the original 'A' and 'B' channels" }),
        new AssemblyVersionInformation(2, 84, "27Jan25", "JK", new[] { "Added support for new Standby T4 icons",
                                                                       "Updated Standby T4 firmware to 1.3.9" }),
        new AssemblyVersionInformation(2, 83, "08Jan25", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V80_8JAN2025_095514",
                                                                       "     * Improved Juluen lightbar flashing of secondary lamp colours",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V81_8JAN2025_114053_ADV",
                                                                       "     * Improved Juluen lightbar flashing of secondary lamp colours",
                                                                       "     * SD card audio no longer resets NX when changed in quick succession" }),
        new AssemblyVersionInformation(2, 82, "11Dec24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V78_11DEC2024_140237",
                                                                       "     * Improved slave card input responsiveness slightly" }),
        new AssemblyVersionInformation(2, 81, "11Dec24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V77_11DEC2024_080636",
                                                                       "     * Added AirRaid and Alarm siren tones",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V76_11DEC2024_075438_ADV",
                                                                       "     * SPEAKER Mute now functions when enabled at startup",
                                                                       "     * Diagnostic LEDs added for the intercom feedback",
                                                                       "     * Diagnostic button response time improved",
                                                                       "     * Added AirRaid and Alarm siren tones" }),
        new AssemblyVersionInformation(2, 80, "09Dec24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V73_9DEC2024_124615",
                                                                       "     * Added ability to keep the system awake while TIMER is timing" }),
        new AssemblyVersionInformation(2, 79, "09Dec24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V71_9DEC2024_112334",
                                                                       "     * Optimized AND, OR, LATCH, and TIMER modules for improved module performance and timing accuracy"}),
        new AssemblyVersionInformation(2, 78, "05Dec24", "JK", new[] { "PTS Buttons are no longer forced to x/y coordinate of 10 when set to below 10",
                                                                       "Exporting solution files now working with the device targeting system",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V69_5DEC2024_080751",
                                                                       "     * GROUP CONTROLLER module now has setting to disable keep awake"}),
        new AssemblyVersionInformation(2, 77, "03Dec24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V67_28NOV2024_110556",
                                                                       "     * System fan can now be turned on and monitored from the configuration"}),
        new AssemblyVersionInformation(2, 76, "27Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V65_27NOV2024_100101", "     * TELE VOICE module now returns NACK if module producer is unconnected" }),
        new AssemblyVersionInformation(2, 75, "26Nov24", "JK", new[] { "Canlib context menu now showing list of vehicle functions with their custom names" }),
        new AssemblyVersionInformation(2, 74, "25Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V64_25NOV2024_093935", "     * JK: Added support for new hardware variants" }),
        new AssemblyVersionInformation(2, 73, "22Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V60_22NOV2024_074845", "     * JK: Added voltage dropout settings on siren module" }),
        new AssemblyVersionInformation(2, 72, "19Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V56_19NOV2024_121803", "     * JK: Microphone module updated to support input gain control" }),
        new AssemblyVersionInformation(2, 71, "07Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V53_7NOV2024_153739", "     * JK: Added additional bootloader space protection", "     * JK: RTC timezone handling modified" }),
        new AssemblyVersionInformation(2, 70, "06Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V52_6NOV2024_144601", "     * PTS \"Disable\" consumer no longer clears active buttons"}),
        new AssemblyVersionInformation(2, 69, "06Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V51_6NOV2024_111506", "     * Improved microphone responsiveness"}),
        new AssemblyVersionInformation(2, 68, "04Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V50_4NOV2024_110755", "     * Improved sleep activity and consumption", "     * Improved PTS button colour handling"}),
        new AssemblyVersionInformation(2, 67, "01Nov24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V49_1NOV2024_143007", "     * Improved sleep activity and consumption" }),
        new AssemblyVersionInformation(2, 66, "31Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V47_31OCT2024_085745", "     * Improved input handling" }),
        new AssemblyVersionInformation(2, 65, "29Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V45_29OCT2024_103703", "     * Added support for Analog to Frequency Converter module"}),
        new AssemblyVersionInformation(2, 64, "24Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V43_24OCT2024_134032", "     * Added support for TELE Voice Command module" }),
        new AssemblyVersionInformation(2, 63, "18Oct24", "RS", new[] { "Added search feature to Dropdowns." }),
        new AssemblyVersionInformation(2, 62, "18Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V40_18OCT2024_073940", "     * AUDIOPLAY module now supports ability to set a pre-tone"}),
        new AssemblyVersionInformation(2, 61, "14Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V39_14OCT2024_082848", "     * Quad SAE and Quad R65 flash patterns synchronized"}),
        new AssemblyVersionInformation(2, 60, "07Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V33_7OCT2024_093058", "     * Siren amplifier control improvements"}),
        new AssemblyVersionInformation(2, 59, "02Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V30_2OCT2024_143553", "     * PTS button improvement"}),
        new AssemblyVersionInformation(2, 58, "02Oct24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V29_2OCT2024_081117", "     * Improved sleep reset system"}),
        new AssemblyVersionInformation(2, 57, "02Oct24", "RS", new[] { "Added new audio file: DVR_Recording." }),
        new AssemblyVersionInformation(2, 56, "30Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V28_30SEP2024_130048", "     * PTS/TSC Disable updates"}),
        new AssemblyVersionInformation(2, 55, "26Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V27_26SEP2024_110116", "     * SIREN module HRT double tap timeout is now a setting"}),
        new AssemblyVersionInformation(2, 54, "25Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V25_25SEP2024_141011", "     * Added TELE commands to pulse PTS and handset buttons and set the state" }),
        new AssemblyVersionInformation(2, 53, "18Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_INT_SLAVE_APP_0V35_18SEP2024_134735", "     * Fixed buzz on intercom when changing from audio file to microphone playback" }),
        new AssemblyVersionInformation(2, 52, "18Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V23_18SEP2024_085712", "     * SPEAKER modules now provide diagnostic information producers" }),
        new AssemblyVersionInformation(2, 51, "16Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V22_16SEP2024_084448", "     * Improved timings on internal additional cards to remove the timeout causing the \"Christmas Effect\"" }),
        new AssemblyVersionInformation(2, 50, "12Sep24", "RS", new[] { "Added new Audio files:", "     * SND104_Director_Left", "     * SND105_Director_Right" }),
        new AssemblyVersionInformation(2, 49, "03Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V19_29AUG2024_091324", "     * Watchdog reset system on configuration increased" }),
        new AssemblyVersionInformation(2, 48, "03Sep24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V19_29AUG2024_091324",
                                                                       "     * Added watchdog reset systems to control of external cards",
                                                                       "     * Added watchdog reset systems to control of configuration" }),
        new AssemblyVersionInformation(2, 47, "29Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V19_29AUG2024_091324",
                                                                       "     * Output over current pulse-off counter now being reset if current stabilizes",
                                                                       "     * SALOON module now supports moving from Trauma to Dim modes" }),
        new AssemblyVersionInformation(2, 46, "28Aug24", "JK", new[] { "Fixed issue with Audio Play list of sounds not fully populated", "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V18_28AUG2024_084115", "     * Added additional FAN controller functionality" }),
        new AssemblyVersionInformation(2, 45, "27Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V16_27AUG2024_122957", "     * Added basic FAN controller functionality" }),
        new AssemblyVersionInformation(2, 44, "27Aug24", "JK", new[] { "Corrected missing connections on intercom consumers context menus" }),
        new AssemblyVersionInformation(2, 43, "26Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V15_26AUG2024_150602", "     * Added new TRIGGER module for rising/falling edge triggering" }),
        new AssemblyVersionInformation(2, 42, "26Aug24", "JK", new[] { "TELE module now supports the ability to move PTS devices and NX handsets to static IDs" }),
        new AssemblyVersionInformation(2, 41, "22Aug24", "JK", new[] { "Fix for audio play modules losing audio files", "Added checks and warning for \"Ghost\" connections that show as connected but are not" }),
        new AssemblyVersionInformation(2, 40, "21Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V14_21AUG2024_143108", "     * Siren volume power of 1% actually uses volume power of 0.1%" }),
        new AssemblyVersionInformation(2, 39, "21Aug24", "JK", new[] { "Added new sound files"}),
        new AssemblyVersionInformation(2, 38, "21Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V13_21AUG2024_115431", "     * Fix for random audio play after audio play completed" }),
        new AssemblyVersionInformation(2, 37, "21Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V12_21AUG2024_093645", "     * Fix for unit resetting on fist power up" }),
        new AssemblyVersionInformation(2, 36, "20Aug24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V11_20AUG2024_160417", "     * Fix for PTS BUTTON on TELE system" }),
        new AssemblyVersionInformation(2, 35, "19Aug24", "JK", new[] { "Canlib module now supports enabling FDCAN",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V10_19AUG2024_105248",
                                                                       "     * CANLIB now supports the ability to enable FDCAN support" }),
        new AssemblyVersionInformation(2, 34, "12Aug24", "JK", new[] { "Terminology changes to Simple Tone and Audio Play modules",
                                                                       "Audio Play module Interval setting limit increased to 30 minutes",
                                                                       "Added new TELE Analog module",
                                                                       "Firmware Update: MHE2_BRANELOR-NX_APP-S100_1V9_19AUG2024_085550",
                                                                       "     * Audio Play Count defaults to 1 on devices running older configurations",
                                                                       "     * TELE Analog module support" }),
        new AssemblyVersionInformation(2, 33, "29July24", "RS", new[] {"Added More details to summary.", "Added New Audio files."}),
        new AssemblyVersionInformation(2, 32, "23July24", "RS", new[] {"Added Tele Handset GUI's to Summary", "Added Module Information to Summary"}),
        new AssemblyVersionInformation(2, 31, "03July24", "RS", new[] {"Added Tele information table to the summary tab."}),
        new AssemblyVersionInformation(2, 30, "26June24", "RS", new[] {"More icons have been added to the PTS/TSC icon list."}),
        new AssemblyVersionInformation(2, 29, "25June24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_0V252_25JUN2024_152455", "     * Added support for timezone control" }),
        new AssemblyVersionInformation(2, 28, "24June24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_0V251_24JUN2024_113211", "     * Support for PTS Vertical and Horizantal flip settings" }),
        new AssemblyVersionInformation(2, 27, "24June24", "RS", new[] {"Added Vertical and Horizantal flip settings for Handset icons."}),
        new AssemblyVersionInformation(2, 26, "19June24", "JK", new[] { "Firmware Update: MHE2_BRANELOR-NX_APP-S100_0V250_19JUN2024_145342",
                                                                        "     * PTS and handset buttons now support \"Ext.Press\" consumer",
                                                                        "     * TELE system updated to support simplified protocol for TELE CMD and Event modules"}),
        new AssemblyVersionInformation(2, 25, "18June24", "JK", new[] { "Added \"Ext.Press\" consumers on PTS and handset buttons to emulate a physical press" }),
        new AssemblyVersionInformation(2, 24, "18June24", "RS", new[] {"Handset User interface Update",
                                                                       "     * PTS and Handset GUI is now clickable. Selecting a button will bring up the button settings.",
                                                                       "     * PTS Buttons now shows Icons. These Icons are editable i.e color and location.",
                                                                       "     * More icons were added to the Icon list for PTS."}),
        new AssemblyVersionInformation(2, 23, "18June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V249_18JUN2024_111424",
                                                                        "     * Update to handle new PTS image system" }),
        new AssemblyVersionInformation(2, 22, "10June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V248_10JUN2024_112656",
                                                                       "     * AUDIOPLAY module \"Audio Playing\" producer now working correctly",
                                                                       "     * AUDIOPLAY module will now be triggered to play entire sound file on \"Play\" consumer" }),
        new AssemblyVersionInformation(2, 21, "10June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V247_10JUN2024_083403",
                                                                       "     * Added \"Invalid Press\" producers on the handset and PTS buttons to pulse when pressed while inhibited",
                                                                       "     * Added \"Inhibited Colour\" to handset and PTS buttons to indicate when buttons are inhibited",
                                                                       "     * Renamed handset and PTS \"Inhibit\" to \"Disable\" so as not to be confused with button inhibit" }),
        new AssemblyVersionInformation(2, 20, "06June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V246_6JUN2024_123217",
                                                                       "     * Saloon module modified to move to master when master pressed while trauma active" }),
        new AssemblyVersionInformation(2, 19, "06June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V245_6JUN2024_111827",
                                                                       "     * Saloon module modified to match updated specifications" }),
        new AssemblyVersionInformation(2, 18, "05June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V244_5JUN2024_143124",
                                                                       "     * Saloon module no longer flashing indicators" }),
        new AssemblyVersionInformation(2, 17, "04June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V242_4JUN2024_132454",
                                                                      "     * Added support for new Saloon Lighting module" }),
        new AssemblyVersionInformation(2, 16, "03June24", "JK", new[] { "New audio files added" }),
        new AssemblyVersionInformation(2, 15, "03June24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V241_3JUN2024_114912",
                                                                      "     * Added fix for siren not starting correctly under certain conditions" }),
        new AssemblyVersionInformation(2, 14, "23May24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V240_23MAY2024_102102",
                                                                      "     * Fix for W3 DYNAMIC module duplicating CAN packets" }),
        new AssemblyVersionInformation(2, 13, "22May24", "JK", new[] { "MHE2_BRANELOR-NX_APP-S100_0V239_22MAY2024_112956",
                                                                        "     o Fix for PTS Button Indicator/Frame showing \"ON\" colour when the button is active",
                                                                        "     o Added TELE ability to unsubscribe from specific property changes",
                                                                        "     o Added TELE ability to request the top tree without resetting the TELE system",
                                                                        "     o Improved TELE RESET command with options on how existing subscriptions should be handled" }),
        new AssemblyVersionInformation(2, 12, "21May24", "JK", new[] { "Updated NX firmware with settings for PTS button image rotation, scaling, colour, and offset",
                                                                        "Updated NX firmware with settings for PTS button text offset" }),
        new AssemblyVersionInformation(2, 11, "15May24", "RS", new[] { "Added default codes for the W3 lightbar.",
                                                                        "Moved User level control from the main page to preferences." }),
        new AssemblyVersionInformation(2, 10, "15May24", "JK", new[] { "Added support for new Standby W3 dynamic lightbar",
                                                                       "Added support for new Haztec XL75 lightbar" }),
        new AssemblyVersionInformation(2, 9, "13May24", "JK", new[] { "Added support for SET/CLEAR consumers among others on the PTS device button modules",
                                                                      "Fixed \"Output State\" producer on output modules" }),
        new AssemblyVersionInformation(2, 8, "10May24", "JK", new[] { "Fixed issue with the release notes always showing" }),
        new AssemblyVersionInformation(2, 7, "10May24", "JK", new[] { "Fixed issue with the siren second channel in NX firmware" }),
        new AssemblyVersionInformation(2, 6, "09May24", "RS", new[] { "Added Release notes.",
                                                                      "Added W3 Lightbar to the Lightbar Editor.",
                                                                      "Added Password lock and unlock for configurations." }),
        new AssemblyVersionInformation(2, 5, "31Aug23", "JK", new[] { "Fixed issue with output linked to removed output functions",
                                                                      "Created W3 Light bar GUI",
                                                                      "Added Password lock and unlock for configurations" }),
        new AssemblyVersionInformation(2, 4, "30Aug23", "JK", new[] { "Changed system to combine flash patterns and channels for outputs" }),
        new AssemblyVersionInformation(2, 3, "28Jul23", "JK", new[] { "Improved version control" })
    };

    /// <summary>
    /// Returns the log as a new List in the same newest-first order. The list is a fresh container,
    /// so adding, removing or reordering its items leaves VersionHistory untouched. The entries
    /// inside are the same objects, though, so setting a property on one changes the shared log
    /// too. Each call walks the whole array to build another list.
    /// </summary>
    public static List<AssemblyVersionInformation> GetVersionInfo()
    {
        // If VersionHistory has been set to null, ToList throws ArgumentNullException rather than
        // returning an empty list. An empty array gives an empty list.
        return VersionHistory.ToList();
    }

    /// <summary>
    /// Looks up an entry by its version pair with a linear scan from slot 0, so the first match
    /// wins. Because some pairs repeat, (2, 127) returns the 02Sep25 entry, and the 29Aug25 entry
    /// with the same number is never reached this way. Likewise (2, 125) gives the 16Jul25 entry,
    /// (2, 116) the 06Jun25 one, and (2, 99) the first of its two 06Mar25 entries. A pair that no
    /// entry has, such as (2, 2) or (3, 0), yields null, which callers must handle.
    /// </summary>
    public static AssemblyVersionInformation GetVersionByNumber(int major, int minor)
    {
        // Both parts must match exactly. There is no fallback to the nearest lower version, and a
        // matching minor under a different major does not count.
        return VersionHistory.FirstOrDefault(v => v.Major == major && v.Minor == minor);
    }

    /// <summary>
    /// Takes the first slot of the log rather than searching for the highest number or the newest
    /// date, so it relies entirely on the table being kept newest-first. With the current table
    /// that is 2.161, dated 30Apr26. An entry added anywhere but the top would not be reported
    /// here, even if it carries the highest number.
    /// </summary>
    public static AssemblyVersionInformation GetLatestVersion()
    {
        // FirstOrDefault turns an empty array into a null result instead of an exception. A null
        // VersionHistory would still throw ArgumentNullException.
        return VersionHistory.FirstOrDefault();
    }

    /// <summary>
    /// Finds an entry released on a given calendar day. Only whole days count: both sides are
    /// reduced to midnight, so a query for 19 May 2025 at 15:30 still matches. Where several
    /// entries share a day, the first in array order is returned, which is the highest version:
    /// 19May25 gives 2.112 rather than 2.111 or 2.110, and 11Mar25 gives 2.102. A day with no entry
    /// returns null; there is no search for the nearest release.
    /// </summary>
    public static AssemblyVersionInformation GetVersionByDate(DateTime date)
    {
        // DateTime equality compares only ticks, so the Kind of the argument is ignored, and a UTC
        // or local value matches on its own date components without any conversion. A query for
        // the day of DateTime.MinValue would match an entry whose stamp failed to parse, since
        // such entries hold that value.
        return VersionHistory.FirstOrDefault(v => v.Stamp.Date == date.Date);
    }
}
