/*
 * Role definition holding id, name, description, a predefined flag and three permission lists.
 * Each list is omitted from serialized output under the ShouldSerialize convention when it is null
 * or empty.
 */
using System.Collections.Generic;

namespace syrotor.api.poauth.defination.administration;

public class role
{
    public uint id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public bool predefined { get; set; }
    public List<roleright> permissions { get; set; }

    public bool ShouldSerializepermissions()
    {
        return permissions != null && permissions.Count > 0;
    }

    public List<string> permission_yes { get; set; }

    public bool ShouldSerializepermission_yes()
    {
        return permission_yes != null && permission_yes.Count > 0;
    }

    public List<string> permission_no { get; set; }

    public bool ShouldSerializepermission_no()
    {
        return permission_no != null && permission_no.Count > 0;
    }

    /// <summary>
    /// Builds a two-key map, "y" from permission_yes and "n" from permission_no. A null list is
    /// replaced by a new empty one, so callers can iterate both keys. Non-null lists go in by
    /// reference, so changes made through the map reach this role.
    /// </summary>
    public Dictionary<string, List<string>> GenerateYesNoDataSet()
    {
        return new Dictionary<string, List<string>>
        {
            {
                "y",
                (permission_yes != null) ? permission_yes : new List<string>()
            },
            {
                "n",
                (permission_no != null) ? permission_no : new List<string>()
            }
        };
    }
}
