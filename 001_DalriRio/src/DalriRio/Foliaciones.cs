using System;
using JaldaRex;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace DalriRio
{
    /// <summary>
    /// COM-exposed with an auto-dual interface, so the public member order and signatures form a
    /// binary contract with COM clients.
    /// </summary>
    [ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual), ComVisible(true)]
    public class Foliaciones
    {
        /// <summary>
        /// Indica el tipo de foliacion a realizar
        /// </summary>
        public enum TipoDeFoliacion
        {
            /// <summary>
            /// Cuando se indicaES de punto de venta
            /// </summary>
            Modulo_PuntoDeVenta = 1,

            /// <summary>
            /// Cuando se indica en compras o presupuestos
            /// </summary>
            Modulo_ComprasPresupuestos = 2,

            /// <summary>
            /// Cuando se indica en Gastos o Tesorerira
            /// </summary>
            Modulo_GastosTesoreria = 3
        }

        /// <summary>
        /// Indica el tipo de foliación de rutas que se puede indicar
        /// </summary>
        public enum TipoDeFolioRutas
        {
            /// <summary>
            /// Cuando es ventas en rutas
            /// </summary>
            Venta,

            /// <summary>
            /// Cuando es pedidos en rutas
            /// </summary>
            Pedido,

            /// <summary>
            /// Cuando es pagos CXC en rutas
            /// </summary>
            Pago,

            /// <summary>
            /// Cuando es devoluciones de ventas en rutas
            /// </summary>
            Devolucion,

            /// <summary>
            /// Cuando son intercambios en rutas
            /// </summary>
            Intercambio
        }

        /// <summary>
        /// Static, so the message is shared by every instance and thread. MensajeDevuelto returns
        /// whatever the most recent call on any instance left there.
        /// </summary>
        internal static string sMensajeDevuelto = "";
        ///<summary>Variable que permite conocer si hubo algún error durante el proceso de foliación</summary> 
        public string MensajeDevuelto
        {
            get { return sMensajeDevuelto; }
        }

        /// <summary>
        /// Método que duplica las comillas simples de un valor para usarlo dentro de una sentencia SQL
        /// </summary>
        /// <param name="sValor">El valor a incluir en la sentencia</param>
        /// <returns>El valor con las comillas duplicadas</returns>
        private static string Comillas(string sValor)
        {
            // A null value becomes "", so a null code matches only rows whose code is the empty
            // string.
            if (sValor == null) { return ""; }
            return sValor.Replace("'", "''");
        }

        #region DevuelveFolioGeneral
        /// <summary>
        /// Returns sucursal + concept code + current folio, for example "PS1" + "VTA" + "000123".
        /// When Incrementar is true, it first advances and stores the folio, falling back to
        /// FOL_EXTRA when the series would grow a digit. On failure it returns "" and sets
        /// MensajeDevuelto.
        /// </summary>
        public String DevuelveFolioGeneral(string CadenaDeConexion, TipoDeFoliacion TipoDeFoliacion, bool Incrementar, string CodigoDeConcepto)
        {
            string sRegresa = "";
            string sSQL = "";
            string sCodigo = "";
            string sTabla = "";
            string sCampoCodigo = "";
            string sCampoFolio = "";
            string sSucursal = "";
            string sFolTmp = "";
            string sFolExtra = "";
            sMensajeDevuelto = "";

            DbConnection cnxFolio = null;

            //Tipo de foliacion
            switch (TipoDeFoliacion)
            {
                case TipoDeFoliacion.Modulo_PuntoDeVenta:
                    sTabla = "tblTipoConcepto";//Tabla donde se encuentra el codigo del concepto
                    sCampoCodigo = "COD_TIP";//El campo que guarda el codigo
                    sCampoFolio = "FOL_TIP";//Campo donde guarda el folio
                    break;
                case TipoDeFoliacion.Modulo_ComprasPresupuestos:
                    sTabla = "tblFolioGralesCom";//Tabla donde se encuentra el codigo del concepto
                    sCampoCodigo = "COD_FOL";//El campo que guarda el codigo
                    sCampoFolio = "FOL_FOL";//Campo donde guarda el folio
                    break;
                case TipoDeFoliacion.Modulo_GastosTesoreria:
                    sTabla = "tblFolioGralesGyT";//Tabla donde se encuentra el codigo del concepto
                    sCampoCodigo = "COD_FOL";//El campo que guarda el codigo
                    sCampoFolio = "FOL_FOL";//Campo donde guarda el folio
                    break;

            }

            // Each call opens and closes its own connection. RevisarConsecutivo opens a second
            // one, so read and update are not in one transaction.
            cnxFolio = null;//Necesito una conexion temporal para cada proceso de foliar
            cnxFolio = Conexiones.Conexion(CadenaDeConexion);//hago la conexion
            if (cnxFolio == null || cnxFolio.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return sRegresa;//Regreso un folio en balnco para que se trabaje a menudo con el error
            }

            //Se trata de traer la Sucursal
            sSucursal = Conexiones.DevuelveValorConSentencia(cnxFolio, "SELECT COD_SUCU FROM tblParametrosGenerales;");
            // When the branch code is missing, "PS1" is used as the prefix.
            if (sSucursal.Length == 0)//En caso de no traer nada
            {
                sSucursal = "PS1";//Asi se dsja la foliación del concepto
            }
            //----------------------------
            //Preparo la consulta para traer el folio que se usará
            sSQL = "SELECT " + sCampoFolio + " FROM " + sTabla + " WHERE " + sCampoCodigo + "='" + Comillas(CodigoDeConcepto) + "';";
            //Busco el folio a usar
            sFolTmp = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);
            // A concept with no row, or an empty folio, leaves sCodigo empty. The increment block
            // is then skipped and the call ends with the invalid-folio message.
            if (sFolTmp.Length > 0)
            {
                sCodigo = sFolTmp;//Asumo que existio el consecutivo
            }
            //----------------------------
            //Aqui aumento el consecutivo, pero solo si se indica que se debe de hacer en caso de que exista el folio
            if (Incrementar == true && sCodigo.Length > 0)
            {
                //Validamos que el codigo que sigue valga en el campo del tipo de folio
                if (RevisarConsecutivo(CadenaDeConexion, CodigoDeConcepto, sCampoCodigo, sCampoFolio, sTabla) == true)
                {
                    // Reached only when adding 1 keeps the same width, for example "A099" becoming
                    // "A100".
                    sCodigo = SumaFolio(sCodigo, 1);
                }
                else//En caso de que no se asume que está agotado el folio intento buscar el folio extra
                {
                    //Preparo la consulta para traer el folio que se usará
                    sSQL = "SELECT FOL_EXTRA FROM " + sTabla + " WHERE " + sCampoCodigo + "='" + Comillas(CodigoDeConcepto) + "';";
                    //Busco el folio extra a usar
                    sFolExtra = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);
                    // The extra folio is used verbatim as the new current value and is not
                    // incremented first.
                    if (sFolExtra.Length > 0)
                    {
                        sCodigo = sFolExtra;
                    }
                    else
                    {
                        sCodigo = "";//Se Agotó el folio y no hay folio extra
                    }
                }

                //Si la variable que guarda el folio trajo algo entonces se realiza la actualización
                if (sCodigo.Length > 0)
                {
                    // The new folio is written back, so the next call reads it as current. sCodigo
                    // comes from the database and is concatenated without quoting.
                    Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET " + sCampoFolio + "='" + sCodigo + "' WHERE " + sCampoCodigo + "='" + Comillas(CodigoDeConcepto) + "';");
                }
                else//En lo contrario se indica que la Seria se agoto con el Sí. Esta acción modifica el campo AGOTADO de la tabla de conceptos
                {
                    // No usable folio and no extra folio, so the concept is flagged with
                    // AGOTADO=1.
                    Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET AGOTADO=1 WHERE " + sCampoCodigo + "='" + Comillas(CodigoDeConcepto) + "';");
                }
            }
            //----------------------------
            //Si encontró la serie en base de datos hay que darle el indicador de almacén que lleva delante
            sRegresa = sCodigo;
            if (sRegresa.Length > 0)
            {
                // The prefix is applied only to a non-empty folio, so the empty result keeps the
                // failure signal.
                sRegresa = sSucursal + CodigoDeConcepto + sRegresa;
            }

            if (sRegresa.Length == 0)//Si no tiene nada el campo resultado es por que no se puedo jalar ningún folio
            {
                // Runs whenever no folio came out, and keeps the series flagged as exhausted.
                Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET AGOTADO=1 WHERE " + sCampoCodigo + "='" + Comillas(CodigoDeConcepto) + "';");//No encontró serie activa, indicamos que todas estan agotadas
                sRegresa = "";
                sMensajeDevuelto = "Folio inválido para el concepto " + CodigoDeConcepto + ". Favor de avisar al supervisor";
            }

            // Reached only after a successful connection. The early return above exits before
            // opening anything else.
            cnxFolio.Close();
            cnxFolio.Dispose();


            return sRegresa;
        }
        #endregion


        #region DevuelveFolioConcepto
        /// <summary>
        /// Shorthand for company 1 with per-company invoicing off.
        /// </summary>
        public String DevuelveFolioConcepto(string CadenaDeConexion, TipoDeFoliacion TipoDeFoliacion, bool Incrementar, string CodigoDeConcepto)
        {
            string sRegresa = "";
            sRegresa = this.DevuelveFolioConcepto(CadenaDeConexion, TipoDeFoliacion, Incrementar, CodigoDeConcepto, 1, false);
            return sRegresa;
        }

        /// <summary>
        /// Concept folio. For point of sale "NVEN", and for "FACT" when FacturarPorEmpresa is true,
        /// the series comes from tblEmpresa for the given company. Otherwise it comes from FOL_CON
        /// in the module's concept table. bnFol turns false only when a company above 1 has run
        /// out, which suppresses the concept-table fallback.
        /// </summary>
        public string DevuelveFolioConcepto(string CadenaDeConexion, TipoDeFoliacion TipoDeFoliacion, bool Incrementar, string CodigoDeConcepto, int CodigoDeEmpresa, bool FacturarPorEmpresa)
        {

            string sRegresa = ""; bool bnFol = true; string sSQL = "";
            string sFolio = ""; string sTabla = ""; string sSucursal = "";
            string sFolTmp = ""; string sFolExtra = "";
            sMensajeDevuelto = "";
            // Company 0 is treated as company 1.
            if (CodigoDeEmpresa == 0) { CodigoDeEmpresa = 1; }

            DbConnection cnxFolio = null;
            string sCampo;
            bool bConsec;

            //Tipo de foliacion
            switch (TipoDeFoliacion)
            {
                case TipoDeFoliacion.Modulo_PuntoDeVenta:
                    sTabla = "tblConceptos";
                    break;
                case TipoDeFoliacion.Modulo_ComprasPresupuestos:
                    sTabla = "tblConceptosCom";
                    break;
                case TipoDeFoliacion.Modulo_GastosTesoreria:
                    sTabla = "tblConceptosGyT";
                    break;

            }

            cnxFolio = null;//Necesito una conexion temporal para cada proceso de foliar
            cnxFolio = Conexiones.Conexion(CadenaDeConexion);
            if (cnxFolio == null || cnxFolio.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return sRegresa;
            }
            //Se trata de traer la Secursal
            sSucursal = Conexiones.DevuelveValorConSentencia(cnxFolio, "SELECT COD_SUCU FROM tblParametrosGenerales;");
            if (sSucursal.Length == 0)//En caso de no traer nada
            {
                sSucursal = "PS1";//Asi se dsja la foliación del concepto
            }
            //----
            sCampo = "";
            // Only these two codes have company-level columns. For any other code sCampo stays "",
            // but the company branch below is never entered for them.
            if (CodigoDeConcepto == "NVEN") { sCampo = "FOLIO_NV"; }
            if (CodigoDeConcepto == "FACT") { sCampo = "FOLIO_FACT"; }
            //Estas dos líneas son para buscar el valor de la empresa
            //Primero pregunto si el concepto es fact o nota de venta
            //luego pregunto si el concepto es factura y si está en True lo de facturar por empresa
            if (TipoDeFoliacion == TipoDeFoliacion.Modulo_PuntoDeVenta && (CodigoDeConcepto == "NVEN" || CodigoDeConcepto == "FACT" && FacturarPorEmpresa != false))
            {
                bConsec = false;//Indica el el consecutivo en la empresa se comenzó a usar
                sSQL = "SELECT " + sCampo + " FROM tblEmpresa WHERE COD_EMPRESA=" + CodigoDeEmpresa + ";";//Preparamos la consulta para traer del folio
                sFolTmp = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);
                // No value for this company means it shares company 1's series. bConsec records
                // that, so the update goes to the shared row.
                if (sFolTmp.Length == 0)//Si no trajo el folio de una empresa en específico
                {
                    bConsec = true;
                    sFolTmp = Conexiones.DevuelveValorConSentencia(cnxFolio, "SELECT " + sCampo + " FROM tblEmpresa WHERE COD_EMPRESA=1;");//Traemos el mismo consecutivo
                }
                if (sFolTmp.Length > 0)//Si trajo algo asumimos que trajo un valor
                {
                    if (Incrementar == true)//Verificamos que tengamos la necesidad de aumentar el folio
                    {
                        int iDigitos;
                        string sFolSig;
                        iDigitos = sFolTmp.Length;//Revisamos que no pase de las digitos que puede tomar la serie
                        sFolSig = SumaFolio(sFolTmp, 1);//Suma la serie hasta que alcanza el número de digitos
                        // The width grew, for example "999" becoming "1000", so the series is used
                        // up. Company 1 then still falls through to the concept table, but a
                        // higher company does not.
                        if (iDigitos < sFolSig.Length)
                        {
                            sFolTmp = "";
                            if (CodigoDeEmpresa > 1) { bnFol = false; }
                        }
                        else
                        {
                            sFolTmp = sFolSig;//Le actualizo con el número que trae
                            //--
                            if (CodigoDeEmpresa == 1 || bConsec == true)
                            {
                                // The company-1 or shared path keeps the concept's FOL_CON in
                                // tblConceptos equal to the company folio, and updates every
                                // tblEmpresa row with COD_EMPRESA of 1 or less.
                                Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblConceptos SET FOL_CON='" + sFolTmp + "' WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';");//Aumentamos el consecutivo
                                Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblEmpresa SET " + sCampo + "='" + sFolTmp + "' WHERE COD_EMPRESA <=1;");
                            }
                            else
                            {
                                // A company with its own series updates only its own row.
                                Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblEmpresa SET " + sCampo + "='" + sFolTmp + "' WHERE COD_EMPRESA=" + CodigoDeEmpresa + ";");
                            }
                        }
                    }
                }

                if (sFolTmp.Length > 0) { sRegresa = sSucursal + CodigoDeConcepto + sFolTmp; }//Se asume que resultó bien la foliación
            }
            // Reached when the company path was not taken, or when it produced nothing.
            if (sRegresa.Length == 0)
            {
                if (bnFol == true)//Esta línea es para validar que exista la foliacion del la empresa para ponderar la foliación de concepto
                {
                    sFolio = "";
                    sSQL = "SELECT FOL_CON FROM " + sTabla + " WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';";
                    sFolTmp = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);//Buscamos el valor con la sentencia SQL generada
                    if (sFolTmp.Length > 0) { sFolio = sFolTmp; }

                    sFolExtra = "";//Aqui colocamos el folio extra (de ultimo minuto) en caso de que no exista más papel
                    if (Incrementar == true && sFolio.Length > 0)
                    {
                        //Validamos que el codigo que sigue valga en el campo del tipo de folio
                        if (RevisarConsecutivo(CadenaDeConexion, CodigoDeConcepto, "COD_CON", "FOL_CON", sTabla) == true)
                        {
                            sFolio = SumaFolio(sFolio, 1);
                        }
                        else//En caso de que no se asume que está agotado el folio intento buscar el folio extra
                        {
                            //Preparo la consulta para traer el folio que se usará
                            sSQL = "SELECT FOL_EXTRA FROM " + sTabla + " WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';";
                            //Busco el folio extra a usar
                            sFolExtra = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);
                            if (sFolExtra.Length > 0)
                            {
                                sFolio = sFolExtra;
                            }
                            else
                            {
                                sFolio = "";//Se Agotó el folio y no hay folio extra
                            }
                        }
                        if (sFolio.Length > 0)
                        {
                            Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET FOL_CON='" + sFolio + "' WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';");//Aumentamos el consecutivo
                            // Keeps tblEmpresa in step with the concept folio for NVEN and FACT.
                            // For company 1 the COD_EMPRESA=0 row is also updated.
                            if (TipoDeFoliacion == TipoDeFoliacion.Modulo_PuntoDeVenta && (CodigoDeConcepto == "FACT" || CodigoDeConcepto == "NVEN"))
                            {
                                if (CodigoDeEmpresa == 1) { Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblEmpresa SET " + sCampo + "='" + sFolio + "' WHERE COD_EMPRESA=0;"); }
                                Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblEmpresa SET " + sCampo + "='" + sFolio + "' WHERE COD_EMPRESA=" + CodigoDeEmpresa + ";");
                            }
                        }
                        else//En lo contrario se indica que la Seria se agoto con el Sí. Esta acción modifica el campo AGOTADO de la tabla de conceptos
                        {
                            Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET AGOTADO=1 WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';");
                        }
                    }
                    sRegresa = sFolio;
                    if (sRegresa.Length > 0) { sRegresa = sSucursal + CodigoDeConcepto + sRegresa; }//Si encontró la serie en base de datos hay que darle el indicador de almacén que lleva delante
                }
            }
            if (sRegresa.Length == 0)
            {
                if (bnFol == true)
                {
                    // Runs for any empty result, and keeps the series flagged as exhausted.
                    Conexiones.EjecutaSentencia(cnxFolio, "UPDATE " + sTabla + " SET AGOTADO=1 WHERE COD_CON='" + Comillas(CodigoDeConcepto) + "';");//No encontró serie activa, indicamos que todas estan agotadas
                    // Only point-of-sale FACT gets the "exhausted invoice series" wording. Other
                    // concepts get the generic invalid-folio text.
                    if (TipoDeFoliacion == TipoDeFoliacion.Modulo_PuntoDeVenta && CodigoDeConcepto == "FACT") { sMensajeDevuelto = "Agotada serie de facturas " + CodigoDeConcepto + ". Favor de avisar al supervisor."; }
                    else { sMensajeDevuelto = "Inválido folio para el concepto " + CodigoDeConcepto + ". Favor de avisar al supervisor."; }
                }
                else
                {
                    // The company's own series overflowed and the concept series was intentionally
                    // not used.
                    sMensajeDevuelto = "Agotada foliación del concepto " + CodigoDeConcepto + " para la empresa " + CodigoDeEmpresa + ". Favor de avisar al supervisor.";
                }
            }
            cnxFolio.Close();
            cnxFolio.Dispose();
            return sRegresa;
        }
        #endregion


        #region FolioRuta
        /// <summary>
        /// Método que permite obtener el folio o foliación de rutas en las base.
        /// La configuración en las suite es diferente debido a que esta tabla no tiene campo sucursal y por tanto si el folio se configura nada se le agrega
        /// </summary>
        /// <param name="CadenaDeConexion">La cadena de conexion a la BD</param>
        /// <param name="TipoFolioRuta">Indica el tipo de foliación de la ruta que se quiere reservar</param>
        /// <param name="CodigoRuta">La ruta que se le quiere combinar para obtener el folio</param>
        /// <param name="Incrementar">Indica si queremos que se reserve el folio obtenido.</param>
        /// <returns>Detvuelve el coidigo de la ruta en el folio, con caracteres adicionales en caso de que se hayan configurado</returns>
        public string FolioRuta(string CadenaDeConexion, TipoDeFolioRutas TipoFolioRuta, string CodigoRuta, bool Incrementar)
        {
            string sRegresa = "";
            string sSQL = "";
            string sCampo = "";

            DbConnection cnxFolio = null;
            // An undefined enum value leaves sCampo empty, and the SELECT then fails to parse.
            switch (TipoFolioRuta)
            {
                case TipoDeFolioRutas.Venta:
                    sCampo = "FOL_VTA"; break;
                case TipoDeFolioRutas.Pedido:
                    sCampo = "FOL_PED"; break;
                case TipoDeFolioRutas.Pago:
                    sCampo = "FOL_PAG"; break;
                case TipoDeFolioRutas.Devolucion:
                    sCampo = "FOL_DEV"; break;
                case TipoDeFolioRutas.Intercambio:
                    sCampo = "FOL_CAM"; break;
            }

            cnxFolio = null;
            // On a failed connection the method returns "" and sets the message. A missing route
            // also returns "", but without any message.
            cnxFolio = Conexiones.Conexion(CadenaDeConexion);
            if (cnxFolio == null || cnxFolio.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return sRegresa;
            }

            sSQL = "SELECT " + sCampo + " FROM tblRutas WHERE COD_RUTA='" + Comillas(CodigoRuta) + "';";
            sRegresa = Conexiones.DevuelveValorConSentencia(cnxFolio, sSQL);
            // Route folios get no branch or concept prefix, and there is no overflow or
            // extra-folio check. For example, "999" simply becomes "1000".
            if (sRegresa.Length > 0)
            {
                if (Incrementar == true)
                {
                    sRegresa = SumaFolio(sRegresa, 1);
                    Conexiones.EjecutaSentencia(cnxFolio, "UPDATE tblRutas SET " + sCampo + "='" + sRegresa + "' WHERE COD_RUTA='" + Comillas(CodigoRuta) + "';");
                }
            }

            cnxFolio.Close();
            cnxFolio.Dispose();

            return sRegresa;
        }
        #endregion


        #region Métodos para revisar la serie
        /// <summary>
        /// Returns true only if the stored folio can grow by 1 without gaining a digit. It returns
        /// false when no row matches or the connection fails. With several matching rows, the last
        /// row decides.
        /// </summary>
        private bool RevisarConsecutivo(string CadenaDeConexion, string CodigoConcepto, string CampoCodigo, string CampoFolio, string TablaFolio)
        {
            bool bRegresa = false;
            Int64 iDigitos = 0;
            string sSQL = "";
            string sFolActual = "";
            string sFolSig = "";

            DbConnection cnxCon = null;
            cnxCon = Conexiones.Conexion(CadenaDeConexion);
            if (cnxCon == null || cnxCon.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return bRegresa;
            }

            // The columns are aliased so the row can be read by fixed names whatever the table's
            // real field names are.
            sSQL = "SELECT (" + CampoCodigo + ") AS COD_FOL,(" + CampoFolio + ") AS FOL_FOL FROM " + TablaFolio + " WHERE " + CampoCodigo + "='" + Comillas(CodigoConcepto) + "';";
            DataTable dttValor = Conexiones.DevuelveDataTable(cnxCon, sSQL);
            foreach (DataRow drValor in dttValor.Rows)
            {
                sFolActual = drValor["FOL_FOL"].ToString();
                iDigitos = sFolActual.Length;
                sFolSig = SumaFolio(sFolActual, 1);
                if (iDigitos < sFolSig.Length)
                {
                    bRegresa = false;
                }
                else
                {
                    bRegresa = true;
                }
            }
            cnxCon.Close();
            cnxCon.Dispose();

            return bRegresa;

        }

        /// <summary>
        /// Método que permite obtener el nuevo folio del millon
        /// </summary>
        /// <param name="Folio">EL folio en cursó</param>
        /// <param name="Incremento">Cantidad a incrementar</param>
        /// <returns>Nuevo folio</returns>
        public static string SumaFolio( string Folio, int Incremento)
        {
            int iPos = 0; int iDigitos = 0;
            Int64 iFolio = 0; string sSerie = "";
            string sNuevoFolio = ""; string sFolio = "";
            string sNumerico = "";

            // iPos is where the trailing run of digits starts, and -1 if the folio does not end in
            // a digit.
            sNumerico = ParteNumericaDelFolio(Folio, ref iPos);
            // With no trailing digits, everything after the first character is parsed. For
            // example, "ABC" tries to parse "BC" and throws FormatException. An empty Folio throws
            // at Substring.
            if (sNumerico.Length == 0) { iPos = 1; }//Esto indica que tenemos puro alfanumericos

            // The width kept for the number. For "A0099", iPos is 1 and the width is 4.
            iDigitos = Folio.Length - iPos;//Calculo la cantidad de digitos de la serie
            sSerie = Folio.Substring(0, iPos);//Guardo el Alfanumerico
            sFolio = Folio.Substring(iPos);//Guardo la parte numerica
            
            // Int64.Parse throws when the parsed part has non-digits or exceeds the range of
            // Int64.
            iFolio = Int64.Parse(sFolio);//Convierto los numericos en Folio numérico
            iFolio = iFolio + Incremento;//Aumento el consecutivo

            //Despeus proceso con esto para rellenar con ceros y que alcanze el número de digitos que corresponde
            sNuevoFolio = sNuevoFolio.PadLeft(iDigitos, '0');
            // The zero format pads but never truncates. 999+1 with "000" gives "1000", which is
            // longer than the input. Callers compare lengths to detect that case.
            sFolio = iFolio.ToString(sNuevoFolio);//Recupero la parte numérica
            return sSerie + sFolio;//Regreso el folio
        }

        /// <summary>
        /// Scans right to left while characters are '0'–'9' and returns the trailing digits. For
        /// example, "AB12" sets PosicionNumeros to 2 and returns "12". With no trailing digit, it
        /// returns "" and -1.
        /// </summary>
        public static String ParteNumericaDelFolio(String Folio, ref int PosicionNumeros)
        {
            Decimal decSerie = 0; int i = 0;
            PosicionNumeros = -1;

            for (i = Folio.Length; i > 0; i--)
            {
                // Subtracting '0' maps '0'–'9' to 0–9. Any other character falls outside that
                // range and stops the scan.
                decSerie = Folio[i - 1] - '0';
                if (decSerie < 0 || decSerie > 9)
                {
                    break;
                }
                PosicionNumeros = i - 1;
            }

            if (PosicionNumeros >= 0) { return Folio.Substring(PosicionNumeros); }
            else { return ""; }
        }

        #endregion
    }
}
