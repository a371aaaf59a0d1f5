/*
 * Record pairing a field name, filter operation and value; compared by value.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;

public record Filters(string Field, FilterOperation Type, object Value);
