/*
 * Reports a push result: per-item State entries, returned files, exception text and an overall
 * state code. Empty lists and a non-positive state are omitted when serialized.
 */
using System.Collections.Generic;

namespace syrotor.api.filemanager.defination
{
    public class PushResponse
    {
        public PushResponse()
        {

        }

        public List<State> states { get; set; }
        public bool ShouldSerializestates()
        {
            return (states != null && states.Count > 0);
        }

        public List<File> files { get; set; }
        public bool ShouldSerializefiles()
        {
            return (files != null && files.Count > 0);
        }

        public string exception { get; set; }
        public	int state { get; set; }
        /// <summary>
        /// Zero is the int default, so an unset state is dropped, and negative codes are dropped
        /// too.
        /// </summary>
        public bool ShouldSerializestate()
        {
            return (state > 0);
        }
    }
}
