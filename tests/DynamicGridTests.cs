/*
 * Drives the example host over HTTP through the contact controller's GetV2 and GetTicketsV2 routes
 * and checks field settings, rows, filters, paging, grouping and the row cache. All tests in the
 * collection share one host and its settings database, so each seeds the contact rows first and
 * uses a form name of its own. The theory and the last fact call FilterService directly and pin
 * the SQL fragment each filter operation produces.
 */
using System.Text.Json.Nodes;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace DynamicGrid.Tests;

/// <summary>
/// Jobs 5 and 6 over HTTP in the example host: dynamic grids of CRM contacts and tickets, with
/// the filter clause, its merge with SearchStr and the row cache they rest on.
/// </summary>
[Collection("host")]
public class DynamicGridTests(HostFixture host)
{
    /// <summary>
    /// Creates a system named after the form and passes its key as fkfSystem. A response without
    /// succeeded fails the Assert, which the raw SQL case below counts as its exception.
    /// </summary>
    private async Task<JsonNode> GridAsync(string action, string formName, string query = "")
    {
        var (system, _, _) = await host.CreateFormAsync(formName + "-system");
        var url = $"api/v1/crmContact/api/v1/{action}?formName={formName}&gridName=main&fkfSystem={system}&{query}";
        var response = await host.GetAsync(url);
        Assert.True((bool)response["succeeded"]);
        return response["data"];
    }

    /// <summary>
    /// The name must match the JSON property name exactly as returned, in case too, as fullname
    /// does for tickets.
    /// </summary>
    private static IEnumerable<string> Column(JsonNode grid, string name)
        => grid["gridData"]["data"].AsArray().Select(r => (string)r[name]);

    [Fact]
    public async Task Contacts_grid_makes_its_settings_on_first_use_and_returns_all_rows()
    {
        await host.SeedAsync(HostFixture.Contacts);

        var grid = await GridAsync("GetV2", "contacts");

        var fields = grid["metaData"].AsArray();
        // The settings are made on the first request: seven fields with PKFContact last, hidden
        // and marked isPkf, and a Persian caption on the first.
        Assert.Equal(["FullName", "Code", "City", "Groups", "Address", "Tels", "PKFContact"], fields.Select(f => (string)f["fieldName"]));
        Assert.Equal("نام", (string)fields[0]["caption"]);
        Assert.Equal([true, true, true, true, true, true, false], fields.Select(f => (bool)f["visible"]));
        Assert.True((bool)fields[6]["isPkf"]);
        Assert.Equal(3, (int)grid["gridData"]["total"]);
        Assert.Equal(["Ali Rezaei", "Reza Karimi", "Sara Ahmadi"], Column(grid, "fullName"));
    }

    [Fact]
    public async Task Form_filters_and_SearchStr_narrow_the_rows_together()
    {
        await host.SeedAsync(HostFixture.Contacts);
        // Each filter narrows on its own: Tehran leaves ids 1200 and 1300, and both contain e and
        // pass the IN, BETWEEN and Tels IS NOT NULL checks.
        var filters = Uri.EscapeDataString("""
            [{"Field":"City","Type":1,"Value":"Tehran"},{"Field":"FullName","Type":3,"Value":"e"},
             {"Field":"PKFContact","Type":11,"Value":[1200,1300]},{"Field":"PKFContact","Type":12,"Value":[1200,1300]},
             {"Field":"Tels","Type":15,"Value":null}]
            """);
        // A SearchStr given as a filter list (Type 7, greater than) is joined to the form filters
        // by AND, leaving only id 1300.
        var search = Uri.EscapeDataString("""{"@SearchStr":[{"Field":"PKFContact","Type":7,"Value":1200}]}""");
        // A raw SQL text as SearchStr is rejected. The request fails either with an error status
        // or with succeeded false, and ThrowsAnyAsync accepts both.
        var sql = Uri.EscapeDataString("""{"@SearchStr":"[PKFContact] > 1200"}""");

        var grid = await GridAsync("GetV2", "filtered-contacts", $"formFilters={filters}&objParams={search}");

        Assert.Equal(["Reza Karimi"], Column(grid, "fullName"));
        await Assert.ThrowsAnyAsync<Exception>(() => GridAsync("GetV2", "sql-contacts", $"objParams={sql}"));
    }

