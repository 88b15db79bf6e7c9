using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.Common;

namespace JaldaRex
{
    /// <summary>
    /// Shared helper for opening provider-neutral connections and running raw SQL text. The two
    /// static fields are process-wide, so concurrent callers overwrite each other's values.
    /// </summary>
    static class Conexiones
    {
        #region Propiedades y construtores
        /// <summary>
        /// Holds the last connection string passed to Conexion, after any rewriting for code 3. It
        /// is set even when opening fails.
        /// </summary>
        public static string sCadenaDeConexionGlobal = "";
        /// <summary>
        /// Holds the last exception text from Conexion or EjecutaSentencia. It is never cleared
        /// here, so a stale message can survive a later success.
        /// </summary>
        public static string sMensajeDeError = "";
        #endregion

        #region Conexion
        /// <summary>
        /// Método que permite hacer la conexion a la taba de datos
        /// </summary>
        /// <param name="sCadenaDeConexion">La cadena de conexion dde la base de datos</param>
        /// <returns></returns>
        public static System.Data.Common.DbConnection Conexion(string sCadenaDeConexion)
        {
            // Detects the provider code from the string's prefix, then delegates to the
            // two-argument overload.
            DbConnection funcRegresa;
            byte bytManejadorDeBD = 0;
            //Obtengo el manejador de la base de datos
            bytManejadorDeBD = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            //Regreso la conexion a la base de datos
            funcRegresa = Conexion(sCadenaDeConexion, bytManejadorDeBD);
            return funcRegresa;
        }
        /// <summary>
        /// Método que permite hacer la conexion a la taba de datos
        /// </summary>
        /// <param name="sCadenaDeConexion">La cadena de conexion dde la base de datos</param>
        /// <param name="bytManejadorBDEmpresas"></param>
        /// <returns></returns>
        public static System.Data.Common.DbConnection Conexion(string sCadenaDeConexion, byte bytManejadorBDEmpresas)
        {
            DbConnection funcRegresa = null;
            DbProviderFactory factory = null;

            // Zero means "not specified". Any nonzero code skips detection, so a caller passing a
            // wrong code gets the wrong factory.
            if (bytManejadorBDEmpresas == 0)
            {
                //Obtengo el manejador de la base de datos en caso de que no venga indicado 
                bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            }
            // For code 3 the incoming string is taken apart by position and rebuilt before use.
            // Fields are split on ';' and read by index, so field order matters, not key names.
            if (bytManejadorBDEmpresas == 3)
            {
                string sCadenaR = "";
                string sServidor = "";
                string sBase = "";
                string[] sVarDatos;
                string[] sVarDato;
                string sUsuario;
                string sPassword;

                //Resolvemos la cadena cuando viene de handheld
                sVarDatos = sCadenaDeConexion.Split(';');
                // Six or more fields take the user/password branch. A string with fewer fields is
                // an ordinary SqlClient string and is used as it came.
                if (sVarDatos.Length >= 6)
                {
                    // Drops the first 13 characters of field 5. If field 5 is shorter than 13
                    // characters, this throws outside the try block.
                    sBase = sVarDatos[5].Substring(13, sVarDatos[5].Length - 13);//Pocision 13 es donde inia el nombre de la base de datos
                    // Fields 4 and 3 lose only their first character. Whatever key text follows is
                    // copied into the rebuilt string as is.
                    sServidor = sVarDatos[4].Substring(1);
                    sUsuario = sVarDatos[3].Substring(1);
                    sVarDato = sVarDatos[1].Split('=');
                    // The password is everything after the first '=' in field 1, so a password
                    // that contains '=' survives intact.
                    sPassword = sVarDatos[1].Substring(sVarDato[0].Length + 1);

                    sCadenaR = "Server=" + sBase + ";" + sServidor + ";Persist Security Info=False;" + sUsuario + ";Password=" + sPassword + ";";
                }
                else
                {
                    sCadenaR = sCadenaDeConexion;
                }

                // From here on, this string is the one opened and stored globally.
                sCadenaDeConexion = sCadenaR;
            }
            // Any failure in factory lookup or Open is swallowed. The caller gets null and must
            // read sMensajeDeError.
            try
            {
                // An unknown code maps to "", and GetFactory then throws, which ends in the null
                // return.
                factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorBDEmpresas));
                //Conecto
                funcRegresa = factory.CreateConnection();
                funcRegresa.ConnectionString = sCadenaDeConexion;
                funcRegresa.Open();
                
            }
            catch (Exception ex)
            {

                if (funcRegresa != null)
                {
                    funcRegresa = null;
                }
                sMensajeDeError = ex.ToString();
            }
            sCadenaDeConexionGlobal = sCadenaDeConexion;
            return funcRegresa;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Método que permite obtenter el manejador de la base de datos
        /// </summary>
        /// <param name="sCadenaDeConexion">Como vendrá la conexión a la Base de datos</param>
        /// <returns>El manejador</returns>
        public static byte DevuelveManejadorBaseDeDatos(string sCadenaDeConexion)
        {
            // Only two prefixes are recognised, and the match is case-sensitive. Anything else,
            // including ODBC strings without a leading "DSN=", is treated as SQL Server (3).
            byte funcRegresa = 0;
            if (sCadenaDeConexion.StartsWith("Provider=Microsoft.Jet.OLEDB"))
            {
                funcRegresa = 2;
            }
            else if (sCadenaDeConexion.StartsWith("DSN="))
            {
                funcRegresa = 4;
            }
            else
            {
                funcRegresa = 3;
            }
            return funcRegresa;
        }
        /// <summary>
        /// Método que permite obtener el manejador del proveedor de base de datos
        /// </summary>
        /// <param name="bytManejadorBaseDeDatos">El tipo de Base de datos del que queremos saber el manejador</param>
        /// <returns>El manejador del proveedor</returns>
        public static string ManejadorSeleccionado(byte bytManejadorBaseDeDatos)
        {
            string funcRegresa = "";
            // Codes other than 2, 3 and 4 return "". Callers must not pass that value to
            // GetFactory expecting success.
            switch (bytManejadorBaseDeDatos)
            {
                case 2: //Access
                    funcRegresa = "System.Data.OleDb";
                    break;
                case 3://Sql Server
                    funcRegresa = "System.Data.SqlClient";
                    break;
                case 4://SybaseSQL Anywhere
                    funcRegresa = "System.Data.Odbc";
                    break;
            }
            return funcRegresa;
        }

