/*
 * One permission entry in a role: ident, display name, description and integer value.
 */
namespace syrotor.api.poauth.defination.administration;

public class roleright
{
    public string ident { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int value { get; set; }
}
