/*
 * Runs the ApiBuscarValores stored procedure and maps its IdTabla and Descripcion columns onto
 * Valores. Each call builds a new SqlConnection from the connection string copied out of Modulo,
 * and any error is logged and yields null.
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
    public class ValoresRepositorio
    {
        private string connectionString;

        /// <summary>
        /// Build only after Program has set Modulo.connectionString; an earlier instance keeps the
        /// empty initial value.
        /// </summary>
        public ValoresRepositorio()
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

        public async Task<IEnumerable<WebServicesApiNetCor.Models.Valores>> Get()
        {

            using (IDbConnection dbConnection = Connection)
            {

                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                try
                {

                    string selectQuery = String.Format(@"EXECUTE  [dbo].ApiBuscarValores");

                    dbConnection.Open();

                    // Dapper's Query buffers rows by default, so the list is complete before the
                    // using block closes the connection.
                    return dbConnection.Query<WebServicesApiNetCor.Models.Valores>(selectQuery);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return null;
                }
            }

        }

    }
}
