/*
 * Serves GET api/Tasa by returning what TasaRepository.Get yields. That is Articulo rows with only
 * TasaDolares filled, or null when the query fails.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using WebServicesApiNetCor.Models;
using WebServicesPrecios.Data;
using static WebServicesApiNetCor.Startup;

namespace WebServicesPrecios.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TasaController : ControllerBase
    {

        private readonly TasaRepository tasaRepository;

        /// <summary>
        /// Each request builds its own repository, which reads Modulo's connection string at that
        /// moment.
        /// </summary>
        public TasaController()
        {
            tasaRepository = new TasaRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<WebServicesApiNetCor.Models.Articulo>> Get()
        {
            var result = await tasaRepository.Get();
            return result;
        }

    }
}
