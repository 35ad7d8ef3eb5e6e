/*
 * Pairs a software uid with a level for one client's software list.
 */
namespace syrotor.api.poauth.defination;

public class ClientSoftware
{
    public string uid { get; set; }
    public uint level { get; set; }
}
