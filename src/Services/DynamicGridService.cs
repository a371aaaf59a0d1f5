/*
 * Serves data grids whose rows come from a stored procedure named by a SpNameAttribute on the row
 * type T, either as JSON or as Excel, PDF or print output. Each request first finds or creates the
 * form and grid records, then loads the grid's column metadata. Metadata rows are seeded from T's
 * properties when none are stored. The procedure is then run with merged filter parameters, and
 * its rows are cached per user, grid and tab. Sorting, filtering, grouping, aggregation and paging
 * are applied to those rows with ToDataSourceResult. Print paths also find or create a print
 * layout built from the visible columns.
 */
using Dapper;
using FennoRen.AspNetCore.Tools.DynamicGrid.Attributes;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;
using System.Data;
using System.Reflection;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services;

public class DynamicGridService : IDynamicGridService
{
    private readonly AppDbContext _context;
    private readonly ISqlConnectionFactory _connectionFactory;
    private readonly IFilterService _filterService;
    private readonly IMemoryCache _cache;

    /// <summary>
    /// Passing a TimeSpan to IMemoryCache.Set gives an absolute expiry, so a cached row list is
    /// dropped ten minutes after it was stored, however often it is read.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(10);

    public DynamicGridService(AppDbContext context, ISqlConnectionFactory connectionFactory, IFilterService filterService, IMemoryCache cache)
    {
        _context = context;
        _connectionFactory = connectionFactory;
        _filterService = filterService;
        _cache = cache;
    }

    /// <summary>
    /// A missing or empty SpNameAttribute on T is reported inside the response object here, while
    /// the Excel and PDF variants below throw InvalidOperationException for the same case.
    /// </summary>
    public async Task<DynamicGridResponse<GenFormGridFieldResponse>> DynamicGridV2Async<T>(GenFormGridFieldMetaDataDto request, int currentUserId, int accYear)where T : class
    {
        var spAttribute = typeof(T).GetCustomAttribute<SpNameAttribute>();
        string spName = spAttribute?.Name ?? "";
        if (string.IsNullOrEmpty(spName)) return new DynamicGridResponse<GenFormGridFieldResponse>("SpNameAttribute is null or empty.");

        var (metaData, gridData) = await LoadGridDataAsync<T>(request, currentUserId, accYear, spName);

        return new DynamicGridResponse<GenFormGridFieldResponse>(new GenFormGridFieldResponse(metaData, gridData));
    }

    public async Task<byte[]> DynamicGridV2ExcelAsync<T>(
        GenFormGridFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        var spAttribute = typeof(T).GetCustomAttribute<SpNameAttribute>();
        var spName = spAttribute?.Name ?? "";
        if (string.IsNullOrEmpty(spName)) throw new InvalidOperationException("SpNameAttribute is null or empty.");

        var (metaData, gridData) = await LoadGridDataAsync<T>(request, currentUserId, accYear, spName);

        return StimulsoftGridPrinter.ExportGridAsExcel(gridData, metaData, webRootPath);
    }

    public async Task<byte[]> DynamicGridV2PdfAsync<T>(
        GenFormGridFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        var spAttribute = typeof(T).GetCustomAttribute<SpNameAttribute>();
        var spName = spAttribute?.Name ?? "";
        if (string.IsNullOrEmpty(spName)) throw new InvalidOperationException("SpNameAttribute is null or empty.");

        var (metaData, gridData) = await LoadGridDataAsync<T>(request, currentUserId, accYear, spName);

        return StimulsoftGridPrinter.ExportGridAsPdf(gridData, metaData, webRootPath);
    }

