/*
 * Models for price file uploads: the uploaded file itself, and a named template whose rows map
 * column positions in a file to TemplateColumnType meanings.
 */
using System.Collections.Generic;
using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// An uploaded price file (Prisfiler): its description and the file's bytes.
    /// </summary>
    public class PriceFile
    {
        public string Description { get; set; }

        public byte[] File { get; set; }
    }

    public class PriceFileTemplate
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<PriceFileTemplateRow> PriceFileTemplateRows { get; set; }
    }

    public class PriceFileTemplateRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Which field this column feeds; the enum also has Ignore (-1) for a column that is not
        /// read.
        /// </summary>
        public TemplateColumnType TemplateColumnType { get; set; }
        /// <summary>
        /// Position of the column in the file.
        /// </summary>
        public int Column { get; set; }
    }
}
