/*
 * Tests KBpRevcc with xUnit against a live server process started under Mono on a free localhost
 * port. ServidorPrueba is a class fixture, so every test in KBpRevccTests shares one server and
 * its state: the default database for sessions that have no AsignaEmpresa and the static set of
 * installed programs. Reiniciar wipes that state by killing the process and starting it again on
 * the same port. Tests build clients with Nuevo or Conectar and check return codes, out arrays and
 * text packets. SinRespuestaATiempo freezes the process with signals to check how a call that
 * times out behaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using KBpRevccBD;
using Xunit;

namespace KBpRevccBD.Tests
   {
   /// <summary>
   /// Inicia el sustituto del servidor de aplicaciones bajo Mono en un puerto libre de localhost.
   /// </summary>
   public sealed class ServidorPrueba : IDisposable
      {
      /// <summary>
      /// Host is "localhost:" plus the port, the form that Set_Appserver takes as its first
      /// argument.
      /// </summary>
      public readonly string Host;
      readonly int Puerto;
      Process Proceso;

      public ServidorPrueba()
          {
          // Port 0 makes the system pick a free port; the listener is stopped at once so that the
          // server can bind to it.
          TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
          libre.Start();
          Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
          libre.Stop();
          Host = "localhost:" + Puerto;
          Iniciar();
          }

      void Iniciar()
          {
          string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
          // The server gets the port, the endpoint name and ":memory:", so its default database
          // lasts only as long as the process.
          Proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto + " KBpRevccWCF :memory:") { RedirectStandardOutput = true });
          // Blocks until the server prints its listening line, which it does only after
          // host.Open(), so no test starts against a closed port.
          Proceso.StandardOutput.ReadLine();
          }

      /// <summary>
      /// Keeps the same port and Host, so existing KBpRevcc instances still point at the new
      /// process, but all sessions, the default database and the installed set are lost.
      /// </summary>
      public void Reiniciar()
          {
          Dispose();
          Iniciar();
          }

      /// <summary>
      /// Envía al proceso del servidor la señal dada (STOP lo detiene, CONT lo reanuda).
      /// </summary>
      public void Senal(string senal)
          {
          // kill -STOP pauses the process without closing its sockets, so requests wait and are
          // answered after CONT.
          Process.Start("kill", new[] { "-" + senal, Proceso.Id.ToString() }).WaitForExit();
          }

      public void Dispose()
          {
          // Waiting for the exit makes a following Iniciar start only after the old process has
          // ended.
          Proceso.Kill();
          Proceso.WaitForExit();
          }
      }

   public class KBpRevccTests : IClassFixture<ServidorPrueba>
      {
      readonly ServidorPrueba Servidor;

      public KBpRevccTests(ServidorPrueba servidor)
          {
          Servidor = servidor;
          }

      KBpRevcc Nuevo()
          {
          KBpRevcc kb = new KBpRevcc();
          kb.Set_Appserver(Servidor.Host, "KBpRevccWCF");
          return kb;
          }

      /// <summary>
      /// The login result is ignored: with an empty key the login is denied, yet the instance is
      /// still returned.
      /// </summary>
      KBpRevcc Conectar(string clave = "clave")
          {
          KBpRevcc kb = Nuevo();
          kb.ProgramLogin(new object[] { "ana", clave }, out _, out _);
          return kb;
          }

      /// <summary>
      /// Packets are UTF-8 bytes holding a header line of column names, then one tab-separated line
      /// for each row.
      /// </summary>
      static string Texto(object paquete)
          {
          return Encoding.UTF8.GetString((byte[])paquete);
          }

      static object[] Sql(KBpRevcc kb, params object[] entrada)
          {
          Assert.Equal(0, kb.EjecutarSQL(entrada, out object salida, out string error));
          return (object[])salida;
          }

      /// <summary>
      /// Crea la tabla y le hace llamada desde una sesión que espera su respuesta un segundo,
      /// mientras el servidor está detenido dos: el servidor la aplica después de que el cliente dejó
      /// de esperar. La llamada debe terminar en COMException y aplicarse una sola vez (se espera
      /// hasta cinco segundos a que el servidor la aplique). Después se reinicia el servidor, que
      /// bajo Mono tarda en aceptar conexiones tras perder la del cliente.
      /// </summary>
      void SinRespuestaATiempo(string tabla, Action<KBpRevcc> llamada)
          {
          KBpRevcc lento = Conectar(), testigo = Conectar();
          Sql(lento, "create table " + tabla + "(a int)");
          ((IContextChannel)typeof(KBpRevcc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lento)).OperationTimeout = TimeSpan.FromSeconds(1);
          Servidor.Senal("STOP");
          // CONT is sent after two seconds, longer than the one-second timeout, so the call gives
          // up while its request still waits at the server.
          Task reanudar = Task.Delay(2000).ContinueWith(t => Servidor.Senal("CONT"));
          Exception error = Record.Exception(() => llamada(lento));
          // Waits for the resume before testigo is used; otherwise its query would also hang on
          // the stopped process.
          reanudar.Wait();
          object[] filas = Sql(testigo, "select count(*) from " + tabla);
          // filas[0] is the header "count(*)" and filas[1] is the count as text. The loop polls at
          // most 20 times, 250 ms apart (5 s), while the count is still "0".
          for (int i = 0; i < 20 && "0".Equals(filas[1]); i++)
              {
              System.Threading.Thread.Sleep(250);
              filas = Sql(testigo, "select count(*) from " + tabla);
              }
          // The restart comes before the asserts, so a failing assert still leaves a fresh server
          // for later tests.
          Servidor.Reiniciar();
          Assert.Contains("El tiempo de inactividad", Assert.IsType<COMException>(error).Message);
          // A count of 1 means the late request ran once; running it a second time would make 2.
          Assert.Equal(new object[] { "count(*)", "1" }, filas);
          }

      [Fact]
      public void ProgramLogin_ConformeDevuelveUsuario_DenegadoDevuelveTexto()
          {
          KBpRevcc kb = Nuevo();
          // An empty key is denied with code 1 and an error text.
          Assert.Equal(1, kb.ProgramLogin(new object[] { "ana", "" }, out object salida, out string error));
          Assert.Contains("Acceso denegado", error);
          Assert.Equal(0, kb.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
          // A granted login returns the user name as its only element, with an empty error.
          Assert.Equal(new object[] { "ana" }, salida);
          Assert.Equal("", error);
          }

      [Fact]
      public void LlamadaSinIngreso_YPaqueteNoArreglo_TerminanEnCOMException()
          {
          KBpRevcc kb = Nuevo();
          Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => kb.BuscarFechaServidor()).Message);
          // A string passed in place of the object[] also ends in COMException rather than in a
          // return code.
          Assert.Throws<COMException>(() => kb.ProgramLogin("ana", out _, out _));
          }

      [Fact]
      public void Generic_EnviaArreglo_YDBNullComoVacio()
          {
          KBpRevcc kb = Conectar();
          Assert.Equal(0, kb.Generic(new object[] { "NOM", 3 }, out object salida));
          Assert.Equal(new object[] { "NOM", 3 }, salida);
          // DBNull in place of the array travels as a one-element array holding "", which the
          // server echoes back.
          kb.Generic(DBNull.Value, out salida);
          Assert.Equal(new object[] { "" }, salida);
          }

      [Fact]
      public void BuscarFechaServidor_DevuelveHoraDelServidor()
          {
          // The server runs on the same machine, so its time must fall within a minute of the
          // local clock.
          Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
          }

      [Fact]
      public void BuscarPathProgramaArreglo_SoloProgramasInstalados()
          {
          KBpRevcc kb = Conectar();
          // Instalados is static in the server, so NOM01 stays registered for every session until
          // a restart.
          kb.ActualizarSalidas("NOM01");
          kb.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "", "A", "ana", out object salida);
          object[] rutas = (object[])salida;
          // An installed code maps to the server's working directory plus the code plus ".exe"; an
          // unknown code gives "".
          Assert.EndsWith("NOM01.exe", (string)rutas[0]);
          Assert.Equal("", rutas[1]);
          }

      [Fact]
      public void GenerarRMT_GuardaTarea_ArregloVacioEsError()
          {
          KBpRevcc kb = Conectar();
          Assert.Equal(0, kb.GenerarRMT(new object[] { "NOM01", "alta" }));
          // The values are stored joined by a tab. The result starts with the header "datos",
          // hence Contains.
          Assert.Contains("NOM01\talta", Sql(kb, "select datos from RMT"));
          // An empty array returns 1 before any table is touched.
          Assert.Equal(1, kb.GenerarRMT(new object[0]));
          }

      [Fact]
      public void AsignaEmpresa_CambiaLaBaseDeDatosDeLaSesion()
          {
          // GetTempFileName creates an empty file, which SQLite opens as an empty database, so two
          // sessions can share it by path.
          string archivo = Path.GetTempFileName();
          KBpRevcc kb = Conectar();
          kb.AsignaEmpresa(new object[] { archivo, "01" });
          Sql(kb, "create table empresa(a int)");
          Sql(kb, "insert into empresa values (@p1)", 7);
          KBpRevcc otro = Conectar();
          // otro still uses the shared default database, where empresa does not exist, so
          // EjecutarSQL returns 1.
          Assert.Equal(1, otro.EjecutarSQL(new object[] { "select a from empresa" }, out _, out _));
          otro.AsignaEmpresa(new object[] { archivo, "01" });
          // Values come back as text, so 7 reads "7".
          Assert.Equal(new object[] { "a", "7" }, Sql(otro, "select a from empresa"));
          }

      [Fact]
      public void EjecutarSQL_FilasAfectadasFilasYError()
          {
          KBpRevcc kb = Conectar();
          // Each ":memory:" connection is a database of its own, so these tables stay apart from
          // the default database that SinRespuestaATiempo's sessions use.
          kb.AsignaEmpresa(new object[] { ":memory:", "01" });
          Sql(kb, "create table s(a int, b text)");
          // A statement without result columns gives a single-element array with the affected-row
          // count.
          Assert.Equal(new object[] { 1 }, Sql(kb, "insert into s values (@p1, @p2)", 1, "uno"));
          Assert.Equal(new object[] { "a\tb", "1\tuno" }, Sql(kb, "select * from s where a = @p1", 1));
          Assert.Equal(1, kb.EjecutarSQL(new object[] { "select * from nada" }, out object salida, out string error));
          Assert.Contains("nada", error);
          // On failure the error carries the database message and the out array is empty.
          Assert.Empty((object[])salida);
          SinRespuestaATiempo("sl", lento => lento.EjecutarSQL(new object[] { "insert into sl values (1)" }, out _, out _));
          }

      [Fact]
      public void LecturaDeDatos_Registros_Fila_Parametros_Proveedores()
          {
          KBpRevcc kb = Conectar();
          kb.AsignaEmpresa(new object[] { ":memory:", "01" });
          Sql(kb, "create table r(a int, b text)");
          Sql(kb, "insert into r values (1, 'uno'), (2, 'dos')");
          object parametros = DBNull.Value, dueno = null;
          // A null CommandText reads the whole table named by ProviderName. Count 1 stops after
          // the first row, and RecsOut reports 1.
          Assert.Equal("a\tb\n1\tuno", Texto(kb.AS_GetRecords("r", 1, out int filas, 0, null, ref parametros, ref dueno)));
          Assert.Equal(1, filas);
          // Params passed by ref comes back as "", whether DBNull or a value went in.
          Assert.Equal("", parametros);
          // A single non-array value binds as @p1.
          parametros = 2;
          Assert.Equal("b\ndos", Texto(kb.AS_GetRecords("r", -1, out filas, 0, "select b from r where a = @p1", ref parametros, ref dueno)));
          Assert.Equal("", parametros);
          // RowRequest keeps only the rows whose first column, as text, equals Row, here "2".
          Assert.Equal("a\tb\n2\tdos", Texto(kb.AS_RowRequest("r", 2, 0, ref dueno)));
          Assert.Equal("name\na\nb", Texto(kb.AS_GetParams("r", ref dueno)));
          // Only "r" exists in this session's fresh database, so it is the only provider name.
          Assert.Equal("name\nr", Texto(kb.AS_GetProviderNames()));
          }

      [Fact]
      public void EscrituraDeDatos_ApplyUpdates_Execute_DataRequest()
          {
          KBpRevcc kb = Conectar();
          kb.AsignaEmpresa(new object[] { ":memory:", "01" });
          Sql(kb, "create table w(a int primary key, b text)");
          object delta = Encoding.UTF8.GetBytes("a\tb\n1\tuno"), dueno = null;
          // With no failed rows the server returns null, which arrives as DBNull.Value.
          Assert.Equal(DBNull.Value, kb.AS_ApplyUpdates("w", delta, 0, out int errores, ref dueno));
          Assert.Equal(0, errores);
          // The same delta again breaks the primary key. The error packet repeats the header plus
          // an "error" column, then the row with the database message, and ErrorCount is 1.
          Assert.StartsWith("a\tb\terror\n1\tuno\t", Texto(kb.AS_ApplyUpdates("w", delta, 0, out errores, ref dueno)));
          Assert.Equal(1, errores);
          object parametros = 1;
          kb.AS_Execute("w", "delete from w where a = @p1", ref parametros, ref dueno);
          Assert.Equal(new object[] { "count(*)", "0" }, Sql(kb, "select count(*) from w"));
          // DataRequest selects its values back as @p1, @p2 and so on, so the header holds the
          // parameter names.
          Assert.Equal("@p1\t@p2\n5\tx", Texto(kb.AS_DataRequest("w", new object[] { 5, "x" })));
          // DBNull becomes one empty value: the header "@p1", then an empty line.
          Assert.Equal("@p1\n", Texto(kb.AS_DataRequest("w", DBNull.Value)));
          // The delta "a\n1" has column a as its header and a single row holding 1.
          SinRespuestaATiempo("wl", lento => lento.AS_ApplyUpdates("wl", Encoding.UTF8.GetBytes("a\n1"), 0, out _, ref dueno));
          }

      [Fact]
      public void Dispose_CierraElCanal()
          {
          KBpRevcc kb = Conectar();
          kb.Dispose();
          // After Dispose, a further call ends in a COMException whose message names
          // ObjectDisposedException.
          Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kb.BuscarFechaServidor()).Message);
          }

      [Fact]
      public void ServidorReiniciado_ReconectaConElIngresoGuardado()
          {
          // All four sessions log in before the restart; the last one uses an empty key and is
          // denied.
          KBpRevcc registros = Conectar(), sql = Conectar(), generico = Conectar(), denegado = Conectar("");
          Servidor.Reiniciar();
          object parametros = DBNull.Value, dueno = null;
          // The restarted server holds none of the old sessions, and every call here needs a
          // login. Success therefore means KBpRevcc opened a new session and logged in again with
          // the stored user and key.
          Assert.Equal("n\n7", Texto(registros.AS_GetRecords("", -1, out _, 0, "select 7 as n", ref parametros, ref dueno)));
          Assert.Equal(new object[] { "m", "8" }, Sql(sql, "select 8 as m"));
          // Generic on a session from before the restart is expected to end in the timeout
          // COMException instead.
          Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out _)).Message);
          // The replayed login is denied again. The server answers EjecutarSQL with code 1 only
          // for a logged-in session, so this fault arrives as a COMException.
          Assert.Contains("Acceso denegado", Assert.Throws<COMException>(() => denegado.EjecutarSQL(new object[] { "select 1" }, out _, out _)).Message);
          }
      }
   }
