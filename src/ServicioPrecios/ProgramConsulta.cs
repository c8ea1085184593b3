/*
 * Starts the price service on Kestrel. It reads an optional configuracion.txt next to the
 * executable to get a number passed to VsConsoleWindow. It then builds configuration from
 * appsettings.json and the command line, and publishes the connection string through Modulo for
 * the repositories. Finally it runs the web host with Startup. Any exception during these steps is
 * written to the console and Main returns without a running host.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor
{
    public partial class Program
    {
        /// <summary>
        /// Used as is when configuracion.txt is missing or empty.
        /// </summary>
        static string valor = "1";
        /// <summary>
        /// The executable's folder, taken from the first command-line argument rather than the
        /// current directory.
        /// </summary>
        private static string path = Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]); 
        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        public static void Main(string[] args)
        {

            try
            {

                // Primero Buscar si existe archivo de configuracion
                if (File.Exists(path + @"\configuracion.txt"))
                {
                    string[] lines = File.ReadAllLines(path + @"\configuracion.txt");

                    using (StreamReader sr = File.OpenText(path + @"\configuracion.txt"))
                    {
                        string s = "";
                        // Each pass stores the first line again, so afterwards valor equals line
                        // one. An empty file never enters the loop and leaves valor at "1".
                        while ((s = sr.ReadLine()) != null)
                        {
                            valor = lines[0];
                        }
                    }
                }

                // A non-numeric value makes Convert.ToInt32 throw, which jumps to the catch, so
                // the host is never started.
                VsConsoleWindow(Convert.ToInt32(valor));

                var config = new ConfigurationBuilder()
                                    .SetBasePath(Directory.GetCurrentDirectory())
                                    .AddJsonFile("appsettings.json", true, true)
                                    .AddCommandLine(args)
                                    .Build();
                // Must be assigned before any request arrives, because each repository copies this
                // static value in its constructor.
                Modulo.connectionString = config["ConnectionString"];

                string url = config["Kestrel:EndPoints:Http:Url"];
                // Falls back to a fixed URL when configuration has no Kestrel:EndPoints:Http:Url
                // entry.
                if (string.IsNullOrEmpty(url))
                {
                    url = "http://192.168.80.33:8000";
                }

                var host = new WebHostBuilder()
                                .UseKestrel()
                                .UseUrls(url)
                                .UseContentRoot(Directory.GetCurrentDirectory())
                                .UseIISIntegration()
                                .UseStartup<Startup>()
                                .UseConfiguration(config)
                                .Build();

                host.Run();

            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();

    }

}
