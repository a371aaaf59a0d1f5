// Stand-in for SQL Server's connections: the example host registers it in place of
// SqlConnectionFactory, so Dapper runs the stored procedures of procedures.sql on PostgreSQL.
// Npgsql calls them as functions under the switch Npgsql.EnableStoredProcedureCompatMode.
using System.Data;
using Npgsql;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Example;

public class NpgsqlConnectionFactory(string connectionString) : ISqlConnectionFactory
{
    public IDbConnection Create() => new NpgsqlConnection(connectionString);
}
