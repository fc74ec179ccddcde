using System;
using System.IO;
using Newtonsoft.Json;
using Standby;

namespace OBNOVO
{
    /// <summary>
    /// Reads the JSON definition files. Each loader gives null and the error text in result when
    /// the JSON does not parse; result is empty on success.
    /// </summary>
    public static class JsonOperations
    {
        /// <summary>
        /// Takes either JSON text or the name of a file under the Files folder's json folder
        /// (then jsonFileName is its full path).
        /// </summary>
        public static JSONModule GetOriginalModuleObject(string valueOrFileName, out string result, out string jsonFileName)
        {
            jsonFileName = "";
            string json = valueOrFileName;
            if (!valueOrFileName.TrimStart().StartsWith("{"))
            {
                jsonFileName = Path.Combine(Globals.GetFilesDirectoryPath(), "json", valueOrFileName);
                try
                {
                    json = File.ReadAllText(jsonFileName);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    result = e.Message;
                    return null;
                }
            }
            return Parse<JSONModule>(json, out result);
        }

        public static StandbyButtonObjects.ButtonObjectJSON GetButtonObjectJsonObject(string json, out string result, out string jsonFileName)
        {
            jsonFileName = "";
            return Parse<StandbyButtonObjects.ButtonObjectJSON>(json, out result);
        }

        public static StandbyColourPalette GetColourPalleteJsonObject(string json, out string result, out string jsonFileName)
        {
            jsonFileName = "";
            return Parse<StandbyColourPalette>(json, out result);
        }

        public static StandbyButtonSymbols GetButtonSymbolsJsonObject(string json, out string result, out string jsonFileName)
        {
            jsonFileName = "";
            return Parse<StandbyButtonSymbols>(json, out result);
        }

        private static T Parse<T>(string json, out string result)
        {
            try
            {
                result = "";
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException e)
            {
                result = e.Message;
                return default(T);
            }
        }
    }
}
