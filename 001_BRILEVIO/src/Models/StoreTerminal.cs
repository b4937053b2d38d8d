namespace BRILEVIO.Models
{
	/// <summary>
	/// Model upp en "valbar" terminal för inventering osv
	/// </summary>
	public class StoreTerminal
	{
		/// <summary>
		/// A selectable terminal for inventory and similar tasks, tied to one store.
		/// </summary>
		public int Id { get; set; }
		public int StoreId { get; set; }
	}
}
