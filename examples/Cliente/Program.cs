// Does what a COM client does: dotnet run --project examples/Cliente -- <host> <port> <user> <password> "<sql>"
using System;
using KSoPlaemBD;

KSoPlaem servidor = new KSoPlaem();
// Host and port come from args[0] and args[1] and are set before ProgramLogin.
servidor.Set_Appserver(args[0], args[1]);

object datos;
string error;
// Only a result of 0 counts as success below.
int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
Console.WriteLine("ProgramLogin: " + resultado + " " + error);

if (resultado == 0)
{
    Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
    if (servidor.EjecutarSQL(new object[] { args[4] }, out datos, out error) == 0)
    {
        // On success datos is an array of rows, each an object[] whose values print joined by " |
        // ".
        foreach (object[] fila in (object[])datos)
        {
            Console.WriteLine(string.Join(" | ", fila));
        }
    }
    else
    {
        Console.WriteLine("EjecutarSQL: " + error);
    }
}
// Runs whether or not the login succeeded.
servidor.Dispose();
