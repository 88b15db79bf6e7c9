/*
 * Opens ADO.NET connections through DbProviderFactories and runs SQL text on them, picking the
 * provider from a one-byte handler code: 2 for OleDb, 3 for SqlClient and 4 for Odbc.
 * DevuelveManejadorBaseDeDatos gets the code from the prefix of a connection string, and
 * ManejadorSeleccionado turns the code into a factory invariant name. Conexion uses this pair to
 * open a connection, and DevuelveDataReader and DevuelveDataTable use it again on the open
 * connection's ConnectionString to find the same provider. Failures while opening, and failures in
 * EjecutaSentencia, go into the shared static sMensajeDeError and are not thrown; the other query
 * helpers let exceptions through.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;

namespace PS_ConexionPrecioNet
{
    static class Conexiones
    {
        /// <summary>
        /// Holds the string that Conexion last gave to the provider, which is the rebuilt string
        /// for SqlClient. It is set on success and on failure, and each call overwrites it for
        /// every caller in the process.
        /// </summary>
        public static string sCadenaDeConexionGlobal = "";
        /// <summary>
        /// Holds the text of the last exception caught by Conexion or EjecutaSentencia. Nothing
        /// clears it, so after a successful call it can still hold an older error.
        /// </summary>
        public static string sMensajeDeError = "";

        /// <summary>
        /// Detection never returns 0, so the two-argument overload uses the code found here and
        /// does not detect it again.
        /// </summary>
        public static DbConnection Conexion(string sCadenaDeConexion)
        {
            DbConnection cnxBaseDatos;
            byte bytManejadorBDEmpresas = 0;
            bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);

            cnxBaseDatos = Conexion(sCadenaDeConexion, bytManejadorBDEmpresas);

            return cnxBaseDatos;
        }

        /// <summary>
        /// Opens a connection for the given handler code; 0 means detect it from the string. For
        /// SqlClient a string of six or more segments is rebuilt into a SqlClient-style string;
        /// a shorter one is passed to the provider as is. Any exception is caught, and null is
        /// returned instead.
        /// </summary>
        public static DbConnection Conexion(string sCadenaDeConexion, byte bytManejadorBDEmpresas)
        {
            DbConnection cnxBaseDatos = null;
            DbProviderFactory fabricaProveedorBDEmpresas = null;
            string sCadenaDeAcceso = "";
            string sDataSource = "";
            string sProviderSQL = "";
            string sUserID = "";
            string sPassword = "";

            string[] sCadenaSQL;
            string[] sPasswordSQL;
            char[] sDelimitador1 = new char[1];
            sDelimitador1[0] = ';';
            char[] sDelimitador2 = new char[1];
            sDelimitador2[0] = '=';

            // A caller may pass 0 to ask for detection. Any nonzero code is used as given, even
            // when it disagrees with the string's prefix.
            if (bytManejadorBDEmpresas == 0)
            {
                bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            }
            if (bytManejadorBDEmpresas == 3)
            {
                // Segment positions are fixed. Segment 1 holds the password, 3 the user, 4 the
                // provider part and 5 the data source. A string with fewer than six segments is an
                // ordinary SqlClient string and is used as it came.
                sCadenaSQL = sCadenaDeConexion.Split(sDelimitador1);

                if (sCadenaSQL.Length >= 6)
                {
                    // Drops the first 13 characters of segment 5 and keeps the rest as the server.
                    // If that segment is shorter than 13 characters, ArgumentOutOfRangeException
                    // is thrown here, outside the try block, so it reaches the caller instead of
                    // turning into a null result.
                    sDataSource = sCadenaSQL[5].Substring(13, sCadenaSQL[5].Length - 13);
                    sProviderSQL = sCadenaSQL[4].Substring(1);
                    sUserID = sCadenaSQL[3].Substring(1);
                    // Keeps everything after the first '=' of segment 1, so an '=' inside the
                    // value survives. For "Password=a=b" the first split part is "Password" (8
                    // characters), and Substring(9) gives "a=b".
                    sPasswordSQL = sCadenaSQL[1].Split(sDelimitador2);
                    sPassword = sCadenaSQL[1].Substring(sPasswordSQL[0].Length + 1);

                    // Builds Server=…;<segment 4>;Persist Security Info=False;<segment
                    // 3>;Password=…;, which drops segment 0, segment 2 and any segment after 5.
                    sCadenaDeAcceso = "Server=" + sDataSource + ";" + sProviderSQL + ";" + "Persist Security Info=False;" + sUserID + ";Password=" + sPassword + ";";
                }
                else
                {
                    sCadenaDeAcceso = sCadenaDeConexion;
                }

                // From here on this string is used both to open the connection and as the global
                // string. It is neither Jet nor "DSN=", so later handler detection on
                // cnx.ConnectionString still yields 3.
                sCadenaDeConexion = sCadenaDeAcceso;
            }

            try
            {
                // An unknown code maps to an empty invariant name. GetFactory throws on that name,
                // and the catch below handles it like any other open failure.
                fabricaProveedorBDEmpresas = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorBDEmpresas));
                cnxBaseDatos = fabricaProveedorBDEmpresas.CreateConnection();
                cnxBaseDatos.ConnectionString = sCadenaDeConexion;
                cnxBaseDatos.Open();
            }
            catch (Exception errorconexion)
            {
                if (cnxBaseDatos != null)
                {
                    cnxBaseDatos = null;
                }
                sMensajeDeError = errorconexion.ToString();
            }

            // Runs after the catch as well, so the global string is updated even when opening
            // failed and null is returned.
            sCadenaDeConexionGlobal = sCadenaDeConexion;

            return cnxBaseDatos;
        }

        /// <summary>
        /// Uses a case-sensitive prefix test. A Jet OLEDB provider gives 2 and "DSN=" gives 4. Any
        /// other string, including an empty one, a string with leading spaces or another OLEDB
        /// provider, gives 3.
        /// </summary>
        public static byte DevuelveManejadorBaseDeDatos(string sCadenaDeConexion)
        {
            byte bytManejadorBaseDeDatos = 0;

            if (sCadenaDeConexion.StartsWith("Provider=Microsoft.Jet.OLEDB"))
            {
                bytManejadorBaseDeDatos = 2;
            }
            else if (sCadenaDeConexion.StartsWith("DSN="))
            {
                bytManejadorBaseDeDatos = 4;
            }
            else
            {
                bytManejadorBaseDeDatos = 3;
            }

            return bytManejadorBaseDeDatos;
        }

        /// <summary>
        /// Returns an empty string for any code other than 2, 3 or 4.
        /// </summary>
        public static string ManejadorSeleccionado(byte bytManejadorBaseDeDatos)
        {
            string sManejadorSeleccionado = "";

            switch (bytManejadorBaseDeDatos)
            {
                case 2:
                    sManejadorSeleccionado = "System.Data.OleDb";
                    break;
                case 3:
                    sManejadorSeleccionado = "System.Data.SqlClient";
                    break;
                case 4:
                    sManejadorSeleccionado = "System.Data.Odbc";
                    break;
                default:
                    break;
            }

            return sManejadorSeleccionado;
        }

        /// <summary>
        /// Finds the provider again from the connection's ConnectionString, so that string must
        /// keep its prefix. The reader is returned open and the caller owns it; the command is
        /// disposed before the method returns.
        /// </summary>
        public static DbDataReader DevuelveDataReader(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataReader drdDataReader;

            DbProviderFactory fabricaProveedorBDEmpresas = null;
            byte bytManejadorBDEmpresas = 0;

            bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            fabricaProveedorBDEmpresas = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorBDEmpresas));

            DbCommand comandoSQL = fabricaProveedorBDEmpresas.CreateCommand();
            comandoSQL.CommandText = sSentencia;
            comandoSQL.Connection = cnxBaseDatos;
            drdDataReader = comandoSQL.ExecuteReader();
            comandoSQL.Dispose();

            return drdDataReader;
        }

        /// <summary>
        /// If the query returns no rows, the table has its columns and zero rows. Because the
        /// connection is already open, Fill leaves it open. SQL errors are not caught.
        /// </summary>
        public static DataTable DevuelveDataTable(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataAdapter adaptardorBaseDeDatos;
            DataTable registrosBaseDeDatos;

            DbProviderFactory fabricaProveedorBDEmpresas = null;
            byte bytManejadorBDEmpresas = 0;

            bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            fabricaProveedorBDEmpresas = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorBDEmpresas));

            DbCommand comandoSQL = fabricaProveedorBDEmpresas.CreateCommand();
            comandoSQL.CommandText = sSentencia;
            comandoSQL.Connection = cnxBaseDatos;
            adaptardorBaseDeDatos = fabricaProveedorBDEmpresas.CreateDataAdapter();
            adaptardorBaseDeDatos.SelectCommand = comandoSQL;
            registrosBaseDeDatos = new DataTable();
            adaptardorBaseDeDatos.Fill(registrosBaseDeDatos);
            comandoSQL.Dispose();

            return registrosBaseDeDatos;
        }

        /// <summary>
        /// Reads every row and keeps column 0 of the last row read, so a query with several rows
        /// returns its final value. No rows gives "", and a database null also becomes "" through
        /// ToString.
        /// </summary>
        public static string DevuelveValorConSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            string sResultado = "";
            string sValorReaderValor = "";

            //Hay que ponerle el .ToString() a cada una de las columnas con datos numericos.
            DbCommand comandoSQL = cnxBaseDatos.CreateCommand();
            comandoSQL.CommandText = sSentencia;
            DbDataReader drdDataReaderValor = comandoSQL.ExecuteReader();
            if (drdDataReaderValor.HasRows)
            {
                while (drdDataReaderValor.Read())
                {
                    sValorReaderValor = drdDataReaderValor.GetValue(0).ToString();
                }

                sResultado = sValorReaderValor;
            }
            drdDataReaderValor.Close();
            drdDataReaderValor.Dispose();
            comandoSQL.Dispose();

            return sResultado;
        }

        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            int iRegistrosAfectados = 0;
            bool bRetorno = EjecutaSentencia(cnxBaseDatos, sSentencia, ref iRegistrosAfectados);
            return bRetorno;
        }

        /// <summary>
        /// Returns RecordsAffected from ExecuteReader, which ADO.NET sets to -1 for plain SELECT
        /// statements. An empty statement returns false and leaves the count unchanged. Any
        /// exception is caught: it sets the count to 0 and stores its text in sMensajeDeError.
        /// </summary>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia, ref int iRegistrosAfectados)
        {
            bool bRetorno = false;
            if (sSentencia != "")
            {
                DbCommand comandoSQL = cnxBaseDatos.CreateCommand();
                comandoSQL.CommandText = sSentencia;
                try
                {
                    DbDataReader drdDataReader = comandoSQL.ExecuteReader();
                    iRegistrosAfectados = drdDataReader.RecordsAffected;
                    bRetorno = true;
                    drdDataReader.Close();
                    drdDataReader.Dispose();
                }
                catch (Exception Error)
                {
                    iRegistrosAfectados = 0;
                    bRetorno = false;
                    sMensajeDeError = Error.ToString();
                }
                comandoSQL.Dispose();
            }
            return bRetorno;

        }
    }
}
