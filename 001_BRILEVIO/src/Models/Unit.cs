/*
 * A unit record: an id plus its type as text.
 */
namespace BRILEVIO.Models
{
    public class Unit
    {
        public int Id { get; set; }
        public string Type { get; set; }
    }
}
