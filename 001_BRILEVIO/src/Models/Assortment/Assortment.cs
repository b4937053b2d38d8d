/*
 * Two plain models: Assortment holds an id and an AssortmentCode, and StoreAssortments links a
 * StoreId to one Assortment.
 */
using BRILEVIO.Entities;

namespace BRILEVIO.Models.Assortment
{
    public class Assortment
    {
        public int Id { get; set; }
        public string AssortmentCode { get; set; }
    }

    public class StoreAssortments
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public Assortment Assortment { get; set; }
    }
}
