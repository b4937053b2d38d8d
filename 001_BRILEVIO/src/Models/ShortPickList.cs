namespace BRILEVIO.Models
{
    /// <summary>
    /// A pick-list template's id and name, for choosing a template.
    /// </summary>
    public class ShortPickList
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
