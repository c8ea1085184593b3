/*
 * Answers GET api/Valores with the repository's list, logging any failure through log4net and
 * returning null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;
namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ValoresController : ControllerBase
    {
        private readonly ValoresRepositorio valoresRepository;

        public ValoresController()
        {
            valoresRepository = new ValoresRepositorio();
        }

         [HttpGet]
        public async Task<IEnumerable<Valores>> Get()
        {
             // The logger comes from the log4net repository exposed by Startup, and it is resolved
             // before the try, so errors here are not caught below.
             ILog log =  LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
     
            try
            {
               IEnumerable<Valores> valores = await valoresRepository.Get();
               return valores ;
               
            }
            catch (System.Exception ex)
            {
                
               log.Error(ex.Message); 
               // With ASP.NET Core's default output formatters, a null result is sent as 204 No
               // Content, so callers see an empty success rather than an error status.
               return null;
            }
        }

    }
}
