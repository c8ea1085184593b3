/*
 * Runs the ApiBuscarTest stored procedure and checks sys.objects to see whether that procedure
 * exists. Each method opens its own SqlConnection from the connection string copied out of Modulo.
 * Get logs failures and returns null, while GetExistParameters has no catch, so its exceptions
 * reach the caller.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;
using static WebServicesApiNetCor.Startup;

namespace WebServicesApiNetCor.Data
{
    public class SucursalesRepository
    {
        private string connectionString;

        public SucursalesRepository()
        {
            connectionString = WebServicesApiNetCor.Util.Modulo.connectionString;
        }

        public IDbConnection Connection
        {
            get
            {

                return new SqlConnection(connectionString);
            }
        }


        public async Task<IEnumerable<WebServicesApiNetCor.Models.Test>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {

                log4net.ILog log = log4net.LogManager.GetLogger(Startup.repository.Name,
                    typeof(WebServicesApiNetCor.Startup));
                try
                {

                    // Dapper fills Test.Nombre from a column of that name and ignores any other
                    // columns.
                    string selectQuery = String.Format(@"EXECUTE  [dbo].ApiBuscarTest");

                    dbConnection.Open();

                    return dbConnection.Query<WebServicesApiNetCor.Models.Test>(selectQuery);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return null;
                }
            }
        }

        public async Task<IEnumerable<WebServicesApiNetCor.Models.Generico>> GetExistParameters()
        {
            using (IDbConnection dbConnection = Connection)
            {

                // type 'P' restricts the match to stored procedures. COUNT(*) always yields one
                // row, aliased to Existe so it maps onto Generico.
                string selectQuery = String.Format(@"SELECT ISNULL(COUNT(*),0) AS Existe FROM sys.objects WHERE type = 'P' AND name = 'ApiBuscarTest'");
                dbConnection.Open();
                return dbConnection.Query<WebServicesApiNetCor.Models.Generico>(selectQuery);
            }
        }
    }
}
