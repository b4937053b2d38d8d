/*
 * Links one user id to one store id.
 */
namespace BRILEVIO.Models
{
	public class UserStoreAccess
	{
		public int Id { get; set; }
		public int UserId { get; set; }
		public int StoreId { get; set; }
	}
}
