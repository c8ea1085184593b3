/*
 * Serves the TomaFisica endpoints. A plain GET lists all rows, GET byParameters filters by page
 * number and barcode, and POST hands a TomaFisicaMae to the repository. Reads return null on
 * failure; the POST returns the row count reported by the database or -1 on error.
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
    public class TomaFisicaController : ControllerBase
    {

        private readonly TomaFisicaRepository tomaFisicaRepository;

        public TomaFisicaController()
        {
            tomaFisicaRepository = new TomaFisicaRepository();
        }


        [HttpGet]
        public async Task<IEnumerable<WebServicesApiNetCor.Models.TomaFisicaMae>> Get()
        {
            var result = await tomaFisicaRepository.Get();
            return result;
        }

        /// <summary>
        /// Both values bind from the query string, for example
        /// api/TomaFisica/byParameters?numeroPagina=3&amp;codigoBarra=X.
        /// </summary>
        [HttpGet("byParameters")]
        public async Task<IEnumerable<WebServicesApiNetCor.Models.TomaFisicaMae>> Get(int numeroPagina,string codigoBarra)
        {
            var result = await tomaFisicaRepository.GetPost(numeroPagina,codigoBarra);
            return result;
        }
      

      

        // POST api/<controller>
        [HttpPost]
        public int Post(WebServicesApiNetCor.Models.TomaFisicaMae data)
        {
            // The body is bound to TomaFisicaMae, and the integer result is passed straight back
            // to the client.
            int resultado = tomaFisicaRepository.Create(data);
            return resultado;
        }

    }
}
