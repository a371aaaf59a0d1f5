using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;
using FennoRen.AspNetCore.Tools.DynamicGrid.Swagger;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Extensions;

/// <summary>
/// Extension methods for easy integration of FennoRen DynamicGrid into any .NET 8 solution
/// </summary>
public static class SylerioDynamicGridExtensions
{
    /// <summary>
    /// Adds FennoRen DynamicGrid services to the service collection
    /// </summary>
    /// <param name="services">The service collection</param>
    /// <param name="connectionString">SQL Server connection string</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddSylerioDynamicGrid(this IServiceCollection services, string connectionString)
    {
        // Shortcut that uses the same string both for the EF Core SQL Server context and for the
        // Dapper connection factory.
        return services.AddSylerioDynamicGrid(options =>
            options.UseSqlServer(connectionString),
            connectionString);
    }

    /// <summary>
    /// Adds FennoRen DynamicGrid services to the service collection with custom DbContext configuration
    /// </summary>
    /// <param name="services">The service collection</param>
    /// <param name="configureDbContext">Action to configure the DbContext options</param>
    /// <param name="sqlConnectionString">SQL Server connection string for dynamic queries</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddSylerioDynamicGrid(
        this IServiceCollection services,
        Action<DbContextOptionsBuilder> configureDbContext,
        string sqlConnectionString)
    {
        // Add DbContext
        services.AddDbContext<AppDbContext>(configureDbContext);

        // Add memory cache
        services.AddMemoryCache();

        // Add SQL connection factory
        services.AddScoped<ISqlConnectionFactory>(_ => new SqlConnectionFactory(sqlConnectionString));

        // Add services
        services.AddScoped<IFilterService, FilterService>();
        // Scoped, like the connection factory, so each request gets its own instance of these
        // services.
        services.AddScoped<IDynamicGridService, DynamicGridService>();

        // Add controllers from this assembly
        services.AddControllers()
            .AddApplicationPart(typeof(SylerioDynamicGridExtensions).Assembly);

        // Add Swagger/OpenAPI support
        services.AddEndpointsApiExplorer();
        // Calling this alongside a host's own AddSwaggerGen adds to the same options, so the
        // operation filter applies to every document.
        services.AddSwaggerGen(options =>
        {
            // Removes parameters marked SwaggerParameterIgnore, such as GridSpecificRequest, from
            // the generated documentation.
            options.OperationFilter<SwaggerParameterIgnoreFilter>();
        });

        // Returns the same collection so that calls can be chained.
        return services;
    }

    /// <summary>
    /// Configures the WebApplicationBuilder to use FennoRen DynamicGrid
    /// </summary>
    /// <param name="builder">The web application builder</param>
    /// <param name="connectionString">SQL Server connection string</param>
    /// <returns>The web application builder for chaining</returns>
    public static WebApplicationBuilder AddSylerioDynamicGrid(
        this WebApplicationBuilder builder,
        string connectionString)
    {
        // Forwards to the IServiceCollection overload.
        builder.Services.AddSylerioDynamicGrid(connectionString);
        return builder;
    }

    /// <summary>
    /// Configures the WebApplicationBuilder to use FennoRen DynamicGrid with custom configuration
    /// </summary>
    /// <param name="builder">The web application builder</param>
    /// <param name="configureDbContext">Action to configure the DbContext options</param>
    /// <param name="sqlConnectionString">SQL Server connection string for dynamic queries</param>
    /// <returns>The web application builder for chaining</returns>
    public static WebApplicationBuilder AddSylerioDynamicGrid(
        this WebApplicationBuilder builder,
        Action<DbContextOptionsBuilder> configureDbContext,
        string sqlConnectionString)
    {
        // Use this overload when the EF context needs provider options that differ from the Dapper
        // connection string.
        builder.Services.AddSylerioDynamicGrid(configureDbContext, sqlConnectionString);
        return builder;
    }
}
