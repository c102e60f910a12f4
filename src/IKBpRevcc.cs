using System;
using System.Runtime.InteropServices;

namespace KBpRevccBD
   {
   /// <summary>
   /// COM interface for KBpRevcc. Its Guid is part of the registered type library, and member order
   /// fixes the dispatch slots, so new members belong at the end.
   /// </summary>
   [ComVisible(true)]
   [Guid("14DE930D-6DB1-4530-A129-9C8DD36E0AAB")]
   public interface IKBpRevcc
      {
      /// <summary>
      /// Asigna una fuente de datos para la conexión de dll.
      /// </summary>
      /// <param name="valueA">Host.</param>
      /// <param name="valueB">Endpoint.</param>
      void Set_Appserver(string valueA, string valueB);

      /// <summary>
      /// Recibe paquete para inicializar programa.
      /// </summary>
      /// <param name="p_data_in">Paquete de datos con formato requerido.</param>
      /// <param name="p_data_out">Paquete de datos retornado.</param>
      /// <param name="p_txtError">Descripción de error</param>
      /// <returns>0 Acceso Conforme, 1 Acceso Denegado.</returns>
      int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

      /// <summary>
      /// Recibe paquete para invocar métodos en el servidor con firma genérica
      /// </summary>
      /// <param name="pDataIN">Arreglo de Parámetros de entrada</param>
      /// <param name="pDataOUT">Arreglo de Parámetros de salida</param>
      /// <returns>0=Sin error 1=Con error</returns>
      int Generic(object pDataIN, out object pDataOUT);

      /// <summary>
      /// Buscar la hora devuelta en el servidor
      /// </summary>
      /// <returns>DateTime</returns>
      DateTime BuscarFechaServidor();

      /// <summary>
      /// Incluye la ruta a los programas ya instalados
      /// </summary>
      /// <param name="pStCodProg">Código programa</param>
      void ActualizarSalidas(string pStCodProg);

      /// <summary>
      /// Busca la ruta de un programa al arreglo de entrada
      /// </summary>
      /// <param name="pArrPrograma">Arreglo de programas</param>
      /// <param name="pStParams">Parámetros adicionales </param>
      /// <param name="pStTipUsua">Tipo de usuario</param>
      /// <param name="pStCodUsua">Código usuario</param>
      /// <param name="pDataOUT">Arreglo de salida</param>
      void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

      /// <summary>
      /// Generar tareas RMT de eventos del sistema en la base de datos
      /// </summary>
      /// <param name="pDataIN">Arreglo de Parámetros de entrada</param>
      /// <returns>0=Sin error 1=Con error</returns>
      int GenerarRMT(object pDataIN);

      /// <summary>
      /// Asignar base de datos y empresa seleccionada
      /// </summary>
      /// <param name="pDataIN">Array de base de datos y empresa</param>
      void AsignaEmpresa(object pDataIN);

      /// <summary>
      /// Ejecutar métodos para SQL
      /// </summary>
      /// <param name="pDataIN">Array de datos de entrada</param>
      /// <param name="pDataOUT">Array de datos de respuesta</param>
      /// <param name="pStError">Error en llamada</param>
      /// <returns>0-Sin error 1-Con error</returns>
      int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
      }
   }
