using System.Collections.Generic;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    /// <summary>
    /// Represents the grouping descriptor used by the grid DataSource.
    /// </summary>
    public class Group
    {
        public string Field { get; set; }

        /// <summary>
        /// Also used as the sort direction for this field when the grouping is applied.
        /// </summary>
        public string Dir { get; set; } = "asc";

        /// <summary>
        /// Computed for each group at this level over that group's items.
        /// </summary>
        public IEnumerable<Aggregator> Aggregates { get; set; }
    }
}
