using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's use of a pick-list template from StartDate to EndDate (PlockListorSchema).
    /// Standard marks the store's standard template.
    /// </summary>
    public class PickListSchedule
    {
        public int ScheduleId { get; set; }
        public int TemplateId { get; set; }
        public string TemplateName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Standard { get; set; }
    }
}
