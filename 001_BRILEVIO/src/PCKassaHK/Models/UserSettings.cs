/*
 * Holds the per-token lookup of signed-in head-office users as CurrentUsers.
 */
namespace PCKassaHK.Models
{
    public class UserSettings
    {
        public TokenUsers CurrentUsers { get; } = new TokenUsers();
    }
}
