/*
 * Holds one page of items together with the total item count and the page's position.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Common;

public class DynamicGridPaginatedList<T>
{
    public DynamicGridPaginatedList(List<T> items, int totalCount, int pageNumber, int pageSize)
    {
        Items = items;
        TotalCount = totalCount;
        PageNumber = pageNumber;
        PageSize = pageSize;
    }

    public List<T> Items { get; }
    public int TotalCount { get; }
    public int PageNumber { get; }
    public int PageSize { get; }
    /// <summary>
    /// Rounds up, so 45 items at page size 10 give 5 pages; a zero or negative page size yields 0
    /// instead of dividing by zero.
    /// </summary>
    public int TotalPages => PageSize <= 0 ? 0 : (int)Math.Ceiling(TotalCount / (double)PageSize);
}
