/*
 * Carries one user's account data, token lifetime, role flags, client ids, rights and features for
 * an admin-facing reply. The integer flags act as booleans where only exactly 1 counts as set.
 * Under the ShouldSerialize naming convention, each matching method lets a serializer omit a flag
 * that is not 1, or a list that is null or empty, so the output holds only populated data.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class AdminUserDataResponse
{
    public string uid { get; set; }
    public uint uidnumber { get; set; }
    public string mail { get; set; }
    public string name { get; set; }
    public string phone { get; set; }
    public string mobilephone { get; set; }
    public Token access_token { get; set; }
    public int isadmin { get; set; }
    public int isserveradmin { get; set; }
    public int issuperuser { get; set; }
    public uint usingnavigation { get; set; }

    /// <summary>
    /// A value of 0, 2 or -1 is omitted alike; only exactly 1 is written.
    /// </summary>
    public bool ShouldSerializeisadmin()
    {
        return isadmin == 1;
    }

    public bool ShouldSerializeisserveradmin()
    {
        return isserveradmin == 1;
    }

    public bool ShouldSerializeissuperuser()
    {
        return issuperuser == 1;
    }

    public int ispartner { get; set; }
    public uint partnerid { get; set; }

    public bool ShouldSerializeispartner()
    {
        return ispartner == 1;
    }

    public int haveanyrights { get; set; }

    public bool ShouldSerializehaveanyrights()
    {
        return haveanyrights == 1;
    }

    public List<uint> clientid { get; set; }

    public bool ShouldSerializeclientid()
    {
        return clientid != null && clientid.Count > 0;
    }

    public List<string> rights { get; set; }

    public bool ShouldSerializerights()
    {
        return rights != null && rights.Count > 0;
    }

    public List<string> features { get; set; }

    public bool ShouldSerializefeatures()
    {
        return features != null && features.Count > 0;
    }
}
