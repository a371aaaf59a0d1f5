/*
 * Drives the example host's HTTP API end to end through the shared `HostFixture`. Most tests start
 * with `host.CreateFormAsync`, which returns new system, form and grid keys. They then call
 * `host.SendAsync` and `host.GetAsync`, which return parsed JSON: payloads sit under "data", and
 * outcomes under "succeeded" and "messages". `host.Client` is used directly wherever the test must
 * check a raw HTTP status code.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace DynamicGrid.Tests;

/// <summary>
/// Jobs 1-4 and 11 over HTTP in the example host: settings CRUD, print layouts, form filters,
/// grid field settings and the OpenAPI document.
/// </summary>
[Collection("host")]
public class SettingsTests(HostFixture host)
{
    /// <summary>
    /// Each row gives the route, the name of its key property, a JSON body template and the string
    /// property to change on update; `{system}`, `{form}` and `{print}` in the template are filled
    /// in per run.
    /// </summary>
    [Theory]
    [InlineData("genSystem", "pkfSystem", """{"system":"CRM"}""", "system")]
    [InlineData("genTypeForm", "pkfTypeForm", """{"typeForm":"List","fkfSystem":{system}}""", "typeForm")]
    [InlineData("genForm", "pkfForm", """{"formName":"contacts","fkfSystem":{system}}""", "formName")]
    [InlineData("genFormGrid", "pkfFormGrid", """{"fkfForm":{form},"gridName":"main"}""", "gridName")]
    [InlineData("genFormFilterCRUD", "id", """{"fkfForm":{form},"fieldName":"City"}""", "fieldName")]
    [InlineData("genFormPrint", "pkfFormPrint", """{"fkfForm":{form},"reportName":"list"}""", "reportName")]
    [InlineData("genFormPrintDetail", "pkfFormPrintDetail",
        """{"fkfFormPrint":{print},"fontName":"Tahoma, 9pt","columnName":"City","rtitle":"City","ralignmentH":"Center","ralignmentV":"Center","columnKey":"City","duplicates":"None"}""",
        "columnName")]
    [InlineData("payTblBaseInfo", "pkid", """{"fldTitle":"Base","fldAddDate":"2026-01-02T10:00:00"}""", "fldTitle")]
    public async Task Crud_lists_gets_creates_updates_and_deletes(string route, string key, string body, string field)
    {
        var (system, form, _) = await host.CreateFormAsync("crud");
        // A print layout is created for every row, even rows whose template has no `{print}`, so
        // the print-detail row always has a parent.
        var print = (int)(await host.SendAsync(HttpMethod.Post, "api/v1/genFormPrint", new { fkfForm = form }))["data"]["pkfFormPrint"];
        // Keys are inserted as bare numbers, so system 5 turns the type-form template into
        // `{"typeForm":"List","fkfSystem":5}`.
        var json = body.Replace("{system}", $"{system}").Replace("{form}", $"{form}").Replace("{print}", $"{print}");
        var url = $"api/v1/{route}";

        var created = (await host.SendAsync(HttpMethod.Post, url, JsonNode.Parse(json)))["data"];
        var id = (int)created[key];
        // Falls back to the whole response when it has no "data" property, so the reads below
        // accept both wrapped and bare single-item responses.
        async Task<JsonNode> Read() => await host.GetAsync($"{url}/{id}") is var node && node["data"] is { } data ? data : node;
        Assert.Contains((await host.GetAsync(url))["data"].AsArray(), e => (int)e[key] == id);
        Assert.Equal(id, (int)(await Read())[key]);
        // The date must come back as the exact string sent, with no offset or added fraction.
        if (route == "payTblBaseInfo")
            Assert.Equal("2026-01-02T10:00:00", (string)(await Read())["fldAddDate"]);

        created[field] = "changed";
        Assert.True((bool)(await host.SendAsync(HttpMethod.Put, $"{url}/{id}", created))["succeeded"]);
        Assert.Equal("changed", (string)(await Read())[field]);
        // The body still carries `id` while the route names `id + 1`; the test expects this to
        // fail with a non-empty message rather than update either row.
        var mismatch = await host.SendAsync(HttpMethod.Put, $"{url}/{id + 1}", created);
        Assert.False((bool)mismatch["succeeded"]);
        Assert.NotEmpty((string)mismatch["messages"]);

        Assert.True((bool)(await host.SendAsync(HttpMethod.Delete, $"{url}/{id}", null))["succeeded"]);
        // After the delete, both a second GET and a second DELETE must give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync($"{url}/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.DeleteAsync($"{url}/{id}")).StatusCode);
    }

    [Fact]
    public async Task Print_layouts_are_created_with_details_through_a_grid_key_and_read_back()
    {
        var (_, form, grid) = await host.CreateFormAsync("layouts");
        var detail = new { columnName = "City", columnKey = "City", rtitle = "City", rprint = true, rwidth = 3, fontName = "Tahoma, 9pt" };

        // `fkfForm` is given the grid key, yet the next check expects the form key back, so this
        // endpoint is expected to resolve a grid to its form. The two identical details test that
        // duplicates are both stored.
        var created = (await host.SendAsync(HttpMethod.Post, "api/v1/genFormPrint/CreateWithDetails",
            new { fkfForm = grid, reportName = "list", genFormPrintDetails = new[] { detail, detail } }))["data"];
        var id = (int)created["pkfFormPrint"];
        Assert.Equal(form, (int)created["fkfForm"]);

        var read = (await host.GetAsync($"api/v1/genFormPrint/{id}"))["data"];
        Assert.Equal(2, read["genFormPrintDetails"].AsArray().Count);
        Assert.All(read["genFormPrintDetails"].AsArray(), d => Assert.Equal(id, (int)d["fkfFormPrint"]));
        // The lookup also uses the grid key and must return exactly the one layout made here.
        var listed = (await host.GetAsync($"api/v1/genFormPrint/GetByFormId?formId={grid}"))["data"].AsArray();
        Assert.Equal([id], listed.Select(p => (int)p["pkfFormPrint"]));

        // A nonexistent parent (-1) with no details must be rejected as 400.
        var missing = await host.Client.PostAsync("api/v1/genFormPrint/CreateWithDetails",
            System.Net.Http.Json.JsonContent.Create(new { fkfForm = -1, reportName = "none" }));
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
    }

    [Fact]
    public async Task Form_filters_are_read_by_form_key_and_by_form_name()
    {
        var (system, form, _) = await host.CreateFormAsync("filtered");
        var id = (int)(await host.SendAsync(HttpMethod.Post, "api/v1/genFormFilterCRUD",
            new { fkfForm = form, fieldName = "City", title = "City" }))["data"]["id"];

        // The same filter must be found by form key and by form name plus system.
        var byKey = (await host.GetAsync($"api/v1/GenFormFilter?fkfForm={form}"))["data"].AsArray();
        var byName = (await host.GetAsync($"api/v1/GenFormFilter/GetByFormName?formName=filtered&fkfSystem={system}"))["data"].AsArray();

        Assert.Equal([id], byKey.Select(f => (int)f["id"]));
        Assert.Equal([id], byName.Select(f => (int)f["id"]));
    }

    [Fact]
    public async Task Grid_fields_are_saved_per_user_or_shared_and_read_back()
    {
        var (_, _, grid) = await host.CreateFormAsync("fields");
        // Builds a one-element array for this grid, since the save endpoints take lists.
        object Field(string caption) => new[] { new { genFormGridId = grid, fieldName = "City", caption, visible = true } };

        await host.SendAsync(HttpMethod.Post, "api/v1/genFormGridField/SaveListForAllUsers", Field("shared"));
        // The second shared save must replace the first, so `Single` sees one row with a null
        // `userId`.
        await host.SendAsync(HttpMethod.Post, "api/v1/genFormGridField/SaveListForAllUsers", Field("shared city"));
        var shared = (await host.GetAsync($"api/v1/genFormGridField/GetMeta?formGridId={grid}")).AsArray().Single();
        Assert.Equal("shared city", (string)shared["caption"]);
        Assert.Null(shared["userId"]);

        // Once a per-user row exists, `GetMeta` is expected to return only that row, owned by user
        // 100.
        await host.SendAsync(HttpMethod.Post, "api/v1/genFormGridField", Field("mine"));
        await host.SendAsync(HttpMethod.Post, "api/v1/genFormGridField/SaveListForCurrentUser", Field("my city"));
        var mine = (await host.GetAsync($"api/v1/genFormGridField/GetMeta?formGridId={grid}")).AsArray().Single();
        Assert.Equal("my city", (string)mine["caption"]);
        Assert.Equal(100, (int)mine["userId"]);

        var id = (int)mine["pkfFormGridField"];
        Assert.Equal("my city", (string)(await host.GetAsync($"api/v1/genFormGridField/{id}"))["data"]["caption"]);
        // With the shared and per-user rows present, a page size of 1 must give one item and at
        // least two pages.
        var page = (await host.GetAsync("api/v1/genFormGridField?pageNumber=1&pageSize=1"))["data"];
        Assert.Single(page["items"].AsArray());
        Assert.True((int)page["totalPages"] >= 2);

        // Deleting by grid is expected to remove only the current user's rows. `GetMeta` returns a
        // bare array, so the shared row is then read at index 0.
        await host.SendAsync(HttpMethod.Delete, $"api/v1/genFormGridField?genformgrid={grid}", null);
        Assert.Equal("shared city", (string)(await host.GetAsync($"api/v1/genFormGridField/GetMeta?formGridId={grid}"))[0]["caption"]);

        // A JSON `null` body must be rejected with 400.
        var empty = await host.Client.PostAsync("api/v1/genFormGridField",
            new StringContent("null", System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task OpenApi_document_lists_the_routes_without_ignored_parameters()
    {
        var document = await host.GetAsync("swagger/v1/swagger.json");
        var paths = document["paths"].AsObject();

        Assert.Contains("/api/v1/genFormPrint/CreateWithDetails", paths.Select(p => p.Key));
        // The doubled prefix is the route as the host is expected to register it.
        Assert.Contains("/api/v1/crmContact/api/v1/GetV2", paths.Select(p => p.Key));
        // The ignored parameter type must not appear anywhere in the document.
        Assert.DoesNotContain("GridSpecificRequest", document.ToJsonString());
        Assert.True((await host.Client.GetAsync("swagger/index.html")).IsSuccessStatusCode);
    }
}
