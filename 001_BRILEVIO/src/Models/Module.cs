namespace BRILEVIO.Models
{
    /// <summary>
    /// Module a head-office user can have rights to (moduler). The code only names the type
    /// (UserLoginController's alias), so it has no members.
    /// </summary>
    public class Module
    {
    }
}
