/*
 * Lists the aggregation kinds, stored as byte values, with None as zero.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Enums
{
    public enum AggType : byte
    {
        None = 0,
        Sum = 1,
        Max = 2,
        Min = 3,
        Avg = 4
    }
}
