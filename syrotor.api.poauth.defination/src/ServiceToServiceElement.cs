/*
 * Extends a DataResponse with wildcard flags, a rights list and an expiry time, so one service's
 * grants can be checked. OnCreate must run after the inherited fields are filled: it stores the
 * rights, derives the Any flags from sentinel values and sets ValidTo. CheckPermission and
 * CheckTimes then read that state.
 */
using System;
using System.Collections.Generic;

namespace syrotor.api.poauth.defination;

public class ServiceToServiceElement : DataResponse
{
    public bool AnyConsumers { get; set; }
    public bool AnyServices { get; set; }
    public bool AnyIPs { get; set; }
    public bool AnyRights { get; set; }
    public List<string> Rights { get; set; }
    public DateTime ValidTo { get; set; }

    /// <summary>
    /// Returns true once the entry has expired, not while it is still valid.
    /// </summary>
    public bool CheckTimes()
    {
        if (DateTime.UtcNow > ValidTo)
        {
            return true;
        }
        return false;
    }

    public bool CheckPermission(string permission)
    {
        if (AnyRights)
        {
            return true;
        }

        if (Rights != null && Rights.Contains(permission))
        {
            return true;
        }

        // Walks the dotted prefixes: for "a.b.c" it looks for "a.*", then "a.b.*", then "a.b.c.*".
        // A bare "*" is honoured only through AnyRights.
        if (Rights != null)
        {
            string[] parts = permission.Split('.');
            string prefix = "";
            foreach (string part in parts)
            {
                prefix = prefix + ((prefix != "") ? "." : "") + part;
                if (Rights.Contains(prefix + ".*"))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void OnCreate(List<string> rights)
    {
        this.Rights = rights;

        this.AnyConsumers = false;
        this.AnyServices = false;
        this.AnyIPs = false;
        this.AnyRights = false;

        if (this.Rights != null)
        {
            foreach (string r in this.Rights)
            {
                if (r == "*")
                {
                    this.AnyRights = true;
                }
            }
        }

        // Only a list that is exactly [0] means any consumer; a 0 mixed with other ids does not
        // count.
        if (this.clientid != null && this.clientid.Count == 1 && this.clientid.Contains(0))
        {
            this.AnyConsumers = true;
        }

        if (this.service != null && this.service.Count == 1 && this.service[0].uidnumber == 0)
        {
            this.AnyServices = true;
        }

        if (this.ip != null && this.ip.Count == 1 && this.ip[0] == "0")
        {
            this.AnyIPs = true;
        }

        if (this.access_token != null)
        {
            // An expires_in of 3600 puts ValidTo one hour ahead; without a token, a two-minute
            // validity is used.
            this.ValidTo = DateTime.UtcNow.AddSeconds(this.access_token.expires_in);
        }
        else
        {
            this.ValidTo = DateTime.UtcNow.AddMinutes(2);
        }
    }
}
