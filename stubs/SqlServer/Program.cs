// Stand-in for SQL Server (not the real server): speaks the TDS wire protocol on 127.0.0.1 and hands the SQL
// to SQLite in memory, rewriting only the T-SQL that Back end's statements and src/Database/ServicioPrecios.sql use.
// Any login is accepted; no TLS, no authentication, no transactions.
// Use: dotnet run --project stubs/SqlServer -- [--port 1433] script.sql [datos.sql ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Any login is accepted, and an RPC call by procedure id maps only the sp_executesql id (10):
    /// any other id gives an empty name and then a not-found error, whereas SQL Server also serves
    /// its other system procedure ids.
    /// </summary>
    public class Program
    {
        class Procedimiento
        {
            public List<(string Nombre, string Tipo)> Parametros = new List<(string, string)>();
            public string Cuerpo;
        }

        const RegexOptions Opciones = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        static readonly Dictionary<string, Procedimiento> procedimientos = new Dictionary<string, Procedimiento>(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            int puerto = 1433;
            db.Open();
            Ejecutar("ATTACH DATABASE ':memory:' AS sys; CREATE TABLE sys.objects (name TEXT, type TEXT);", new Dictionary<string, object>(), new BinaryWriter(Stream.Null));
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    puerto = int.Parse(args[++i]);
                    continue;
                }
                // Lotes separados por lineas que solo tienen GO, como sqlcmd
                foreach (string lote in Regex.Split(File.ReadAllText(args[i]), @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                {
                    if (!string.IsNullOrWhiteSpace(lote))
                        Ejecutar(lote, new Dictionary<string, object>(), new BinaryWriter(Stream.Null));
                }
            }

            var escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Console.WriteLine("SQL Server stand-in escuchando en 127.0.0.1:" + puerto);
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                new Thread(() => Atender(cliente)).Start();
            }
        }

        static void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream red = cliente.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte tipo;
                        byte[] mensaje = LeerMensaje(red, out tipo);
                        var salida = new MemoryStream();
                        var w = new BinaryWriter(salida);
                        if (tipo == 0x12)
                        {
                            // PRELOGIN: VERSION y ENCRYPTION = 2 (no soportado)
                            w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 });
                        }
                        else if (tipo == 0x10)
                        {
                            // LOGIN7: ENVCHANGE collation, LOGINACK TDS 7.4, DONE
                            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
                            byte[] nombre = Encoding.Unicode.GetBytes("SqlServerStandIn");
                            w.Write((byte)0xAD); w.Write((ushort)(10 + nombre.Length)); w.Write((byte)1);
                            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.Write((byte)(nombre.Length / 2)); w.Write(nombre);
                            w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
                            Done(w, 0xFD, 0, 0, 0);
                        }
                        else
                        {
                            Responder(tipo, mensaje, w);
                        }
                        Enviar(red, salida.ToArray());
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] LeerMensaje(Stream red, out byte tipo)
        {
            var mensaje = new MemoryStream();
            var cabecera = new byte[8];
            do
            {
                red.ReadExactly(cabecera);
                tipo = cabecera[0];
                var datos = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                red.ReadExactly(datos);
                mensaje.Write(datos);
            }
            while ((cabecera[1] & 0x01) == 0);
            return mensaje.ToArray();
        }

        static void Enviar(Stream red, byte[] datos)
        {
            int posicion = 0;
            byte paquete = 1;
            do
            {
                int n = Math.Min(4088, datos.Length - posicion);
                bool ultimo = posicion + n == datos.Length;
                red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, paquete++, 0 });
                red.Write(datos, posicion, n);
                posicion += n;
            }
            while (posicion < datos.Length);
        }

        // SQL batch (0x01) o RPC (0x03): sp_executesql o un procedimiento por nombre
        static void Responder(byte tipo, byte[] mensaje, BinaryWriter w)
        {
            var r = new BinaryReader(new MemoryStream(mensaje));
            r.ReadBytes(r.ReadInt32() - 4);
            byte fin = 0xFD;
            try
            {
                if (tipo == 0x01)
                {
                    Ejecutar(Encoding.Unicode.GetString(r.ReadBytes(mensaje.Length)), new Dictionary<string, object>(), w);
                    return;
                }
                fin = 0xFE;
                ushort largo = r.ReadUInt16();
                string nombre = largo == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(largo * 2));
                r.ReadUInt16();
                var posicionales = new List<object>();
                var parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string parametro = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    object valor = LeerValor(r);
                    if (parametro == "")
                        posicionales.Add(valor);
                    else
                        parametros[parametro.TrimStart('@')] = valor;
                }
                if (nombre == "sp_executesql")
                    Ejecutar((string)posicionales[0], parametros, w, fin);
                else
                    Llamar(Buscar(nombre), parametros, w, fin);
            }
            catch (Exception ex)
            {
                w.BaseStream.SetLength(0);
                byte[] texto = Encoding.Unicode.GetBytes(ex.Message);
                w.Write((byte)0xAA); w.Write((ushort)(14 + texto.Length));
                // Every error goes out as number 50000, state 1 and severity 16 with only the
                // exception text. SQL Server sends the real number and severity of each error,
                // such as a distinct number for an unknown procedure.
                w.Write(50000); w.Write((byte)1); w.Write((byte)16);
                w.Write((ushort)(texto.Length / 2)); w.Write(texto);
                w.Write((byte)0); w.Write((byte)0); w.Write(1);
                Done(w, fin, 0x02, 0, 0);
            }
        }

        static object LeerValor(BinaryReader r)
        {
            byte tipo = r.ReadByte();
            if (tipo == 0x26 || tipo == 0x68)
            {
                // INTN y BITN: largo maximo, largo (0 = NULL) y valor
                r.ReadByte();
                byte n = r.ReadByte();
                if (n == 0)
                    return null;
                return tipo == 0x68 ? r.ReadByte() : n == 1 ? r.ReadByte() : n == 2 ? r.ReadInt16() : n == 4 ? r.ReadInt32() : r.ReadInt64();
            }
            // Only INTN, BITN and NVARCHAR parameters are read. Any other RPC parameter type, such
            // as datetime or decimal, throws here and returns to the client as an error, while SQL
            // Server accepts them.
            if (tipo != 0xE7)
                throw new NotSupportedException("Tipo de parametro no soportado: 0x" + tipo.ToString("X2"));
            ushort maximo = r.ReadUInt16();
            r.ReadBytes(5);
            if (maximo != 0xFFFF)
            {
                ushort largo = r.ReadUInt16();
                return largo == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(largo));
            }
            // NVARCHAR(MAX): PLP en trozos hasta uno de largo 0
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var texto = new MemoryStream();
            for (int trozo = r.ReadInt32(); trozo != 0; trozo = r.ReadInt32())
                texto.Write(r.ReadBytes(trozo));
            return Encoding.Unicode.GetString(texto.ToArray());
        }

        static void Ejecutar(string sql, Dictionary<string, object> parametros, BinaryWriter w, byte fin = 0xFD)
        {
            Match crear = Regex.Match(sql, @"^(?:\s*--.*?\n)*\s*CREATE\s+PROC(?:EDURE)?\s+([\w\[\].]+)(.*?)\bAS\b(.*)$", Opciones);
            Match exec = Regex.Match(sql, @"^\s*EXEC(?:UTE)?\s+([\w\[\].]+)(.*?);?\s*$", Opciones);
            if (crear.Success)
            {
                // A CREATE PROCEDURE for a name already registered silently replaces the procedure
                // and adds another sys.objects row. SQL Server refuses to create an object whose
                // name already exists.
                var procedimiento = new Procedimiento { Cuerpo = Traducir(crear.Groups[3].Value) };
                foreach (Match p in Regex.Matches(crear.Groups[2].Value, @"@(\w+)\s+(\w+)"))
                    procedimiento.Parametros.Add((p.Groups[1].Value, p.Groups[2].Value.ToUpperInvariant()));
                string nombre = Nombre(crear.Groups[1].Value);
                lock (db)
                    procedimientos[nombre] = procedimiento;
                Correr("INSERT INTO sys.objects (name, type) VALUES (@nombre, 'P');", new Dictionary<string, object> { ["nombre"] = nombre }, w, fin);
            }
            else if (exec.Success)
            {
                // Argumentos por posicion: literales o parametros del sp_executesql
                var argumentos = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Procedimiento procedimiento = Buscar(exec.Groups[1].Value);
                // EXEC arguments are bound to parameters only by position. SQL Server also accepts
                // @name = value, which this split does not bind by name.
                var valores = Regex.Matches(exec.Groups[2].Value, @"N?'(?:[^']|'')*'|[^,\s]+").Select(a => a.Value).ToList();
                for (int i = 0; i < valores.Count && i < procedimiento.Parametros.Count; i++)
                {
                    string v = valores[i];
                    argumentos[procedimiento.Parametros[i].Nombre] =
                        v.EndsWith("'") ? v.Substring(v.IndexOf('\'') + 1, v.Length - v.IndexOf('\'') - 2).Replace("''", "'")
                        : v.StartsWith("@") ? parametros[v.Substring(1)]
                        : v.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null
                        : (object)v;
                }
                Llamar(procedimiento, argumentos, w, fin);
            }
            else
            {
                Correr(Traducir(sql), parametros, w, fin);
            }
        }

        static string Nombre(string nombre) => Regex.Replace(nombre.Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase);

        static Procedimiento Buscar(string nombre)
        {
            lock (db)
            {
                if (!procedimientos.TryGetValue(Nombre(nombre), out Procedimiento procedimiento))
                    throw new KeyNotFoundException("Could not find stored procedure '" + Nombre(nombre) + "'.");
                return procedimiento;
            }
        }

        // Los argumentos se convierten al tipo declarado del parametro
        static void Llamar(Procedimiento procedimiento, Dictionary<string, object> argumentos, BinaryWriter w, byte fin)
        {
            var parametros = new Dictionary<string, object>();
            foreach (var (parametro, tipo) in procedimiento.Parametros)
            {
                // A parameter left without an argument becomes NULL here. SQL Server rejects the
                // call unless the parameter declares a default, and defaults are not kept from the
                // declaration.
                argumentos.TryGetValue(parametro, out object valor);
                parametros[parametro] = valor == null ? null
                    : Regex.IsMatch(tipo, "^(BIG|SMALL|TINY)?INT$|^BIT$") ? Convert.ToInt64(valor, CultureInfo.InvariantCulture)
                    : Regex.IsMatch(tipo, "^(DECIMAL|NUMERIC|MONEY|FLOAT|REAL)$") ? Convert.ToDouble(valor, CultureInfo.InvariantCulture)
                    : (object)Convert.ToString(valor, CultureInfo.InvariantCulture);
            }
            Correr(procedimiento.Cuerpo, parametros, w, fin);
        }

        static string Traducir(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*VARCHAR\s*\(\s*10\s*\)\s*,\s*(.+?)\s*,\s*103\s*\)", "strftime('%d/%m/%Y', $1)", Opciones);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(DECIMAL|NUMERIC|MONEY)\b(\s*\(\s*\d+\s*(,\s*\d+\s*)?\))?", "REAL", RegexOptions.IgnoreCase);
            // TOP n pasa a LIMIT n al final de su propio SELECT (el parentesis que lo cierra, un ; o el fin)
            var topN = new Regex(@"\bTOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            for (Match top = topN.Match(sql); top.Success; top = topN.Match(sql))
            {
                sql = sql.Remove(top.Index, top.Length);
                int fin = top.Index;
                for (int nivel = 0; fin < sql.Length && !(nivel == 0 && (sql[fin] == ')' || sql[fin] == ';')); fin++)
                    nivel += sql[fin] == '(' ? 1 : sql[fin] == ')' ? -1 : 0;
                sql = sql.Insert(fin, " LIMIT " + top.Groups[1].Value + " ");
            }
            return sql;
        }

        // Ejecuta en SQLite y escribe cada resultado (COLMETADATA, ROW, DONE) y el DONE final con las filas afectadas
        static void Correr(string sql, Dictionary<string, object> parametros, BinaryWriter w, byte fin)
        {
            lock (db)
            {
                using (SqliteCommand comando = db.CreateCommand())
                {
                    comando.CommandText = sql;
                    foreach (var parametro in parametros)
                        comando.Parameters.AddWithValue("@" + parametro.Key, parametro.Value ?? DBNull.Value);
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        do
                        {
                            if (lector.FieldCount > 0)
                                Resultado(lector, w);
                        }
                        while (lector.NextResult());
                        int afectadas = lector.RecordsAffected;
                        Done(w, fin, afectadas >= 0 ? 0x10 : 0, 0, Math.Max(afectadas, 0));
                    }
                }
            }
        }

        static void Resultado(SqliteDataReader lector, BinaryWriter w)
        {
            var filas = new List<object[]>();
            while (lector.Read())
            {
                var fila = new object[lector.FieldCount];
                lector.GetValues(fila);
                filas.Add(fila);
            }
            // Tipo de cada columna segun sus valores: nvarchar si hay texto, si no float, si no bigint
            var tipos = Enumerable.Range(0, lector.FieldCount).Select(c =>
                filas.Any(f => f[c] is string) || filas.All(f => f[c] is DBNull) ? 0xE7 : filas.Any(f => f[c] is double) ? 0x6D : 0x26).ToList();
            w.Write((byte)0x81); w.Write((ushort)tipos.Count);
            for (int c = 0; c < tipos.Count; c++)
            {
                w.Write(0); w.Write((ushort)1); w.Write((byte)tipos[c]);
                if (tipos[c] == 0xE7)
                {
                    w.Write((ushort)8000); w.Write(Collation);
                }
                else
                {
                    w.Write((byte)8);
                }
                byte[] nombre = Encoding.Unicode.GetBytes(lector.GetName(c));
                w.Write((byte)(nombre.Length / 2)); w.Write(nombre);
            }
            foreach (object[] fila in filas)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < tipos.Count; c++)
                {
                    if (tipos[c] == 0xE7)
                    {
                        byte[] texto = fila[c] is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(fila[c], CultureInfo.InvariantCulture));
                        w.Write((ushort)(texto == null ? 0xFFFF : texto.Length));
                        w.Write(texto ?? new byte[0]);
                    }
                    else if (fila[c] is DBNull)
                    {
                        w.Write((byte)0);
                    }
                    else
                    {
                        w.Write((byte)8);
                        if (tipos[c] == 0x6D)
                            w.Write(Convert.ToDouble(fila[c]));
                        else
                            w.Write(Convert.ToInt64(fila[c]));
                    }
                }
            }
            Done(w, 0xFD, 0x11, 0xC1, filas.Count);
        }

        static void Done(BinaryWriter w, byte token, int estado, int comando, long filas)
        {
            w.Write(token); w.Write((ushort)estado); w.Write((ushort)comando); w.Write(filas);
        }
    }
}
