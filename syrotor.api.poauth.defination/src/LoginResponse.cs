/*
 * Access and refresh tokens returned on login, each with an integer expiry value.
 */
namespace syrotor.api.poauth.defination;

public class LoginResponse
{
    public string access_token { get; set; }
    public string refresh_token { get; set; }
    public int acc_expires_in { get; set; }
    public int ref_expires_in { get; set; }
}
