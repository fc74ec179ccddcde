/*
 * Keeps notes keyed either by Module objects or by integer module IDs, and converts between the
 * two forms. ToNoteDictionary looks up each integer key in a ModuleCollection by ID.
 * ToRawNoteDictionary turns each Module key back into its ID.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBNOVO
{
    public class NoteDictionary
    {
        private Dictionary<Module, string> _notesDictionary;

        public Dictionary<Module, string> Notes
        {
            get => _notesDictionary;
            set => _notesDictionary = value;
        }

        public NoteDictionary()
        {
            _notesDictionary = new Dictionary<Module, string>();
        }
    }

    public class RawNoteDictionary
    {
        private Dictionary<int, string> _notesDictionary;

        public Dictionary<int, string> Notes
        {
            get => _notesDictionary;
            set => _notesDictionary = value;
        }

        public RawNoteDictionary()
        {
            _notesDictionary = new Dictionary<int, string>();
        }
    }

    public static class NoteExtensions
    {
        public static NoteDictionary ToNoteDictionary(this RawNoteDictionary noteDictionary, ModuleCollection modules)
        {
            var output = new NoteDictionary();
            foreach (var note in noteDictionary.Notes)
            {
                // SingleOrDefault throws InvalidOperationException if two modules share this ID.
                // When no module matches it returns null, and that note is dropped without any
                // error.
                var module = modules.SingleOrDefault(x => x.ID == note.Key);
                if (module != null)
                {
                    output.Notes.Add(module, note.Value);
                }
            }
            return output;
        }

        public static RawNoteDictionary ToRawNoteDictionary(this NoteDictionary noteDictionary)
        {
            var output = new RawNoteDictionary();
            foreach (var note in noteDictionary.Notes)
            {
                // Dictionary.Add throws ArgumentException if two distinct Module keys carry the
                // same ID, so the raw form needs unique IDs.
                output.Notes.Add(note.Key.ID, note.Value);
            }
            return output;
        }
    }
}
