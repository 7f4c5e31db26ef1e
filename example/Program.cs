// Ejemplo: hace lo que hace el cliente COM con KBeRcactBD.KBeRcact contra el servidor.
// Uso: mono Ejemplo.exe USUARIO CLAVE
using System;
using KBeRcactBD;

namespace Ejemplo
{
    class Program
    {
        static void Main(String[] args)
        {
            // The using block disposes the client on every exit, including the early return after
            // a rejected login, so its channel is closed each time.
            using (var kactus = new KBeRcact())
            {
                kactus.Set_Appserver("KBeRcact", "KBeRcactTcp");
                // vacio stays null and is passed by ref as OwnerData. parametros starts as
                // DBNull.Value for a call with no bound values, and is later reused for
                // AS_Execute.
                Object datos, vacio = null, parametros = DBNull.Value;
                String error;
                Int32 cantidad;
                // args[0] is the user and args[1] the key; with fewer than two arguments this
                // throws. A nonzero result means the login was refused, and error holds the
                // reason.
                if (kactus.ProgramLogin(new Object[] { args[0], args[1] }, out datos, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + Texto(datos));
                // Generic returns the user and this company ahead of its own inputs, as the tests
                // assert, so here datos should read { user, EMPRESA1, A, B }.
                kactus.AsignaEmpresa(new Object[] { "EMPRESA1" });
                Console.WriteLine("Generic: " + kactus.Generic(new Object[] { "A", "B" }, out datos) + " " + Texto(datos));
                Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
                kactus.ActualizarSalidas("NOMINA");
                Console.WriteLine("ActualizarSalidas: NOMINA");
                kactus.BuscarPathProgramaArreglo(new Object[] { "NOMINA", "OTRO" }, "/p", "A", args[0], out datos);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
                Console.WriteLine("GenerarRMT: " + kactus.GenerarRMT(new Object[] { "R1", "R2" }));
                // The first element is the SQL; any further elements would bind as @p1, @p2 and so
                // on, because the server starts binding at index 1.
                Console.WriteLine("EjecutarSQL: " + kactus.EjecutarSQL(new Object[] { "SELECT * FROM SALIDAS" }, out datos, out error) + " " + Texto(datos) + error);
                Console.WriteLine("AS_GetProviderNames: " + Texto(kactus.AS_GetProviderNames()));
                // Count -1 means no limit and an empty CommandText reads the whole table; cantidad
                // receives the number of rows returned.
                Console.WriteLine("AS_GetRecords: " + Texto(kactus.AS_GetRecords("EMPLEADOS", -1, out cantidad, 0, "", ref parametros, ref vacio)) + " (" + cantidad + ")");
                Console.WriteLine("AS_GetParams: " + kactus.AS_GetParams("EMPLEADOS", ref vacio));
                Console.WriteLine("AS_RowRequest: " + kactus.AS_RowRequest("EMPLEADOS", "2", 0, ref vacio));
                Console.WriteLine("AS_DataRequest: " + kactus.AS_DataRequest("EMPLEADOS", DBNull.Value));
                // Delta holds one row per line with fields split by ';'; cantidad counts the lines
                // that could not be inserted.
                Console.WriteLine("AS_ApplyUpdates: " + kactus.AS_ApplyUpdates("EMPLEADOS", "4;PEDRO RUIZ", 0, out cantidad, ref vacio) + " (" + cantidad + " errores)");
                // "4" binds as @p0, and after the call parametros holds the number of rows
                // changed.
                parametros = "4";
                kactus.AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS WHERE CODIGO = @p0", ref parametros, ref vacio);
                Console.WriteLine("AS_Execute: " + parametros);
            }
        }

        /// <summary>
        /// Arrays print as "{ a, b }"; any other value prints as text with newlines shown as " | ".
        /// For example "1;ANA\n2;LUIS" prints as "1;ANA | 2;LUIS", and null prints as an empty
        /// string.
        /// </summary>
        static String Texto(Object valor)
        {
            Object[] valores = valor as Object[];
            return valores == null ? Convert.ToString(valor).Replace("\n", " | ") : "{ " + String.Join(", ", valores) + " }";
        }
    }
}
