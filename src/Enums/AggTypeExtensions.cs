/*
 * Maps AggType to a lowercase aggregate name; Avg gives "average" and any other value gives
 * "count".
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

public static class AggTypeExtensions
{
    public static string ToAggregateName(this AggType type)
    {
        return type switch
        {
            AggType.Sum => "sum",
            AggType.Max => "max",
            AggType.Min => "min",
            AggType.Avg => "average",
            _ => "count"
        };
    }
}
