/*
 * Token holds just an expiry value; RefreshResponse is LoginResponse with nullable expiries.
 */
namespace syrotor.api.poauth.defination;

public class Token
{
    /// <summary>
    /// ServiceToServiceElement.OnCreate reads this as seconds.
    /// </summary>
    public int expires_in { get; set; }
}

public class RefreshResponse
{
    public string access_token { get; set; }
    public string refresh_token { get; set; }
    public int? acc_expires_in { get; set; }
    public int? ref_expires_in { get; set; }
}
