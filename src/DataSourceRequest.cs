using System.Collections.Generic;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    /// <summary>
    /// Encapsulates all data operations (paging, sorting, grouping, filtering, aggregation)
    /// requested by the grid from its DataSource in one object.
    /// </summary>
    public class DataSourceRequest
    {
        /// <summary>
        /// Paging is applied only when Take is above zero and no grouping is requested.
        /// </summary>
        public int Take { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// Ignored grouping fields are placed ahead of these sort entries when the query is
        /// ordered.
        /// </summary>
        public IEnumerable<Sort> Sort { get; set; }
        public Filter Filter { get; set; }
        public IEnumerable<Group> Group { get; set; }
        public IEnumerable<Aggregator> Aggregate { get; set; }
    }
}
