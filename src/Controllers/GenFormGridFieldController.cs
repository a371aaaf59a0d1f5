/*
 * Manages grid field settings. Paged and single reads go straight to the context, metadata reads
 * and saves go through IDynamicGridService, and deletes remove the caller's rows directly. The
 * user id comes from CurrentUserId, which returns 100 unless a subclass overrides it. The per-user
 * saves pass that id to the upsert, while the all-users save passes null.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    [ApiController]
    [Route("api/v1/genFormGridField")]
    public class GenFormGridFieldController : ControllerBase
    {
        private AppDbContext _context;
        private IDynamicGridService _gridService;
        protected virtual int CurrentUserId => 100;

        public GenFormGridFieldController(AppDbContext context, IDynamicGridService dynamicGridService)
        {
            _context = context;
            _gridService = dynamicGridService;
        }

        [HttpGet]
        public async Task<ActionResult<DynamicGridResponse<DynamicGridPaginatedList<GenFormGridField>>>> Get(
            [FromQuery] int pageNumber = 1, [FromQuery] int pageSize = 10)
        {
            // Sorts by RowNumber before paging so page boundaries stay stable. The count runs on
            // the same query as a separate database round trip before the page is fetched.
            var query = _context.GenFormGridFields
                .AsNoTracking()
                .OrderBy(f => f.RowNumber);
            var totalCount = await query.CountAsync();

            // Page 3 with size 10 skips 20 rows and takes rows 21 to 30.
            var pulledRecords = await query
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync();

            return Ok(
                new DynamicGridResponse<DynamicGridPaginatedList<GenFormGridField>>(
                    new DynamicGridPaginatedList<GenFormGridField>(pulledRecords, totalCount, pageNumber, pageSize)));
        }

        [HttpGet("{id:int}")]
        public async Task<ActionResult<DynamicGridResponse<GenFormGridField>>> Get(int id)
        {
            // SingleOrDefault throws if two rows share the id and yields null on a miss. The
            // second argument records whether a row was found.
            var result = await _context.GenFormGridFields.AsNoTracking().SingleOrDefaultAsync(f => f.PkfFormGridField == id);
            return Ok(new DynamicGridResponse<GenFormGridField>(result, result != null));
        }

        [HttpGet("GetMeta")]
        public async Task<ActionResult<List<GenFormGridField>>> GetMeta(int formGridId)
        {
            var res = await _gridService.GetGridFieldsAsync(formGridId, CurrentUserId);
            return Ok(res);
        }

        [HttpPost]
        public Task<ActionResult<DynamicGridResponse<bool>>> Post(
            List<GenFormGridFieldCreateDto> genFormGridFieldCreateList)
        {
            // Behaves the same as SaveListForCurrentUser: the rows are upserted with
            // CurrentUserId.
            return SaveAsync(genFormGridFieldCreateList, CurrentUserId);
        }

        [HttpPost("SaveListForAllUsers")]
        public Task<ActionResult<DynamicGridResponse<bool>>> SaveListForAllUsers(
            List<GenFormGridFieldCreateDto> genFormGridFieldCreateList)
        {
            // Passes null as the user id, where the per-user saves pass CurrentUserId.
            return SaveAsync(genFormGridFieldCreateList, null);
        }

        [HttpPost("SaveListForCurrentUser")]
        public Task<ActionResult<DynamicGridResponse<bool>>> SaveListForCurrentUser(
            List<GenFormGridFieldCreateDto> genFormGridFieldCreateList)
        {
            return SaveAsync(genFormGridFieldCreateList, CurrentUserId);
        }

        private async Task<ActionResult<DynamicGridResponse<bool>>> SaveAsync(List<GenFormGridFieldCreateDto>? items,
            int? userId)
        {
            // A missing body returns 400. An empty list still reaches the service and reports
            // success.
            if (items == null) return BadRequest();

            await _gridService.UpsertGridFieldsAsync(items, userId);
            return Ok(new DynamicGridResponse<bool>(true));
        }

        [HttpDelete]
        public async Task<ActionResult<DynamicGridResponse<bool>>> Delete(int genformgrid)
        {
            // Removes only the current user's rows for this grid, and reports success even when no
            // row matched.
            var records = await _context.GenFormGridFields.Where(f => f.GenFormGridId == genformgrid && f.UserId == CurrentUserId)
                .ToListAsync();
            _context.GenFormGridFields.RemoveRange(records);
            await _context.SaveChangesAsync();


            return Ok(new DynamicGridResponse<bool>(true));
        }
    }
}
