// Stand-in for the application server that KBpRevcc calls: a plain console host of IKBpRevccWCF
// over net.tcp and SQLite, run under Mono, that answers from its input. Every result typed object
// is a "packet": UTF-8 text, the first line the column names, then one line a row, values
// separated by tabs (Mono's WCF carries no object[] inside an object).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using KBpRevccBD.ServiceReference;

namespace AppServer
   {
   [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
   public class Servidor : IKBpRevccWCF
      {
      #region Variable Local

      static SqliteConnection BaseInicial;
      static readonly HashSet<string> Instalados = new HashSet<string>();
      bool Ingresado;
      SqliteConnection Base;

      #endregion

      #region Methods
      /// <summary>
      /// AppServer.exe [puerto] [endpoint] [base de datos]: escucha hasta que se le termina.
      /// </summary>
      public static void Main(string[] args)
          {
          string puerto = args.Length > 0 ? args[0] : "8523";
          string endpoint = args.Length > 1 ? args[1] : "KBpRevccWCF";
          BaseInicial = Abrir(args.Length > 2 ? args[2] : ":memory:");
          string direccion = "net.tcp://localhost:" + puerto + "/" + endpoint;
          ServiceHost host = new ServiceHost(typeof(Servidor));
          host.AddServiceEndpoint(typeof(IKBpRevccWCF), new NetTcpBinding(SecurityMode.None), direccion);
          host.Open();
          foreach (ChannelDispatcher despachador in host.ChannelDispatchers) { despachador.ErrorHandlers.Add(new Fallas()); }
          Console.WriteLine("Servidor de aplicaciones escuchando en " + direccion);
          Thread.Sleep(Timeout.Infinite);
          }

      static SqliteConnection Abrir(string baseDatos)
          {
          SqliteConnection con = new SqliteConnection("Data Source=" + baseDatos);
          con.Open();
          return con;
          }

      /// <summary>
      /// Exige un ingreso conforme en la sesión y devuelve su base de datos.
      /// </summary>
      SqliteConnection Sesion()
          {
          if (!Ingresado) { throw new FaultException("Acceso denegado: la sesión no ha ingresado con ProgramLogin"); }
          return Base ?? BaseInicial;
          }

      /// <summary>
      /// Ejecuta sql con los valores como @p1, @p2... Devuelve las líneas del paquete, a lo más max
      /// filas (todas si max es menor que 0), o null con filas = filas afectadas si la sentencia no
      /// devuelve filas. Un error de la base de datos llega como FaultException con su mensaje.
      /// </summary>
      List<string> Ejecutar(string sql, object[] valores, int max, out int filas)
          {
          SqliteConnection con = Sesion();
          lock (con)
              {
              try
                  {
                  using (SqliteCommand cmd = new SqliteCommand(sql, con))
                      {
                      for (int i = 0; valores != null && i < valores.Length; i++) { cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]); }
                      using (SqliteDataReader lector = cmd.ExecuteReader())
                          {
                          filas = 0;
                          if (lector.FieldCount == 0) { filas = lector.RecordsAffected; return null; }
                          object[] fila = new object[lector.FieldCount];
                          for (int i = 0; i < fila.Length; i++) { fila[i] = lector.GetName(i); }
                          List<string> lineas = new List<string> { Linea(fila) };
                          while ((max < 0 || filas < max) && lector.Read())
                              {
                              lector.GetValues(fila);
                              lineas.Add(Linea(fila));
                              filas++;
                              }
                          return lineas;
                          }
                      }
                  }
              catch (Exception Ex)
                  {
                  throw new FaultException(Ex.Message.Replace("\r", "").Replace('\n', ' '));
                  }
              }
          }

      static string Linea(object[] valores)
          {
          return string.Join("\t", Array.ConvertAll(valores, v => Convert.ToString(v, CultureInfo.InvariantCulture)));
          }

      static object Paquete(List<string> lineas)
          {
          return lineas == null ? null : Encoding.UTF8.GetBytes(string.Join("\n", lineas));
          }

      /// <summary>
      /// "@p1, @p2, ..." para n valores.
      /// </summary>
      static string Marcas(int n)
          {
          string[] marcas = new string[n];
          for (int i = 0; i < n; i++) { marcas[i] = "@p" + (i + 1); }
          return string.Join(", ", marcas);
          }
      #endregion

      #region IAppServer Members
      /// <summary>
      /// MaxErrors is ignored, and every delta line after the header is inserted as a new row. A
      /// Midas provider instead applies each delta record as an insert, a modification or a
      /// deletion, and stops once MaxErrors is exceeded.
      /// </summary>
      public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
          {
          Sesion();
          string[] lineas = Encoding.UTF8.GetString((byte[])Delta).Split('\n');
          string sql = "insert into " + ProviderName + " (" + lineas[0].Replace('\t', ',') + ") values (" + Marcas(lineas[0].Split('\t').Length) + ")";
          List<string> fallidas = new List<string> { lineas[0] + "\terror" };
          for (int i = 1; i < lineas.Length; i++)
              {
              try
                  {
                  Ejecutar(sql, lineas[i].Split('\t'), -1, out _);
                  }
              catch (FaultException FExc)
                  {
                  fallidas.Add(lineas[i] + "\t" + FExc.Message);
                  }
              }
          ErrorCount = fallidas.Count - 1;
          return ErrorCount == 0 ? null : Paquete(fallidas);
          }

      public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
          {
          return Paquete(Ejecutar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count, out RecsOut));
          }

      public object AS_DataRequest(string ProviderName, object[] Data)
          {
          return Paquete(Ejecutar("select " + Marcas(Data.Length), Data, -1, out _));
          }

      public object AS_GetProviderNames()
          {
          return Paquete(Ejecutar("select name from sqlite_master where type = 'table'", null, -1, out _));
          }

      public object AS_GetParams(string ProviderName, ref object OwnerData)
          {
          return Paquete(Ejecutar("select name from pragma_table_info(@p1)", new object[] { ProviderName }, -1, out _));
          }

      /// <summary>
      /// Row is compared as text with the first column of each row, and RequestType is ignored. In
      /// Midas, Row holds a data packet of the current record and RequestType says what to fetch
      /// for it.
      /// </summary>
      public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
          {
          List<string> lineas = Ejecutar("select * from " + ProviderName, null, -1, out _);
          string clave = Convert.ToString(Row, CultureInfo.InvariantCulture);
          for (int i = lineas.Count - 1; i > 0; i--)
              {
              if (lineas[i].Split('\t')[0] != clave) { lineas.RemoveAt(i); }
              }
          return Paquete(lineas);
          }

      public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
          {
          Ejecutar(CommandText, Params == null || "".Equals(Params) ? null : new object[] { Params }, -1, out _);
          }
      #endregion

      #region IKBpRevcc Members
      public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
          {
          Ingresado = pDataIN != null && pDataIN.Length > 1 && Convert.ToString(pDataIN[0]) != "" && Convert.ToString(pDataIN[1]) != "";
          pDataOUT = Ingresado ? new object[] { pDataIN[0] } : new object[0];
          pStError = Ingresado ? "" : "Acceso denegado: usuario y clave son obligatorios";
          return Ingresado ? 0 : 1;
          }

      public int Generic(object[] pDataIN, out object[] pDataOUT)
          {
          Sesion();
          pDataOUT = pDataIN;
          return 0;
          }

      public DateTime BuscarFechaServidor()
          {
          Sesion();
          return DateTime.Now;
          }

      public void ActualizarSalidas(string pStCodProg)
          {
          Sesion();
          lock (Instalados) { Instalados.Add(pStCodProg); }
          }

      public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
          {
          Sesion();
          pDataOUT = new object[pArrPrograma.Length];
          lock (Instalados)
              {
              for (int i = 0; i < pArrPrograma.Length; i++)
                  {
                  string codigo = Convert.ToString(pArrPrograma[i]);
                  pDataOUT[i] = Instalados.Contains(codigo) ? Path.Combine(Environment.CurrentDirectory, codigo + ".exe") : "";
                  }
              }
          }

      public int GenerarRMT(object[] pDataIN)
          {
          Sesion();
          if (pDataIN == null || pDataIN.Length == 0) { return 1; }
          Ejecutar("create table if not exists RMT (datos text, fecha text)", null, -1, out _);
          Ejecutar("insert into RMT values (@p1, @p2)", new object[] { string.Join("\t", pDataIN), DateTime.Now.ToString("s") }, -1, out _);
          return 0;
          }

      public void AsignaEmpresa(object[] pDataIN)
          {
          Sesion();
          Base = Abrir(Convert.ToString(pDataIN[0]));
          }

      public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
          {
          object[] valores = new object[pDataIN.Length - 1];
          Array.Copy(pDataIN, 1, valores, 0, valores.Length);
          pStError = "";
          try
              {
              List<string> lineas = Ejecutar(Convert.ToString(pDataIN[0]), valores, -1, out int filas);
              pDataOUT = lineas == null ? new object[] { filas } : new List<object>(lineas).ToArray();
              return 0;
              }
          catch (FaultException FExc) when (Ingresado)
              {
              pStError = FExc.Message;
              pDataOUT = new object[0];
              return 1;
              }
          }
      #endregion
      }

   /// <summary>
   /// El WCF de Mono envía las fallas sin RelatesTo, y el cliente no las asocia a su petición:
   /// aquí cada falla lleva el texto de su excepción y responde a la petición que la causó.
   /// </summary>
   class Fallas : IErrorHandler
      {
      public bool HandleError(Exception error)
          {
          return false;
          }

      public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
          {
          // Sin operación en curso (p. ej. el cliente ya cerró la conexión) no hay a quién responder.
          if (OperationContext.Current == null) { return; }
          fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message), null);
          fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
          }
      }
   }
