using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace WebServicesApiNetCor.Tests
{
    // Arranca el SQL Server stand-in y el programa compilado como lo hace un usuario, en puertos libres de 127.0.0.1
    public sealed class Servicio : IDisposable
    {
        /// <summary>
        /// From tests/WebServicesApiNetCor.Tests/bin/Debug/net10.0/, five levels up is the
        /// repository root.
        /// </summary>
        public static readonly string Raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        static readonly string Salida = Path.Combine("bin", new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name, "net10.0");
        /// <summary>
        /// This is the log the child program writes, under its own output folder.
        /// </summary>
        public static readonly string Log = Path.Combine(Raiz, "src", Salida, "logs", "ServicioPrecios.log");

        public readonly string ConnectionString;
        public readonly HttpClient Http;
        readonly Process standIn;
        readonly Process programa;

        /// <summary>
        /// xUnit uses this constructor for the class fixture. It runs the script, then seeds the
        /// rows every PruebasServicio test relies on.
        /// </summary>
        public Servicio() : this(true)
        {
            // Filas de las pruebas: dos impuestos, dos tasas (la mas nueva primero), dos articulos, sucursales y valores
            Sql(@"INSERT INTO IMPUESTOS (Codigo, PorcentajeImpuesto) VALUES (1, 16), (2, 0);
                  INSERT INTO TASA_CAMBIO (Fecha, Valor) VALUES ('2026-12-10', 50), ('2026-12-01', 40);
                  INSERT INTO INVENTARIO VALUES ('7591', 'REF1', 'HARINA', 10, 100, 80, 90, 75, 1, '01/01/2000', '31/12/2099', 1);
                  INSERT INTO INVENTARIO VALUES ('7592', 'REF2', 'ARROZ', 5, 50, 40, 45, 30, 1, '01/01/2000', '01/01/2000', 2);
                  INSERT INTO SUCURSALES (Nombre) VALUES ('CENTRO'), ('ESTE');
                  INSERT INTO VALORES (IdTabla, Descripcion) VALUES ('01', 'CONTADO'), ('02', 'CREDITO');");
        }

        internal Servicio(bool conScript)
        {
            // Each port comes from letting the OS pick one for a listener that is then stopped.
            int puertoSql = PuertoLibre(), puertoHttp = PuertoLibre();
            ConnectionString = "Data Source=127.0.0.1," + puertoSql + ";User ID=sa;Password=sa";
            string script = Path.Combine(Raiz, "src", "Database", "ServicioPrecios.sql");
            standIn = Iniciar(Path.Combine(Raiz, "stubs", "SqlServer", Salida, "SqlServer.dll"),
                conScript ? new[] { "--port", puertoSql.ToString(), script } : new[] { "--port", puertoSql.ToString() });
            Esperar(puertoSql);
            // The log is deleted so that tests reading it see only lines from this program run.
            if (File.Exists(Log))
                File.Delete(Log);
            programa = Iniciar(Path.Combine(Raiz, "src", Salida, "WebServicesApiNetCor.dll"), "--environment", "Development",
                "--ConnectionString", ConnectionString, "--Kestrel:EndPoints:Http:Url", "http://127.0.0.1:" + puertoHttp);
            Esperar(puertoHttp);
            Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + puertoHttp) };
        }

        public void Sql(string sql)
        {
            using (var conexion = new SqlConnection(ConnectionString))
            {
                conexion.Open();
                new SqlCommand(sql, conexion).ExecuteNonQuery();
            }
        }

        public static string Leer(string archivo)
        {
            // FileShare.ReadWrite and Delete let the file be read while the running program still
            // has it open.
            using (var lector = new StreamReader(new FileStream(archivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return lector.ReadToEnd();
        }

        static Process Iniciar(string dll, params string[] argumentos)
        {
            // Standard output is redirected and drained by the empty handler so a child writing to
            // it never stalls on a full pipe.
            var inicio = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(Raiz, "src"), RedirectStandardOutput = true };
            inicio.ArgumentList.Add(dll);
            foreach (string argumento in argumentos)
                inicio.ArgumentList.Add(argumento);
            Process proceso = Process.Start(inicio);
            proceso.OutputDataReceived += (s, e) => { };
            proceso.BeginOutputReadLine();
            return proceso;
        }

        static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        static void Esperar(int puerto)
        {
            // The loop makes up to 301 attempts 100 ms apart, about 30 seconds. After that the
            // filter is false and the SocketException propagates.
            for (int intento = 0; ; intento++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", puerto))
                        return;
                }
                catch (SocketException) when (intento < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            foreach (Process proceso in new[] { programa, standIn })
            {
                proceso.Kill(true);
                proceso.WaitForExit();
            }
        }
    }
}
