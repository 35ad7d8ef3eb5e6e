/*
 * User data reply carrying identity, address, the user's clients, token lifetime and optional ip,
 * client id and service lists. The ShouldSerialize methods let a serializer drop null or empty
 * lists and any isservice value other than 1.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class DataResponse
{
    public string uid { get; set; }
    public uint uidnumber { get; set; }
    public string mail { get; set; }
    public Name name { get; set; }
    public Address address { get; set; }
    public List<Client> client { get; set; }
    public Token access_token { get; set; }
    public string refno { get; set; }
    public List<string> ip { get; set; }

    public bool ShouldSerializeip()
    {
        return ip != null && ip.Count > 0;
    }

    public List<uint> clientid { get; set; }

    public bool ShouldSerializeclientid()
    {
        return clientid != null && clientid.Count > 0;
    }

    /// <summary>
    /// Only 1 marks a service here. ServiceToServiceElement extends this class and reads clientid,
    /// service and ip to set its wildcard flags.
    /// </summary>
    public int isservice { get; set; }

    public bool ShouldSerializeisservice()
    {
        return isservice == 1;
    }

    public List<ServiceData> service { get; set; }

    public bool ShouldSerializeservice()
    {
        return service != null && service.Count > 0;
    }
}
