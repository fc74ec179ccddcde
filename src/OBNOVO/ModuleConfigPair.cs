/*
 * Plain holders for address allocation: one producer module and config, the consumer module and
 * config pairs fed by it, and its legacy address.
 */
using System.Collections.Generic;

namespace OBNOVO
{
    public class ModuleConfigPair
    {
        public int ModuleId { get; set; }
        public int ConfigId { get; set; }
        public int Not { get; set; }

        public ModuleConfigPair(int moduleId, int configId, uint not)
        {
            ModuleId = moduleId;
            ConfigId = configId;
            // The unsigned flag is cast to int, so a value above int.MaxValue becomes negative in
            // the default unchecked context.
            Not = (int)not;
        }
    }

    public class FinalAddressAllocationPairs
    {
        public List<ModuleConfigPair> ConsumerAddresses { get; set; }
        public int ProducerModule { get; set; }
        public int ProducerConfig { get; set; }
        public address Address {get; set;} // this known as legacy and it is legacy to the solution we currently have

        //Constructors
        public FinalAddressAllocationPairs(List<ModuleConfigPair> consumer, int procuderModId, int producerConfId)
        {
            // The caller's list is kept by reference, not copied, and Address is not set here.
            ConsumerAddresses = consumer;
            ProducerModule = procuderModId;
            ProducerConfig = producerConfId;
        }
    }
}
