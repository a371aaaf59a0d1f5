/*
 * Names the output formats for grid data, numbered from Json at zero.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

public enum DynamicGridOutputType
{
    Json = 0,
    Pdf = 1,
    Excel = 2,
    Mrt=3
}
