/*
 * Declares a factory that hands out a database connection through the IDbConnection interface.
 */
using System.Data;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services
{
    public interface ISqlConnectionFactory
    {
        IDbConnection Create();
    }
}
