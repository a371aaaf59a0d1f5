/*
 * Wraps a payload with a success flag, a message and an error list; Succeeded defaults to true.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Common;

public class DynamicGridResponse<T>
{
    public bool Succeeded { get; set; } = true;

    public DynamicGridResponse()
    {
    }

    /// <summary>
    /// A lone message marks failure, and Data stays at its default.
    /// </summary>
    public DynamicGridResponse(string message)
    {
        Succeeded = false;
        Messages = message;
    }

    public DynamicGridResponse(T data)
    {
        Data = data;
        Succeeded = true;
    }

    /// <summary>
    /// Success follows the list: null or empty means true, while a list holding "x" means false.
    /// </summary>
    public DynamicGridResponse(T data, List<string>? errorList)
    {
        Data = data;
        ErrorList = errorList;
        Succeeded = errorList == null || errorList.Count == 0;
    }

    public DynamicGridResponse(T? data, bool succeeded)
    {
        Data = data;
        Succeeded = succeeded;
    }

    public T? Data { get; set; }
    public string? Messages { get; set; }
    public List<string>? ErrorList { get; set; }
}
