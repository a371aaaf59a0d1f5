/*
 * Exposes two read endpoints that pass query-string grid metadata to the shared DynamicGridV2
 * helper. Each endpoint picks a different row DTO type and returns the service result in a 200
 * response.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.Crm;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers;

[Route("api/v1/crmContact")]
public class CrmContactController : DynamicGridControllerBase

{
    public CrmContactController(IDynamicGridService dynamicGridService) : base(dynamicGridService)
    {
    }

    /// <summary>
    /// This action template has no leading slash, so ASP.NET Core appends it to the class route,
    /// giving api/v1/crmContact/api/v1/GetV2.
    /// </summary>
    [HttpGet("api/v1/GetV2")]
    public async Task<IActionResult> GetV2([FromQuery] GenFormGridFieldMetaDataDto genFormGridFieldMetaDataDto)
    {
        var response = await DynamicGridV2<CRMAllContactForDynamicGridV2Dto>(genFormGridFieldMetaDataDto);
        return Ok(response);
    }

    [HttpGet("api/v1/GetTicketsV2")]
    public async Task<IActionResult> GetTicketsV2([FromQuery] GenFormGridFieldMetaDataDto genFormGridFieldMetaDataDto)
    {
        var response = await DynamicGridV2<CrmTicketReportDto>(genFormGridFieldMetaDataDto);
        return Ok(response);
    }
}
