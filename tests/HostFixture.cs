/*
 * Starts one example host for the host collection, resets its settings database once, and gives
 * tests helpers to call its routes, create a system, form and grid, and reseed the contact and
 * ticket tables. xUnit shares the fixture across the collection's classes and runs them one after
 * another, so all of them see one database.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dapper;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace DynamicGrid.Tests;

/// <summary>
/// The name must match the Collection attribute on the classes sharing HostFixture.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;

/// <summary>
/// The example host on the test databases that stubs/sqlserver/start.sh makes; the settings
/// database is made afresh for each run.
/// </summary>
public class HostFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Property names match the parameters of the contact insert in SeedAsync; the third row has a
    /// null Tels.
    /// </summary>
    public static readonly object[] Contacts =
    [
        new { Id = 1200, FullName = "Ali Rezaei", Code = "A1", City = "Tehran", Tels = "0912" },
        new { Id = 1300, FullName = "Reza Karimi", Code = "C3", City = "Tehran", Tels = "0935" },
        new { Id = 1400, FullName = "Sara Ahmadi", Code = "B2", City = "Shiraz", Tels = (string)null }
    ];

    private HttpClient _client;

    public HostFixture()
    {
        // Reading Services builds the host in the Testing environment before the database is
        // dropped and recreated.
        using var scope = Services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<AppDbContext>().Database;
        database.EnsureDeleted();
        database.EnsureCreated();
    }

    /// <summary>
    /// Created on first use and then reused for every request.
    /// </summary>
    public HttpClient Client => _client ??= CreateClient();

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Testing");

    /// <summary>
    /// GetStringAsync throws on an error status, so callers only parse successful bodies.
    /// </summary>
    public async Task<JsonNode> GetAsync(string url) => JsonNode.Parse(await Client.GetStringAsync(url));

    public async Task<JsonNode> SendAsync(HttpMethod method, string url, object body)
    {
        // A null body sends no content, and an error status throws before parsing.
        var response = await Client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>A system, a form in it and a grid of that form, made through the CRUD routes.</summary>
    public async Task<(int System, int Form, int Grid)> CreateFormAsync(string formName)
    {
        // Each step needs the key the previous one returned: the form goes under the system, and
        // the grid under the form.
        var system = (int)(await SendAsync(HttpMethod.Post, "api/v1/genSystem", new { system = "CRM" }))["data"]["pkfSystem"];
        var form = (int)(await SendAsync(HttpMethod.Post, "api/v1/genForm", new { formName, fkfSystem = system }))["data"]["pkfForm"];
        var grid = (int)(await SendAsync(HttpMethod.Post, "api/v1/genFormGrid", new { fkfForm = form, gridName = "grid" }))["data"]["pkfFormGrid"];
        return (system, form, grid);
    }

    /// <summary>Replaces the rows that the stand-in's procedures read.</summary>
    public async Task SeedAsync(object contacts, object tickets = null)
    {
        await using var connection = new NpgsqlConnection(Services.GetRequiredService<IConfiguration>().GetConnectionString("Procedures"));
        // Both tables are emptied and their identities reset even when no tickets are given.
        await connection.ExecuteAsync("TRUNCATE crmtblcontact, crmtblticket RESTART IDENTITY");
        // Dapper runs the insert once per element of the given collection.
        await connection.ExecuteAsync(
            "INSERT INTO crmtblcontact (pkfcontact, fullname, code, city, tels) VALUES (@Id, @FullName, @Code, @City, @Tels)", contacts);
        if (tickets != null)
            await connection.ExecuteAsync(
                "INSERT INTO crmtblticket (fkfcontact, subject, tel, tickettypetitle, statustitle) VALUES (@Contact, @Subject, @Tel, @Type, @Status)",
                tickets);
    }
}