        #endregion

        #region Metodos para traer datos

        ///  <summary>
        ///  Método que permite retornar un DataReader con los valores de una consulta
        ///  </summary>
        /// <param name="cnxBaseDatos">Conexion a la base de datos</param>
        /// <param name="sSentencia">Cadena de texto conla sentencia sql</param>
        /// <returns>Regresa un DataReader</returns>
        public static DbDataReader DevuelveDataReader(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataReader funcRegresa;
            DbProviderFactory factory = null;
            byte bytManejadorDeBD = 0;

            // The provider is re-detected from the open connection's string. For code 3 this
            // string does not start with either known prefix, so it resolves to SqlClient again.
            bytManejadorDeBD = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorDeBD));
            DbCommand cmdDinamico;
            cmdDinamico = factory.CreateCommand();
            cmdDinamico.CommandText = sSentencia;
            cmdDinamico.Connection = cnxBaseDatos;
            // The reader stays bound to the connection. The caller must close it before running
            // another command on the same connection.
            funcRegresa = cmdDinamico.ExecuteReader();
            cmdDinamico.Dispose();
            return funcRegresa;
        }
        /// <summary>
        /// Método que permite retornar un DataTable con los valores de una consulta
        /// </summary>
        /// <param name="cnxBaseDatos">Conexion basedatos</param>
        /// <param name="sSentencia">Cadena de texto conla sentencia sql</param>
        /// <returns>Regresa un DataTable</returns>
        public static DataTable DevuelveDataTable(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataAdapter adaptador;
            DataTable dtt;
            DbProviderFactory factory = null;
            byte bytManejadorDeBD = 0;

            bytManejadorDeBD = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorDeBD));
            DbCommand cmdDinamico;
            cmdDinamico = factory.CreateCommand();
            cmdDinamico.CommandText = sSentencia;
            cmdDinamico.Connection = cnxBaseDatos;
            adaptador = factory.CreateDataAdapter();
            adaptador.SelectCommand = cmdDinamico;
            dtt = new DataTable();
            // Fill opens and closes the connection itself only if it was closed. Here the caller's
            // connection is expected to be open and stays open.
            adaptador.Fill(dtt);
            cmdDinamico.Dispose();
            return dtt;
        }
        /// <summary>
        /// Método que permite retornar un valor único  tipo cadena con los valores de una consulta
        /// </summary>
        /// <param name="cnxBaseDatos">Conexion a la base de datos</param>
        /// <param name="sSentencia">Cadena de texto conla del Select(Solo debe venir Select)</param>
        /// <returns>Regresa un valor tipo Cadena</returns>
        public static string DevuelveValorConSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            // Returns column 0 of the last row read, as text. No rows gives "", and a DBNull value
            // also becomes "".
            string sRegresa = "";
            string sValorLeido = "";
            DbCommand cmdDinamico;
            DbDataReader rdrValorEncontrado;
            cmdDinamico = cnxBaseDatos.CreateCommand();
            cmdDinamico.CommandText = sSentencia;
            rdrValorEncontrado = cmdDinamico.ExecuteReader();
            // A query that returns several rows yields only the final row's value, not the first.
            if (rdrValorEncontrado.HasRows)
            {
                while (rdrValorEncontrado.Read())
                {
                    sValorLeido = rdrValorEncontrado.GetValue(0).ToString();
                }
                sRegresa = sValorLeido;
            }
            rdrValorEncontrado.Close();
            rdrValorEncontrado.Dispose();
            cmdDinamico.Dispose();
            return sRegresa;
        }
        #endregion

        #region Métodos para ejecutar Sentencias

        /// <summary>
        /// Método que permite obtener un valor tipo booleano que indica si se ejecutó o no una sentencia SQL
        /// </summary>
        /// <param name="cnxBaseDatos">Conexion a la base de datos</param>
        /// <param name="sSentencia">Cadena de texto conla sentencia sql</param>
        /// <returns>Regresa un valor True o False</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {

            // Overload for callers that do not need the affected-row count.
            int iRegistrosAcutalizados = 0;
            bool funcRegresa = EjecutaSentencia(cnxBaseDatos, sSentencia, ref iRegistrosAcutalizados);
            return funcRegresa;
        }
        /// <summary>
        /// Método que permite obtener un valor tipo booleano que indica si se ejecutó o no una sentencia SQL
        /// </summary>
        /// <param name="cnxBaseDatos">Conexion a la base de datos</param>
        /// <param name="sSentencia">Cadena de texto conla sentencia sql</param>
        /// <param name="iRegistrosAfectados">Una variable donde se mostrará cuantos registros fueron afectados</param>
        /// <returns>Regresa un valor True o False</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia, ref int iRegistrosAfectados) {
            bool funcRegresa = false;
            // An empty statement runs nothing and returns false, leaving the count untouched.
            if (sSentencia != "")
            {
                DbCommand cmdDinamico;
                cmdDinamico = cnxBaseDatos.CreateCommand();
                cmdDinamico.CommandText = sSentencia;
                try
                {
                    // ExecuteReader is used instead of ExecuteNonQuery. RecordsAffected is only
                    // final once the reader is closed, and it is -1 for pure SELECT statements.
                    DbDataReader drrResult = cmdDinamico.ExecuteReader();
                    iRegistrosAfectados = drrResult.RecordsAffected;
                    funcRegresa = true;
                    drrResult.Close();
                    drrResult.Dispose();
                }
                catch (Exception ex)
                {
                    // On failure the count is reset and the exception text is kept in the shared
                    // error field, not thrown.
                    iRegistrosAfectados = 0;
                    funcRegresa = false;
                    sMensajeDeError = ex.ToString();
                }

                cmdDinamico.Dispose();
            }

            return funcRegresa;
        }
        #endregion
    }
}
