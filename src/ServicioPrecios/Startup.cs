using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using log4net;
using System.IO;
using log4net.Repository;
using System.Reflection;
using System.Runtime;
using System.Net;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Runtime.InteropServices;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;

namespace WebServicesApiNetCor
{
    public class Startup
    {
        /// <summary>
        /// Static, so every logger lookup by name shares it; if the constructor fails before
        /// assignment it stays null and every GetLogger(repository.Name) call throws.
        /// </summary>
        public static ILoggerRepository repository { get; set; }

        public Startup(IConfiguration configuration)
        {

            try
            {

                Configuration = configuration;

                // Order matters: create, configure from log4net.config, then publish to
                // SDKProperties so Base sees a configured repository. The file path resolves
                // against the current directory, which Configure only changes later.
                repository = LogManager.CreateRepository("NETCoreRepository");
                // Configure log4net with the log4net configuration file.
                log4net.Config.XmlConfigurator.Configure(repository, new FileInfo("log4net.config"));
                // Setting SDK properties, including the LoggerRepository which will be used by the SDK classes.
                SDKProperties.LogRepository = repository;
            }

            catch (Exception ex)
            {
                // Errors here only reach the console; startup still goes on to ConfigureServices
                // and Configure.
                Console.WriteLine("Hubo error al inicar aplicativo: " + ex.Message, "ERROR");
            }

        }

        public IConfiguration Configuration { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {

            // Endpoint routing must be off for app.UseMvc() in Configure to be accepted.
            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(CompatibilityVersion.Version_2_1);

            // The document name "v1" must match the "/swagger/v1/swagger.json" path given to the
            // UI in Configure.
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "My API", Version = "v1" });
            });

            // Registers the Configuration passed to this constructor as the IConfiguration
            // singleton.
            services.AddSingleton<IConfiguration>(_ => { return Configuration; });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // Outside the try, so a null repository throws here and the pipeline is never built.
            ILog log = LogManager.GetLogger(repository.Name,
                            typeof(Startup));

            try
            {

                log.Info("EJECUTANDOSE");

                // From here on, relative paths resolve against the content root instead of the
                // launch directory.
                System.IO.Directory.SetCurrentDirectory(env.ContentRootPath);

                if (env.IsDevelopment())
                {
                    // Habilitar el UseDeveloperExceptionPage or showing errors but it should not go into 2nd code block as it shows on IIS manager the error:
                    //We noticed that the application threw an exception during startup and we could not contact the application
                    app.UseDeveloperExceptionPage();

                    // Enable middleware to serve generated Swagger as a JSON endpoint.
                    app.UseSwagger();

                    // Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.),
                    // specifying the Swagger JSON endpoint.
                    app.UseSwaggerUI(c =>
                    {
                        c.SwaggerEndpoint("/swagger/v1/swagger.json", "My API V1");
                        // An empty prefix serves the Swagger UI at the site root.
                        c.RoutePrefix = string.Empty;
                    });


                }
                else
                {
                    // HSTS headers are only sent outside Development.
                    app.UseHsts();
                }

                // Null when the entry assembly has no title attribute; att.Title then throws into
                // the catch, which still registers the middleware.
                var att = Assembly.GetEntryAssembly()
                                             .GetCustomAttribute<AssemblyTitleAttribute>();

                log.Info("APP: " + att.Title);

                var ver = Assembly.GetEntryAssembly()
                                           .GetCustomAttribute<AssemblyFileVersionAttribute>();
                string version = ver.Version;
                log.Info("VERSION: " + version);

                string osVersion = RuntimeInformation.OSDescription;

                log.Info("SISTEMA OPERATIVO: " + osVersion);

                string Hostname = System.Net.Dns.GetHostName();
                IPHostEntry Host = System.Net.Dns.GetHostEntry(Hostname);
                // Only the first IPv4 address is logged; a DNS failure also drops into the catch.
                foreach (IPAddress IP in Host.AddressList)
                {
                    if (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        log.Info("IP LOCAL: " + IP.ToString());
                        break;
                    }

                }

                // Redirection is registered before MVC so it runs ahead of the controllers.
                app.UseHttpsRedirection();
                app.UseMvc();

            }

            catch (Exception ex)
            {
                log.Error("Hubo el siguiente error:" + ex.Message);
                // Repeating the registrations keeps the service answering requests even when the
                // diagnostics above throw.
                app.UseHttpsRedirection();
                app.UseMvc();
            }

        }
    }
}
