/*
 * Exposes to COM clients an object that forwards each IKBpRevcc call and each AS_ provider call to
 * a session-based WCF channel held in com. A client first calls Set_Appserver to build the
 * channel, then ProgramLogin to open a session. Both store their inputs, so InicializaServer can
 * rebuild the channel and replay the login. Each member turns COM-style arguments (DBNull, single
 * values) into the object[] shapes the contract needs, and turns WCF exceptions into COMException.
 * On a CommunicationException, the AS_ members other than AS_Execute, plus EjecutarSQL, reconnect
 * once and repeat the call; the other members report the failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;


namespace KBpRevccBD
   {
   /// <summary>
   /// AutoDual gives COM clients a dual class interface, so both late-bound and early-bound callers
   /// reach the public members; the ProgId is the name such clients use to create the object.
   /// </summary>
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]
   [Guid("D592401D-F478-44C0-963D-0B57C6846F34")]
   [ProgId("KBpRevccBD.KBpRevcc")]
   public class KBpRevcc : IKBpRevcc, Midas.IAppServer, IDisposable
      {
      #region Variable Local

      /// <summary>
      /// Null until Set_Appserver runs. Every forwarding member uses it inside its try, so a call
      /// made earlier fails with a NullReferenceException that the catch-all reports as a
      /// COMException.
      /// </summary>
      KBpRevccBD.ServiceReference.IKBpRevccWCF com;
      /// <summary>
      /// Last packet passed to ProgramLogin, kept exactly as received so InicializaServer can
      /// replay it on a new channel.
      /// </summary>
      private object g_data_in;
      /// <summary>
      /// Receives the outputs of a replayed login; only g_Txterror is then read, as the
      /// COMException text when the replay returns 1.
      /// </summary>
      private object g_data_out;
      private string g_Txterror;
      /// <summary>
      /// Saved by Set_Appserver for the same channel rebuild.
      /// </summary>
      private string g_host;
      private string g_endpoint;

      #endregion

      #region Constructor
      /// <summary>
      /// Leaves com null, so Set_Appserver must be called before any other member.
      /// </summary>
      public KBpRevcc()
          {
          }
      #endregion

      #region Methods
      /// <summary>
      /// Rebuilds the channel from the host and endpoint saved by Set_Appserver, then replays the
      /// last login packet saved by ProgramLogin. Both must have been called before, because the
      /// service contract requires a session and a new channel starts a new one. A login result of
      /// 1 (login denied, or no answer from the server) aborts the reconnection with its error text.
      /// </summary>
      private void InicializaServer()
          {
          this.Set_Appserver(g_host, g_endpoint);
          if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
              {
              throw new COMException(g_Txterror);
              }
          }
      /// <summary>
      /// Appended right after an exception's full type name. A timeout in AS_ApplyUpdates reports
      /// "System.TimeoutException" immediately followed by this text, with no separator. From
      /// BuscarFechaServidor on, the members insert two spaces between the two parts.
      /// </summary>
      private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
      #endregion
      #region IAppServer Members
      public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
          {
          // FaultException derives from CommunicationException, so its catch must stay first.
          // Otherwise service-side faults would trigger a reconnection instead of being returned
          // as their own message.
          try
              {
              object ret_obj;
              ret_obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              // A null result becomes DBNull.Value, which COM interop marshals as a Variant null
              // rather than an empty Variant.
              if (ret_obj == null)
                  {
                  return DBNull.Value;
                  }
              return ret_obj;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              // Reconnects and repeats the call once. An exception from the repeat or from
              // InicializaServer leaves the method as it is, since sibling catch clauses don't
              // cover code inside a catch block.
              InicializaServer();
              object ret_obj;
              ret_obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              if (ret_obj == null)
                  {
                  return DBNull.Value;
                  }
              return ret_obj;
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
          {
          // The contract needs an object[]. A null command text becomes "", and a DBNull Params
          // becomes "" and is then wrapped. Any non-array value is wrapped, so Params = 7 gives {
          // 7 }, while an object[] passes through unchanged.
          if (CommandText == null) { CommandText = ""; }
          if (Params is DBNull) { Params = ""; }
          object[] parametros;
          if (Params is Object[])
              {
              parametros = (Object[])Params;
              }
          else
              {
              parametros = new object[1];
              parametros[0] = Params;
              }
          try
              {
              object ret_obj;
              ret_obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
              // On success the caller's Params always comes back as an empty string; values the
              // service returns in parametros are not handed back.
              Params = "";
              return ret_obj;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              InicializaServer();
              object ret_obj;
              ret_obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
              Params = "";
              return ret_obj;
              }
          catch (TimeoutException)
              {
              // Here a timeout also triggers a reconnection and a single repeat, where the other
              // members raise a COMException.
              InicializaServer();
              object ret_obj;
              ret_obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
              Params = "";
              return ret_obj;
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public object AS_DataRequest(string ProviderName, object Data)
          {
          object[] parametros;
          // Any non-DBNull Data must be an object[]. This cast sits before the try, so a wrong
          // type raises its cast error directly instead of a COMException. DBNull becomes { "" }.
          if (!(Data is DBNull)) { parametros = (Object[])Data; }
          else
              {
              parametros = new object[1];
              parametros[0] = "";
              }
          try
              {
              return com.AS_DataRequest(ProviderName, parametros);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              InicializaServer();
              return com.AS_DataRequest(ProviderName, parametros);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public object AS_GetProviderNames()
          {
          try
              {
              return com.AS_GetProviderNames();
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              // Same single reconnect-and-repeat as AS_ApplyUpdates, with the same unwrapped
              // errors if the repeat fails.
              InicializaServer();
              return com.AS_GetProviderNames();
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public object AS_GetParams(string ProviderName, ref object OwnerData)
          {
          try
              {
              return com.AS_GetParams(ProviderName, ref OwnerData);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              InicializaServer();
              return com.AS_GetParams(ProviderName, ref OwnerData);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
          {
          try
              {
              return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              InicializaServer();
              return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }
      public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
          {
          try
              {
              // No reconnection here. A CommunicationException, including a dropped session, is
              // reported with its message and the command is not repeated.
              com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }

          }

      #endregion

      #region IKBpRevcc Members


      public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
          {
          try
              {
              // Stored before the cast so a later InicializaServer replays exactly what the client
              // sent; it is kept even when this login fails.
              g_data_in = p_data_in;
              // The packet must be an object[]; any other type reaches the final catch and comes
              // back as a COMException.
              object[] ArrDataIN = (object[])p_data_in;
              object[] ArrDataOut;
              int Res;
              Res = com.ProgramLogin(ArrDataIN, out ArrDataOut, out p_txtError);
              p_data_out = ArrDataOut;
              return Res;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              // Transport failures and timeouts don't throw. They return 1 with a boxed 0 as
              // output and the exception text, the same code as a denied login, which
              // InicializaServer turns into its COMException.
              p_data_out = 0;
              p_txtError = ComExc.Message;
              return 1;
              }
          catch (TimeoutException TmoExc)
              {
              p_data_out = 0;
              p_txtError = TmoExc.Message;
              return 1;
              }
          catch (Exception Ex)
              {
              // Only the message is passed on here, without the exception's type name that most
              // other members prepend.
              throw new COMException(Ex.Message);
              }
          }

      public int Generic(object pDataIN, out object pDataOUT)
          {

          object[] ArrDataIN;
          // DBNull becomes { "" }. This conversion sits outside the try, so a non-array input
          // raises its cast error directly.
          if (pDataIN is DBNull) { ArrDataIN = new Object[1]; ArrDataIN[0] = ""; }
          else { ArrDataIN = (Object[])pDataIN; }
          try
              {
              object[] ArrDataOut;
              int Res;
              Res = com.Generic(ArrDataIN, out ArrDataOut);
              pDataOUT = ArrDataOut;
              return Res;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              // Generic never reconnects; a dropped channel is reported as the type name followed
              // directly by the inactivity text.
              throw new COMException(ComExc.GetType().FullName + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + Ex.Message);
              }
          }


      public DateTime BuscarFechaServidor()
          {
          try
              {
              // No reconnection is attempted here or in the following members up to AsignaEmpresa;
              // every failure is reported as a COMException.
              return com.BuscarFechaServidor();
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.GetType().FullName + "  " + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }

          }

      public void ActualizarSalidas(string pStCodProg)
          {
          try
              {
              com.ActualizarSalidas(pStCodProg);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.GetType().FullName + "  " + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }
          }

      public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
          {
          try
              {
              // pArrPrograma must be an object[]; a failed cast is caught by the last clause and
              // reported with its type name and message.
              Object[] ArrDataIN = (Object[])pArrPrograma;
              object[] ArrDataOut;
              com.BuscarPathProgramaArreglo(ArrDataIN, pStParams, pStTipUsua, pStCodUsua, out ArrDataOut);
              // The array the service returns is handed back as the out value without conversion.
              pDataOUT = ArrDataOut;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.GetType().FullName + "  " + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }
          }


      public int GenerarRMT(object pDataIN)
          {
          try
              {
              // The service's result code is returned unchanged, and the input has the same
              // object[] precondition as BuscarPathProgramaArreglo.
              Object[] ArrDataIN = (Object[])pDataIN;
              return com.GenerarRMT(ArrDataIN);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.GetType().FullName + "  " + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }
          }
      public void AsignaEmpresa(object pDataIN)
          {
          try
              {
              // This input isn't stored, so after a reconnection InicializaServer replays only the
              // login, not this selection.
              Object[] ArrDataIN = (Object[])pDataIN;
              com.AsignaEmpresa(ArrDataIN);
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException ComExc)
              {
              throw new COMException(ComExc.GetType().FullName + "  " + Message);
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }
          }
      public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
          {
          try
              {
              Object[] ArrDataIN = (Object[])pDataIN;
              object[] ArrOut;
              int Resultado;
              Resultado = com.EjecutarSQL(ArrDataIN, out ArrOut, out pStError);
              pDataOUT = ArrOut;
              return Resultado;
              }
          catch (FaultException FExc)
              {
              throw new COMException(FExc.Message);
              }
          catch (CommunicationException)
              {
              // Rebuilds the session and repeats the call once. The cast is redone because the try
              // block's locals are out of scope here.
              InicializaServer();
              Object[] ArrDataIN = (Object[])pDataIN;
              object[] ArrOut;
              int Resultado;
              Resultado = com.EjecutarSQL(ArrDataIN, out ArrOut, out pStError);
              pDataOUT = ArrOut;
              return Resultado;
              }
          catch (TimeoutException TmoExc)
              {
              throw new COMException(TmoExc.GetType().FullName + "  " + Message);
              }
          catch (Exception Ex)
              {
              throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
              }
          }
      #endregion

      #region conexion con wcf

      /// <summary>
      /// The host and endpoint are stored so InicializaServer can build a fresh channel later. Each
      /// call aborts the previous channel and replaces com with a new one.
      /// </summary>
      public void Set_Appserver(string valueA, string valueB)
          {
          g_host = valueA;
          g_endpoint = valueB;
          // On the first call com is null and nothing is aborted. Abort rather than Close drops
          // the old channel at once, even if it has faulted.
          if (com != null)
              {
              ((System.ServiceModel.IClientChannel)com).Abort();
              }
          // The resulting channel replaces com, and every member uses it from now on.
          com = new ServiceWrapper<KBpRevccBD.ServiceReference.IKBpRevccWCF>(valueA, valueB).Channel;
          }

      private void OnChannelFaulted(object sender, EventArgs e)
          {
          }

      public void Dispose()
          {
          // A null com means Set_Appserver never ran, so there is nothing to release. Faulted
          // channels are aborted because Close on a faulted WCF channel throws; other channels are
          // closed gracefully so the session ends in order.
          if (com != null)
              {
              if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                  {
                  ((System.ServiceModel.IClientChannel)com).Abort();
                  }
              else
                  {
                  ((System.ServiceModel.IClientChannel)com).Close();
                  }
              }
          }

      #endregion

      }
   }
