/*
 * Reads the newest exchange rate from TASA_CAMBIO and returns it as Articulo rows with only
 * TasaDolares set. Each call opens a fresh SqlConnection from the connection string copied out of
 * Modulo at construction. Any failure is logged and the result is null.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServicesApiNetCor;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;
using static WebServicesApiNetCor.Startup;

namespace WebServicesPrecios.Data
{
    public class TasaRepository
    {
        private string connectionString;

        public TasaRepository()
        {
            // Copied once here, so Program must set Modulo.connectionString before any repository
            // is created; otherwise this keeps the empty initial value.
            connectionString = WebServicesApiNetCor.Util.Modulo.connectionString;
        }

        public IDbConnection Connection
        {
            get
            {

                return new SqlConnection(connectionString);
            }
        }

        public async Task<IEnumerable<WebServicesApiNetCor.Models.Articulo>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {

                // The logger comes from the repository Startup creates, so Startup must have run
                // before this method is called.
                log4net.ILog log = log4net.LogManager.GetLogger(Startup.repository.Name,
                    typeof(WebServicesApiNetCor.Startup));
                try
                {

                    // TOP 1 with ORDER BY Fecha DESC picks the latest rate, and the alias lets
                    // Dapper map Valor onto Articulo.TasaDolares.
                    string selectQuery = String.Format(@"SELECT TOP 1 Valor AS TasaDolares FROM TASA_CAMBIO ORDER BY Fecha DESC ");

                    dbConnection.Open();

                    return dbConnection.Query<WebServicesApiNetCor.Models.Articulo>(selectQuery);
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
