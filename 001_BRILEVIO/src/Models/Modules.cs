/*
 * An id and name pair describing one module record.
 */
namespace BRILEVIO.Models
{
    public class Modules
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
