/*
 * Holds a siren description read from JSON: a list of numbered, named tones plus a Base64 text
 * field carrying the binary data, which GetBinaryData turns back into bytes.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace OBNOVO
{
    class SirenFile
    {
        public List<ToneInfo> ToneInfos { get; set; }
        public string Binary { get; set; }

        public static SirenFile ReadSirenFile(string filejson)
        {
            return JsonSerializer.Deserialize<SirenFile>(filejson);
        }

        /// <summary>
        /// Decodes the whole Binary field at once; Convert.FromBase64String throws FormatException
        /// if the text is not valid Base64.
        /// </summary>
        public byte[] GetBinaryData()
        {
            return System.Convert.FromBase64String(this.Binary);
        }

        public class ToneInfo
        {
            public ushort ID { get; private set; }
            public string Name { get; private set; }
            public ToneInfo(ushort id, string name)
            {
                this.ID = id;
                this.Name = name;
            }
        }
    }
}
