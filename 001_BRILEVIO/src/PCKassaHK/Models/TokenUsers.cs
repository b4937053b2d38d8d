using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Web.Security;
using BRILEVIO.Entities;

namespace PCKassaHK.Models
{
    /// <summary>
    /// The signed-in users by token. The token is the value of the Forms cookie that sign-in
    /// (api/login) issues; a token that is not a valid, unexpired ticket of a head-office user
    /// is not found. The lookup takes no part in a caller's transaction scope.
    /// </summary>
    public class TokenUsers
    {
        public TokenUser this[string token]
        {
            get
            {
                var ticket = FormsAuthentication.Decrypt(token);
                if (ticket == null || ticket.Expired)
                {
                    throw new KeyNotFoundException("No signed-in user for the token.");
                }

                using (new TransactionScope(TransactionScopeOption.Suppress))
                using (var hk = new FENNENOREntities())
                {
                    var user = hk.anvandarehk.Where(u => u.anvandarnamn == ticket.Name)
                        .Select(u => new TokenUser
                        {
                            UserName = u.anvandarnamn,
                            StoreIds = u.anvandarehkbutik.Select(b => b.kundid).ToList()
                        }).FirstOrDefault();
                    if (user == null)
                    {
                        throw new KeyNotFoundException("No signed-in user for the token.");
                    }
                    return user;
                }
            }
        }
    }
}
