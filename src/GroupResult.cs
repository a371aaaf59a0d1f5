using System.Collections;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    /// <summary>
    /// One node of the grouped result; Items holds either rows or further GroupResult nodes.
    /// </summary>
    public class GroupResult
    {
        public object Value { get; set; }
        public string Field { get; set; }
        public IEnumerable Items { get; set; }

        /// <summary>
        /// Number of items in this group.
        /// </summary>
        public int Count { get; set; }

        /// <summary>Group-level aggregates.</summary>
        public object Aggregates { get; set; }

        /// <summary>
        /// True when Items holds GroupResult nodes instead of rows.
        /// </summary>
        public bool HasSubgroups { get; set; }
    }
}
