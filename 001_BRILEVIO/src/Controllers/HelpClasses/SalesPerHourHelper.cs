using System.Collections.Generic;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public static class SalesPerHourHelper
    {
        /// <summary>
        /// Gives each extra series' label lists (DateFrom_02..04, DateTo_02..04) a label for every
        /// time slot of _x: a missing list or a missing label at the end is taken from _x.
        /// </summary>
        public static void SetMissingLabels(ChartResult result)
        {
            result.DateFrom_02 = WithMissingLabels(result.DateFrom_02, result._x);
            result.DateTo_02 = WithMissingLabels(result.DateTo_02, result._x);
            result.DateFrom_03 = WithMissingLabels(result.DateFrom_03, result._x);
            result.DateTo_03 = WithMissingLabels(result.DateTo_03, result._x);
            result.DateFrom_04 = WithMissingLabels(result.DateFrom_04, result._x);
            result.DateTo_04 = WithMissingLabels(result.DateTo_04, result._x);
        }

        private static List<string> WithMissingLabels(List<string> labels, List<string> slots)
        {
            labels = labels ?? new List<string>();
            for (int i = labels.Count; i < slots.Count; i++)
            {
                labels.Add(slots[i]);
            }
            return labels;
        }
    }
}
