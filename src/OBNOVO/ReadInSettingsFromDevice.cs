/*
 * Reads a module settings descriptor and turns it into Module objects. The descriptor comes either
 * as raw bytes or as comma-separated hex text. getByteArrayFromFile loads the bytes and checks
 * their CRC. GetFileVersionFromSysmem finds the file version and where settings begin, and
 * LoadSettingsIntoObject splits the rest into length-prefixed blocks. Each block goes through
 * ProcessSettingsBlock, which decodes it by its type byte into value and preset text and stores
 * that on a matching setting, config or obsolete entry, recording address-type configs in the
 * instance's collections. ProcessConpoint runs last per module and reads those collections to
 * prune unused producer configs. Progress goes out through an event, and warnings about unknown
 * modules and blocks build up as instance state.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms.VisualStyles;


namespace OBNOVO
{
    /// <summary>
    /// One instance carries state across calls: the warning properties and the twelve address
    /// collections. The address collections are created only in the constructor and nothing in this
    /// class clears them. Loading several modules with one instance therefore keeps every module's
    /// entries, and the lookups tell modules apart by ModuleID.
    /// </summary>
    class ReadInSettingsFromDevice
    {
        
        /// <summary>
        /// Raised through LoadingEvent with a maximum, a current value, a message and a completion
        /// flag. The completion flag is set at the end of LoadSettingsIntoObject, and also when the
        /// end module type is met. Handlers run on the thread doing the load, before parsing
        /// continues.
        /// </summary>
        public EventHandler<BinaryLoadingEventArgs> BinaryLoadingProgress;
        /// <summary>
        /// Set to true when a module's type and mode have no JSON definition, or when cloning that
        /// definition gives null. Only ResetCompatibilityWarnings sets it back to false.
        /// </summary>
        public bool LoadedUnrecognizedModules { get; private set; } = false;
        /// <summary>
        /// Counts settings blocks whose ProcessSettingsBlock call threw out to
        /// LoadSettingsIntoObject. Most decoding errors are caught and logged inside that method,
        /// so they do not add to this count.
        /// </summary>
        public int UnrecognizedSettingsBlocks { get; private set; } = 0;

        /// <summary>
        /// Each distinct (type, mode) pair is listed once. Contains on a value tuple compares both
        /// fields, so a repeated unknown module is not added again.
        /// </summary>
        public List<(int modtype,int modeType)> UnrecognizedModules { get; } = new();

        /// <summary>
        /// Clear the warnings gathered about unrecognized modules and settings blocks.
        /// </summary>
        public void ResetCompatibilityWarnings()
        {
            // Only the warning state is reset here. The address collections keep their entries.
            LoadedUnrecognizedModules = false;
            UnrecognizedModules.Clear();
            UnrecognizedSettingsBlocks = 0;
        }

        //Collections of uint addressing
        public ConfigListForAddressing AddressCollection { get; set; }
        /// <summary>
        /// Filled with configs whose block type is consPoolIn. CheckForUsage tests producer configs
        /// against it as well as against AddressCollection. AddressCollection itself is filled by
        /// boolean blocks.
        /// </summary>
        public ConfigListForAddressing AddressListCollection { get; set; }
        /// <summary>
        /// Filled by producerU32 blocks. CheckForUsage counts a producerU32 config as used when it
        /// appears here or in ConsumerU32ListCollection.
        /// </summary>
        public ConfigListForAddressing ProducerU32ListCollection { get; set; }
        /// <summary>
        /// Filled by consumer blocks, and read for producerU32 configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ConsumerU32ListCollection { get; set; }
        /// <summary>
        /// Filled by producerPwm32 blocks, and read for producerPwm32 configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ProducerPWM32ListCollection { get; set; }
        /// <summary>
        /// Filled by producerIm32u32 blocks, and read for producerPwm32 configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ConsumerPWM32ListCollection { get; set; }
        /// <summary>
        /// Filled by producerIm32oli32 blocks, and read for producerOli32 configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ProducerOLI32ListCollection { get; set; }
        /// <summary>
        /// Filled by producerOli32 blocks, and read for producerOli32 configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ConsumerOLI32ListCollection { get; set; }
        /// <summary>
        /// Filled by consumerU32In blocks. CheckForUsage does not read it.
        /// </summary>
        public ConfigListForAddressing ProducerAudioCollection { get; set; }
        /// <summary>
        /// Filled by consumerList16 blocks. CheckForUsage does not read it.
        /// </summary>
        public ConfigListForAddressing ConsumerListAudioCollection { get; set; }
        /// <summary>
        /// Filled by citcomRGB blocks, and read for producerColour configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ProducerColourCollection { get; set; }
        /// <summary>
        /// Filled by producerColour blocks, and read for producerColour configs in CheckForUsage.
        /// </summary>
        public ConfigListForAddressing ConsumerColourCollection { get; set; }

        /// <summary>
        /// Each collection is created here so that ProcessSettingsBlock and CheckForUsage can use
        /// them without null checks.
        /// </summary>
        public ReadInSettingsFromDevice()
        {
            //Initialize collections for addressing
            AddressCollection = new ConfigListForAddressing();
            AddressListCollection = new ConfigListForAddressing();
            ProducerU32ListCollection = new ConfigListForAddressing();
            ConsumerU32ListCollection = new ConfigListForAddressing();
            ProducerPWM32ListCollection = new ConfigListForAddressing();
            ConsumerPWM32ListCollection = new ConfigListForAddressing();
            ProducerOLI32ListCollection = new ConfigListForAddressing();
            ConsumerOLI32ListCollection = new ConfigListForAddressing();
            ProducerAudioCollection = new ConfigListForAddressing();
            ConsumerListAudioCollection = new ConfigListForAddressing();
            ProducerColourCollection = new ConfigListForAddressing();
            ConsumerColourCollection = new ConfigListForAddressing();
        }

        // Method to raise the event
        protected virtual void OnBinaryLoading(BinaryLoadingEventArgs e)
        {
            // The null-conditional call makes progress reports a no-op when nothing has
            // subscribed.
            BinaryLoadingProgress?.Invoke(this, e);
        }

        // Private method to trigger the event
        private void LoadingEvent(int max, int val, string message, bool isComplete = false)
        {
            // Wraps the four values into event arguments. isComplete defaults to false, so only
            // the calls that pass true mark the load as finished.
            OnBinaryLoading(new BinaryLoadingEventArgs(max, val, message,isComplete));
        }

        /// <summary>
        /// Get a descriptor converted to byte array for saving or editing in hex editor.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="IncludeModule10"></param>
        /// <returns></returns>
        public static byte[] getByteArrayFromFile(string filename, bool IncludeModule10)
        {
            string readInBinaryString = File.ReadAllText(filename);
            uint[] convertBinaryString = new uint[0];

            byte[] DebugMem;
            //handle text input if its text
            if (filename.Contains(".txt"))
            {
                // Text input is treated as hex bytes separated by commas. Line breaks may sit
                // between the entries.
                string[] stringchars = readInBinaryString.Split(new Char[] { ',' });

                //trim values off the end
                if (stringchars[stringchars.Length - 1].Trim() == "")
                {
                    // A trailing comma leaves one empty entry at the end. Only that single last
                    // entry is dropped here, so a trailing ",," still leaves an empty entry, and
                    // parsing it throws.
                    Array.Resize(ref stringchars, stringchars.Length - 1);
                }
                Array.Resize(ref convertBinaryString, stringchars.Length);
                // The loop stops one entry early, so the last entry keeps any CRLF. The Trim in
                // the parse step removes it anyway.
                for (int x = 0; x < stringchars.Length - 1; x++)
                {
                    stringchars[x] = stringchars[x].Replace("\r\n", "");
                }
                // Each trimmed entry is read as base-16. For example, "0A, FF,\r\n10," gives 10,
                // 255, 16. An entry above FF, or one that is not hex, throws to the caller.
                DebugMem = stringchars.Select(value => Convert.ToByte(value.Trim(), 16)).ToArray(); // Parse in Hex
            }
            else
            {
                // Any file name without ".txt" in it is read as raw bytes.
                DebugMem = File.ReadAllBytes(filename);
            }

            //Check our bytes array for correctness
            if (MemoryOperations.CheckCRC(DebugMem) != 0)
            {
                // A nonzero result from CheckCRC counts as a failure here. The message only warns:
                // the bytes are still returned, so the caller must not take a returned array as
                // proof of a good checksum.
                MessageBox.Show("CRC checksum failure on read.", "Error reading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            //We have an array of bytes. 
            return DebugMem;
        }
        /// <summary>
        /// Cleanup the .net string for any nulls and tidy up the memory.
        /// </summary>
        /// <param name="data">string we are cleaning</param>
        /// <returns>Cleaned string</returns>
        private string RemoveNullTerminator(string data)
        {
            // Only NUL characters are removed. Other control characters and the spaces around them
            // stay.
            return data.Replace(((char)0x00).ToString(), string.Empty);
        }
        /// <summary>
        /// Figure out the file version of the settings object.
        /// </summary>
        /// <param name="bytes">byte array we are processing</param>
        /// <param name="settingStart">the setting start location, some versions are offset.</param>
        /// <param name="moduleType">returns the module type in the settings block</param>
        /// <returns>0 to 3 w/ password.</returns>
        public int GetFileVersionFromSysmem(byte[] bytes, out int settingStart, out int moduleType)
        {
            // The length is tested with 7 added. A 15-byte array gives 22 (version 0, settings at
            // 6), a 16-byte array gives 23 (version 3, settings at 7), and 17 bytes or more read
            // the version from byte 7 with settings at 8.
            int dataLength = bytes.Length + 7;
            int fileVersion = 0;
            settingStart = 0;
            // Byte 0 is the module type. An empty array throws here, before any version logic
            // runs.
            moduleType = bytes[0];

            // Only module type 0 has a version block. Any other type returns version 0 and a
            // settings start of 0.
            if (moduleType == 0)
            {
                if (dataLength < 24)
                {
                    // Short arrays of any other length, such as 10 bytes, match neither case and
                    // keep version 0 with a settings start of 0.
                    switch (dataLength)
                    {
                        case 22:
                            fileVersion = 0;
                            settingStart = 6;
                            break;
                        case 23:
                            fileVersion = 3;
                            settingStart = 7;
                            break;
                    }
                }
                else
                {
                    // From 17 bytes on, the version is whatever byte 7 holds. It is not limited to
                    // 0 to 3.
                    fileVersion = bytes[7];
                    settingStart = 8;
                }
            }
            return fileVersion;
        }



        /// <summary>
        /// Get the system settings password presuming it has one.
        /// </summary>
        /// <param name="bytes">Raw settings byte array</param>
        /// <returns>null or the password string</returns>
        public string getPassword(byte[] bytes)
        {
            //password is in the sysmem for file ver 1 and 2. 
            int passwordSpot = 36;  //Version 1 of sysmem starts at offset 36; 
            // Everything from offset 36 to the end is taken. An array of 36 bytes or fewer leaves
            // nothing, which gives null.
            byte[] subArray = bytes.Skip(passwordSpot).ToArray();

            string password = Encoding.ASCII.GetString(subArray);
            // Only trailing NULs are removed. A NUL inside the text stays part of the returned
            // password.
            password = password.TrimEnd('\0');

            if (password == "")
            {
                return null;
            }
            return password;
        }
        /// <summary>
        /// Read and find the password in a module 53 settings block.
        /// </summary>
        /// <param name="bytes">byte array to be processed</param>
        /// <returns>Password or null</returns>
        public string getPassword100(byte[] bytes)
        {
            // Scanning starts at the last byte and walks back to the last run of printable bytes,
            // which are those at 32 or above.
            int endOfPassword = bytes.Length - 1;

            // Each step back checks the newly reached byte. If it is zero, there is no password
            // and the method returns null. For example, "ABC" followed by 0x05 stops on 'C', and
            // the password is "ABC". A block ending in two zero bytes returns null on the first
            // step.
            while (endOfPassword >= 0 && bytes[endOfPassword] < 32) // Assuming null-terminated without throwing an exception
            {
                endOfPassword--;

                //There is a null in there somewhere
                if (bytes[endOfPassword] == 0x00)
                {
                    return null;
                }
            }
            if (endOfPassword < 0)
            {
                return null;
            }

            // The start is found by walking back over bytes of 32 or more until a control byte or
            // the array start. The increment then moves forward to the first printable byte.
            int startOfPassword = endOfPassword;
            for (; startOfPassword >= 0 && bytes[startOfPassword] >= 32; startOfPassword--) { }
            startOfPassword++;

            // The length counts both ends. A start of 10 and an end of 12 copy three bytes.
            int size = endOfPassword - startOfPassword + 1;
            byte[] stringArray = new byte[size];
            Array.Copy(bytes, startOfPassword, stringArray, 0, size);
            string password = Encoding.ASCII.GetString(stringArray);
            // A lone "?" counts as no password.
            if (password == "?")
            {
                return null;
            }
            return password;
        }

        /// <summary>
        /// Trim the spaces around each part of a colon separated value.
        /// </summary>
        /// <param name="alteredValue">string we are checking</param>
        /// <returns>Tidied string</returns>
        private string CheckForSpaces(string alteredValue)
        {
            // Only colon-separated text is changed. For example, "Mode : On" becomes "Mode:On",
            // and text without a colon comes back as given.
            if (alteredValue.Contains(":"))
            {
                string[] testing = alteredValue.Split(':');

                if (testing.Length > 0)
                {
                    for (int i = 0; i < testing.Length; i++)
                    {
                        testing[i] = testing[i].Trim();
                    }
                }
                // Joining with ":" restores every colon, including those at the ends, so "a:"
                // stays "a:".
                alteredValue = String.Join(":", testing);

            }

            return alteredValue;
        }



        /// <summary>
        /// Take all the settings bytes and convert into an object.
        /// </summary>
        /// <param name="bytes">settings bytes</param>
        /// <param name="settingsStart">pointer to the start of the settings</param>
        /// <param name="fileVer">file version of these settings</param>
        /// <returns></returns>
        public Module? LoadSettingsIntoObject(byte[] bytes, int settingsStart, int fileVer)
        {
            // Byte 0 picks the module type. Sensor and serlcdswitch modules, type 0, and the end
            // marker give null. Only the end marker also reports completion.
            int moduleType = bytes[0];
            if (moduleType == (int)ModuleTypeEnum.sensor || moduleType == (int)ModuleTypeEnum.serlcdswitch)
            {
                return null;
            }
            if (moduleType == (int)ModuleTypeEnum.end)
            {
                LoadingEvent(100,100,"Complete",true);
                return null;
            }
            if(moduleType == 0)
            {
                return null;
            }
            
            //get module mode
            int moduleMode = bytes[1];
            
            // Byte 1 is the mode. The definition is looked up by the pair of type and mode, so a
            // known type with a new mode still counts as unrecognized.
            JSONModule mod = TextAsset.GetModuleByModuleTypeAndMode(moduleType, moduleMode);
            if (mod == null)
            {
                LoadedUnrecognizedModules = true;
                if (!UnrecognizedModules.Contains((moduleType, moduleMode)))
                {
                    UnrecognizedModules.Add((moduleType, moduleMode));
                }
                return null;
            }
            //We have device module ID, get module by type.
            Module currentObject = mod.CloneToModule(null, false);
            // The clone is checked as well. A definition that cannot become a Module is recorded
            // like a missing one.
            if (currentObject == null)
            {
                LoadedUnrecognizedModules = true;
                if (!UnrecognizedModules.Contains((moduleType, moduleMode)))
                {
                    UnrecognizedModules.Add((moduleType, moduleMode));
                }
                return null;
            }

            //module id
            int moduleId = BitConverter.ToInt16(new byte[] { bytes[2], bytes[3] }, 0);
            currentObject.ID = moduleId;

            //module parent
            uint moduleParent = BitConverter.ToUInt16(new byte[] { bytes[4], bytes[5] }, 0);
            // Bytes 4 and 5 form the parent unsigned, so the stored parent is never negative.
            currentObject.parent = Convert.ToInt32(moduleParent);

            if (fileVer > 0)
            {
                int moduleHardware = bytes[6];
            }

            if (fileVer >= 3)
            {
                int moduleBootLoader = bytes[7];
            }

            // finishedReading is set only once the read position reaches the end of the array. The
            // zero-length case leaves the loop by break, and repeated failures leave it by return.
            bool finishedReading = false;

            List<byte[]> settingsList = new();

            //Failure stop variable
            int failure = 0;

            byte[] settingsString = new byte[0];
            //process settings until end.

            int maxBytes = bytes.Length;

            do
            {
                try
                {
                    // Each block starts with an ID byte followed by a two-byte length. The length
                    // counts the whole block, header included. For example, with settingsStart 8
                    // and bytes 9 and 10 holding 0x20 and 0x00, the block is 32 bytes long, covers
                    // bytes 8 to 39, and the next one starts at 40.
                    byte[] setting = new byte[2] { bytes[settingsStart + 1], bytes[settingsStart + 2] };
                    int blockLength = 0;
                    // get two bytes of block length
                    blockLength = BitConverter.ToInt16(setting, 0);

                    // A zero length cannot move the position forward. The full byte dump is logged
                    // and shown, and the loop then breaks once the box returns OK.
                    if (blockLength == 0)
                    {
                        string faultstring = $"Setting is 0. SettingStart: {settingsStart} moduletype: {moduleType} moduleBytes: \r\n";
                        int b = 0;
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            faultstring += $"{i}:({bytes[i]}) ";
                            b++;
                            if (b == 16)
                            {
                                faultstring += "\r\n";
                                b = 0;
                            }
                        }
                        Logging.WriteLogAsync(new Exception(faultstring));
                        if (System.Windows.Forms.MessageBox.Show(faultstring,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error) == DialogResult.OK)
                        {
                            break;
                        }
                    }
                    // A negative length, from a high byte of 0x80 or more, throws here. That lands
                    // in the failure counter below.
                    byte[] settings = new byte[blockLength];


                    // A block that runs past the end of the array throws here. settingsStart is
                    // not advanced on that path.
                    Array.Copy(bytes, settingsStart, settings, 0, blockLength);

                    //Make setting_string the correct size
                    Array.Resize(ref settingsString, settings.Length);

                    if (settings.Length != 0)
                    {
                        // Add the trimmed setting data to our list of settings
                        settingsList.Add(settings);

                        //move to the next chunk. 
                        settingsStart += blockLength;
                        // Progress is reported as the byte position against the total array
                        // length.
                        LoadingEvent(bytes.Length, settingsStart, "Extracting settings from binary file");
                    }
                    //check for end of this module
                    if (settingsStart >= maxBytes)
                    {
                        // Reaching or passing the array length ends the block split. The last
                        // block may end exactly at the end of the array.
                        finishedReading = true;
                    }

                }
                catch (Exception ex)
                {
                    // After a failure the position is unchanged, so the same block is read again.
                    // A block that keeps failing gives 11 logged exceptions and then null for the
                    // whole module.
                    failure++;
                    Logging.WriteLogAsync(ex);
                    //if casting fails we have to stop processing settings.
                    if (failure > 10)
                    {
                        return null;
                    }
                }

            } while (!finishedReading);

            int processCount = 0;
            //Fixes the old style pull up for sensors to the new style 0 - 3.3v Tx2
            if (currentObject.moduleType == 5)
            {
                // For module type 5, setting 25 is forced to "1" when no block with ID 25 was
                // read. Descriptors without that block therefore load with value 1 rather than the
                // definition's default.
                bool found = false;
                foreach (var iitem in settingsList)
                {
                    if (iitem[0] == 25)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found && currentObject.Settings.Exists(x => x.ID == 25))
                {
                    // The Exists check above guarantees SingleOrDefault finds an item, unless the
                    // module has more than one setting with ID 25, in which case it throws.
                    currentObject.Settings.SingleOrDefault(x => x.ID == 25).value = "1";
                }
            }



            //process each setting
            foreach (byte[] settingsBlock in settingsList)
            {
                if (currentObject != null)
                {
                    try
                    {
                        // Blocks are applied in file order. A later block with the same ID
                        // overwrites the value an earlier one wrote.
                        currentObject = ProcessSettingsBlock(currentObject, settingsBlock, fileVer);

                    }
                    catch
                    {
                        // An exception from one block is counted, and the next block is still
                        // processed.
                        UnrecognizedSettingsBlocks++;

                    }
                    // The count is reported before it is incremented, so the last block reports
                    // Count - 1 and the completion event follows.
                    LoadingEvent(settingsList.Count, processCount, "Loading settings into module " + ((ModuleTypeEnum)moduleType).ToString());
                    processCount++;
                }

            }
            // Conpoint setup runs once, after every block's addressing has been recorded.
            try
            {
                // ProcessConpoint depends on the address collections that the loop above has just
                // filled. Calling it earlier would make CheckForUsage see configs as unused and
                // remove them.
                ProcessConpoint(currentObject);
            }
            catch (Exception ex)
            {
                Logging.WriteLogAsync(ex);
            }
            // The completion event is raised for every module that reaches this point, including
            // one whose conpoint step threw.
            LoadingEvent(100,100,"Complete",true);
            return currentObject;
        }

        private string getUnits(byte[] s, int unitByteStart)
        {
            // The buffer is fixed at 255 bytes, matching the index bound in the loop.
            byte[] unit_chars = new byte[255];
            string units = "";
            int unit_bytes = 0;
            string alteredValue = "";


            // The scan is bounded by the absolute index 255 and by the array length. A unit
            // with no terminating zero before the block ends gives an empty string.
            for (int i = unitByteStart; i < 255 && i < s.Length; i++)
            {
                if(s[i] == 0)
                {

                    // Decoding covers the whole 255-byte buffer, so the text carries trailing
                    // NULs. Trim does not remove them, because NUL is not whitespace.
                    units = string.IsNullOrWhiteSpace(Encoding.ASCII.GetString(unit_chars).Trim()) ? "" : Encoding.ASCII.GetString(unit_chars).Trim();
             
                    // The NULs are dropped here by copying only the nonzero characters. Spaces
                    // inside the unit stay.
                    for (int k = 0; k < units.Length; k++)
                    {
                        if (units[k] != 0)
                        {
                            alteredValue += units[k].ToString();
                        }
                    }
                    break;
                }
                unit_chars[unit_bytes] = s[i];
                unit_bytes++;
            }
            return alteredValue;
        }

        /// <summary>
        /// Process a single setting inside the settings block from the binary.
        /// </summary>
        /// <param name="mod">Module we are working in</param>
        /// <param name="s">bytes of the setting</param>
        /// <param name="fileVer">file version</param>
        /// <returns></returns>
        private Module ProcessSettingsBlock(Module mod, byte[] s, int fileVer)
        {
            // The module is changed in place and returned. Callers may use either the argument or
            // the return value.
            Module modu = mod;

            // Block header: byte 0 is the ID, bytes 1 and 2 the length in machine byte order, and
            // byte 3 a block type that nothing below reads. The setting type comes later, after
            // the name, the unit and the version fields.
            int blockId = s[0];
            int blockLen = BitConverter.ToInt16(new byte[] { s[1], s[2] }, 0);
            int blockType = s[3];
            string blockName = "";
            byte[] blockNameBytes = new byte[255];
            int unitByteStart = 0;
            string blockUnit = "";
            byte[] blockUnitBytes = new byte[255];
            int valueStart = 0;

            try
            {
                //capture block name
                for (int i = 4; i < blockLen; i++)
                {
                    // The name runs from byte 4 to its first zero. A name longer than 255 bytes
                    // overruns the buffer, and that exception is logged, leaving the name empty.
                    blockNameBytes[i - 4] = s[i];
                    if (s[i] == 0)
                    {
                        blockName = Encoding.ASCII.GetString(blockNameBytes);
                        blockName = RemoveNullTerminator(blockName).Trim();
                        // The unit starts straight after the name's zero. If no zero is found
                        // within blockLen, unitByteStart stays 0 and the unit scan begins at the
                        // start of the block.
                        unitByteStart = i + 1;
                        break;
                    }
                }
            }
            catch (Exception ex) 
            {
                Logging.WriteLogAsync(ex);
            }

            try
            {

                //Get unit for blocks except strings
                for (int i = unitByteStart; i < blockLen; i++)
                {
                    // The unit is copied up to its own zero terminator.
                    blockUnitBytes[i - unitByteStart] = s[i];
                    if (s[i] == 0)
                    {
                        blockUnit = Encoding.ASCII.GetString(blockUnitBytes);
                        blockUnit = RemoveNullTerminator(blockUnit).Trim();
                        // valueStart holds the index of the unit's terminator. All later offsets
                        // count from this position.
                        valueStart = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteLogAsync(ex);
            }

            // This check only writes the name to the console, and changes no state.
            if (blockName.Contains("Lightbar Type"))
            {
                Console.Write(blockName);
            }

            //Get preset address version and version
            if (fileVer >= 2)
            {
                // From version 2 the layout after the unit's terminator is: one version byte, one
                // count byte n, and n reserved bytes. The setting type follows those. For example,
                // with the terminator at 20 and n = 0, the setting type is at 23.
                valueStart++;
                //Unused in practice
                int preset_version = s[valueStart];
                valueStart++;
                int blocklength2 = s[valueStart];
                valueStart++;
                byte[] reserved1 = new byte[blocklength2];
                if (blocklength2 > 0)
                {
                    for (int l = 0; l < blocklength2; l++)
                    {
                        reserved1[l] = s[l];
                        valueStart++;
                    }
                }
            }
            else
            {
                //unused in practice
                int designer_minimum = s[valueStart];
                // Before version 2 the byte at valueStart is read, and the setting type is taken
                // from the next byte. With the terminator at 20, the setting type is read from 21.
                valueStart++;
            }

            int settingType = s[valueStart];
            // valueSpot is the first value byte. Every case below reads at fixed offsets from it.
            int valueSpot = valueStart + 1;

            // process decides where the result goes. True sends it to a Settings entry with the
            // block ID. False sends it to a Configs entry and the addressing collections. Either
            // way, an ID with no match goes to Obselete.
            bool process = false;
            //check for eeprom/default setting
            string alteredValue = "";
            string alteredPreset = "";



            //check for setting type
            //all 32 bit
            byte[] sixTeen1 = new byte[4] { 0, 0, 0, 0 };
            // Each case below replaces these buffers with new arrays of its own field width.
            byte[] sixTeen2 = new byte[4] { 0, 0, 0, 0 };
            byte[] sixTeen3 = new byte[4] { 0, 0, 0, 0 };
            byte[] sixTeen4 = new byte[4] { 0, 0, 0, 0 };

            byte[] alteredbValue = Array.Empty<byte>();
            // The type is tested by a run of separate switches and ifs. A type that matches none
            // of them leaves the value and preset empty and process false, so the block goes down
            // the Configs path with empty text.
            switch (settingType)
            {
                //Int32 - Int32
                case (int)DataTypeEnum.Int32:
                case (int)DataTypeEnum.Int320:
                case (int)DataTypeEnum.SystemTime:
                case (int)DataTypeEnum.minMax:
                case (int)DataTypeEnum.Int32Rw:
                    try
                    {
                        // The 32-bit layout has four 4-byte fields, then the unit. For example,
                        // with valueSpot 24, the value is 24–27, the preset 28–31, two more fields
                        // follow up to 39, and the unit starts at 40.
                        sixTeen1 = new byte[4] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] };
                        sixTeen2 = new byte[4] { s[valueSpot + 4], s[valueSpot + 5], s[valueSpot + 6], s[valueSpot + 7] };
                        sixTeen3 = new byte[4] { s[valueSpot + 8], s[valueSpot + 9], s[valueSpot + 10], s[valueSpot + 11] };
                        sixTeen4 = new byte[4] { s[valueSpot + 12], s[valueSpot + 13], s[valueSpot + 14], s[valueSpot + 15] };
                        int unitStart = valueSpot + 16;

                        //Unused due to lack of null termination.
                        blockUnit = getUnits(s, unitStart);

                        // These fields are read unsigned. Bytes 0x10 0x27 0x00 0x00 give "10000",
                        // and FF FF FF FF gives "4294967295".
                        alteredValue = BitConverter.ToUInt32(sixTeen1, 0).ToString();
                        alteredPreset = BitConverter.ToUInt32(sixTeen2, 0).ToString();
                        var val3 = BitConverter.ToUInt32(sixTeen3, 0).ToString();
                        var val4 = BitConverter.ToUInt32(sixTeen4, 0).ToString();
                        process = true;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteLogAsync(ex);
                    }

                    break;
            }
            switch (settingType)
            {
                case (int)DataTypeEnum.Int16:
                case (int)DataTypeEnum.Int160:
                case (int)DataTypeEnum.UInt16:
                case (int)DataTypeEnum.minMax16:
                case (int)DataTypeEnum.Int16Rw:
                    try
                    {
                        Array.Resize(ref sixTeen1, 2);
                        Array.Resize(ref sixTeen2, 2);
                        Array.Resize(ref sixTeen3, 2);
                        Array.Resize(ref sixTeen4, 2);

                        // The 16-bit layout has four 2-byte fields, then the unit at valueSpot +
                        // 8.
                        sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1] };
                        sixTeen2 = new byte[2] { s[valueSpot + 2], s[valueSpot + 3] };
                        sixTeen3 = new byte[2] { s[valueSpot + 4], s[valueSpot + 5] };
                        sixTeen4 = new byte[2] { s[valueSpot + 6], s[valueSpot + 7] };
                        int unitStart = valueSpot + 8;

                        //Unused due to lack of null termination.
                        blockUnit = getUnits(s, unitStart);
                        if (settingType != 22)
                        {
                            // 16-bit values are unsigned, so 0xFFFF becomes "65535". That is the
                            // same text the addressing step treats as unset.
                            alteredValue = BitConverter.ToUInt16(sixTeen1, 0).ToString();
                            alteredPreset = BitConverter.ToUInt16(sixTeen2, 0).ToString();
                            var val3 = BitConverter.ToUInt16(sixTeen3, 0).ToString();
                            var val4 = BitConverter.ToUInt16(sixTeen4, 0).ToString();
                        }
                        else
                        {
                            alteredValue = BitConverter.ToUInt16(sixTeen1, 0).ToString();
                            alteredPreset = BitConverter.ToUInt16(sixTeen2, 0).ToString();
                            var val3 = BitConverter.ToUInt16(sixTeen3, 0).ToString();
                            var val4 = BitConverter.ToUInt16(sixTeen4, 0).ToString();
                        }
                        process = true;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteLogAsync(ex);
                    }

                    break;
            }
            switch (settingType)
            {
                case (int)DataTypeEnum.Int8:
                case (int)DataTypeEnum.infomsgIn:
                case (int)DataTypeEnum.int8:
                case (int)DataTypeEnum.files:
                    try
                    {
                        Array.Resize(ref sixTeen1, 1);
                        Array.Resize(ref sixTeen2, 1);
                        Array.Resize(ref sixTeen3, 1);
                        Array.Resize(ref sixTeen4, 1);
                        // The 8-bit layout has four single bytes, then the unit at valueSpot + 4.
                        sixTeen1 = new byte[1] { s[valueSpot] };
                        sixTeen2 = new byte[1] { s[valueSpot + 1] };
                        sixTeen3 = new byte[1] { s[valueSpot + 2] };
                        sixTeen4 = new byte[1] { s[valueSpot + 3] };
                        int unitStart = valueSpot + 4;

                        //Unused due to lack of null termination.
                        blockUnit = getUnits(s, unitStart);

                        // Single bytes are shown unsigned, from 0 to 255.
                        alteredValue = Convert.ToUInt32(sixTeen1[0]).ToString();
                        alteredPreset = Convert.ToUInt32(sixTeen2[0]).ToString();
                        var val3 = Convert.ToUInt32(sixTeen4[0]).ToString();
                        var val4 = Convert.ToUInt32(sixTeen3[0]).ToString();

                        // A block named "Hardware Index" is sent down the Configs path. The check
                        // near the end of the method then writes it to its config a second time.
                        if (blockName == "Hardware Index")
                        {
                            process = false;
                        }
                        else
                        {
                            process = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteLogAsync(ex);
                    }
                    break;
            }
            if (settingType == (int)DataTypeEnum.range || 
                settingType == (int)DataTypeEnum.twotimes)
            {
                //Int32
                try
                {
                    // range and twotimes use the same 16-byte layout as the 32-bit group, but read
                    // the fields signed.
                    sixTeen1 = new byte[4] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] };
                    sixTeen2 = new byte[4] { s[valueSpot + 4], s[valueSpot + 5], s[valueSpot + 6], s[valueSpot + 7] };
                    sixTeen3 = new byte[4] { s[valueSpot + 8], s[valueSpot + 9], s[valueSpot + 10], s[valueSpot + 11] };
                    sixTeen4 = new byte[4] { s[valueSpot + 12], s[valueSpot + 13], s[valueSpot + 14], s[valueSpot + 15] };
                    int unitStart = valueSpot + 16;

                    //Unused due to lack of null termination.
                    blockUnit = getUnits(s, unitStart);

                    // Signed reading turns FF FF FF FF into "-1", where the unsigned group gives
                    // "4294967295".
                    alteredValue = BitConverter.ToInt32(sixTeen1, 0).ToString();
                    alteredPreset = BitConverter.ToInt32(sixTeen2, 0).ToString();
                    var val3 = BitConverter.ToInt32(sixTeen3, 0).ToString();
                    var val4 = BitConverter.ToInt32(sixTeen4, 0).ToString();

                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }

            }
            if (settingType == (int)DataTypeEnum.range16 || settingType == (int)DataTypeEnum.twotimes16)
            {
                //Int16
                try
                {
                    Array.Resize(ref sixTeen1, 2);
                    Array.Resize(ref sixTeen2, 2);
                    Array.Resize(ref sixTeen3, 2);
                    Array.Resize(ref sixTeen4, 2);

                    // range16 and twotimes16 read the four 2-byte fields signed, so 0xFFFF becomes
                    // "-1".
                    sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1], };
                    sixTeen2 = new byte[2] { s[valueSpot + 2], s[valueSpot + 3] };
                    sixTeen3 = new byte[2] { s[valueSpot + 4], s[valueSpot + 5] };
                    sixTeen4 = new byte[2] { s[valueSpot + 6], s[valueSpot + 7] };
                    int unitStart = valueSpot + 8;
                    //Unused due to lack of null termination.
                    blockUnit = getUnits(s, unitStart);
                    int val1 = BitConverter.ToInt16(sixTeen1, 0);
                    alteredValue = val1.ToString();
                    int val2 =  BitConverter.ToInt16(sixTeen2, 0);
                    alteredPreset = val2.ToString(); 
                    int val3 = BitConverter.ToInt16(sixTeen3, 0);
                    val3.ToString();
                    int val4 = BitConverter.ToInt16(sixTeen4, 0);
                    val4.ToString();

                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }

            }
            if (settingType == (int)DataTypeEnum.Int80 || settingType == (int)DataTypeEnum.rangeSmall)
            {
                //Int8
                try
                {
                    Array.Resize(ref sixTeen1, 1);
                    Array.Resize(ref sixTeen2, 1);
                    Array.Resize(ref sixTeen3, 1);
                    Array.Resize(ref sixTeen4, 1);
                    sixTeen1 = new byte[1] { s[valueSpot] };
                    sixTeen2 = new byte[1] { s[valueSpot + 1] };
                    sixTeen3 = new byte[1] { s[valueSpot + 2] };
                    sixTeen4 = new byte[1] { s[valueSpot + 3] };
                    int unitStart = valueSpot + 4;

                    //Unused due to lack of null termination.
                    blockUnit = getUnits(s, unitStart);

                    // Casting to sbyte makes these fields signed, so 0xFE becomes "-2" and 0x7F
                    // stays "127".
                    alteredValue = ((sbyte)sixTeen1[0]).ToString();
                    alteredPreset = ((sbyte)sixTeen2[0]).ToString();
                    var val3 = ((sbyte)sixTeen4[0]).ToString();
                    var val4 = ((sbyte)sixTeen3[0]).ToString();

                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }

            }

            if (settingType == (int)DataTypeEnum.boolean)
            {
                //boolean
                //always just a flag we want
                //len = 5
                //always setBit_5()
                //no unit
                //1 byte 

                try
                {
                    //Add Canlib flags to module settings
                    if (modu.moduleType == (int)ModuleTypeEnum.CAN_control && modu.Configs.Find(x => x.ID == blockId) == null)
                    {
                        // On a CAN_control module, a block ID with no config yet is looked up
                        // among the CAN library flags. A match is added as a config, so the
                        // Configs path below can find it.
                        var t = Globals.CANLib.flags.Find(y => y.ID == blockId);
                        if (t != null)
                        {
                            // Flag IDs 0 to 63 become producer configs, and higher IDs
                            // producerU32. Parent and user level are both set to 255.
                            Config rr = new Config
                            {
                                ID = blockId,
                                name = t.Name,
                                typeEnum = (blockId >= 0 && blockId < 64) ? DataTypeEnum.producer : DataTypeEnum.producerU32,
                                parent = 255,
                                parentModule = mod,
                                userLevel = 255,
                                help = String.IsNullOrEmpty(t.Notes) == false ? t.Notes : ""
                            };
                            modu.Configs.Add(rr);
                        }
                    }
                    // Boolean blocks go down the Configs path. Their value is a 4-byte unsigned
                    // number written as decimal text.
                    process = false;
                    Array.Resize(ref sixTeen1, 4);
                    sixTeen1 = new byte[4] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] };
                    alteredValue = BitConverter.ToUInt32(sixTeen1, 0).ToString();
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            if (settingType == (int)DataTypeEnum.producerU32 ||
                settingType == (int)DataTypeEnum.consumer ||
                settingType == (int)DataTypeEnum.producerPwm32 ||
                settingType == (int)DataTypeEnum.producerIm32u32 ||
                settingType == (int)DataTypeEnum.producerIm32oli32 ||
                settingType == (int)DataTypeEnum.producerOli32 ||
                settingType == (int)DataTypeEnum.citcomRGB ||
                settingType == (int)DataTypeEnum.producerColour)
            {
                try
                {
                    //Add Canlib flags to module settings
                    if (modu.moduleType == (int)ModuleTypeEnum.CAN_control && modu.Configs.Find(x => x.ID == blockId) == null)
                    {
                        // The same CAN flag rule as for boolean blocks applies to the producer and
                        // consumer types listed above.
                        var t = Globals.CANLib.flags.Find(y => y.ID == blockId);

                        if (t != null)
                        {

                            Config rr = new Config
                            {
                                ID = blockId,
                                name = t.Name,
                                typeEnum = (blockId >= 0 && blockId < 64) ? DataTypeEnum.producer : DataTypeEnum.producerU32,
                                parent = 255,
                                parentModule = mod,
                                userLevel = 255,
                                help = String.IsNullOrEmpty(t.Notes) == false ? t.Notes : ""
                            };
                            modu.Configs.Add(rr);
                        }
                    }
                    // These types store a 2-byte unsigned value. 0xFFFF gives "65535", which the
                    // addressing step skips as unset.
                    process = false;
                    Array.Resize(ref sixTeen1, 2);
                    sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1] };
                    alteredValue = BitConverter.ToUInt16(sixTeen1, 0).ToString();
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if (settingType == (int)DataTypeEnum.consPoolIn)
            {
                try
                {
                    process = false;
                    List<byte[]> consumerList = new List<byte[]>();
                    // Four-byte entries run from the byte after valueSpot to the end of the block,
                    // and the byte at valueSpot is skipped.
                    if ((s.Length - (valueSpot + 1)) > 0)
                    {
                        // A block whose tail is not a whole number of 4-byte entries throws while
                        // the list is built. The catch leaves the value empty.
                        for (int q = valueSpot + 1; q < s.Length; q += 4)
                        {
                            byte[] tempArray = new byte[] { s[q], s[1 + q], s[2 + q], s[3 + q] };
                            consumerList.Add(tempArray);

                        }
                        foreach (var arr in consumerList)
                        {
                            alteredValue += BitConverter.ToUInt32(arr, 0).ToString() + ",";
                        }
                        // The trailing comma is removed. For example, two entries of 5 and 9 give
                        // "5,9".
                        alteredValue = alteredValue.Substring(0, alteredValue.Length - 1);
                    }
                    else
                    {
                        alteredValue = "";
                    }

                }
                catch(Exception ex)
                {
                    Logging.WriteLogAsync(ex);

                }
            }
            else if(settingType == (int)DataTypeEnum.consumerU32In)
            {
                

                try
                {
                    process = false;

                    Array.Resize(ref sixTeen1, 2);
                    sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1] };
                    // consumerU32In stores a single 2-byte unsigned value.
                    alteredValue = BitConverter.ToUInt16(sixTeen1, 0).ToString();
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            else if (settingType == (int)DataTypeEnum.consumerList16)
            {
                try
                {
                    process = false;
                    int listSpot = valueSpot;
                    // The byte at valueSpot is the number of entries, and each entry is 2 bytes.
                    int numberOfItems = s[listSpot++];
                    alteredValue = "";
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        // Entries are written as 4-digit hex. A count of 2 followed by 34 12 CD AB
                        // gives "0x1234,0xABCD".
                        alteredValue += "0x" + BitConverter.ToUInt16(s, listSpot).ToString("X4") + ",";
 
                        listSpot += 2;


                    }

                    // With a count of zero the text is empty, so Substring gets a length of -1 and
                    // throws. The catch logs it, and the value stays empty.
                    alteredValue = alteredValue.Substring(0, alteredValue.Length - 1);
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            //string, value and preset are null terminated
            if (settingType == (int)DataTypeEnum.str8)
            {
                try
                {
                    // The string length is taken from the two bytes just before the block's last
                    // byte, not from the value area.
                    int stringLength = BitConverter.ToInt16(new byte[] { s[s.Length - 3], s[s.Length - 2] }, 0);
                    Array.Resize(ref sixTeen1, stringLength);
                    Array.Resize(ref sixTeen2, stringLength);
                    Array.Resize(ref sixTeen3, 2);
                    Array.Resize(ref sixTeen4, 1);

                    // The value field starts at valueSpot and spans stringLength + 1 bytes. The
                    // preset field follows straight after it.
                    alteredValue = s.ToNullTerminatingString(valueSpot, stringLength + 1);
                    Array.Copy(s, valueSpot, sixTeen1, 0, stringLength);

                    alteredPreset = s.ToNullTerminatingString(valueSpot + stringLength + 1, stringLength + 1);
                    Array.Copy(s, valueSpot + stringLength + 1, sixTeen2, 0, alteredPreset.Length);

                    // An empty preset takes a copy of the value.
                    if (string.IsNullOrEmpty(alteredPreset))
                    {
                        alteredPreset = alteredValue;
                    }
                    // Underscores become spaces first, and then spaces around colons are trimmed.
                    // For example, "Mode_:_On" becomes "Mode : On" and then "Mode:On".
                    alteredPreset = CheckForSpaces(alteredPreset.Replace("_", " "));
                    alteredValue = CheckForSpaces(alteredValue.Replace("_", " "));
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
                // process is set outside the try, so a str8 block that fails to decode still goes
                // to its setting, with whatever text was built before the failure.
                process = true;
            }

            if (settingType == (int)DataTypeEnum.pubid)
            {
                try
                {
                    // This value is fixed text and no bytes of the block are read. The preset
                    // stays empty.
                    alteredValue = "0x740001";
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
                process = true;
            }

            if (settingType == (int)DataTypeEnum.hexId)
            {
                try
                {
                    Array.Resize(ref sixTeen1, 1);
                    byte[] idBytes = new byte[4];
                    // One byte gives the prefix digits, and the next two bytes a 16-bit number.
                    // The two upper bytes of idBytes stay zero.
                    sixTeen1[0] = s[valueSpot];
                    idBytes[0] = s[valueSpot + 1];
                    idBytes[1] = s[valueSpot + 2];
                    alteredValue = "0x" + sixTeen1[0].ToString();
                    int idValue = BitConverter.ToInt32(idBytes, 0);
                    // Both parts are written in decimal and joined after "0x". For example, 7
                    // followed by 0x2C 0x01 (300) gives "0x70300".
                    alteredValue += idValue.ToString().PadLeft(4, '0');
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
                process = true;
            }

            if (settingType == (int)DataTypeEnum.dropDown8 || settingType == (int)DataTypeEnum.dropDown8Rw)
            {
                try
                {
                    Array.Resize(ref sixTeen1, 1);
                    sixTeen1 = new byte[1] { s[valueSpot] };
                    int val1 = sixTeen1[0];
                    // The single byte is written unsigned, from 0 to 255.
                    alteredValue = val1.ToString();
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            if (settingType == (int)DataTypeEnum.dropDown16 || settingType == (int)DataTypeEnum.dropDown16Rw)
            {
                try
                {
                    Array.Resize(ref sixTeen1, 2);
                    sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1] };
                    // The 2-byte value is read signed, so 0xFFFF gives "-1".
                    alteredValue = BitConverter.ToInt16(sixTeen1, 0).ToString();
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            //address could be string or bytes.
            if (settingType == (int)DataTypeEnum.address)
            {
                try
                {
                    Array.Resize(ref sixTeen1, 4);
                    sixTeen1 = new byte[4] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] };
                    alteredValue = sixTeen1[0].ToString() + "." + sixTeen1[1].ToString() + "." + sixTeen1[2].ToString() + "." + sixTeen1[3].ToString();
                    alteredValue = MemoryOperations.IPStringToIP(alteredValue);

                    Array.Resize(ref sixTeen2, 4);

                    sixTeen2 = new byte[4] { s[valueSpot + 4], s[valueSpot + 5], s[valueSpot + 6], s[valueSpot + 7] };
                    alteredPreset = sixTeen2[0].ToString() + "." + sixTeen2[1].ToString() + "." + sixTeen2[2].ToString() + "." + sixTeen2[3].ToString();
                    alteredPreset = MemoryOperations.IPStringToIP(alteredPreset);


                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if (settingType == (int)DataTypeEnum.addressString)
            {
                try
                {
                    // The byte at valueSpot is a count n. The next n bytes are the value and the n
                    // bytes after them are the preset. For example, with n = 2 and bytes 10 20 30
                    // 40, the value is "10,20" and the preset "30,40".
                    string[] values = new string[s[valueSpot]];
                    int y = 0;

                    int presetStart = 0;
                    for (int i = 0; i < s[valueSpot]; i++)
                    {
                        values[y] = s[i + valueSpot + 1].ToString();
                        alteredValue = alteredValue + values[y] + ",";
                        y++;
                        // presetStart ends on the index of the last value byte. The +1 below moves
                        // it to the first preset byte.
                        presetStart = i + valueSpot + 1;
                    }
                    if (alteredValue.EndsWith(","))
                    {
                        alteredValue = alteredValue.Substring(0, alteredValue.Length - 1);
                    }
                    // presetStart points at the first preset byte. With a count of 0 it stays 0, so the
                    // preset loop does not run.
                    presetStart += 1;
                    string[] presets = new string[s[valueSpot]];

                    y = 0;
                    for (int i = 0; i < s[valueSpot]; i++)
                    {
                        presets[y] = s[i + presetStart].ToString();
                        alteredPreset = alteredPreset + presets[y] + ",";
                        y++;
                    }
                    if (alteredPreset.EndsWith(","))
                    {
                        alteredPreset = alteredPreset.Substring(0, alteredPreset.Length - 1);
                    }


                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if(settingType == (int)DataTypeEnum.latComp)

            {
                try
                {
                    List<int> entries = new List<int>();
                    // The byte at valueSpot is a count n. The loop reads n signed 4-byte entries,
                    // at valueSpot + 1, + 5 and so on. For example, n = 2 reads the entries at
                    // offsets 1 and 5.
                    for (int i = 1; i < s[valueSpot]*4; i += 4)
                    {
                        int entry = BitConverter.ToInt32(new byte[] { s[i + valueSpot], s[i + valueSpot + 1], s[i + valueSpot + 2], s[i + valueSpot + 3] }, 0);
                        entries.Add(entry);
                    }

                    alteredValue = string.Join<int>(",", entries);
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if (settingType == (int)DataTypeEnum.u32DropDown || settingType == (int)DataTypeEnum.int32_IP)
            {
                try
                {
                    // n unsigned 4-byte entries follow the count byte. c records the index just
                    // past the last entry, which is where the preset entries begin.
                    string[] temp = new string[s[valueSpot]];
                    int b = 0;
                    int c = 0;
                    for (int i = 1; i < s[valueSpot]*4; i+=4)
                    {
                        uint temp_2 = BitConverter.ToUInt32(new byte[] { s[i + valueSpot], s[i + valueSpot + 1], s[i + valueSpot + 2], s[i + valueSpot + 3] }, 0);
                        temp[b] = "0x" + temp_2.ToString("X8");
                        if(temp_2 != 0)
                        {
                            alteredValue = alteredValue + temp[b] + ",";
                        }
                        
                        b++;
                        c = i + valueSpot + 4;
                    }
                    // The value is rebuilt from every entry, zeros included. For example, one
                    // entry of 0xABCD gives "0x0000ABCD".
                    alteredValue = string.Join(",", temp);
                    string[] temp3 = new string[s[valueSpot]];

                    b = 0;
                    // The preset entries are read from c. They are written as 8 hex digits without
                    // the "0x" prefix. With n = 0, c stays 0 and no entries are read.
                    for (int i = 0; i < s[valueSpot] * 4; i += 4)
                    {
                        uint temp_3 = BitConverter.ToUInt32(new byte[] { s[i + c], s[i + c + 1], s[i + c + 2], s[i + c + 3] }, 0);
                        temp3[b] = temp_3.ToString("X8");
                        if (temp_3 != 0)
                        {
                            alteredPreset = alteredPreset + temp3[b] + ",";
                        }
                        b++;
                    }
                    alteredPreset = string.Join(",", temp3);
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            if (settingType == (int)DataTypeEnum.comboBox)
            {
                try
                {
                    Array.Resize(ref sixTeen1, 1);
                    Array.Resize(ref sixTeen2, 1);
                    sixTeen1 = new byte[1] { s[valueSpot] };
                    sixTeen2 = new byte[1] { s[valueSpot + 1] };
                    alteredValue = Convert.ToUInt32(sixTeen1[0]).ToString();
                    alteredPreset = Convert.ToUInt32(sixTeen2[0]).ToString();
                    // comboBox values go to Settings only when the module has a setting with this
                    // ID. Otherwise they go down the Configs path, where bValue is set as well.
                    process = modu.Settings.Exists(x => x.ID == blockId);

                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            //Colour Type
            if (settingType == (int)DataTypeEnum.Colour ||
                settingType == (int)DataTypeEnum.multiColour)

            {
                try
                {
                    sixTeen1 = new byte[4] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] };
                    sixTeen2 = new byte[4] { s[valueSpot + 4], s[valueSpot + 5], s[valueSpot + 6], s[valueSpot + 7] };
                    // Only the first four bytes are read as an ARGB integer, and both value and
                    // preset take that colour's text.
                    ColourType cc = new ColourType(Color.FromArgb(BitConverter.ToInt32(sixTeen1, 0)));

                    alteredValue = cc.ToString();
                    alteredPreset = cc.ToString();


                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }

            }

            if (settingType == (int)DataTypeEnum.colour16 || settingType == (int)DataTypeEnum.multiColour16)
            {
                try
                {
                    List<ushort> temp = new List<ushort>();

                    // The byte at valueSpot is a count n. The loop reads n 2-byte entries from
                    // valueSpot + 1, at odd offsets 1, 3 and so on. For example, n = 3 gives three
                    // comma-joined numbers.
                    for (int i = 1; i < s[valueSpot] * 2; i += 2)
                    {
                        ushort temp_4 = BitConverter.ToUInt16(new byte[] { s[i + valueSpot], s[i + valueSpot + 1] }, 0);
                        temp.Add(temp_4);
                    }

                    alteredValue = string.Join<ushort>(",", temp);
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            if (settingType == (int)DataTypeEnum.multiColourRw)
            {
                try
                {
                    List<ushort> temp = new List<ushort>();

                    // Same layout as colour16: a count byte followed by that many 2-byte unsigned
                    // entries.
                    for (int i = 1; i < s[valueSpot] * 2; i += 2)
                    {
                        ushort temp_5 = BitConverter.ToUInt16(new byte[] { s[i + valueSpot], s[i + valueSpot + 1] }, 0);
                        temp.Add(temp_5);
                    }

                    alteredValue = string.Join<ushort>(",", temp);
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if (settingType == (int)DataTypeEnum.img16)
            {
                try
                {
                    List<ushort> temp = new List<ushort>();

                    // img16 uses the same count-and-entries layout, and the numbers are joined
                    // into one comma-separated value.
                    for (int i = 1; i < s[valueSpot] * 2; i += 2)
                    {
                        ushort temp_6 = BitConverter.ToUInt16(new byte[] { s[i + valueSpot], s[i + valueSpot + 1] }, 0);
                        temp.Add(temp_6);
                    }

                    alteredValue = string.Join<ushort>(",", temp);
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }
            if (settingType == (int)DataTypeEnum.quad)
            {
                try
                {
                    sixTeen1 = new byte[2] { s[valueSpot], s[valueSpot + 1] };
                    // The quad value is the first two bytes read signed.
                    alteredValue = BitConverter.ToInt16(sixTeen1, 0).ToString();

                    alteredPreset = BitConverter.ToInt32(sixTeen2, 0).ToString();
                    process = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            //string as bytes
            if (settingType == (int)DataTypeEnum.data)
            {

                try
                {
                    // A 32-bit length is followed by that many raw bytes, stored in bValue and as
                    // Base64 text; a block that is no setting goes on to the config of its ID.
                    int lengthToCopy = BitConverter.ToInt32(new byte[] { s[valueSpot], s[valueSpot + 1], s[valueSpot + 2], s[valueSpot + 3] }, 0);
                    sixTeen1 = new byte[lengthToCopy];
                    Array.Copy(s, valueSpot + 4, sixTeen1, 0, lengthToCopy);
                    alteredbValue = sixTeen1;

                    alteredValue = Convert.ToBase64String(alteredbValue);

                    process = modu.Settings.Exists(x => x.ID == blockId);

                }
                catch (Exception ex)
                {
                    Logging.WriteLogAsync(ex);
                }
            }

            //if we need to process this setting
            if (process)
            {
                // On the Settings path value, preset and bValue are all overwritten. For most
                // types bValue becomes the empty array set at the start, so only data blocks keep
                // raw bytes.
                Config found = modu.Settings.Find(x => x.ID == blockId);
                if (found != null)
                {
                    found.value = alteredValue;
                    found.preset = alteredPreset;
                    found.bValue = alteredbValue;
                    found.parentModule = modu;
                }
                else
                {
                    // setting not found, converting to obselete
                    Config config = new Config
                    {
                        ID = blockId,
                        name = blockName,
                        value = alteredValue,
                        preset = alteredPreset,
                        bValue = alteredbValue,
                        parentModule = modu

                    };
                    // Blocks with an ID the module no longer defines are kept in Obselete with
                    // their decoded text, so their data is not lost.
                    modu.Obselete.Add(config);
                }
            }
            else
            {
                // On the Configs path only value and preset are written here. bValue is set only
                // for the comboBox and data cases further down.
                Config found = modu.Configs.Find(x => x.ID == blockId);
                if (found != null)
                {
                    found.value = alteredValue;
                    found.preset = alteredPreset;

                    found.parentModule = modu;

                    //Addressing
                    if (string.IsNullOrEmpty(alteredValue) == false && alteredValue != "65535" && alteredValue != "0xFFFFFFFF")
                    {
                        // A config is added to a collection only when its value is neither empty,
                        // nor "65535", nor "0xFFFFFFFF". The block's setting type picks the
                        // collection, and CheckForUsage later reads these collections to decide
                        // which producer configs stay.
                        if (settingType == (int)DataTypeEnum.boolean)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            // Each entry keeps the config along with its config ID and the module
                            // ID, so lookups can match a config to its own module.
                            AddressCollection.configList.Add(add);
                        }
                        if (settingType == (int)DataTypeEnum.consPoolIn)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            AddressListCollection.configList.Add(add);
                        }
                        if (settingType == (int)DataTypeEnum.consumerU32In)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            // consumerU32In blocks are recorded in this collection, which
                            // CheckForUsage does not read.
                            ProducerAudioCollection.configList.Add(add);
                        }
                        if (settingType == (int)DataTypeEnum.consumerList16)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ConsumerListAudioCollection.configList.Add(add);
                        }
                        if (settingType == (int)DataTypeEnum.consumer)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ConsumerU32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerU32)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ProducerU32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerIm32u32)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            // producerIm32u32 blocks are recorded in this collection, which
                            // CheckForUsage reads for producerPwm32 configs.
                            ConsumerPWM32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerPwm32)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ProducerPWM32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerOli32)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            // producerOli32 blocks are recorded in this collection. CheckForUsage
                            // tests producerOli32 configs against it as well as against
                            // ProducerOLI32ListCollection.
                            ConsumerOLI32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerIm32oli32)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ProducerOLI32ListCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.producerColour)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            // producerColour blocks are recorded here, and citcomRGB blocks in
                            // ProducerColourCollection below.
                            ConsumerColourCollection.configList.Add(add);

                        }
                        if (settingType == (int)DataTypeEnum.citcomRGB)
                        {
                            ConfigForAddressing add = new ConfigForAddressing
                            {
                                config = found,
                                ConfigID = found.ID,
                                ModuleID = mod.ID
                            };
                            ProducerColourCollection.configList.Add(add);
                        }
                        if (settingType == (int)DataTypeEnum.comboBox || settingType == (int)DataTypeEnum.data)
                        {
                            // comboBox and data configs also get bValue, but only when the value
                            // passed the unset test above.
                            found.value = alteredValue;
                            found.preset = alteredPreset;
                            found.bValue = alteredbValue;
                            found.parentModule = modu;
                        }

                    }

                }
                else
                {
                    // setting not found, converting to obselete
                    Config config = new Config
                    {
                        ID = blockId,
                        name = blockName,
                        value = alteredValue,
                        preset = alteredPreset,
                        bValue = alteredbValue,
                        parentModule = modu
                    };
                    modu.Obselete.Add(config);
                }


            }
            // Hardware Index is written to its config whichever path it took, and only when a
            // config with this ID exists.
            if (blockName == "Hardware Index")
            {
                Config found = modu.Configs.Find(x => x.ID == blockId);
                if (found != null)
                {
                    found.value = alteredValue;
                    found.preset = alteredPreset;
                    found.parentModule = modu;
                }
            }
            return modu;
        }
        /// <summary>
        /// Returns true if the config appears in either of the two collections paired with its
        /// type. Types other than producer, producerU32, producerPwm32, producerOli32 and
        /// producerColour always return false.
        /// </summary>
        private bool CheckForUsage(Module selected, Config selectedConfig)
        {
            // The same module and config ID pair is tested against two collections per type. A hit
            // in either one counts as used.
            bool found = false;
            bool foundtype = false;
            if (selectedConfig.typeEnum == DataTypeEnum.producer)
            {
                foundtype = AddressCollection.configList.Any(x => x.ConfigID == selectedConfig.ID && x.ModuleID == selected.ID);
                found = AddressListCollection.configList.Any(x => x.ConfigID == selectedConfig.ID && x.ModuleID == selected.ID);
            }
            if (selectedConfig.typeEnum == DataTypeEnum.producerU32)
            {
                found = ProducerU32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
                foundtype = ConsumerU32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
            }
            if (selectedConfig.typeEnum == DataTypeEnum.producerPwm32)
            {
                found = ProducerPWM32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
                foundtype = ConsumerPWM32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
            }
            if (selectedConfig.typeEnum == DataTypeEnum.producerOli32)
            {
                found = ProducerOLI32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
                foundtype = ConsumerOLI32ListCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
            }

            if (selectedConfig.typeEnum == DataTypeEnum.producerColour)
            {
                found = ProducerColourCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
                foundtype = ConsumerColourCollection.configList.Any(x => x.ModuleID == selected.ID && x.ConfigID == selectedConfig.ID);
            }

            // The non-short-circuit OR returns true when either flag is set. Both lookups have
            // already run by this point.
            return found | foundtype;
        }

        /// <summary>
        /// Fills the drop-down choices of each conPoint setting from the CAN library. For the
        /// chosen conpoint it rebuilds the module's producer configs: it stores the conpoint's
        /// binary, drops configs 0 and 64 when they hold a value, removes producer configs that
        /// CheckForUsage finds unused, and adds the conpoint's functions.
        /// </summary>
        private void ProcessConpoint(Module m)
        {
            // Each call appends the full conpoint list to enumPairs. This runs once per loaded
            // module, after all of its blocks.
            foreach (var config in m.Settings.Where(x => x.typeEnum == DataTypeEnum.conPoint))
            {
                config.enumPairs ??= new List<enumPairType>();

                foreach (var conPoint in Globals.CANLib.conpoints)
                {
                    //get the manufacturer
                    string makeName = "";
                    var make = Globals.CANLib.makes.Find(y => y.ID == conPoint.Make);
                    if (make != null)
                    {
                        // The make name is followed by a space, so a choice reads as make plus
                        // conpoint name. Without a matching make, only the name is shown.
                        makeName = make.Name + " ";
                    }
                    enumPairType pair = new()
                    {
                        description = makeName + conPoint.Name,
                        value = conPoint.ID
                    };
                    config.enumPairs.Add(pair);
                }

                // Convert.ToInt32 of a null value gives 0. Text that is not a number throws, and
                // the caller logs it.
                int conPointId = Convert.ToInt32(config.value);
                // The setting's value is matched against conpoint IDs. A value with no matching
                // conpoint, or a match with empty Details, leaves the configs unchanged.
                var item = Globals.CANLib.conpoints.Find(x => x.ID == conPointId);

                if (item != null && !string.IsNullOrEmpty(item.Details))
                {
                    // Config 220 receives the conpoint's binary both as bytes and as Base64 text.
                    // Nothing below runs if the module has no config 220.
                    var itemConvertedToConfig = m.Configs.Find(x => x.ID == 220);
                    if (itemConvertedToConfig != null)
                    {
                        itemConvertedToConfig.bValue = item.Bin;
                        itemConvertedToConfig.value = Convert.ToBase64String(item.Bin);


                        var consumerNum = m.Configs.Find(x => x.ID == 0);
                        var producerNum = m.Configs.Find(x => x.ID == 64);

                        // Configs 0 and 64 are removed only when they hold a value. An empty one
                        // stays.
                        if (consumerNum != null)
                        {
                            var consumerIndex = m.Configs.IndexOf(consumerNum);
                            if (!string.IsNullOrEmpty(consumerNum.value))
                            {
                                m.Configs.RemoveAt(consumerIndex);
                            }
                        }
                        if (producerNum != null)
                        {
                            var producerIndex = m.Configs.IndexOf(producerNum);
                            if (!string.IsNullOrEmpty(producerNum.value))
                            {
                                m.Configs.RemoveAt(producerIndex);
                            }
                        }

                        // Remove Unused types
                        List<int> removeItem = new();
                        // IDs are gathered first and removed afterwards, because removing from
                        // m.Configs while the foreach walks it would throw.
                        foreach (var configItem in m.Configs)
                        {
                            if (!CheckForUsage(m, configItem))
                            {
                                // Define types that need to be removed
                                if (configItem.typeEnum == DataTypeEnum.producer ||
                                    configItem.typeEnum == DataTypeEnum.producerOli32 ||
                                    configItem.typeEnum == DataTypeEnum.producerPwm32 ||
                                    configItem.typeEnum == DataTypeEnum.producerU32 ||
                                    configItem.typeEnum == DataTypeEnum.producerColour)
                                {
                                    removeItem.Add(configItem.ID);
                                }
                            }
                        }
                        foreach (int id in removeItem)
                        {
                            // Find returns the first config with the ID. With duplicate IDs, each
                            // listed ID removes one more of them in list order.
                            int index = m.Configs.IndexOf(m.Configs.Find(x => x.ID == id));
                            m.Configs.RemoveAt(index);
                        }
                        // The conpoint's functions are added as configs when missing. IDs 0 to 63
                        // become producer and the rest producerU32, matching the CAN flag rule.
                        foreach (var function in item.Functions)
                        {
                            // A function whose ID already exists as a config is skipped, so
                            // configs kept by the pruning step are not duplicated.
                            if (m.Configs.Find(y => y.ID == function.ID) == null)
                            {

                                Config rr = new()
                                {
                                    ID = function.ID,
                                    name = function.Name,
                                    typeEnum = (function.ID >= 0 && function.ID < 64) ? DataTypeEnum.producer : DataTypeEnum.producerU32,
                                    parent = 255,
                                    userLevel = 255,
                                    help = String.IsNullOrEmpty(function.Notes) == false ? function.Notes : ""
                                };
                                m.Configs.Add(rr);
                            }
                        }
                    }
                }
            }
        }
    }
}
