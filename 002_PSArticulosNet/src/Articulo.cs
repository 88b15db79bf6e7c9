/*
 * Resolves a captured article code to its catalog row and caches the article's description, units,
 * tax rates, currency rate and dates in static fields that the read-only properties expose to COM
 * and .NET callers. DefinicionArticulo resets every field and gets a connection from
 * PS_ConexionArtNet.Conexiones. It then maps the code to a principal code through
 * ValidacionArticulo and falls back to a barcode lookup in tblUndCosPreArt when tblCatArticulos
 * has no row. On a hit it runs follow-up queries for the base unit, the exchange rate and both tax
 * rows, then asks ValidacionArticulo whether the article is a time-air recharge. Every query goes
 * through Consulta, which binds values as parameters and adapts their markers to the connection's
 * provider.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using PS_ConexionArtNet = PS_ConexionPrecioNet;

namespace PS_ArticulosNet
{
    /// <summary>
    /// Definición de un artículo del catálogo: resuelve el código capturado (principal, alterno o código de barras)
    /// y expone sus datos de impuestos, moneda y fechas en propiedades de solo lectura.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class Articulo
    {
        // VARIABLES: estáticas como en ValidacionArticulo; cada llamada a DefinicionArticulo las sobrescribe.
        internal static string sMensajeDevuelto = "";
        internal static string sCodigoPrincipal = "";
        internal static string sDescripcion1 = "";
        internal static string sUnidadBase = "";
        internal static string sUnidadCodigo = "";
        internal static bool bEsRecargaTA = false;
        internal static bool bImpuesto1Gravable = false;
        internal static bool bImpuesto1Integrado = false;
        internal static bool bImpuesto2Integrado = false;
        internal static bool bGeneraPuntos = false;
        /// <summary>
        /// Currency code and exchange rate start at 1, so an article whose COD_MON has no row in
        /// tblMonedas reports a rate of 1.
        /// </summary>
        internal static int iCodigoMoneda = 1;
        internal static int iCodigoImpuesto1 = 0;
        internal static int iCodigoImpuesto2 = 0;
        internal static decimal cTipoDeCambio = 1;
        internal static decimal cPorcentajeImpuesto1 = 0;
        internal static decimal cPorcentajeImpuesto2 = 0;
        internal static decimal cMargenDeUtilidad = 0;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, which the date properties return when no
        /// article was found or the matching column is NULL.
        /// </summary>
        internal static DateTime dFechaUltimaCompra = new DateTime();
        internal static DateTime dFechaAlta = new DateTime();
        internal static DateTime dFechaCambioPrecio = new DateTime();

        /// <summary>
        /// Each property reads a static field, so any Articulo instance shows the values of the
        /// latest DefinicionArticulo call made through any instance.
        /// </summary>
        public string MensajeDevuelto { get { return sMensajeDevuelto; } }
        public string CodigoPrincipalArticulo { get { return sCodigoPrincipal; } }
        public string Descripcion1Articulo { get { return sDescripcion1; } }
        public bool EsRecargaDeTiempoAire { get { return bEsRecargaTA; } }
        public string UnidadBaseArticulo { get { return sUnidadBase; } }
        public string UnidadCodigoArticulo { get { return sUnidadCodigo; } }
        public int CodigoDeMoneda { get { return iCodigoMoneda; } }
        public decimal TipoDeCambio { get { return cTipoDeCambio; } }
        public int CodigoImpuesto1 { get { return iCodigoImpuesto1; } }
        public int CodigoImpuesto2 { get { return iCodigoImpuesto2; } }
        public decimal PorcentajeImpuesto1 { get { return cPorcentajeImpuesto1; } }
        public decimal PorcentajeImpuesto2 { get { return cPorcentajeImpuesto2; } }
        public bool Impuesto1Gravable { get { return bImpuesto1Gravable; } }
        public bool Impuesto1Integrado { get { return bImpuesto1Integrado; } }
        public bool Impuesto2Integrado { get { return bImpuesto2Integrado; } }
        public bool ArticuloGeneraPuntos { get { return bGeneraPuntos; } }
        public decimal MargenDeUtilidad { get { return cMargenDeUtilidad; } }
        public DateTime FechaDeUltimaCompra { get { return dFechaUltimaCompra; } }
        public DateTime FechaDeAlta { get { return dFechaAlta; } }
        public DateTime FechaDeCambioDePrecio { get { return dFechaCambioPrecio; } }

        /// <summary>
        /// Define el artículo del código capturado: principal, alterno o código de barras. Si lo encuentra llena las
        /// propiedades, deja en CodigoDeArticulo el código principal y devuelve true.
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión</param>
        /// <param name="CodigoDeArticulo">Código capturado; regresa el código principal</param>
        /// <returns>true si el artículo existe en el catálogo</returns>
        public bool DefinicionArticulo(string CadenaDeConexion, ref string CodigoDeArticulo)
        {
            bool Resultado = false;
            // Clearing everything first means a failed lookup never reports the previous article's
            // data; the tests call one instance with a found code and then an unknown one.
            sMensajeDevuelto = ""; sCodigoPrincipal = ""; sDescripcion1 = ""; sUnidadBase = ""; sUnidadCodigo = "";
            bEsRecargaTA = false; bImpuesto1Gravable = false; bImpuesto1Integrado = false; bImpuesto2Integrado = false; bGeneraPuntos = false;
            iCodigoMoneda = 1; iCodigoImpuesto1 = 0; iCodigoImpuesto2 = 0;
            cTipoDeCambio = 1; cPorcentajeImpuesto1 = 0; cPorcentajeImpuesto2 = 0; cMargenDeUtilidad = 0;
            dFechaUltimaCompra = new DateTime(); dFechaAlta = new DateTime(); dFechaCambioPrecio = new DateTime();

            DbConnection myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            // A null connection and one left closed both count as failure; the method returns
            // false before any query, with every property at its reset value.
            if (myConexion == null || myConexion.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            ValidacionArticulo oValidacion = new ValidacionArticulo();
            // tblCatArticulos is searched by the principal code that ValidacionArticulo returns;
            // in the tests the alternate code AR1ALT resolves to AR1 here.
            string sCodigo = oValidacion.CodigoPrincipalDelArticulo(CadenaDeConexion, CodigoDeArticulo);
            const string sConsultaCatalogo = "SELECT COD1_ART,DES1_ART,COD_IMP,IMP2_ART,PTO_MAR,COD_MON,FEC_UCO,FEC_UCP,FEC_ING,GENERA_PUNTOS FROM tblCatArticulos WHERE COD1_ART=@p0;";
            // If this misses, the barcode fallback below searches with the code as captured, not
            // with sCodigo.
            DataTable dtArticulo = Consulta(myConexion, sConsultaCatalogo, sCodigo);
            if (dtArticulo.Rows.Count == 0)
            {
                // No es código principal ni alterno: se busca como código de barras, que trae su unidad
                DataTable dtBarras = Consulta(myConexion, "SELECT COD1_ART,COD_UND FROM tblUndCosPreArt WHERE COD_BARRAS=@p0 ORDER BY EQV_UND;", CodigoDeArticulo);
                // When more than one unit row carries the barcode, ORDER BY EQV_UND puts the one
                // with the smallest equivalence first and only that row is used; its unit becomes
                // UnidadCodigoArticulo, so barcode AR1CJA gives unit CJA and article AR1.
                if (dtBarras.Rows.Count != 0)
                {
                    sUnidadCodigo = dtBarras.Rows[0]["COD_UND"].ToString();
                    dtArticulo = Consulta(myConexion, sConsultaCatalogo, dtBarras.Rows[0]["COD1_ART"].ToString());
                }
            }
            if (dtArticulo.Rows.Count == 0)
            {
                // This branch also runs when the barcode was found but its COD1_ART has no catalog
                // row, so the unit taken from the barcode is cleared again.
                sUnidadCodigo = "";
                sMensajeDevuelto = "Artículo no encontrado: " + CodigoDeArticulo;
            }
            else
            {
                // Only the first row is read; COD1_ART is matched by equality.
                DataRow drArticulo = dtArticulo.Rows[0];
                sCodigoPrincipal = drArticulo["COD1_ART"].ToString();
                sDescripcion1 = drArticulo["DES1_ART"].ToString();
                iCodigoImpuesto1 = Convert.ToInt32(drArticulo["COD_IMP"]);
                iCodigoImpuesto2 = Convert.ToInt32(drArticulo["IMP2_ART"]);
                cMargenDeUtilidad = Convert.ToDecimal(drArticulo["PTO_MAR"]);
                iCodigoMoneda = Convert.ToInt32(drArticulo["COD_MON"]);
                // Any nonzero GENERA_PUNTOS counts as generating points.
                bGeneraPuntos = Convert.ToInt32(drArticulo["GENERA_PUNTOS"]) != 0;
                // A NULL date column arrives as DBNull, which fails the type test, so that date
                // keeps DateTime.MinValue.
                if (drArticulo["FEC_UCO"] is DateTime) dFechaUltimaCompra = (DateTime)drArticulo["FEC_UCO"];
                if (drArticulo["FEC_UCP"] is DateTime) dFechaCambioPrecio = (DateTime)drArticulo["FEC_UCP"];
                if (drArticulo["FEC_ING"] is DateTime) dFechaAlta = (DateTime)drArticulo["FEC_ING"];

                // The base unit is the unit row whose equivalence is 1; without one,
                // UnidadBaseArticulo stays empty.
                DataTable dtUnidad = Consulta(myConexion, "SELECT COD_UND FROM tblUndCosPreArt WHERE COD1_ART=@p0 AND EQV_UND=1;", sCodigoPrincipal);
                if (dtUnidad.Rows.Count != 0) sUnidadBase = dtUnidad.Rows[0]["COD_UND"].ToString();
                DataTable dtMoneda = Consulta(myConexion, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=@p0;", iCodigoMoneda);
                // A missing currency row leaves the rate at 1; in the tests currency 42 with
                // TIP_CAM 18.5 gives TipoDeCambio 18.5.
                if (dtMoneda.Rows.Count != 0) cTipoDeCambio = Convert.ToDecimal(dtMoneda.Rows[0]["TIP_CAM"]);
                DataTable dtImpuesto = Consulta(myConexion, "SELECT POR_IMP,GRAVA_IMP,INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=@p0;", iCodigoImpuesto1);
                if (dtImpuesto.Rows.Count != 0)
                {
                    cPorcentajeImpuesto1 = Convert.ToDecimal(dtImpuesto.Rows[0]["POR_IMP"]);
                    // Gravable needs GRAVA_IMP to be exactly 1, while INTEGRA_IMP counts as
                    // integrated for any nonzero value; tax 41 with 16, 1 and 1 yields 16%,
                    // gravable and integrated.
                    bImpuesto1Gravable = Convert.ToInt32(dtImpuesto.Rows[0]["GRAVA_IMP"]) == 1;
                    bImpuesto1Integrado = Convert.ToInt32(dtImpuesto.Rows[0]["INTEGRA_IMP"]) != 0;
                }
                // The second tax reads only its percentage and integrated flag, and a code with no
                // row leaves 0% and not integrated.
                dtImpuesto = Consulta(myConexion, "SELECT POR_IMP,INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=@p0;", iCodigoImpuesto2);
                if (dtImpuesto.Rows.Count != 0)
                {
                    cPorcentajeImpuesto2 = Convert.ToDecimal(dtImpuesto.Rows[0]["POR_IMP"]);
                    bImpuesto2Integrado = Convert.ToInt32(dtImpuesto.Rows[0]["INTEGRA_IMP"]) != 0;
                }
                // The time-air flag comes from ValidacionArticulo's EsTiempoAire check on the
                // principal code, made after the catalog data is filled.
                bEsRecargaTA = oValidacion.ValidarArticulo(CadenaDeConexion, sCodigoPrincipal, ValidacionArticulo.PSValidacionDeArticulo.EsTiempoAire);
                // The caller's code is replaced only on success, so after a miss it still holds
                // what was captured.
                CodigoDeArticulo = sCodigoPrincipal;
                Resultado = true;
            }
            // Reached on both the found and the not-found paths; the early return for a failed
            // connection never gets here.
            myConexion.Close();
            myConexion.Dispose();
            return Resultado;
        }

        /// <summary>
        /// Consulta con sus valores como parámetros: marcas @p0, @p1... que con ODBC y OleDb se vuelven "?".
        /// </summary>
        private static DataTable Consulta(DbConnection myConexion, string sConsulta, params object[] valores)
        {
            DataTable dtRegistros = new DataTable();
            using (DbCommand comando = myConexion.CreateCommand())
            {
                // OleDb and ODBC bind parameters by position with "?" markers, so each @pN is
                // rewritten and the values must be given in marker order; for example COD1_ART=@p0
                // AND EQV_UND=1 becomes COD1_ART=? AND EQV_UND=1.
                if (myConexion is OleDbConnection || myConexion is OdbcConnection)
                    sConsulta = Regex.Replace(sConsulta, @"@p\d+", "?");
                comando.CommandText = sConsulta;
                for (int i = 0; i < valores.Length; i++)
                {
                    DbParameter parametro = comando.CreateParameter();
                    // The names matter for providers that bind by name, where they must match the
                    // @p0, @p1 markers left in the text.
                    parametro.ParameterName = "@p" + i;
                    // A C# null is sent as DBNull.Value, the ADO.NET value for SQL NULL.
                    parametro.Value = valores[i] ?? DBNull.Value;
                    comando.Parameters.Add(parametro);
                }
                using (DbDataReader lector = comando.ExecuteReader())
                {
                    // Load copies all rows before the reader and command are disposed, so the
                    // returned table no longer needs them; with no match it is empty and callers
                    // test Rows.Count.
                    dtRegistros.Load(lector);
                }
            }
            return dtRegistros;
        }
    }
}
