/*
 * Personal name parts plus a company name, nested in the user responses.
 */
namespace syrotor.api.poauth.defination;

public class Name
{
    public string salutation { get; set; }
    public string givenname { get; set; }
    public string surname { get; set; }
    public string company { get; set; }
}
