/*
 * Extends Client with feature, module and right lists, the uint lists GCar, GAdr and GAss, the
 * bool flags AGCar, AGAdr, AGAss and UAdm, an AlFw list, three default group ids, and the alflag,
 * endip and syscode values. Every list here has a ShouldSerialize method that returns false when
 * it is null or empty, so a serializer honouring that convention omits it.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class InternalClient : Client
{
    public List<string> features { get; set; }

    public bool ShouldSerializefeatures()
    {
        return features != null && features.Count > 0;
    }

    public List<string> modules { get; set; }

    public bool ShouldSerializemodules()
    {
        return modules != null && modules.Count > 0;
    }

    public List<string> rights { get; set; }

    public bool ShouldSerializerights()
    {
        return rights != null && rights.Count > 0;
    }

    public List<uint> GCar { get; set; }
    public List<uint> GAdr { get; set; }
    public List<uint> GAss { get; set; }

    public bool ShouldSerializeGCar()
    {
        return GCar != null && GCar.Count > 0;
    }

    public bool ShouldSerializeGAdr()
    {
        return GAdr != null && GAdr.Count > 0;
    }

    public bool ShouldSerializeGAss()
    {
        return GAss != null && GAss.Count > 0;
    }

    /// <summary>
    /// These members have no ShouldSerialize method, so a false value is not suppressed the way an
    /// empty list is.
    /// </summary>
    public bool AGCar { get; set; }
    public bool AGAdr { get; set; }
    public bool AGAss { get; set; }
    public bool UAdm { get; set; }
    public List<string> AlFw { get; set; }

    public bool ShouldSerializeAlFw()
    {
        return AlFw != null && AlFw.Count > 0;
    }

    public uint DefaultCarGroup { get; set; }
    public uint DefaultAdrGroup { get; set; }
    public uint DefaultAssGroup { get; set; }
    public uint alflag { get; set; }
    public string endip { get; set; }
    public int syscode { get; set; }
}
