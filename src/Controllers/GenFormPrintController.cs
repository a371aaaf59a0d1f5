/*
 * Serves print layouts, each a header with its detail rows, on top of the shared
 * CrudControllerBase. Reads use AsNoTracking, and GetById loads the details along with the header.
 * The lookup by form and the creation endpoint both take a grid key and turn it into the grid's
 * form key through GenFormGrids before touching prints, so callers pass PkfFormGrid values.
 * Creation maps the DTO tree to new entities and stores the header and its details in one save.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.GenFormPrints;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    /// <summary>
    /// Routes sit under api/v1/genFormPrint, and the same AppDbContext given to the base is used
    /// here through Context.
    /// </summary>
    [Route("api/v1/genFormPrint")]
    public class GenFormPrintController(AppDbContext context) : CrudControllerBase<GenFormPrint>(context)
    {
        #region Methods
        /// <summary>
        /// Replaces the base lookup so the detail rows come back with the header; an unknown id
        /// gives 404, and a match gives 200 with the print wrapped in DynamicGridResponse.
        /// </summary>
        [HttpGet("{id:int}")]
        public override async Task<ActionResult<GenFormPrint>> GetById(int id)
        {
            var genFormPrint = await Context.GenFormPrints
                .AsNoTracking()
                .Include(p => p.GenFormPrintDetails)
                .FirstOrDefaultAsync(p => p.PkfFormPrint == id);

            return genFormPrint == null ? NotFound() : Ok(new DynamicGridResponse<GenFormPrint>(genFormPrint));
        }

        /// <summary>
        /// The formId value is matched against PkfFormGrid, and that grid's FkfForm then selects
        /// every print of the form, possibly none.
        /// </summary>
        [HttpGet("GetByFormId")]
        public async Task<ActionResult<List<GenFormPrint>>> GetByFormId(int formId)
        {
            var genFormGrid = await Context.GenFormGrids.FirstOrDefaultAsync(p => p.PkfFormGrid == formId);
            // If no grid matches, fkfForm is null and the print query filters on null instead of
            // returning an error.
            var fkfForm = genFormGrid?.FkfForm;
            List<GenFormPrint> genFormPrints = await Context.GenFormPrints.AsNoTracking().Where(p => p.FkfForm == fkfForm)
                .ToListAsync();
            return Ok(new DynamicGridResponse<List<GenFormPrint>>(genFormPrints));
        }

        [HttpPost("CreateWithDetails")]
        public async Task<ActionResult<DynamicGridResponse<GenFormPrint>>> CreateWithDetails(
            GenFormPrintCreateDto dto)
        {
            // پیدا کردن درست شماره فرم در صورت اشتباه بودن ورودی
            var grid = await Context.GenFormGrids.FirstOrDefaultAsync(p => p.PkfFormGrid == dto.FkfForm);
            // A missing grid gives 400 and nothing is saved.
            if (grid is null)
            {
                // اگر گرید پیدا نشد، نباید ادامه بدهیم
                return BadRequest();
            }
            dto.FkfForm = grid.FkfForm; // تعیین دقیق شماره فرم از روی جدول گرید

            // The rewrite of dto.FkfForm above must come first, because this initializer copies
            // dto.FkfForm into the new header.
            var entity = new GenFormPrint
            {
                FkfForm = dto.FkfForm,
                ReportTitle = dto.ReportTitle,
                ReportName = dto.ReportName,
                PaperSize = dto.PaperSize,
                PaperDirection = dto.PaperDirection,
                RowSeparator = dto.RowSeparator,
                FontNameTitle = dto.FontNameTitle,
                FontBoldTitle = dto.FontBoldTitle,
                FontItalicTitle = dto.FontItalicTitle,
                FontSizeTitle = dto.FontSizeTitle,
                FontUnderlineTitle = dto.FontUnderlineTitle,
                FontStrikethroughTitle = dto.FontStrikethroughTitle,
                ReportDefault = dto.ReportDefault,
                Signature = dto.Signature,
                FirstSignature = dto.FirstSignature,
                TwoSignature = dto.TwoSignature,
                ThreeSignature = dto.ThreeSignature,
                FourSignature = dto.FourSignature,
                Iso = dto.Iso,
                FormNo = dto.FormNo,
                ReviwDate = dto.ReviwDate,
                ReviwNo = dto.ReviwNo,
                PrintCreateDate = dto.PrintCreateDate,
                ProcedureName = dto.ProcedureName,
                DefaultParameters1 = dto.DefaultParameters1,
                DefaultParameters2 = dto.DefaultParameters2,
                DefaultParameters3 = dto.DefaultParameters3,
                PrintAdvance = dto.PrintAdvance,
                DefaultParameters4 = dto.DefaultParameters4
            };

            // Each DTO detail becomes a new detail attached through the navigation collection; no
            // foreign key is set here, so Entity Framework links the details to the header on
            // save. An empty list stores a header with no details.
            foreach (var x in dto.GenFormPrintDetails)
            {
                entity.GenFormPrintDetails.Add(new GenFormPrintDetail
                {
                    FontName = x.FontName,
                    FontBold = x.FontBold,
                    FontItalic = x.FontItalic,
                    FontSize = x.FontSize,
                    FontUnderline = x.FontUnderline,
                    FontStrikethrough = x.FontStrikethrough,
                    ColumnName = x.ColumnName,
                    Rorder = x.Rorder,
                    Rtitle = x.Rtitle,
                    Rprint = x.Rprint,
                    Rwidth = x.Rwidth,
                    RaggregateFunction = x.RaggregateFunction,
                    RalignmentH = x.RalignmentH,
                    RalignmentV = x.RalignmentV,
                    RdecimalPlace = x.RdecimalPlace,
                    RthousandSeparator = x.RthousandSeparator,
                    ColumnKey = x.ColumnKey,
                    ColumnCheckBox = x.ColumnCheckBox,
                    Duplicates = x.Duplicates
                });
            }

            Context.GenFormPrints.Add(entity);
            // One SaveChangesAsync call inserts the header and its details together, and the
            // returned entity carries any database-generated keys.
            await Context.SaveChangesAsync();
            return Ok(new DynamicGridResponse<GenFormPrint>(entity));
        }
        #endregion
    }
}