    /// <summary>
    /// Shared by every output path. It writes the resolved grid id into request.formGridId, and
    /// GetSpDataAsync later builds its cache key from that value, so this must run before any data
    /// is fetched.
    /// </summary>
    private async Task<(List<GenFormGridField> metaData, DataSourceResult gridData)> LoadGridDataAsync<T>(
        GenFormGridFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string spName) where T : class
    {
        // The form must exist first because the grid row is keyed by the form's primary key.
        int pkfForm = await EnsureGenFormAsync(request);
        int formGridId = await EnsureGenFormGridAsync(pkfForm, request.gridName);
        request.formGridId = formGridId;

        // Load from DB or auto-generate from T properties
        var metaData = await GetGridFieldsAsync(formGridId, currentUserId);
        // Zero rows means neither user-specific nor default metadata exists. Defaults are built
        // from T and saved with a null user id. They are then re-read so the caller gets stored
        // entities in RowNumber order.
        if (metaData.Count == 0)
        {
            var dtos = GenFormGridFieldFactory.CreateFrom<T>(formGridId, request.formName, request.gridName, request.fkfSystem);
            await UpsertGridFieldsAsync(dtos, null);
            metaData = await GetGridFieldsAsync(formGridId, currentUserId);
        }

        var gridData = await FetchDataForDynamicGridAsync<T>(request, metaData, spName, currentUserId, accYear);
        return (metaData, gridData);
    }

    /// <summary>
    /// The printer receives the layout's title and fixed empty strings and "0" for its remaining
    /// text arguments, plus the date read from the database server rather than the local clock.
    /// </summary>
    public async Task<IActionResult> DynamicGridV2PrintAsync<T>(
        GenFormPrintFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        var (gridData, genFormPrint) = await LoadPrintDataAsync<T>(request, currentUserId, accYear);
        var serverDate = await GetServerDateAsync();
        return StimulsoftGridPrinter.PrintDataGrid(gridData, genFormPrint,
            genFormPrint.ReportTitle ?? "", "", "", "0", "0",
            serverDate, webRootPath);
    }

    public async Task<byte[]> DynamicGridV2PrintPdfAsync<T>(
        GenFormPrintFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        var (gridData, genFormPrint) = await LoadPrintDataAsync<T>(request, currentUserId, accYear);
        var serverDate = await GetServerDateAsync();
        return StimulsoftGridPrinter.PrintDataGridAsPdf(gridData, genFormPrint,
            genFormPrint.ReportTitle ?? "", "", "", "0", "0",
            serverDate, webRootPath);
    }

    public async Task<byte[]> DynamicGridV2PrintExcelAsync<T>(
        GenFormPrintFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        var (gridData, genFormPrint) = await LoadPrintDataAsync<T>(request, currentUserId, accYear);
        var serverDate = await GetServerDateAsync();
        return StimulsoftGridPrinter.PrintDataGridAsExcel(gridData, genFormPrint,
            genFormPrint.ReportTitle ?? "", "", "", "0", "0",
            serverDate, webRootPath);
    }

