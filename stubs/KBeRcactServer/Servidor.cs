// Stand-in for the application server behind IKBeRcactWCF, which cannot be had here: it hosts the
// contract over net.tcp and answers from an in-memory SQLite database filled from datos.sql.
// Rows cross as text: fields joined with ';', several rows in one value joined with '\n'.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBeRcactBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBeRcactServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKBeRcactWCF
    {
        static SqliteConnection db;
        String usuario = "";
        String empresa = "";

        static void Main()
        {
            String direccion = ConfigurationManager.AppSettings["KBeRcact"];
            Abrir(direccion);
            Console.WriteLine("Servidor escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        ///  Abre el servicio en la direccion dada; la base de datos se llena una sola vez por proceso
        /// </summary>
        public static ServiceHost Abrir(String direccion)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Ejecutar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")), null, 0, null);
            }
            var host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKBeRcactWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            return host;
        }

        /// <summary>
        ///  Ejecuta sql con valores[desde..] como @p{indice}; guarda las filas en filas si no es null
        ///  y devuelve cuantas filas cambio
        /// </summary>
        static Int32 Ejecutar(String sql, Object[] valores, Int32 desde, List<String> filas)
        {
            lock (db)
            {
                using (var comando = new SqliteCommand(sql, db))
                {
                    for (Int32 i = desde; valores != null && i < valores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, valores[i]);
                    }
                    using (var lector = comando.ExecuteReader())
                    {
                        while (filas != null && lector.Read())
                        {
                            var campos = new String[lector.FieldCount];
                            for (Int32 i = 0; i < campos.Length; i++)
                            {
                                campos[i] = Convert.ToString(lector.GetValue(i));
                            }
                            filas.Add(String.Join(";", campos));
                        }
                        lector.Close();
                        return lector.RecordsAffected;
                    }
                }
            }
        }

        static List<String> Filas(String sql, params Object[] valores)
        {
            var filas = new List<String>();
            Ejecutar(sql, valores, 0, filas);
            return filas;
        }

        static String Tabla(String proveedor)
        {
            if (!Filas("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", proveedor).Any())
            {
                throw new FaultException("Proveedor desconocido: " + proveedor);
            }
            return proveedor;
        }

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            String tabla = Tabla(ProviderName);
            var fallidas = new List<String>();
            foreach (String linea in Convert.ToString(Delta).Split('\n'))
            {
                String[] campos = linea.Split(';');
                String marcas = String.Join(", ", campos.Select((c, i) => "@p" + i));
                try
                {
                    Ejecutar("INSERT INTO " + tabla + " VALUES (" + marcas + ")", campos, 0, null);
                }
                catch (SqliteException)
                {
                    fallidas.Add(linea);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : String.Join("\n", fallidas);
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object[] Params, ref Object OwnerData)
        {
            String tabla = Tabla(ProviderName);
            List<String> filas = CommandText == "" ? Filas("SELECT * FROM " + tabla) : Filas(CommandText, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToList();
            }
            RecsOut = filas.Count;
            return String.Join("\n", filas);
        }

        public Object AS_DataRequest(String ProviderName, Object[] Data)
        {
            return Filas("SELECT * FROM " + Tabla(ProviderName)).Count(f => Convert.ToString(Data[0]) == "" || f.Split(';')[0] == Convert.ToString(Data[0]));
        }

        public Object AS_GetProviderNames()
        {
            return String.Join("\n", Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            return String.Join(";", Filas("SELECT name FROM pragma_table_info(@p0)", Tabla(ProviderName)));
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            return Filas("SELECT * FROM " + Tabla(ProviderName)).FirstOrDefault(f => f.Split(';')[0] == Convert.ToString(Row));
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Tabla(ProviderName);
            Params = Ejecutar(CommandText, new Object[] { Params }, 0, null);
        }

        public Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            if (Filas("SELECT USUARIO FROM USUARIOS WHERE USUARIO = @p0 AND CLAVE = @p1", pDataIN).Any())
            {
                usuario = Convert.ToString(pDataIN[0]);
                pDataOUT = new Object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new Object[0];
            pStError = "Usuario o clave no valida";
            return 1;
        }

        public Int32 Generic(Object[] pDataIN, out Object[] pDataOUT)
        {
            pDataOUT = new Object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS VALUES (@p0, @p1)", new Object[] { pStCodProg, usuario }, 0, null);
        }

        public void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => Filas("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", p).Select(r => r + " " + pStParams).FirstOrDefault() ?? "").ToArray<Object>();
        }

        public Int32 GenerarRMT(Object[] pDataIN)
        {
            return pDataIN.Sum(d => Ejecutar("INSERT INTO RMT VALUES (@p0, @p1)", new Object[] { d, usuario }, 0, null));
        }

        public void AsignaEmpresa(Object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            var filas = new List<String>();
            try
            {
                Ejecutar(Convert.ToString(pDataIN[0]), pDataIN, 1, filas);
            }
            catch (SqliteException ex)
            {
                pDataOUT = new Object[0];
                pStError = ex.Message;
                return 1;
            }
            pDataOUT = filas.ToArray<Object>();
            pStError = "";
            return 0;
        }
    }
}
