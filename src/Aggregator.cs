namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    /// <summary>
    /// Represents the aggregator descriptor used by the grid DataSource.
    /// </summary>
    public class Aggregator
    {
        /// <summary>
        /// Property name on the item type; it is resolved by reflection, and a field with no
        /// matching public property yields no sum, average, min or max.
        /// </summary>
        public string Field { get; set; }
        public string Aggregate { get; set; }

    }
}
