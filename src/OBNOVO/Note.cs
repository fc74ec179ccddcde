/*
 * Holds a note's text with the ID of its module and a length in bytes, as three plain get/set
 * properties with no checks.
 */
namespace OBNOVO
{
    public class Note
    {
        private int _moduleId;
        public int ModuleId
        {
            get
            {
                return _moduleId;
            }
            set
            {
                _moduleId = value;
            }
        }
        /// <summary>
        /// Set apart from NoteString; nothing here keeps it equal to the text's length.
        /// </summary>
        private int _lengthInBytes;
        public int LengthInBytes
        {
            get
            {
                return _lengthInBytes;
            }
            set
            {
                _lengthInBytes = value;
            }
        }
        private string _noteString;
        public string NoteString
        {
            get
            {
                return _noteString;
            }
            set
            {
                _noteString = value;
            }
        }
    }
}