    [Fact]
    public async Task Grid_request_filters_sorts_pages_groups_and_aggregates_the_rows()
    {
        await host.SeedAsync(HostFixture.Contacts);
        // City eq Tehran gives Total 2, and FullName desc puts id 1300 first, so skip 1 take 1
        // returns 1200. The sum 2500 = 1200 + 1300 covers both filtered rows.
        var paged = Uri.EscapeDataString("""
            {"filter":{"field":"City","operator":"eq","value":"Tehran"},"sort":[{"field":"FullName","dir":"desc"}],
             "skip":1,"take":1,"aggregate":[{"field":"PKFContact","aggregate":"sum"}]}
            """);
        var grouped = Uri.EscapeDataString("""
            {"group":[{"field":"City","dir":"desc","aggregates":[{"field":"PKFContact","aggregate":"count"}]}]}
            """);

        var page = await GridAsync("GetV2", "paged-contacts", $"json={paged}");
        var groups = (await GridAsync("GetV2", "grouped-contacts", $"json={grouped}"))["gridData"]["groups"].AsArray();

        Assert.Equal(2, (int)page["gridData"]["total"]);
        Assert.Equal(["Ali Rezaei"], Column(page, "fullName"));
        Assert.Equal(2500, (double)page["gridData"]["aggregates"]["PKFContact"]["sum"]);
        // Groups ignore paging and follow desc; the Tehran group counts its 2 rows.
        Assert.Equal(["Tehran", "Shiraz"], groups.Select(g => (string)g["value"]));
        Assert.Equal(2, (int)groups[0]["aggregates"]["PKFContact"]["count"]);
    }

    [Fact]
    public async Task Rows_are_cached_by_user_grid_and_tab()
    {
        // Tab 1 is first read with two contacts. After all three are seeded, tab 1 read from cache
        // still shows 2, tab 2 reads afresh and shows 3, and readFromCache=false bypasses the
        // cache.
        await host.SeedAsync(HostFixture.Contacts[..2]);
        var (system, _, _) = await host.CreateFormAsync("cache-system");
        var url = $"api/v1/crmContact/api/v1/GetV2?formName=cached&fkfSystem={system}";
        async Task<int> Total(string query) => (int)(await host.GetAsync($"{url}&{query}"))["data"]["gridData"]["total"];

        Assert.Equal(2, await Total("tabId=1"));
        await host.SeedAsync(HostFixture.Contacts);

        Assert.Equal(2, await Total("tabId=1&readFromCache=true"));
        Assert.Equal(3, await Total("tabId=2"));
        Assert.Equal(3, await Total("tabId=1&readFromCache=false"));
    }

    [Fact]
    public async Task Tickets_grid_runs_its_own_procedure()
    {
        await host.SeedAsync(HostFixture.Contacts, new[]
        {
            new { Contact = 1200, Subject = "Invoice", Tel = "021", Type = "Support", Status = "Open" },
            new { Contact = 1300, Subject = "Login", Tel = "051", Type = "Support", Status = "Closed" }
        });
        var filters = Uri.EscapeDataString("""[{"Field":"StatusTitle","Type":1,"Value":"Open"}]""");

        // StatusTitle Open keeps only the ticket of contact 1200, whose full name comes back in
        // the fullname column.
        var grid = await GridAsync("GetTicketsV2", "tickets", $"formFilters={filters}");

        Assert.Equal("موضوع", (string)grid["metaData"][1]["caption"]);
        Assert.Equal(["Invoice"], Column(grid, "subject"));
        Assert.Equal(["Ali Rezaei"], Column(grid, "fullname"));
    }

