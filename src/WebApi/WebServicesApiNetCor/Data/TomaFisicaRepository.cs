/*
 * Backs TomaFisicaController. Get lists rows from ApiBuscarTomaFisicaMae, GetPost runs
 * ApiBuscarTomaFisicaPost for one page and barcode, and Create sends one TomaFisicaMae to
 * ApiProcesarToma. Every call opens its own SqlConnection from the connection string copied out of
 * Modulo at construction. The readers log errors and return null; Create logs and returns -1.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServicesApiNetCor.Models;
using static WebServicesApiNetCor.Startup;

namespace WebServicesApiNetCor.Data
{
    public class TomaFisicaRepository
    {
        private string connectionString;

        public TomaFisicaRepository()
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

        public async Task<IEnumerable<WebServicesApiNetCor.Models.TomaFisicaMae>> Get()
        {

            using (IDbConnection dbConnection = Connection)
            {

                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                try
                {
                    string selectQuery = String.Format("EXECUTE  [dbo].[ApiBuscarTomaFisicaMae] ");
                    
                    
                    
                    dbConnection.Open();

                    return dbConnection.Query<WebServicesApiNetCor.Models.TomaFisicaMae>(selectQuery);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return null;
                }
            }
        }


        public async Task<IEnumerable<WebServicesApiNetCor.Models.TomaFisicaMae>> GetPost(int numeroPagina,string codigoBarra)
        {

            using (IDbConnection dbConnection = Connection)
            {

                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                try
                {
                    // Obtener detalle Request

             
                  

                    string selectQuery = String.Format("EXECUTE  [dbo].ApiBuscarTomaFisicaPost {0}, @CodigoBarra", numeroPagina);
                    
                    
                    
                    dbConnection.Open();

                    // The CodigoBarra property binds @CodigoBarra, and a null barcode is sent to
                    // the server as NULL.
                    return dbConnection.Query<WebServicesApiNetCor.Models.TomaFisicaMae>(selectQuery, new { CodigoBarra = codigoBarra });
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return null;
                }
            }
        }

        public int Create(WebServicesApiNetCor.Models.TomaFisicaMae data)
        {

            using (IDbConnection con = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                try
                {

                    con.Open();


                    // These names must match the parameters of ApiProcesarToma, since the call is
                    // made as a stored procedure with named arguments.
                    var queryParameters = new DynamicParameters();
                    queryParameters.Add("@CodigoBarra", data.CodigoBarra);
                    queryParameters.Add("@NumeroPagina", data.NumeroPagina);
                    queryParameters.Add("@Observacion", data.Observacion);
                    queryParameters.Add("@Cantidad", data.Cantidad);
                    queryParameters.Add("@Valor", data.Valor);

                    // Execute returns the rows-affected count that the server reports for the
                    // procedure call.
                    var result = con.Execute("[dbo].[ApiProcesarToma]", queryParameters, commandType: CommandType.StoredProcedure);
                    

                    return result;
                }

                catch (Exception e)
                {
                    log.Error(e.Message);
                    // -1 tells the controller, and through it the client, that the call failed.
                    return -1;
                }
            }
        }
    }
}
