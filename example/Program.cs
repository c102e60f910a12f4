// Hace la parte del programa COM anfitrión: crea KBpRevcc y lo llama.
// Uso: host endpoint usuario clave [sql ...]
using System;
using System.Text;
using KBpRevccBD;

namespace Ejemplo
   {
   public static class Program
      {
      public static void Main(string[] args)
          {
          KBpRevcc servidor = new KBpRevcc();
          // The first two arguments are the server host and the endpoint name; they must be set
          // before any call.
          servidor.Set_Appserver(args[0], args[1]);
          // The user and key come from the third and fourth arguments; on code 0 the out array is
          // printed, otherwise the error text.
          int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object salida, out string error);
          Console.WriteLine("ProgramLogin: " + resultado + " " + (resultado == 0 ? Texto(salida) : error));
          // Every argument after the fourth runs as its own statement, with no parameter values.
          for (int i = 4; i < args.Length; i++)
              {
              resultado = servidor.EjecutarSQL(new object[] { args[i] }, out salida, out error);
              Console.WriteLine("EjecutarSQL: " + resultado + " " + (resultado == 0 ? Texto(salida) : error));
              }
          Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
          servidor.Dispose();
          }

      static string Texto(object salida)
          {
          StringBuilder texto = new StringBuilder();
          // The out value is cast to object[], and each element goes on its own indented line.
          foreach (object valor in (object[])salida) { texto.Append(Environment.NewLine).Append("  ").Append(valor); }
          return texto.ToString();
          }
      }
   }
