/*
 * Plain data holder for a postal address plus two double and two integer coordinate values, nested
 * in the user and client responses.
 */
namespace syrotor.api.poauth.defination;

public class Address
{
    public string country { get; set; }
    public string zipcode { get; set; }
    public string city { get; set; }
    public string street { get; set; }
    public string streetnumber { get; set; }
    public double wgse { get; set; }
    public double wgsn { get; set; }
    public int lx { get; set; }
    public int ly { get; set; }
}
