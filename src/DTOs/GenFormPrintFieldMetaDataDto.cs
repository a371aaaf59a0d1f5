/*
 * Print-side copy of the grid metadata request, with a required reportId, converted back through
 * ToGridFieldMetaDataDto.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;

public class GenFormPrintFieldMetaDataDto
{
    internal int? formGridId { get; set; }
    public string? objParams { get; set; }
    public string? json { get; set; }
    public string? tabId { get; set; }
    public string? formName { get; set; }

    public int? fkfSystem { get; set; }
    public int? fkfTypeForm { get; set; }

    public string? gridName { get; set; }

    public string? formFilters { get; set; }

    public int reportId { get; set; }

    public bool? readFromCache { get; set; } = true;

    /// <summary>
    /// reportId and outputType are not set on the result, so a round trip through
    /// ToPrintFieldMetaDataDto loses reportId and turns null into 0 on the way out.
    /// </summary>
    public GenFormGridFieldMetaDataDto ToGridFieldMetaDataDto()
    {
        var dto = new GenFormGridFieldMetaDataDto
        {
            formGridId = formGridId,
            objParams = objParams,
            json = json,
            tabId = tabId,
            formName = formName,
            fkfSystem = fkfSystem,
            fkfTypeForm = fkfTypeForm,
            gridName = gridName,
            formFilters = formFilters,
            readFromCache = readFromCache,
        };

        return dto;
    }
}
