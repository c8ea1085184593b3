/*
 * Serves GET api/Sucursales. It first asks SucursalesRepository whether the stored procedure
 * ApiBuscarTest exists, and runs it only when it does, returning its Test rows. A missing
 * procedure or any exception is logged and yields null.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;
using static WebServicesApiNetCor.Startup;

namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SucursalesController : ControllerBase
    {

        private readonly SucursalesRepository sucursalesRepository;

        public SucursalesController()
        {
            sucursalesRepository = new SucursalesRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<WebServicesApiNetCor.Models.Test>> Get()
        {

            // Uses the log4net repository set up by Startup, so Startup must have run first.
            log4net.ILog log = log4net.LogManager.GetLogger(Startup.repository.Name,
                typeof(WebServicesApiNetCor.Startup));
            // GetExistParameters has no catch of its own, so its connection or query errors land
            // in the catch below.
            try
            {

                var resultExistParameters = await sucursalesRepository.GetExistParameters();
                int existe = 0;
                // The count query returns one row, so after the loop existe holds that count; with
                // no rows it stays 0.
                foreach (var r in resultExistParameters)
                {
                    existe = r.Existe;
                }

                if (existe > 0)
                {
                    var result = await sucursalesRepository.Get();
                    return result;
                }
                else
                {
                    // Reached when the count is 0, meaning ApiBuscarTest is not yet defined in the
                    // database.
                    log.Error("DEBE CREAR ESTRUCTURA EN BASE DE DATOS (API).");
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }

    }
}