    /// <summary>
    /// Pdf and Mrt go through the print-layout path after converting the request to a print DTO.
    /// Excel uses the plain grid export with no print layout. Any other output type, including
    /// unrecognised values, returns the JSON grid response.
    /// </summary>
    public async Task<IActionResult> DynamicGridV2OutputAsync<T>(
        GenFormGridFieldMetaDataDto request,
        int currentUserId,
        int accYear,
        string webRootPath) where T : class
    {
        switch (request.outputType)
        {
            case DynamicGridOutputType.Pdf:
            {
                var pdfBytes = await DynamicGridV2PrintPdfAsync<T>(
                    request.ToPrintFieldMetaDataDto(), currentUserId, accYear, webRootPath);
                return new FileContentResult(pdfBytes, "application/pdf")
                    { FileDownloadName = "report.pdf" };
            }
            case DynamicGridOutputType.Excel:
            {
                var excelBytes = await DynamicGridV2ExcelAsync<T>(
                    request, currentUserId, accYear, webRootPath);
                return new FileContentResult(excelBytes,
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
                    { FileDownloadName = "grid.xlsx" };
            }
            case DynamicGridOutputType.Mrt:
                return await DynamicGridV2PrintAsync<T>(
                    request.ToPrintFieldMetaDataDto(), currentUserId, accYear, webRootPath);
            default:
            {
                var response = await DynamicGridV2Async<T>(request, currentUserId, accYear);
                return new OkObjectResult(response);
            }
        }
    }

    /// <summary>
    /// QuerySingleAsync throws unless the procedure returns exactly one row.
    /// </summary>
    private async Task<DateTime> GetServerDateAsync()
    {
        using var connection = _connectionFactory.Create();
        return await connection.QuerySingleAsync<DateTime>(
            "genstpGetDate",
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Unlike the grid entry points, this does not reject an empty procedure name.
    /// ExecuteStoredProcedureAsync then returns an empty list, so the report prints with no rows.
    /// </summary>
    private async Task<(DataSourceResult gridData, GenFormPrint genFormPrint)> LoadPrintDataAsync<T>(
        GenFormPrintFieldMetaDataDto request,
        int currentUserId,
        int accYear) where T : class
    {
        var spAttribute = typeof(T).GetCustomAttribute<SpNameAttribute>();
        var spName = spAttribute?.Name ?? "";
        var gridRequest = request.ToGridFieldMetaDataDto();

        var (metaData, gridData) = await LoadGridDataAsync<T>(gridRequest, currentUserId, accYear, spName);

        // The layout is looked up by the caller's reportId first. Only when that id matches
        // nothing is a layout found or created from the form and procedure name.
        var genFormPrint = await _context.GenFormPrints
            .AsNoTracking()
            .Include(p => p.GenFormPrintDetails)
            .FirstOrDefaultAsync(p => p.PkfFormPrint == request.reportId);

        if (genFormPrint == null)
            genFormPrint = await EnsureGenFormPrintAsync(gridRequest, metaData, spName);

        return (gridData, genFormPrint);
    }

    /// <summary>
    /// Reuses a layout matching the form key and report name, otherwise creates one with fixed
    /// defaults and one detail row per column. The report name is the procedure name, falling back
    /// to the form name and then "Report". For example, an empty spName and formName "Sales" give
    /// the name "Sales".
    /// </summary>
    private async Task<GenFormPrint> EnsureGenFormPrintAsync(
        GenFormGridFieldMetaDataDto gridRequest,
        List<GenFormGridField> metaData,
        string spName)
    {
        int pkfForm = await EnsureGenFormAsync(gridRequest);
        var reportName = !string.IsNullOrEmpty(spName) ? spName : gridRequest.formName ?? "Report";

        var existing = await _context.GenFormPrints.AsNoTracking().Include(p => p.GenFormPrintDetails).FirstOrDefaultAsync(p => p.FkfForm == pkfForm && p.ReportName == reportName);
        if (existing != null) return existing;

        var newPrint = new GenFormPrint
        {
            FkfForm = pkfForm,
            ReportName = reportName,
            ReportTitle = gridRequest.formName ?? reportName,
            PaperSize = "A4",
            PaperDirection = false,
            RowSeparator = "None",
            FontNameTitle = "Tahoma",
            FontSizeTitle = 12,
            PrintCreateDate = true,
            ReportDefault = true,
            FirstSignature = "",
            TwoSignature = "",
            ThreeSignature = "",
            FourSignature = "",
            FormNo = "",
            ReviwDate = "",
            ReviwNo = "",
            ProcedureName = "",
            DefaultParameters1 = "",
            DefaultParameters2 = "",
            DefaultParameters3 = "",
            DefaultParameters4 = ""
        };

        var visibleFields = metaData
            .Where(f => f.Visible)
            .OrderBy(f => f.RowNumber)
            .ToList();
        // If every column is hidden, all columns are printed instead, so the new layout is not
        // empty unless the metadata itself is empty.
        if (visibleFields.Count == 0)
            visibleFields = metaData.OrderBy(f => f.RowNumber).ToList();

        // About 19 width units are divided evenly, with a minimum of 1.5 per column. Four columns
        // give 19/4 = 4.75 each, and twenty columns give 0.95, which is raised to 1.5. The value 3
        // only applies when there are no columns, in which case no detail rows are added.
        decimal columnWidth = visibleFields.Count > 0
            ? Math.Max(1.5m, 19m / visibleFields.Count)
            : 3m;

        // Rorder follows the RowNumber sort, starting at 1.
        int order = 1;
        foreach (var field in visibleFields)
        {
            newPrint.GenFormPrintDetails.Add(new GenFormPrintDetail
            {
                FontName = "Tahoma, 9pt",
                ColumnName = field.FieldName,
                Rorder = order++,
                Rtitle = field.Caption ?? field.FieldName,
                Rprint = true,
                Rwidth = columnWidth,
                RaggregateFunction = "None",
                RalignmentH = "Center",
                RalignmentV = "Center",
                ColumnKey = field.FieldName,
                ColumnCheckBox = false,
                Duplicates = "None"
            });
        }

        _context.GenFormPrints.Add(newPrint);
        await _context.SaveChangesAsync();
        return newPrint;
    }

    /// <summary>
    /// A form is identified by name, system and form type. A null name is matched and stored as "",
    /// and null ids as 0, so requests lacking these values share one form row. The new key is read
    /// from the entity after SaveChangesAsync assigns it.
    /// </summary>
    private async Task<int> EnsureGenFormAsync(GenFormGridFieldMetaDataDto request)
    {
        var existing = await _context.GenForms
            .AsNoTracking()
            .FirstOrDefaultAsync(f => f.FormName == (request.formName ?? "") &&
                                      f.FkfSystem == (request.fkfSystem ?? 0) &&
                                      f.FkftypeForm == (request.fkfTypeForm ?? 0));
        if (existing != null) return existing.PkfForm;

        var newForm = new GenForm
        {
            FormName = request.formName ?? "",
            FkfSystem = request.fkfSystem ?? 0,
            FkftypeForm = request.fkfTypeForm ?? 0
        };
        _context.GenForms.Add(newForm);
        await _context.SaveChangesAsync();
        return newForm.PkfForm;
    }

    /// <summary>
    /// A grid is identified by its form key plus grid name, with a null name treated as "".
    /// </summary>
    private async Task<int> EnsureGenFormGridAsync(int pkfForm, string? gridName)
    {
        var existing = await _context.GenFormGrids
            .AsNoTracking()
            .FirstOrDefaultAsync(g => g.FkfForm == pkfForm && g.GridName == (gridName ?? ""));
        if (existing != null) return existing.PkfFormGrid;

        var newGrid = new GenFormGrid
        {
            FkfForm = pkfForm,
            GridName = gridName ?? ""
        };
        _context.GenFormGrids.Add(newGrid);
        await _context.SaveChangesAsync();
        return newGrid.PkfFormGrid;
    }

    /// <summary>
    /// If the user has any field rows for this grid, that whole set is returned. Otherwise the
    /// default set (UserId null) is returned. The two sets are never merged field by field.
    /// </summary>
    public async Task<List<GenFormGridField>> GetGridFieldsAsync(int formGridId, int? userId)
    {
        var userFields = await _context.GenFormGridFields
            .AsNoTracking()
            .Where(f => f.GenFormGridId == formGridId && f.UserId == userId)
            .OrderBy(f => f.RowNumber)
            .ToListAsync();

        if (userFields.Count > 0) return userFields;

        return await _context.GenFormGridFields
            .AsNoTracking()
            .Where(f => f.GenFormGridId == formGridId && f.UserId == null)
            .OrderBy(f => f.RowNumber)
            .ToListAsync();
    }

    /// <summary>
    /// Rows are matched on grid id, user id and field name. Matched entities are loaded with
    /// tracking, so the property assignments below are persisted by the single SaveChangesAsync at
    /// the end, which writes inserts and updates together.
    /// </summary>
    public async Task UpsertGridFieldsAsync(List<GenFormGridFieldCreateDto> fields, int? userId)
    {
        foreach (var item in fields)
        {
            var existing = await _context.GenFormGridFields.FirstOrDefaultAsync(f =>
                f.GenFormGridId == item.GenFormGridId &&
                f.UserId == userId &&
                f.FieldName == item.FieldName);

            if (existing == null)
            {
                _context.GenFormGridFields.Add(new GenFormGridField
                {
                    GenFormGridId = item.GenFormGridId,
                    FieldName = item.FieldName,
                    Caption = item.Caption,
                    Type = item.Type,
                    Format = item.Format,
                    Visible = item.Visible,
                    Width = item.Width,
                    RowNumber = item.RowNumber,
                    Style = item.Style,
                    Mandatory = item.Mandatory,
                    IsPkf = item.IsPkf,
                    AggType = (byte?)item.AggType,
                    UserId = userId,
                    IsColorable = item.IsColorable,
                    IsFixed = item.IsFixed,
                    EditType = item.EditType,
                    FormName = item.FormName,
                    GridName = item.GridName,
                    FkfSystem = item.FkfSystem,
                    MergeColumn = item.MergeColumn,
                    RightToLeft = item.RightToLeft,
                });
            }
            else
            {
                // FieldName, FormName, GridName, FkfSystem and UserId are set only on insert and
                // are left unchanged when an existing row is updated.
                existing.Caption = item.Caption;
                existing.Type = item.Type;
                existing.Format = item.Format;
                existing.Visible = item.Visible;
                existing.Width = item.Width;
                existing.RowNumber = item.RowNumber;
                existing.Style = item.Style;
                existing.Mandatory = item.Mandatory;
                existing.IsPkf = item.IsPkf;
                existing.AggType = (byte?)item.AggType;
                existing.IsColorable = item.IsColorable;
                existing.IsFixed = item.IsFixed;
                existing.EditType = item.EditType;
                existing.MergeColumn = item.MergeColumn;
                existing.RightToLeft = item.RightToLeft;
            }
        }

        await _context.SaveChangesAsync();
    }

    private async Task<DataSourceResult> FetchDataForDynamicGridAsync<T>(
        GenFormGridFieldMetaDataDto request,
        List<GenFormGridField> metaData,
        string spName,
        int userId,
        int accYear) where T : class
    {
        // Build filter from form filters
        var formFilters = request.formFiltersList;
        string? windowFilter = formFilters.Count > 0
            ? _filterService.BuildFilterClause(formFilters)
            : null;

        // Merge: JS SearchStr (from objParamsString, filters in the formFilters form) takes precedence, form filters appended
        string? jsFilters = request.GetObjParamsItem("@SearchStr")?.ToString();
        // @SearchStr arrives as a JSON list of filters and is replaced below by the SQL clause
        // built from it.
        string? jsSearchStr = string.IsNullOrEmpty(jsFilters)
            ? null
            : _filterService.BuildFilterClause(JsonConvert.DeserializeObject<List<Filters>>(jsFilters) ?? []);
        // With no filters at all the clause is "1=1". With only one source, that source's clause
        // is used alone. With both, the result is "<search clause> AND <form clause>".
        string merged = string.IsNullOrEmpty(windowFilter)
            ? string.IsNullOrEmpty(jsSearchStr) ? "1=1" : jsSearchStr
            : string.IsNullOrEmpty(jsSearchStr)
                ? windowFilter
                : $"{jsSearchStr} AND {windowFilter}";

        // These writes go into the request's parameter dictionary, which
        // ExecuteStoredProcedureAsync turns into procedure parameters.
        request.UpdateObjParamsItem("@SearchStr", merged);
        request.UpdateObjParamsItem("@AccYear", accYear);

        // Collect column aggregates from grid fields
        var aggregates = metaData
            .Where(m => m.AggType.HasValue)
            .Select(m => new Aggregator
            {
                Field = m.FieldName,
                Aggregate = ((AggType)m.AggType!.Value).ToAggregateName()
            })
            .ToList();

        // Execute stored procedure (with cache)
        var spData = await GetSpDataAsync<T>(spName, request, userId);

        // Apply sorting, filtering, grouping, aggregation, paging
        var gridRequest = request.GridSpecificRequest;

        // Merge column aggregates into the request only when the request has no aggregates
        if (gridRequest.Aggregate == null || !gridRequest.Aggregate.Any())
        {
            // Client-sent aggregates take priority. Column defaults fill in only when the request
            // has none, and only when at least one column defines an aggregate.
            if (aggregates.Count > 0)
                gridRequest.Aggregate = aggregates;
        }

        // Sorting, filtering and paging happen here in memory over the full procedure result, not
        // in SQL.
        return spData.AsQueryable().ToDataSourceResult(gridRequest);
    }

    /// <summary>
    /// A cached list is returned only when readFromCache is true. Every other call re-runs the
    /// procedure and overwrites the cache entry.
    /// </summary>
    private async Task<List<T>> GetSpDataAsync<T>(string spName, GenFormGridFieldMetaDataDto request, int userId) where T : class
    {
        // The key is built only from user, grid and tab, for example user 7, grid 12 and tab 3
        // give "7-12-3". A cache hit therefore returns rows fetched with whatever filter and year
        // parameters were in effect when they were stored.
        var cacheKey = $"{userId}-{request.formGridId}-{request.tabId}";

        if (request.readFromCache == true && _cache.TryGetValue(cacheKey, out List<T>? cached) && cached != null)
            return cached;

        var data = await ExecuteStoredProcedureAsync<T>(spName, request.objParamsDic);
        _cache.Set(cacheKey, data, CacheDuration);
        return data;
    }

    /// <summary>
    /// Each dictionary entry becomes a Dapper parameter, and the connection is disposed when the
    /// method returns.
    /// </summary>
    private async Task<List<T>> ExecuteStoredProcedureAsync<T>(string spName, Dictionary<string, object?> objParams) where T : class
    {
        if (string.IsNullOrWhiteSpace(spName))
            return new List<T>();

        var parameters = new DynamicParameters();
        foreach (var kvp in objParams)
        {
            // Keys without a leading '@' get one, so "AccYear" and "@AccYear" both become
            // "@AccYear".
            var paramName = kvp.Key.StartsWith('@') ? kvp.Key : $"@{kvp.Key}";
            parameters.Add(paramName, kvp.Value);
        }

        using var connection = _connectionFactory.Create();
        var result = await connection.QueryAsync<T>(spName, parameters, commandType: CommandType.StoredProcedure);
        return result.AsList();
    }

    /// <summary>
    /// Returns every filter row for the given form key. Unlike the other reads in this class, it
    /// uses a tracking query.
    /// </summary>
    public async Task<IEnumerable<GenFormFilter>> GetAllGenFormFilters(
  int fkfForm,
  CancellationToken cancellationToken = default)
    {
        var genFormFilters = await _context.GenFormFilters
            .Where(e =>
                e.FkfForm == fkfForm
            )

        .ToListAsync(cancellationToken);
        return genFormFilters;
    }
    public async Task<IEnumerable<GenFormFilter>> GetFormFilterByFormName(
    string formName,
    int fkfSystem,
    CancellationToken cancellationToken = default)
    {
        // If no form matches the name and system, the key falls back to 0 and the filter query
        // runs against form key 0.
        var form = await _context.GenForms
            .FirstOrDefaultAsync(e => e.FormName == formName && e.FkfSystem == fkfSystem, cancellationToken);

        int fkfForm = form?.PkfForm ?? 0;

        var genFormFilters = await _context.GenFormFilters
            .Where(
                e => e.FkfForm == fkfForm
            )
            .ToListAsync(cancellationToken);

        return genFormFilters;
    }

}
