using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OBNOVO
{
    /// <summary>
    /// A packed link address (Converters.getAddress): bit in bits 0-4 and index from bit 5 for
    /// list memory, the slot number in the low 16 bits for 32-bit memories, logging in bit 30 and
    /// NOT in bit 31. Equality leaves out the logging and NOT bits.
    /// </summary>
    public struct address
    {
        private const uint LoggingBit = 1u << 30;
        private const uint NotBit = 1u << 31;

        public uint Value { get; set; }

        /// <summary>Slot of a 32-bit memory address; 0xFFFF when unset.</summary>
        public uint Index => Value & 0xFFFF;

        public uint Logging
        {
            get => (Value & LoggingBit) >> 30;
            set => Value = (Value & ~LoggingBit) | ((value & 1) << 30);
        }

        public uint Not
        {
            get => (Value & NotBit) >> 31;
            set => Value = (Value & ~NotBit) | ((value & 1) << 31);
        }

        public static bool operator ==(address a, address b) => (a.Value & ~(LoggingBit | NotBit)) == (b.Value & ~(LoggingBit | NotBit));
        public static bool operator !=(address a, address b) => !(a == b);
        public override bool Equals(object obj) => obj is address other && this == other;
        public override int GetHashCode() => (int)(Value & ~(LoggingBit | NotBit));
    }

    /// <summary>
    /// The producer to consumer links of one memory type. Temporary collections (NotAllocated)
    /// only gather links and leave each link's Parent as it was.
    /// </summary>
    public class AddressU32Collection : IEnumerable<AddressU32>
    {
        private readonly List<AddressU32> items = new List<AddressU32>();
        private readonly MemoryTypes type;

        public event EventHandler CollectionChanged;

        public AddressU32Collection(MemoryTypes type)
        {
            this.type = type;
        }

        public int Count => items.Count;

        /// <summary>False, and nothing added, when the same link is already in the collection.</summary>
        public bool Add(AddressU32 item)
        {
            if (items.Any(x => x.Compare(item)))
                return false;
            Insert(items.Count, item);
            return true;
        }

        public void AddRange(IEnumerable<AddressU32> collection)
        {
            foreach (AddressU32 item in collection.ToList())
                Add(item);
        }

        public void Insert(int index, AddressU32 item)
        {
            items.Insert(index, item);
            if (type != MemoryTypes.NotAllocated)
                item.Parent = this;
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Remove(AddressU32 item)
        {
            bool removed = items.Remove(item);
            if (removed)
                CollectionChanged?.Invoke(this, EventArgs.Empty);
            return removed;
        }

        public int IndexOf(AddressU32 item) => items.IndexOf(item);

        public AddressU32 Find(Predicate<AddressU32> match) => items.Find(match);

        /// <summary>
        /// Gives each producer (module and config ID), in the order its first link appears, the
        /// next free address of this memory, and lists its consumers with their NOT flags.
        /// </summary>
        public IEnumerable<FinalAddressAllocationPairs> GetFinalAddresses()
        {
            bool bitMemory = type == MemoryTypes.Address || type == MemoryTypes.AddressList;
            List<FinalAddressAllocationPairs> result = new List<FinalAddressAllocationPairs>();
            foreach (AddressU32 link in items)
            {
                FinalAddressAllocationPairs pair = result.FirstOrDefault(p => p.ProducerModule == link.ProducerModuleId && p.ProducerConfig == link.ProducerConfigId);
                if (pair == null)
                {
                    uint n = (uint)result.Count;
                    pair = new FinalAddressAllocationPairs(new List<ModuleConfigPair>(), link.ProducerModuleId, link.ProducerConfigId);
                    pair.Address = new address { Value = bitMemory ? Converters.getAddress(n % 32, 0, n / 32, 0) : n };
                    result.Add(pair);
                }
                if (link.Logging)
                {
                    address logged = pair.Address;
                    logged.Logging = 1;
                    pair.Address = logged;
                }
                pair.ConsumerAddresses.Add(new ModuleConfigPair(link.ConsumerModuleId, link.ConsumerConfigId, link.Invert ? 1u : 0u));
            }
            return result;
        }

        public IEnumerator<AddressU32> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>The shared link collections of the open configuration, one per memory type.</summary>
    public static class Configuration
    {
        public static AddressU32Collection addresses { get; set; } = new AddressU32Collection(MemoryTypes.AddressList);
        public static AddressU32Collection addressU32s { get; set; } = new AddressU32Collection(MemoryTypes.AddressU32);
        public static AddressU32Collection addressPWMs { get; set; } = new AddressU32Collection(MemoryTypes.AddressPwm32);
        public static AddressU32Collection addressOLIs { get; set; } = new AddressU32Collection(MemoryTypes.AddressOli32);
        public static AddressU32Collection addressAudios { get; set; } = new AddressU32Collection(MemoryTypes.AddressListAudio);
        public static AddressU32Collection addressColours { get; set; } = new AddressU32Collection(MemoryTypes.AddressColour);
    }

    /// <summary>Settings read from a file that hold an address, gathered to be linked after loading.</summary>
    public class ConfigListForAddressing
    {
        public List<ConfigForAddressing> configList { get; set; } = new List<ConfigForAddressing>();
    }

    public class ConfigForAddressing
    {
        public Config config { get; set; }
        public int ConfigID { get; set; }
        public int ModuleID { get; set; }
    }
}
