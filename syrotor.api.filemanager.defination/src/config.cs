/*
 * Holds a configuration payload made of a string-to-string handler map, a list of vehicle entries
 * and a list of feature strings. Each collection has a matching ShouldSerialize method, so
 * serializers that follow this naming pattern leave it out when it is null or empty.
 */
using System.Collections.Generic;

namespace syrotor.api.filemanager.defination
{
    public class Config
    {
        public Config()
        {

        }

        public Dictionary<string, string> availablehandler { get; set; }
        /// <summary>
        /// An empty dictionary returns false just like null, so both are omitted alike.
        /// </summary>
        public bool ShouldSerializeavailablehandler()
        {
            return (availablehandler != null && availablehandler.Count > 0);
        }

        public List<ConfigVehicle> availablevehicle { get; set; }
        public bool ShouldSerializeavailablevehicle()
        {
            return (availablevehicle != null && availablevehicle.Count > 0);
        }

        public List<string> features { get; set; }
        public bool ShouldSerializefeatures()
        {
            return (features != null && features.Count > 0);
        }
    }


    /// <summary>
    /// A flat vehicle record with no checks; id is unsigned, so it cannot be negative.
    /// </summary>
    public class ConfigVehicle
    {
        public ConfigVehicle()
        {

        }
        public uint id { get; set; }
        public string name { get; set; }
        public string refno { get; set; }
        public string nkrefno { get; set; }
        public string otrefno { get; set; }
    }
}