    /// <summary>
    /// Text is quoted with doubled single quotes, and LIKE patterns carry N. Identifiers are
    /// bracketed per dotted part with ] doubled, true becomes 1, dates keep milliseconds, and most
    /// clauses end in a space.
    /// </summary>
    [Theory]
    [InlineData("""{"Field":"City","Type":1,"Value":"O'Hare"}""", "[City] = 'O''Hare' ")]
    [InlineData("""{"Field":"dbo.PKFContact","Type":2,"Value":3}""", "[dbo].[PKFContact] <> 3 ")]
    [InlineData("""{"Field":"Active","Type":7,"Value":true}""", "[Active] > 1 ")]
    [InlineData("""{"Field":"Added","Type":8,"Value":"2026-01-02T10:00:00"}""", "[Added] < '2026-01-02T10:00:00.000' ")]
    [InlineData("""{"Field":"Ci]ty","Type":9,"Value":2.5}""", "[Ci]]ty] >= 2.5 ")]
    [InlineData("""{"Field":"Code","Type":10,"Value":"9"}""", "[Code] <= '9' ")]
    [InlineData("""{"Field":"FullName","Type":3,"Value":"a'b"}""", "[FullName] LIKE N'%a''b%' ")]
    [InlineData("""{"Field":"FullName","Type":4,"Value":"a"}""", "[FullName] NOT LIKE N'%a%' ")]
    [InlineData("""{"Field":"FullName","Type":5,"Value":"a"}""", "[FullName] LIKE N'a%' ")]
    [InlineData("""{"Field":"FullName","Type":6,"Value":"a"}""", "[FullName] LIKE N'%a' ")]
    [InlineData("""{"Field":"Id","Type":11,"Value":[1,3]}""", "[Id] IN ( 1 , 3) ")]
    [InlineData("""{"Field":"Id","Type":13,"Value":[1,3]}""", "[Id] NOT IN( 1,3) ")]
    [InlineData("""{"Field":"Id","Type":12,"Value":[1,3]}""", "[Id] BETWEEN 1 AND 3")]
    [InlineData("""{"Field":"Code","Type":12,"Value":["a","c"]}""", "[Code] BETWEEN 'a' AND 'c'")]
    [InlineData("""{"Field":"Rate","Type":12,"Value":[0.5,2]}""", "[Rate] BETWEEN 0.5 AND 2")]
    [InlineData("""{"Field":"Added","Type":12,"Value":["2026-01-01T00:00:00",null]}""", "[Added] >= '2026-01-01T00:00:00.000'")]
    [InlineData("""{"Field":"Id","Type":12,"Value":[2,null]}""", "[Id] >= 2")]
    [InlineData("""{"Field":"Code","Type":12,"Value":[null,"c"]}""", "[Code] <= 'c'")]
    [InlineData("""{"Field":"Id","Type":12,"Value":[1]}""", "")]
    [InlineData("""{"Field":"Tels","Type":14,"Value":null}""", "[Tels] IS NULL ")]
    [InlineData("""{"Field":"Tels","Type":15,"Value":null}""", "[Tels] IS NOT NULL ")]
    [InlineData("""{"Field":"Address","Type":16,"Value":"north  o'"}""", "([Address] LIKE N'%north%' AND [Address] LIKE N'%o''%')")]
    [InlineData("""{"Field":"Address","Type":17,"Value":"north east"}""", "([Address] LIKE N'%north%' OR [Address] LIKE N'%east%')")]
    public void Filter_clause_of_each_operation(string filter, string clause)
    {
        var request = new GenFormGridFieldMetaDataDto { formFilters = $"[{filter}]" };

        // BETWEEN with a null bound turns into >= or <=, and with one value gives an empty clause.
        // Types 16 and 17 split the text on whitespace, the double space adding no term, into
        // LIKEs joined by AND or OR.
        Assert.Equal(clause, new FilterService().BuildFilterClause(request.formFiltersList));
    }

    [Fact]
    public void Filter_clauses_are_joined_by_AND_and_unknown_operations_throw()
    {
        var request = new GenFormGridFieldMetaDataDto { formFilters = """[{"Field":"A","Type":14},{"Field":"Id","Type":12,"Value":[1]},{"Field":"B","Type":15}]""" };
        var service = new FilterService();

        // The one-value BETWEEN yields an empty clause, which is skipped rather than joined. The
        // double space comes from the first clause's own trailing space before AND.
        Assert.Equal("[A] IS NULL  AND [B] IS NOT NULL ", service.BuildFilterClause(request.formFiltersList));
        // An operation value with no handled case throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => service.BuildFilterClause([new Filters("A", (FennoRen.AspNetCore.Tools.DynamicGrid.Enums.FilterOperation)99, 1)]));
    }
}
