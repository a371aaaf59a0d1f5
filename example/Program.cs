using Microsoft.EntityFrameworkCore;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Example;
using FennoRen.AspNetCore.Tools.DynamicGrid.Extensions;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

var builder = WebApplication.CreateBuilder(args);
var procedures = builder.Configuration.GetConnectionString("Procedures")!;
builder.AddSylerioDynamicGrid(
    options => options.UseNpgsql(builder.Configuration.GetConnectionString("DynamicGrid")), procedures);
builder.Services.AddScoped<ISqlConnectionFactory>(_ => new NpgsqlConnectionFactory(procedures));

var app = builder.Build();
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();

app.UseSwagger();
app.UseSwaggerUI();
app.MapControllers();
app.Run();

public partial class Program;
