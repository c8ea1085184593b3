/*
 * Answers GET api/TomaFisicaDet/byParameters for one page, running either the repository's detail
 * query or its totals query depending on the requested type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;
namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TomaFisicaDetController : ControllerBase
    {
        private readonly TomaFisicaDetalleRepository tomaFisicaDetRepository;
        public TomaFisicaDetController()
        {
            // A new repository is built for each controller instance instead of being injected.
            tomaFisicaDetRepository = new TomaFisicaDetalleRepository();
        }

        [HttpGet("byParameters")]
        public async Task<IEnumerable<TomaFisicaDet>> Get(int numeroPagina, string tipo)
        {
            // The match is exact and case-sensitive, so only "DETALLE" returns detail rows; null,
            // "detalle" or any other value gets totals.
            if(tipo == "DETALLE")
                return await tomaFisicaDetRepository.Get(numeroPagina);
            else
                return await tomaFisicaDetRepository.GetTotal(numeroPagina);   

        }


    }
}
