/*
 * Opens nothing itself: each Create call returns a new, unopened SQL Server connection built from
 * the stored connection string.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services;

public class SqlConnectionFactory : ISqlConnectionFactory
{
    private readonly string _connectionString;
    public SqlConnectionFactory(string connectionString)
    {
        _connectionString = connectionString;
    }

    public IDbConnection Create()
        => new SqlConnection(_connectionString);
}
