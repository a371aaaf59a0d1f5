/*
 * Declares the grid service contract: generic grid and print operations keyed by the entity type
 * T, plus grid-field settings and form-filter lookups. Grid methods take
 * GenFormGridFieldMetaDataDto and print methods take GenFormPrintFieldMetaDataDto, each together
 * with a user id and accYear.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services
{
    public interface IDynamicGridService
    {
        Task<DynamicGridResponse<GenFormGridFieldResponse>> DynamicGridV2Async<T>(GenFormGridFieldMetaDataDto request,
            int currentUserId, int accYear)
            where T : class;

        /// <summary>
        /// The Excel and Pdf variants return raw file bytes and also take webRootPath, while the
        /// Output and Print variants return an IActionResult for the controller to hand back.
        /// </summary>
        Task<byte[]> DynamicGridV2ExcelAsync<T>(GenFormGridFieldMetaDataDto request, int currentUserId, int accYear,
            string webRootPath) where T : class;

        Task<byte[]> DynamicGridV2PdfAsync<T>(GenFormGridFieldMetaDataDto request, int currentUserId, int accYear,
            string webRootPath) where T : class;

        Task<IActionResult> DynamicGridV2OutputAsync<T>(GenFormGridFieldMetaDataDto request, int currentUserId,
            int accYear, string webRootPath) where T : class;

        Task<IActionResult> DynamicGridV2PrintAsync<T>(GenFormPrintFieldMetaDataDto request, int currentUserId,
            int accYear, string webRootPath) where T : class;

        Task<byte[]> DynamicGridV2PrintPdfAsync<T>(GenFormPrintFieldMetaDataDto request, int currentUserId,
            int accYear, string webRootPath) where T : class;

        Task<byte[]> DynamicGridV2PrintExcelAsync<T>(GenFormPrintFieldMetaDataDto request, int currentUserId,
            int accYear, string webRootPath) where T : class;

        // Field settings
        Task<List<GenFormGridField>> GetGridFieldsAsync(int formGridId, int? userId);
        /// <summary>
        /// Takes create DTOs and an optional user id, matching the nullable userId of
        /// GetGridFieldsAsync.
        /// </summary>
        Task UpsertGridFieldsAsync(List<GenFormGridFieldCreateDto> fields, int? userId);

        Task<IEnumerable<GenFormFilter>> GetAllGenFormFilters(int fkfForm,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Filters are fetched either by form key or by form name together with a system key.
        /// </summary>
        Task<IEnumerable<GenFormFilter>> GetFormFilterByFormName(string formName, int fkfSystem,
            CancellationToken cancellationToken = default);
    }
}
