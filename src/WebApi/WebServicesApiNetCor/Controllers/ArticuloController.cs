/*
 * Serves GET api/Articulo/{codigoBarra}, passing the barcode to ArticuloRepository and returning
 * its rows, or null when the query fails.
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
    public class ArticuloController : ControllerBase
    {

        private readonly ArticuloRepository articuloRepository;

        public ArticuloController()
        {
            articuloRepository = new ArticuloRepository();
        }

        /// <summary>
        /// The route token codigoBarra binds to the parameter CodigoBarra because ASP.NET Core
        /// matches names without regard to case.
        /// </summary>
        [HttpGet("{codigoBarra}")]
        public async Task<IEnumerable<WebServicesApiNetCor.Models.Articulo>> Get(string CodigoBarra)
        {
            var result = await articuloRepository.Get(CodigoBarra);
            return result;
        }     
    }
}
