/*
 * Internal counterpart of DataResponse: the same user fields, but with InternalClient entries in
 * the client list and an extra features list. It does not inherit DataResponse, so a change to one
 * class's fields or ShouldSerialize rules does not carry over to the other.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class InternalDataResponse
{
    public string uid { get; set; }
    public uint uidnumber { get; set; }
    public string mail { get; set; }
    public Name name { get; set; }
    public Address address { get; set; }
    public List<InternalClient> client { get; set; }
    public Token access_token { get; set; }
    public string refno { get; set; }
    public List<string> ip { get; set; }

    public bool ShouldSerializeip()
    {
        return ip != null && ip.Count > 0;
    }

    /// <summary>
    /// Its ShouldSerialize method sits below isservice's and still applies, because the convention
    /// matches by name, not by position.
    /// </summary>
    public List<uint> clientid { get; set; }

    public int isservice { get; set; }

    public bool ShouldSerializeisservice()
    {
        return isservice == 1;
    }

    public bool ShouldSerializeclientid()
    {
        return clientid != null && clientid.Count > 0;
    }

    public List<ServiceData> service { get; set; }

    public bool ShouldSerializeservice()
    {
        return service != null && service.Count > 0;
    }

    public List<string> features { get; set; }

    public bool ShouldSerializefeatures()
    {
        return features != null && features.Count > 0;
    }
}
