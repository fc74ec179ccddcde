using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace OBNOVO
{
    // The typed values that Config.GetTypeValueObject makes from a setting's value string.
    // ToString gives the value string back: module IDs as "12,15", channel links as "12:0,15:2",
    // colours as "#AARRGGBB".

    public class ColourType : IJSONType
    {
        public Color Colour { get; set; }

        public ColourType(Color colour)
        {
            Colour = colour;
        }

        /// <summary>Reads "#AARRGGBB", "#RRGGBB" or a number holding ARGB.</summary>
        public static ColourType Parse(string value)
        {
            value = (value ?? "").Trim();
            if (value.StartsWith("#"))
            {
                uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
                return new ColourType(Color.FromArgb((int)(value.Length == 7 ? argb | 0xFF000000 : argb)));
            }
            return new ColourType(Color.FromArgb((int)value.ToUint()));
        }

        public IJSONType Clone() => new ColourType(Colour);

        public override string ToString() => "#" + ((uint)Colour.ToArgb()).ToString("X8");
    }

    /// <summary>A link to one module, such as an area or a screen.</summary>
    public class ModuleLinkType : IJSONType
    {
        public Module Module { get; set; }

        public ModuleLinkType(Module module)
        {
            Module = module;
        }

        public IJSONType Clone() => new ModuleLinkType(Module);

        public override string ToString() => (Module?.ID ?? ModuleInfo.ID_NOT_SET).ToString();
    }

    public class buttonGroupType : IJSONType
    {
        public Module[] GroupModules { get; private set; }

        public buttonGroupType(IEnumerable<Module> groups)
        {
            SetGroups(groups);
        }

        public IEnumerable<Module> GetGroups() => GroupModules;

        public void SetGroups(IEnumerable<Module> groups)
        {
            GroupModules = groups.ToArray();
        }

        public void AddModule(Module module)
        {
            if (!GroupModules.Contains(module))
                GroupModules = GroupModules.Concat(new[] { module }).ToArray();
        }

        public IJSONType Clone() => new buttonGroupType(GroupModules);

        public override string ToString() => string.Join(",", GroupModules.Select(m => m.ID));
    }

    public class globalOPFuncIDType : IJSONType
    {
        public Module[] opFuncModules { get; private set; }

        /// <summary>IDs not found in the collection are left out.</summary>
        public globalOPFuncIDType(ushort[] ids, ModuleCollection modules)
        {
            opFuncModules = ids.Select(id => modules?.Find(m => m.ID == id)).Where(m => m != null).ToArray();
        }

        public IEnumerable<Module> GetGlobalOPFunc() => opFuncModules;

        /// <summary>Drops output functions that are no longer in a configuration; true if any went.</summary>
        public bool CleanOPFunc()
        {
            Module[] kept = opFuncModules.Where(m => m.Modules != null).ToArray();
            bool changed = kept.Length != opFuncModules.Length;
            opFuncModules = kept;
            return changed;
        }

        public IJSONType Clone() => new globalOPFuncIDType(new ushort[0], null) { opFuncModules = (Module[])opFuncModules.Clone() };

        public override string ToString() => string.Join(",", opFuncModules.Select(m => m.ID));
    }

    public class globalOPFuncIDChanType : IJSONType
    {
        public struct opFuncModChan
        {
            public Module module;
            public byte channel;
        }

        public opFuncModChan[] GroupModChans { get; private set; }

        public globalOPFuncIDChanType(IEnumerable<opFuncModChan> chans)
        {
            GroupModChans = chans.ToArray();
        }

        /// <summary>Drops links to output functions that are no longer in a configuration; true if any went.</summary>
        public bool CleanOPFunc()
        {
            opFuncModChan[] kept = GroupModChans.Where(c => c.module?.Modules != null).ToArray();
            bool changed = kept.Length != GroupModChans.Length;
            GroupModChans = kept;
            return changed;
        }

        public IJSONType Clone() => new globalOPFuncIDChanType(GroupModChans);

        public override string ToString() => string.Join(",", GroupModChans.Select(c => c.module.ID + ":" + c.channel));
    }

    /// <summary>Light bar colour values of older files; only their type is tested.</summary>
    public class LightBarUnitColour : IJSONType
    {
        public IJSONType Clone() => new LightBarUnitColour();
    }

    public class LightBarUnitColourCorr : IJSONType
    {
        public IJSONType Clone() => new LightBarUnitColourCorr();
    }

    /// <summary>Problems gathered while loading, reported together.</summary>
    public class ErrorList
    {
        public class Error
        {
            public string ErrorText { get; set; }
        }

        public List<Error> Errors { get; } = new List<Error>();

        public bool Exist => Errors.Count > 0;

        public void Add(string errorText)
        {
            Errors.Add(new Error { ErrorText = errorText });
        }
    }
}
