/*
 * Holds a grid response: a data page or a group tree, the filtered total, and the overall
 * aggregates.
 */
using System.Collections;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public IEnumerable Groups { get; set; }
        public object Aggregates { get; set; }
        public int Total { get; set; }
        public object Errors { get; set; }
    }
}
