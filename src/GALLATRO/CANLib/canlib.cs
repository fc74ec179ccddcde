/*
 * Keeps a local, signed XML library of CAN makes, flags and connection points up to date and loads
 * it into memory. IsUpdateAvailable compares the TimeStamp attribute of a downloaded timestamp XML
 * with the saved one. GetUpdate downloads the library, verifies its RSA XML signature, fetches the
 * timestamp XML again and copies both over the local paths. ReadXML parses the local library into
 * the flags, makes and conpoints lists, drops CAN_AWAKE flags and raises CANLibUpdated. The URL
 * and path properties must be set before these calls, and the update methods append to the log
 * file as they go.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace GALLATRO.CANLib {
  public class CANLib {
    /// <summary>
    /// Matching against this name ignores case, so a flag named "can_awake" is removed as well.
    /// </summary>
    private const string UnusedFlagName_CAN_AWAKE = "CAN_AWAKE";
    private string canlib_url;
    private string canlib_ts_url;
    private string _CanlibFilePath;
    private string _TimestampFilePath;
    private string _LogFilePath;
        /// <summary>
        /// Filled only by ReadXML from the CANLIB TimeStamp attribute read as DateTime ticks; stays
        /// DateTime.MinValue until then.
        /// </summary>
        private DateTime _timeStamp;

    public string CANLibURL { get => canlib_url; set => canlib_url = value; }
    public string CANLibTimestampURL { get => canlib_ts_url; set => canlib_ts_url = value; }
    public string CANLibFilePath { get => _CanlibFilePath; set => _CanlibFilePath = value; }
    public string TimestampFilePath { get => _TimestampFilePath; set => _TimestampFilePath = value; }
    public string LogFilePath { get => _LogFilePath; set => _LogFilePath = value; }
    public DateTime LibraryTimeStamp { get => _timeStamp; }

    /// <summary>
    /// Removes each flag whose name equals CAN_AWAKE in any letter case; the null-conditional check
    /// keeps null entries and null names instead of throwing.
    /// </summary>
    private void RemoveUnusedSignals () {
      if (flags == null || flags.Count == 0) {
        return;
        }
      flags.RemoveAll (x => string.Equals (x?.Name, UnusedFlagName_CAN_AWAKE, StringComparison.OrdinalIgnoreCase));
      }

    public List<canlib_const> flags { get; private set; } = new List<canlib_const> ();
    public List<canlib_const> makes { get; private set; } = new List<canlib_const> ();
    public List<canlib_conpoint> conpoints { get; private set; } = new List<canlib_conpoint> ();

    /// <summary>
    /// Raised at the end of every ReadXML call, including when the library file does not exist and
    /// nothing was loaded.
    /// </summary>
    public event EventHandler CANLibUpdated;

    public CANLib () { }

    /// <summary>
    /// Only stores URLs and paths; TimestampFilePath is not among them and must be assigned through
    /// its property before an update check or download.
    /// </summary>
    public CANLib (string CANLibURL, string CANLibTimeStampURL, string CANLibFilePath, string LogFilePath) {
      canlib_url = CANLibURL;
      canlib_ts_url = CANLibTimeStampURL;
      _CanlibFilePath = CANLibFilePath;
      _LogFilePath = LogFilePath;
      }

    /// <summary>
    /// Appends one line of local time, a tab and the text; the update methods call this throughout,
    /// so LogFilePath must name a writable file before they run.
    /// </summary>
    private void Log (string info) {
      File.AppendAllText (_LogFilePath, DateTime.Now.ToString () + "\t" + info + "\r\n");
      }

    /// <summary>
    /// Checks the file's XML signature against a fixed RSA public key. Any exception while loading
    /// or verifying is logged, shown in a message box and returned as false; a signature that loads
    /// but does not match returns false with no message.
    /// </summary>
    private bool ValidateCANLibFile (string filePath) {
      try {
        CspParameters cspParams = new CspParameters { KeyContainerName = "CANLIB_XML2" };
        RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider (cspParams);
        // The imported key is not kept in the named container once the provider is released.
        rsaProvider.PersistKeyInCsp = false;
        rsaProvider.FromXmlString ("<RSAKeyValue><Modulus>n/VXGeQeu/bEkBW+Q9jNe5BMgu9vVqW/13Eg/9d2Syrlk7KroA5b8Y6l2RE5YH0yTly3DirffsqeKEcJef5EPw54bBkleEaExBCLKumUQh5BaK4z+uc9Hjc96fBQ9qiKYLdNG3Eb2H8wPCd4I7YvjB7aSioEFsTM8Z6o/4dhNvE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
        // Whitespace must stay exactly as signed, because the signed digest covers it and
        // normalizing it would make a valid file fail verification.
        XmlDocument testCAN = new XmlDocument { PreserveWhitespace = true };
        testCAN.Load (filePath);
        return VerifyXml (testCAN, rsaProvider);
        }
      catch (Exception ex) {
        Log ("Signature Check Error: " + ex.ToString ());
        MessageBox.Show (ex.ToString ());
        return false;
        }
      }

    /// <summary>
    /// Requires exactly one Signature element anywhere in the document: none, or two or more, throw
    /// CryptographicException, which ValidateCANLibFile turns into false. Otherwise
    /// SignedXml.CheckSignature decides the result with the given key.
    /// </summary>
    private static bool VerifyXml (XmlDocument xmlDoc, RSA key) {
      // Check arguments.
      if (xmlDoc == null)
        throw new ArgumentException ("xmlDoc");
      if (key == null)
        throw new ArgumentException ("key");

      // Create a new SignedXml object and pass it
      // the XML document class.
      SignedXml signedXml = new SignedXml (xmlDoc);

      // Find the "Signature" node and create a new
      // XmlNodeList object.
      XmlNodeList nodeList = xmlDoc.GetElementsByTagName ("Signature");

      // Throw an exception if no signature was found.
      if (nodeList.Count <= 0) {
        throw new CryptographicException
            ("Verification failed: No Signature was found in the document.");
        }

      // This example only supports one signature for
      // the entire XML document.  Throw an exception
      // if more than one signature was found.
      if (nodeList.Count >= 2) {
        throw new CryptographicException
            ("Verification failed: More that one signature was found for the document.");
        }

      // Load the first <signature> node.
      signedXml.LoadXml ((XmlElement)nodeList [0]);

      // Check the signature and return the result.
      return signedXml.CheckSignature (key);
      }

    /// <summary>
    /// Returns true when the remote timestamp is strictly newer than the saved one, or when no
    /// saved timestamp file exists; a failed download or an XmlException while parsing returns
    /// false, so no update is offered.
    /// </summary>
    public bool IsUpdateAvailable () {
      // If file doesn't exist, force update
      if (!File.Exists (_TimestampFilePath)) {
        return true;
        }

      string xmlContent = "";
      try {
        WebClient xmlClient = new WebClient {
          Encoding = Encoding.UTF8
          };

        xmlContent = xmlClient.DownloadString (canlib_ts_url);
        Log ("CANLib Ver File Received");
        }
      catch (Exception ex) {
        Log ("Canlib TimeStamp Err : " + ex.Message);
        return false;
        }

      string tempPath = Path.GetTempPath ();
      File.WriteAllText (Path.Combine (tempPath, tempPath, "dl_cl_ts.xml"), xmlContent);
      Log ("CANLib Ver File Saved");

      long newTimeStamp, oldTimeStamp;
      try {
        newTimeStamp = ReadTimestamp (xmlContent);
        oldTimeStamp = ReadTimestamp (File.ReadAllText (_TimestampFilePath));
        }
      catch (XmlException ex) {
        Log ("Canlib TimeStamp Err : " + ex.Message);
        return false;
        }

      // Example: remote 1200 against saved 1100 gives true; 1100 against 1100 gives false, which
      // is the case right after a successful GetUpdate.
      if (newTimeStamp > oldTimeStamp) {
        Log ("CANLib Ver File Is Newer");
        return true;
        }
      else {
        Log ("CANLib Ver File Is NOT Newer");
        return false;
        }
      }

    /// <summary>
    /// Runs the blocking check on a thread-pool thread so a UI caller can await it.
    /// </summary>
    public async Task<bool> IsUpdateAvailableAsync () {
      return await Task.Run<bool> (IsUpdateAvailable);
      }

    /// <summary>
    /// Scans for a CANLIB element with attributes and reads its TimeStamp: an empty value keeps
    /// scanning, while a missing one stops the scan with null. Malformed XML throws XmlException to
    /// the caller.
    /// </summary>
    public static long ReadTimestamp (string xmlString) {
      string timeStampString = "";
      using (XmlReader xmlR = XmlReader.Create (new StringReader (xmlString))) {
        while (xmlR.Read ()) {
          if (xmlR.NodeType == XmlNodeType.Element) {
            if (xmlR.Name == "CANLIB" && xmlR.HasAttributes) {
              timeStampString = xmlR.GetAttribute ("TimeStamp");
              if (timeStampString != "") {
                break;
                }
              }
            }
          }
        }
      long newTimeStamp = -1;
      // long.TryParse sets the out value to 0 when it fails, so a missing or non-numeric TimeStamp
      // yields 0 rather than the initial -1.
      long.TryParse (timeStampString, out newTimeStamp);
      return newTimeStamp;
      }

    /// <summary>
    /// Blocking update that returns false at the first failing stage, with each failure logged. The
    /// local files are untouched until the final copy stage. The in-memory lists are not reloaded
    /// here; ReadXML must be called afterwards.
    /// </summary>
    public bool GetUpdate (System.Net.DownloadProgressChangedEventHandler ProgressHandler) {
      string file_name = Path.Combine (Path.GetTempPath (), "dl_cl.txt");

      // Removes a leftover download, so if this run produces no file the read below fails instead
      // of using an old copy.
      if (File.Exists (file_name)) {
        File.Delete (file_name);
        }

      long newTimeStamp = -1;

      // Try to download
      try {
        WebClient client = new WebClient ();
        client.DownloadProgressChanged += ProgressHandler;
        client.Encoding = Encoding.UTF8;

        client.DownloadFileAsync (new Uri (canlib_url), file_name);

        // DownloadFileAsync returns at once; polling IsBusy every millisecond turns it into a
        // blocking wait while the progress handler still receives events.
        while (client.IsBusy) {
          System.Threading.Thread.Sleep (1);
          }
        Log ("Canlib File Saved: " + file_name);
        // This timestamp comes from the downloaded library itself and is used only in the final
        // log line.
        newTimeStamp = ReadTimestamp (File.ReadAllText (file_name));
        }
      catch (Exception ex) {
        Log ("Canlib Err : " + ex.Message);
        return false;
        }

      // Make sure file passes signature test
      if (!ValidateCANLibFile (file_name)) {
        Log ("Canlib Signature Fail");
        return false;
        }
      Log ("Canlib Signature OK");

      // Get Time Stamp of update file
      string xmlContent = "";
      // The timestamp XML is downloaded again here, independently of any earlier IsUpdateAvailable
      // call, and saved to a temp file for the copy below.
      try {
        WebClient xmlClient = new WebClient {
          Encoding = Encoding.UTF8
          };

        xmlContent = xmlClient.DownloadString (canlib_ts_url);
        Log ("CANLib Ver File Received");
        }
      catch (Exception ex) {
        Log ("Canlib TimeStamp Err : " + ex.Message);
        return false;
        }

      string temp_ts_name = Path.Combine (Path.GetTempPath (), "dl_cl_ts.xml");
      File.WriteAllText (temp_ts_name, xmlContent);

      // Try to convert to final file
      try {
        // A logged -1 means no saved timestamp file existed before this update.
        long oldTimeStamp = -1;
        if (File.Exists (_TimestampFilePath)) {
          oldTimeStamp = ReadTimestamp (File.ReadAllText (_TimestampFilePath));
          }
        // The library is copied before the timestamp, so if the library copy throws, the old
        // timestamp stays and IsUpdateAvailable will still report the update.
        File.Copy (file_name, _CanlibFilePath, true);
        File.Copy (temp_ts_name, _TimestampFilePath, true);
        Log ("Canlib Updated from " + oldTimeStamp.ToString () + " to " + newTimeStamp.ToString ());
        return true;
        }
      catch (Exception ex) {
        Log ("Canlib Conv2 Err : " + ex.Message);
        return false;
        }
      }

    /// <summary>
    /// Runs GetUpdate on a thread-pool thread so a UI caller can await it.
    /// </summary>
    public async Task<bool> GetUpdateAsync (System.Net.DownloadProgressChangedEventHandler ProgressHandler) {
      return await Task.Run<bool> (() => {
        return GetUpdate (ProgressHandler);
        });
      }

    /// <summary>
    /// Parses the local library, if present, with a forward-only reader, appending to the existing
    /// makes, flags and conpoints lists rather than replacing them.
    /// </summary>
    public void ReadXML () {
      int maxMake = -1;
      int maxID = -1;
      int maxBlocksize = 0;

      if (File.Exists (CANLibFilePath)) {
        // Process XML file
        byte maxFlag = 0;
        using (XmlReader reader = XmlReader.Create (CANLibFilePath)) {
          bool correctXML = false;
          bool readingConpoint = false;
          // 0 looks for CANLIB, 1 reads MAKE, FLAG and CONPOINT children, 2 reads FUNCTION
          // elements of the open CONPOINT; end tags step back one level.
          byte xmlState = 0;
          canlib_conpoint newConpoint = null;
          while (reader.Read ()) {
            switch (reader.NodeType) {
              case XmlNodeType.Element: {
                  switch (xmlState) {
                    case (0): // Search for "CANLIB" section
                      if (reader.Name == "CANLIB") {
                        ++xmlState;
                        correctXML = true;
                        if (reader.HasAttributes) // Get time stamp
                        {
                          // A non-numeric TimeStamp throws out of ReadXML here, since this
                          // conversion is outside any try.
                          _timeStamp = new DateTime (Convert.ToInt64 (reader.GetAttribute ("TimeStamp")));
                          }
                        }
                      break;
                    case (1): // Search for either FLAG or CONPOINT inside CANLIB section
                      if (correctXML) {
                        switch (reader.Name) {
                          case ("MAKE"):
                            // MAKE must be self-closing with exactly two attributes, read by
                            // position (name, then hex ID); entries that fail to parse are skipped
                            // by the empty catch.
                            if (reader.IsEmptyElement && reader.AttributeCount == 2) {
                              try {
                                string name = reader.GetAttribute (0);
                                // Drops the first two characters before parsing base 16, so "0x1F"
                                // gives 31.
                                string id = reader.GetAttribute (1).Substring (2);
                                byte tempid = Convert.ToByte (id, 16);
                                makes.Add (new canlib_const (null, tempid, name, null, ""));
                                }
                              catch { }
                              }
                            break;
                          case ("FLAG"):
                            // FLAG attributes are read by name; Unit and Notes may be absent and
                            // stay null. A missing or non-hex ID, or one above 0xFF, throws inside
                            // the try and that flag is skipped.
                            if (reader.IsEmptyElement && reader.AttributeCount >= 2) // Empty FLAG using attributes for data, just read content and move on
                            {
                              try {
                                string name = reader.GetAttribute ("Name");
                                string id = reader.GetAttribute ("ID");
                                string unit = reader.GetAttribute ("Unit");
                                string notes = reader.GetAttribute ("Notes");
                                byte tempid = Convert.ToByte (id.Substring (2), 16);
                                flags.Add (new canlib_const (null, tempid, name, notes, unit));
                                if (maxFlag < tempid) {
                                  maxFlag = tempid;
                                  }
                                }
                              catch { }
                              }
                            break;
                          case ("CONPOINT"):
                            // CONPOINT must have content and at least three attributes; it opens
                            // state 2, and newConpoint collects FUNCTION children until the next
                            // end tag.
                            if (!reader.IsEmptyElement && reader.AttributeCount >= 3) // Conpoint needs attributes and functions inside
                            {
                              string name = reader.GetAttribute ("Name");
                              // These conversions are outside any try, so a bad MHEID, Make or
                              // Binary attribute throws out of ReadXML; Make is parsed as decimal,
                              // unlike the hex IDs.
                              int id = Convert.ToInt16 (reader.GetAttribute ("MHEID"));
                              byte make = Convert.ToByte (reader.GetAttribute ("Make"));
                              string detail = reader.GetAttribute ("Details");
                              byte [] bin = Convert.FromBase64String (reader.GetAttribute ("Binary"));
                              if (bin.Length > maxBlocksize) {
                                maxBlocksize = bin.Length;
                                }
                              // Passing this as owner lets canlib_const.Name resolve unnamed
                              // functions through flags.
                              newConpoint = new canlib_conpoint (this, make, id, name, detail, bin);

                              readingConpoint = true;
                              ++xmlState;
                              }
                            break;
                          }
                        }
                      break;
                    case (2): // Search for functions inside CONPOINT Section
                      if (correctXML && readingConpoint) {
                        if (reader.Name == "FUNCTION" && reader.AttributeCount > 0) {
                          // A FUNCTION without an ID is ignored; an ID that is present but not hex
                          // throws out of ReadXML at the Add below.
                          if (reader.GetAttribute ("ID") != null) // Insure we're on an actual FUNCTION Tag, sometimes XML has an empty line in it
                          {
                            string id = reader.GetAttribute ("ID");
                            string notes = reader.GetAttribute ("Notes");
                            string name = reader.GetAttribute ("Name");
                            string stampString = reader.GetAttribute ("Stamp");
                            long stamp = 0;
                            // A missing or unparsable Stamp counts as 0.
                            if (stampString != null) {
                              try {
                                stamp = Convert.ToInt64 (stampString);
                                }
                              catch {
                                stamp = 0;
                                }
                              }
                            // mru keeps the largest stamp among the conpoint's functions, e.g.
                            // stamps 5, 12 and 7 leave 12; it starts at 0, so negative stamps
                            // never raise it.
                            if (stamp > newConpoint.mru) {
                              newConpoint.mru = stamp;
                              }
                            newConpoint.Functions.Add (new canlib_const (newConpoint, Convert.ToByte (id, 16), name, notes, null, stamp));
                            }
                          }
                        }
                      break;
                    }
                }
                break;
              case XmlNodeType.EndElement: {
                  // Any end tag while a conpoint is open closes it, so FUNCTION elements must be
                  // self-closing, or the conpoint is stored early and the functions after it are
                  // not read.
                  if (readingConpoint) {
                    readingConpoint = false;
                    --xmlState;
                    if (newConpoint != null) {
                      conpoints.Add (newConpoint);
                      if (newConpoint.ID > maxID) {
                        maxID = newConpoint.ID;
                        }
                      if (newConpoint.Make > maxMake) {
                        maxMake = newConpoint.Make;
                        }
                      newConpoint = null;
                      }
                    }
                  else if (correctXML) {
                    correctXML = false;
                    --xmlState;
                    }
                  }
                break;
              }
            }
          }
        }

      // Create & sort conpoint lists by make
      List<List<canlib_conpoint>> makePointers = new List<List<canlib_conpoint>> ();
      for (int i = 0; i < (maxMake + 1); ++i) {
        makePointers.Add (new List<canlib_conpoint> ());
        }
      for (int i = 0; i < conpoints.Count; ++i) {
        makePointers [conpoints [i].Make].Add (conpoints [i]);
        }
      for (int i = 0; i < makePointers.Count; ++i) {
        makePointers [i].Sort ((canlib_conpoint a, canlib_conpoint b) => { return a.Name.CompareTo (b.Name); });
        }

      // CAN_AWAKE flags are removed only after the whole file is parsed, then listeners are
      // notified; both also run when the file is missing.
      RemoveUnusedSignals ();
      CANLibUpdated?.Invoke (this, new EventArgs ());
      }

    }
  }
