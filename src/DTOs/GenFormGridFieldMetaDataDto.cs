/*
 * Holds a grid request whose parameters, filters and grid request arrive as JSON strings, and
 * exposes each one as an object that is parsed on first read and then cached. The private setters
 * write the object back as JSON, so the string and the cached object stay in step when changes go
 * through the Update, Remove and Add helpers. ToPrintFieldMetaDataDto copies the raw strings to
 * the print variant. GenFormGridFieldResponse pairs the returned metadata with the grid data.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;
using FennoRen.AspNetCore.Tools.DynamicGrid.Swagger;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;

#nullable enable

public class GenFormGridFieldMetaDataDto
{
    /// <summary>
    /// Internal, so only code in this assembly sets it.
    /// </summary>
    internal int? formGridId { get; set; }
    public string? objParams { get; set; }
    public string? json { get; set; }
    public string? tabId { get; set; }
    public string? formName { get; set; }

    public int? fkfSystem { get; set; }
    public int? fkfTypeForm { get; set; }

    public string? gridName { get; set; }

    public string? formFilters { get; set; }

    public DynamicGridOutputType outputType { get; set; }

    public int? reportId { get; set; }

    public bool? readFromCache { get; set; } = true;
    private Dictionary<string, object?>? _objParamsDic;

    /// <summary>
    /// Skipped by JSON serialization and model binding. A null or empty objParams, or the JSON
    /// literal null, gives an empty dictionary, and that first result is reused on later reads.
    /// </summary>
    [JsonIgnore]
    [BindNever]
    public Dictionary<string, object?> objParamsDic
    {
        get
        {
            _objParamsDic ??= (!string.IsNullOrEmpty(objParams)
                ? JsonConvert.DeserializeObject<Dictionary<string, object?>>(objParams) ?? new ()
                : new Dictionary<string, object?>());

            return _objParamsDic;
        }
        private set
        {
            _objParamsDic = value;
            objParams = JsonConvert.SerializeObject(value);
        }
    }

    private List<Filters>? _formFiltersList;

    [JsonIgnore]
    [BindNever]
    public List<Filters> formFiltersList
    {
        get
        {
            _formFiltersList ??= (!string.IsNullOrEmpty(formFilters)
                ? JsonConvert.DeserializeObject<List<Filters>>(formFilters) ?? new List<Filters>()
                : new List<Filters>());
            return _formFiltersList;
        }
        private set
        {
            _formFiltersList = value;
            formFilters = JsonConvert.SerializeObject(value);
        }
    }

    private DataSourceRequest? _gridSpecificRequest;

    [JsonIgnore]
    [BindNever]
    [SwaggerParameterIgnore]
    public DataSourceRequest GridSpecificRequest
    {
        get
        {
            // The json string is read with camel-case property names; when it is empty, a new
            // DataSourceRequest is used.
            _gridSpecificRequest ??= (!string.IsNullOrEmpty(json)
                ? JsonConvert.DeserializeObject<DataSourceRequest>(json, new JsonSerializerSettings
                  {
                      ContractResolver = new CamelCasePropertyNamesContractResolver()
                  }) ?? new DataSourceRequest()
                : new DataSourceRequest());

            return _gridSpecificRequest;
        }
        private set
        {
            _gridSpecificRequest = value;
            json = JsonConvert.SerializeObject(value);
        }
    }

    /// <summary>
    /// Remove then Add replaces any entry under the exact key, and the assignment re-serializes
    /// objParams. For example, {"a":1} updated with key a and value 2 becomes {"a":2}.
    /// </summary>
    public void UpdateObjParamsItem(string key, object? value)
    {
        var dic = objParamsDic;
        dic.Remove(key);
        dic.Add(key, value);
        objParamsDic = dic;
    }

    public object? GetObjParamsItem(string key)
    {
        return objParamsDic.FirstOrDefault(r => 
            (r.Key??"").ToLower().Replace("@", "") == (key??"").ToLower().Replace("@", "")).Value;
    }

    /// <summary>
    /// A missing key leaves the dictionary unchanged, but objParams is still rewritten, so a null
    /// objParams becomes {}.
    /// </summary>
    public void RemoveObjParamsItem(string key)
    {
        var dic = objParamsDic;
        dic.Remove(key);
        objParamsDic = dic;
    }

    public void AddFormFiltersItem(Filters filter)
    {
        var list = formFiltersList;
        list.Add(filter);
        formFiltersList = list;
    }

    /// <summary>
    /// Filters is a record, so the first entry equal in Field, Type and Value is the one removed.
    /// </summary>
    public void RemoveFormFiltersItem(Filters filter)
    {
        var list = formFiltersList;
        list.Remove(filter);
        formFiltersList = list;
    }

    /// <summary>
    /// A null reportId becomes 0, and outputType is not carried over.
    /// </summary>
    public GenFormPrintFieldMetaDataDto ToPrintFieldMetaDataDto()
    {
        var dto = new GenFormPrintFieldMetaDataDto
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
                      reportId = reportId??0,
                  };

        return dto;
    }
}

public class GenFormGridFieldResponse(object metaData, DataSourceResult gridData)
{
    public object? MetaData { get; set; } = metaData;
    public DataSourceResult? GridData { get; set; } = gridData;
}
