/*
 * Base for grid controllers. DynamicGridV2 forwards the request metadata, the user id and the
 * accounting year to IDynamicGridService and returns the service response unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers;

[ApiController]
public abstract class DynamicGridControllerBase : ControllerBase
{
    private readonly IDynamicGridService _dynamicGridService;
    /// <summary>
    /// Returns 100 unless a derived class overrides it, and this value is sent with every grid
    /// query.
    /// </summary>
    protected virtual int CurrentUserId => 100;
    /// <summary>
    /// Read from the local clock's calendar year on each call.
    /// </summary>
    protected virtual int AccYear => DateTime.Now.Year;

    protected DynamicGridControllerBase(IDynamicGridService dynamicGridService)
    {
        _dynamicGridService = dynamicGridService;
    }

    protected async Task<DynamicGridResponse<GenFormGridFieldResponse>> DynamicGridV2<T>(
        GenFormGridFieldMetaDataDto genFormGridFieldMetaDataDto)
        where T : class
    {
        return await _dynamicGridService
            .DynamicGridV2Async<T>(genFormGridFieldMetaDataDto, CurrentUserId, AccYear);
    }
}
