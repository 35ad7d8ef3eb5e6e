/*
 * One client record with identifiers, address, reference and level. Its software list is left out
 * of serialized output when it is null or empty.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class Client
{
    public uint id { get; set; }
    public uint nr { get; set; }
    public string name { get; set; }
    public string alias { get; set; }
    public Address address { get; set; }
    public string refno { get; set; }
    public uint level { get; set; }
    public List<ClientSoftware> software { get; set; }

    public bool ShouldSerializesoftware()
    {
        return software != null && software.Count > 0;
    }
}
