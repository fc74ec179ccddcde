using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{

    public class AddressU32
    {
        public int Index { get; set; }
        private int producerModuleId;
        private int consumerModuleId;
        public int ProducerModuleId
        {
            get
            {
                // The module ids come from the linked Config objects when set, otherwise from the
                // ids given to the id-only constructor.
                return producer != null ? producer.parentModule.ID : producerModuleId;
            }
        }
        public int ProducerConfigId { get; set; }
        public int ConsumerModuleId
        {
            get
            {
                return consumer != null ? consumer.parentModule.ID : consumerModuleId;
            }
        }
        public int ConsumerConfigId { get; set; }
        public bool Invert { get; set; }
        public MemoryTypes Type { get; set; }
        public bool Logging { get; set; }

        public TreeNode TreeNode { get; set; }

        //Until further notice, we will continue supporting the storage and build of this with the old methods. Futureproofing this is not a tot important right now
        //but in the future, this would be ideal so we have it ready for the future.
        public Config consumer { get; set; }
        public Config producer { get; set; }

        /// <summary>
        /// SingleOrDefault throws if two allocations match the same producer, and the member access
        /// throws if none match.
        /// </summary>
        public address ProducerAddress { get { return Parent.GetFinalAddresses().SingleOrDefault(x => x.ProducerModule == ProducerModuleId && x.ProducerConfig == ProducerConfigId).Address; } }// extra check in just to check the Consumers relate to this producer
        public address ConsumerAddress
        {
            get
            {
                FinalAddressAllocationPairs addrPair = Parent.GetFinalAddresses().SingleOrDefault(x => x.ProducerModule == ProducerModuleId && x.ProducerConfig == ProducerConfigId);
                ModuleConfigPair consumer = addrPair.ConsumerAddresses.SingleOrDefault(x => x.ModuleId == ConsumerModuleId && x.ConfigId == ConsumerConfigId);
                address addr = addrPair.Address; // legacy
                // Only Not is changed; if address is a struct this changes a copy, otherwise it
                // changes the shared allocation entry.
                addr.Not = (uint)(Invert ? 1 : 0); // To support inversion in the new method
                return addr;
            }
        }

        public AddressU32Collection Parent { get; set; }

        //Constructors
        public AddressU32()
        {
            ProducerConfigId = -1;
            ConsumerConfigId = -1;
            Invert = false;
            Logging = false;
            Type = MemoryTypes.AddressU32;
        }

        /// <summary>
        /// The module id arguments are stored and used while the producer and consumer Configs
        /// are unset.
        /// </summary>
        public AddressU32(int producerModuleId, int producerConfigId, int consumerModuleId, int consumerConfigId, MemoryTypes type, bool logging, bool invert = false)
        {
            this.producerModuleId = producerModuleId;
            this.consumerModuleId = consumerModuleId;
            ProducerConfigId = producerConfigId;
            ConsumerConfigId = consumerConfigId;
            Invert = invert;
            Type = type;
            Logging = logging;
        }

        public AddressU32(Config producer, Config consumer, bool logging, bool not = false)
        {
            this.consumer = consumer;
            this.producer = producer;
            ProducerConfigId = producer.ID;
            ConsumerConfigId = consumer.ID;
            Invert = not;
            // -1 marks a consumer that has no type.
            Type = consumer.typeEnum != null ? (MemoryTypes)frmConfigExtensions.GetConnectionCollectionType(consumer.typeEnum.GetValueOrDefault()) : (MemoryTypes)(-1);
            Logging = logging;
        }

        public AddressU32(Config producer, Config consumer, address address)
        {
            this.consumer = consumer;
            this.producer = producer;
            ProducerConfigId = producer.ID;
            ConsumerConfigId = consumer.ID;
            Invert = address.Not == 0 ? false : true;
            Type = consumer.typeEnum != null ? (MemoryTypes)frmConfigExtensions.GetConnectionCollectionType(consumer.typeEnum.GetValueOrDefault()) : (MemoryTypes)(-1);
            Logging = address.Logging == 0 ? false : true;
        }

        /// <summary>
        /// Compares Config references when both links are set; otherwise it compares ids.
        /// </summary>
        public bool Compare(AddressU32 toCompare)
        {
            if (consumer != null && producer != null)
            {
                return toCompare.producer == producer && toCompare.consumer == consumer;
            }
            else
            {
                return toCompare.ProducerConfigId == ProducerConfigId &&
                        toCompare.ProducerModuleId == ProducerModuleId &&
                        toCompare.ConsumerConfigId == ConsumerConfigId &&
                        toCompare.ConsumerModuleId == ConsumerModuleId;
            }
        }

        public override string ToString()
        {
            if (consumer != null && producer != null)
            {
                return string.Format("Producer Module: {0} Producer Config: {1} Consumer Module: {2} Consumer Config: {3} Invert: {4}\r\n",
                                    producer.parentModule.FriendlyName, producer.name, consumer.parentModule.FriendlyName, consumer.name, Invert);
            }
            else
            {
                return string.Format("Producer Module: {0} Producer Config: {1} Consumer Module: {2} Consumer Config: {3} Invert: {4}\r\n",
                                    ProducerModuleId, ProducerConfigId, ConsumerModuleId, ConsumerConfigId, Invert);
            }
        }
    }

    public class FinalAddress
    {
        public int AddressIndexInAddresses { get; set; }
        public int Index { get; set; }
        public address Address { get; set; }

        public FinalAddress() { }
    }

}
