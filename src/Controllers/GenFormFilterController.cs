/*
 * Serves form filters read through IDynamicGridService, either by form key or by form name within
 * a system. Each list is wrapped in DynamicGridResponse. Both routes begin with a slash, so no
 * controller prefix applies, and both allow unauthenticated callers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    [ApiController]
    public class GenFormFilterController(IDynamicGridService gridService) : ControllerBase
    {
        [AllowAnonymous]
        [HttpGet("/api/v1/GenFormFilter")]
        public async Task<IActionResult> Get(int fkfForm, CancellationToken cancellationToken)
        {
            // The request's cancellation token is passed into the service, so an aborted request
            // can stop the lookup.
            var res = await gridService.GetAllGenFormFilters(fkfForm, cancellationToken);

            var apiResult = new DynamicGridResponse<IEnumerable<Models.GenFormFilter>>(res);
            return Ok(apiResult);
        }

        [HttpGet("/api/v1/GenFormFilter/GetByFormName")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByFormName(string formName, int fkfSystem,
            CancellationToken cancellationToken)
        {
            var res = await gridService.GetFormFilterByFormName(formName, fkfSystem, cancellationToken);
            var apiResult = new DynamicGridResponse<IEnumerable<Models.GenFormFilter>>(res);
            return Ok(apiResult);
        }
    }
}
