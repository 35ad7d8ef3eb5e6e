/*
 * Identifies a service by uid and number; ServiceToServiceElement reads number 0 as any service.
 */
namespace syrotor.api.poauth.defination;

public class ServiceData
{
    public string uid { get; set; }
    public uint uidnumber { get; set; }
}
