using System.Collections.Generic;
using Launchpad.LIB.Models;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// The mission's flights for the folio list. Items is the list itself, so edits to it show on refresh
    /// </summary>
    public class FlightsViewModel
    {
        public List<FlightFolioModel> Items { get; set; }

        /// <summary>
        /// Keeps the caller's list rather than a copy.
        /// </summary>
        public FlightsViewModel(List<FlightFolioModel> flights)
        {
            Items = flights;
        }
    }
}
