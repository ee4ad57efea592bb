using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Helper
{
    public static class YearHelper
    {
        /// <summary>
        /// The current year and the ten before it, newest first, the current one selected.
        /// </summary>
        public static List<FieldOption> GetYearList()
        {
            var year = DateTime.Now.Year;
            return Enumerable.Range(0, 11)
                .Select(i => new FieldOption { Id = (year - i).ToString(), Name = (year - i).ToString(), Selected = i == 0 })
                .ToList();
        }
    }
}
