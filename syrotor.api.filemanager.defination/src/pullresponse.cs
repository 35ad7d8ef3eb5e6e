/*
 * Pairs a list of files with an int-keyed string map; neither member is skipped conditionally.
 */
using System.Collections.Generic;

namespace syrotor.api.filemanager.defination
{
    public class PullResponse
    {
        public PullResponse()
        {

        }

        public List<File> files { get; set; }
        public Dictionary<int, string> pulllist { get; set; }
    }
}
