/*
 * Holds one set of string details, such as ramnummer, serienummer and nyckelnummer, for a single
 * butikleverantorsbestallningrader line.
 */
namespace BRILEVIO.Entities
{
    public partial class butikleverantorsbestallningraderunik
    {
        public int id { get; set; }
        /// <summary>
        /// The link field is spelled butikleverantorsbestallningarraderid rather than the parent
        /// class name plus id, so search for it exactly as written.
        /// </summary>
        public int butikleverantorsbestallningarraderid { get; set; }
        public string ramnummer { get; set; }
        public string forsakringsnummer { get; set; }
        public string serienummer { get; set; }
        public string nyckelnummer { get; set; }
        public string farg { get; set; }
        public string marke { get; set; }
        public string model { get; set; }
        public string typ { get; set; }
        public string nyckelbricka { get; set; }

        public virtual butikleverantorsbestallningrader butikleverantorsbestallningrader { get; set; }
    }
}
