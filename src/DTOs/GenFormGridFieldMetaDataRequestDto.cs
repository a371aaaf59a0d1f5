/*
 * Holds the same raw request fields as GenFormGridFieldMetaDataDto, without the parsing helpers.
 * Here formGridId is public and readFromCache defaults to false.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.DTOs;

public class GenFormGridFieldMetaDataRequestDto
{
    public int? formGridId { get; set; } // optional

    public string? objParams { get; set; } // optional

    public string? json { get; set; }

    public string? tabId { get; set; }

    public string? formName { get; set; }

    public int? fkfSystem { get; set; }

    public int? fkfTypeForm { get; set; }

    public string? gridName { get; set; }

    public string? formFilters { get; set; } // optional

    public bool? readFromCache { get; set; } = false;
}
