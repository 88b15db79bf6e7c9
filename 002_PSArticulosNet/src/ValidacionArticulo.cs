using System;
using PS_ConexionArtNet = PS_ConexionPrecioNet;


namespace PS_ArticulosNet
{
    /// <summary>
    /// Clase ValidacionArticulo
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class ValidacionArticulo
    {
        /// <summary>
        /// Enumerado para tipos de código válido
        /// </summary>
        public enum PSTipoDeCodigo
        {
            /// <summary>
            /// These values are the results returned by ValidarTipoDeCodigo.
            /// </summary>
            NoExiste = 0,
            EsCodigoPrincipal = 1,
            EsCodigoAlterno = 2
        }
        /// <summary>
        /// Enumerado para tipos de proyecto
        /// </summary>
        public enum PSProyectos
        {
            PuntoDeVenta = 10,
            Restaurantes = 11,
            Concentrador = 12,
            GeneradorPolizas = 13,
            Compras_Presupuestos = 20,
            Gastos_Tesoreria = 30,
            Liquidaciones = 40,
            EntregaDomicilio = 50,
            ConsultorioAnexo = 60
        }

        // VARIABLES
        internal static int iCodigoTipoArticulo = 0;
        /// <summary>
        /// These fields are static, so every instance shares them, and each call overwrites them.
        /// </summary>
        internal static string sCodigoArticulo = "";
        internal static string sCodigoPpalArticulo = "";
        internal static string sMensajeDevuelto = "";
        internal static PSProyectos psProyectoActual = PSProyectos.PuntoDeVenta; //Definición de proyecto que esta llamando la DLL

        /// <summary>
        /// Propiedad que devuelve un mensaje de validación
        /// </summary>
        public string MensajeDevuelto
        {
            // This returns the last message set by any call on any instance. Most methods do not
            // clear it first.
            get { return sMensajeDevuelto; }
        }
        /// <summary>
        /// Propiedad que devuelve un código de tipo de articulo
        /// </summary>
        public int CodigoTipoDeArticulo
        {
            get { return iCodigoTipoArticulo; }
        }
        /// <summary>
        /// Función que devuelve el código principal de un artículo
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns>Código principal del artículo</returns>
        public string CodigoPrincipalDelArticulo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            // Only this method and ValidarTipoDeCodigo clear the message before working.
            sMensajeDevuelto = "";
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion, CodigoDeArticulo);
            return sCodigoPpalArticulo;
        }
        /// <summary>
        /// Función que devuelve un tipo de código válido
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns>Tipo de código válido. NoExiste, EsCodigoPrincipal, EsCodigoAlterno</returns>
        public PSTipoDeCodigo ValidarTipoDeCodigo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            sMensajeDevuelto = "";
            PSTipoDeCodigo Resultado = PSTipoDeCodigo.NoExiste;
            sCodigoArticulo = CodigoDeArticulo;
            Resultado = TipoDeCodigoDelArticulo(CadenaDeConexion, sCodigoArticulo);
            return Resultado;
        }
        /// <summary>
        /// Enumerado para opciones de validación de EsArticuloReservado 
        /// </summary>
        public enum PSValidacionDeArticulo
        {
            /// <summary>
            /// COM callers pass these values as numbers, so renumbering changes which check runs
            /// for them.
            /// </summary>
            Ninguno = 0,
            Existe = 1,
            EsArticuloReservado = 2,
            EstaCaducidadActiva = 3,
            EsProducto = 4,
            EsServicio = 5,
            EsTiempoAire = 6,
            EsPaquete = 7,
            EstaEnPaquete = 8,
            EsPaqueteDependiente = 9,
            EstaEnPaqueteDependiente = 10,
            EsRecetaBase = 11,
            EsRecetaModificable = 12,
            EsSegmento = 13,
            EsSegmentable = 14,
            VentaSoloUnidadBase = 15,
            VentaPermitida = 16,
            EsMercancia_y_Consignacion = 17,
            EsMercancia = 18,
            EsSoloMercancia = 19,
            EnAgrupaBloqueada = 20,
            EnAgrupaPermCambiaPrecio = 21,
            EnAgrupacionLibre = 22,
            EsPaquetePromocion = 23,
            EstaEnPaquetePromo = 24
        }
        /// <summary>
        /// Función que indica si el artículo cuumple cunad opción en específico
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del Artículo</param>
        /// <param name="OpcionDeValidacion">Opción de Validación. Ninguno, Existe, EsArticuloReservado, EstaCaducidadActiva, EsProducto, EsServicio
        /// EsTiempoAire, EsPaquete, EstaEnPaquete, EsPaqueteDependiente, EstaEnPaqueteDependiente, EsRecetaBase, EsRecetaModificable, EsSegmento, EsSegmentable</param>
        /// <returns>true ó false indicando si la validación es cierta</returns>        
        public bool ValidarArticulo(string CadenaDeConexion, string CodigoDeArticulo, PSValidacionDeArticulo OpcionDeValidacion)
        {
            bool Resultado = false;
            sCodigoArticulo = CodigoDeArticulo;
            Resultado = ValidacionDeArticulo(CadenaDeConexion, sCodigoArticulo, OpcionDeValidacion);
            return Resultado;
        }
        /// <summary>
        /// Enumerado para opciones de validación de ValidacionDeMovimientos
        /// </summary>
        public enum PSValidacionDeMovimientos
        {
            /// <summary>
            /// Parámetro de validación: Devuelve true si existe algún movimiento.
            /// </summary>
            Hay_Movimientos = 0,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen movimientos de movimientos de almacén.
            /// </summary>
            Hay_MovimientosDeAlmacen = 1,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen capas de costos.
            /// </summary>
            Hay_CapasDeCostos = 2,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen movimientos de entradas a almacén.
            /// </summary>
            Hay_EntradasDeAlmacen = 3,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen movimientos de salidas a almacén.
            /// </summary>
            Hay_SalidasDeAlmacen = 4,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen ventas.
            /// </summary>
            Hay_Ventas = 5,
            /// <summary>
            /// Parámetro de validación: Devuelve true si existen movimientos de compras.
            /// </summary>
            Hay_Compras = 6
        }
        /// <summary>
        /// Función que indica si el artículo tiene movimientos o no.        
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del Artículo</param>
        /// <param name="OpcionDeValidacion">Opción de Validación.</param>
        /// <returns><b>True</b> si el artículo tiene movimientos y <b>False</b> si NO tiene movmimientos</returns> 
        public bool ValidarMovimientos(string CadenaDeConexion,string CodigoDeArticulo, PSValidacionDeMovimientos OpcionDeValidacion)
        {
            bool Resultado = false;
            sCodigoArticulo = CodigoDeArticulo;
            Resultado = ValidacionDeMovimientos(CadenaDeConexion,sCodigoArticulo,OpcionDeValidacion);
            return Resultado;
        }
        /// <summary>
        /// Función que devuelve el código de empresa al que pertenece el artículo y si no existe indica empresa 1
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del Artículo</param>
        /// <returns>Código de la empresa a la que pertenece el artículo</returns> 
        public int EmpresaDelArticulo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            // Company 1 is the default when the connection fails or the item has no COD_EMPRESA
            // value.
            int Resultado = 1;
            string sEmpresa = "";
            sCodigoArticulo = CodigoDeArticulo;
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            sEmpresa = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_EMPRESA FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "';");
            if (sEmpresa.Length == 0)
            {
                Resultado = 1;
            }
            else
            {
                // A value that is not numeric makes Convert.ToInt32 throw.
                Resultado = Convert.ToInt32(sEmpresa);
            }
            myConexion.Close();
            myConexion.Dispose();
            return Resultado;
        }
        /// <summary>
        /// Devuelve el código de unidad base del artículo capturado.
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del Artículo</param>
        /// <returns>Clave de unidad base</returns>
        public string UnidadBaseDelArticuloCapturado(string CadenaDeConexion, string CodigoDeArticulo)
        {
            string sRegreso = "";
            sCodigoArticulo = CodigoDeArticulo;
            sRegreso = UnidadBaseDelArticulo(CadenaDeConexion,CodigoDeArticulo);
            return sRegreso;
        }
        /// <summary>
        /// Función para validar la unicidad del código alterno contra la BD; solo para el caso de edición.
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoPrincipal">Código Principal del artículo</param>
        /// <param name="CodigoNuevo">Código del Artículo que se valida</param>
        /// <returns>True si pasa validación False si NO</returns>
        public bool ValidarCodigoExtraEnBD(string CadenaDeConexion,string CodigoPrincipal, string CodigoNuevo)
        {
            bool Resultado = true;
            string sArticulo="";
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            // If the connection fails, the code cannot be checked: the method returns false and
            // the message reports the connection error.
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return false;
            }
            // Verifica existencia en tblCatArticulos
            sArticulo = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion,
                "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(CodigoNuevo) + "';");
            // The catalog value must equal the new code exactly, including case, to count as a
            // clash.
            if ( sArticulo == CodigoNuevo)
                Resultado = false;
            // Verifica en tblCodArticuloExtra
            System.Data.DataTable dtRecords = new System.Data.DataTable();
            if (Resultado)
            {
                // Rows that belong to CodigoPrincipal are excluded, so re-saving one of the item's
                // own alternate codes still passes.
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, "SELECT CODART_EXTRA FROM tblCodArticuloExtra WHERE (COD_ART<>'" + TextoSql(CodigoPrincipal)
                + "') AND (CODART_EXTRA='" + TextoSql(CodigoNuevo) + "');");
                if (dtRecords.Rows.Count != 0)
                {
                    for (int i = 0; i < dtRecords.Rows.Count; i++)
                    {
                        if (dtRecords.Rows[i]["CODART_EXTRA"].ToString() == CodigoNuevo)
                        {
                            Resultado = false;
                        }
                    }
                }
                dtRecords.Clear();
            }
            dtRecords.Dispose();
            myConexion.Close();
            myConexion.Dispose();
            if(Resultado==false) 
                sMensajeDevuelto = "El código ya está asignado a un artículo";
            return Resultado;
        }
        /// <summary>
        /// Devuelve si el artículo que se captura tiene una restricción de venta, por caducidad o fecha.
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del Artículo</param>
        /// <returns></returns>
        public bool ArticuloEstaRestringido(string CadenaDeConexion, string CodigoDeArticulo)
        {
            bool Resultado = false;
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            // If the connection fails, the method returns false, meaning "not restricted", and the
            // message reports the connection error.
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            sCodigoArticulo = CodigoDeArticulo;
            // Restrictions are stored under the principal code, so an alternate code is resolved
            // before the query.
            CodigoDeArticulo = CodigoPrincipalArticulo(CadenaDeConexion,CodigoDeArticulo);
            System.Data.DataTable dtRestricciones = new System.Data.DataTable();
            dtRestricciones = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion,
                "SELECT * FROM tblArtRestringe WHERE (COD1_ART='" + TextoSql(CodigoDeArticulo) + "');");
            if (dtRestricciones.Rows.Count != 0)
            {
                for (int i = 0; i < dtRestricciones.Rows.Count; i++)                
                {                    
                    DateTime dFecHoy = DateTime.Today;
                    DateTime dFecHI = dFecHoy.Date;
                    string insSoloHoraInic= dtRestricciones.Rows[i]["HORA_INI"].ToString(); //este campo incorpora datos de fecha extras
                    string insSoloHoraFin = dtRestricciones.Rows[i]["HORA_FIN"].ToString();  //este campo incorpora datos de fecha extras

                    if (insSoloHoraInic.IndexOf('.') > -1)
                    {
                        insSoloHoraInic = insSoloHoraInic.Substring(0, insSoloHoraInic.IndexOf('.'));
                    }

                    if (insSoloHoraFin.IndexOf('.') > -1)
                    {
                        insSoloHoraFin = insSoloHoraFin.Substring(0, insSoloHoraFin.IndexOf('.'));
                    }
                    // HORA_INI and HORA_FIN are parsed from their text form. A value holding only
                    // a time gets today's date from Convert.ToDateTime, so the later comparisons
                    // with DateTime.Now are made on today's date.
                    DateTime dtFecHoraInit = Convert.ToDateTime(insSoloHoraInic);
                    DateTime dtFecHoraFin = Convert.ToDateTime(insSoloHoraFin); //convierte en fecha la hora ya que es lo utilizad en BD de fecha inicial a fecha final
                    
                    // Resultado final por logica de horas a restringir
                    #region Arreglo logico para las Horas de restricción de ventas
                    if (dtFecHoraInit > dtFecHoraFin)	//Porque tengo logica extraña en el enmascarado
                    {
                        // Hasta el día de ayer (de 24 horas - 23:59:59)
                        if (Convert.ToDateTime(System.DateTime.Now.ToShortTimeString()) < dtFecHoraFin)
                        {
                            // dFecHI moves back one day, so both the FEC_INI/FEC_FIN range and the
                            // weekday flags are checked against the day the window opened, not
                            // against today.
                            dFecHI = System.DateTime.Today.AddDays(-1);
                            dtFecHoraInit = System.Convert.ToDateTime("00:00:00");
                        }
                        // Hasta el día de hoy (de 24 horas - 23:59:59)
                        else
                        {
                            dtFecHoraFin = System.Convert.ToDateTime("23:59:59");
                        }
                    }
                    #endregion
                    // ACT_FEC equal to "0" means the row has no date range. Any other value
                    // requires dFecHI to fall inside FEC_INI..FEC_FIN, and both ends are
                    // inclusive.
                    if (dtRestricciones.Rows[i]["ACT_FEC"].ToString() == "0" ||
                        (dtRestricciones.Rows[i]["ACT_FEC"].ToString() != "0" &&
                        (Convert.ToDateTime(dtRestricciones.Rows[i]["FEC_INI"].ToString()) <= dFecHI && Convert.ToDateTime(dtRestricciones.Rows[i]["FEC_FIN"].ToString()) >= dFecHI)))
                    {                        
                       // The row restricts the sale only when the current time is within the start
                       // and end times and the weekday flag for dFecHI is set.
                       if (dtFecHoraInit <= System.DateTime.Now.ToLocalTime())
                        {
                            if (dtFecHoraFin >= System.DateTime.Now.ToLocalTime() &&
                                AplicaAlDia(Convert.ToByte(dtRestricciones.Rows[i]["ACT_LUN"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_MAR"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_MIE"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_JUE"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_VIE"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_SAB"].ToString()),
                                    Convert.ToByte(dtRestricciones.Rows[i]["ACT_DOM"].ToString()),
                                    dFecHI))
                            {
                                Resultado = true;
                                // One matching row is enough to restrict the item, so the
                                // remaining rows are not checked.
                                break;
                            }
                        }
                    }
                }
            }
            dtRestricciones.Clear();            
            dtRestricciones.Dispose();
            myConexion.Close();
            myConexion.Dispose();
            if (Resultado == true)
                sMensajeDevuelto = "Restringida la venta del artículo";
            return Resultado;
        }
        /// <summary>
        /// Valida si esta restricción aplica al día indicado.
        /// </summary>
        /// <param name="DiaLunes"> 0 o 1 para el día Lunes</param>
        /// <param name="DiaMartes">0 o 1 para el día Martes</param>
        /// <param name="DiaMiercoles">0 o 1 para el día Miercoles</param>
        /// <param name="DiaJueves">0 o 1 para el día Jueves</param>
        /// <param name="DiaViernes">0 o 1 para el día Viernes</param>
        /// <param name="DiaSabado">0 o 1 para el día Sábado</param>
        /// <param name="DiaDomingo">0 o 1 para el día Domingo</param>
        /// <param name="FechaValidar">Fecha a Validar</param>
        /// <returns>True o False</returns>
        public bool AplicaAlDia(byte DiaLunes, byte DiaMartes, byte DiaMiercoles, byte DiaJueves, byte DiaViernes, byte DiaSabado, byte DiaDomingo, DateTime FechaValidar)
        {
            bool bRegreso = false;
            DayOfWeek iDiaDeSemana = DayOfWeek.Sunday;
            iDiaDeSemana = FechaValidar.DayOfWeek;
            // A date whose weekday flag is 0 never matches.
            switch (iDiaDeSemana)
            {
                case DayOfWeek.Monday:
                    // Any nonzero flag counts as active, not only 1.
                    if (DiaLunes != 0) bRegreso = true;
                    break;
                case DayOfWeek.Tuesday:
                    if (DiaMartes != 0) bRegreso = true;
                    break;
                case DayOfWeek.Wednesday:
                    if (DiaMiercoles != 0) bRegreso = true;
                    break;
                case DayOfWeek.Thursday:
                    if (DiaJueves != 0) bRegreso = true;
                    break;
                case DayOfWeek.Friday:
                    if (DiaViernes != 0) bRegreso = true;
                    break;
                case DayOfWeek.Saturday:
                    if (DiaSabado != 0) bRegreso = true;
                    break;
                case DayOfWeek.Sunday:
                    if (DiaDomingo != 0) bRegreso = true;
                    break;
            }
            return bRegreso;
        }
        /// <summary>
        /// Determina si un segmento pertenece o no a un segmentable determinado
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código de artículo segmento</param>
        /// <param name="CodigoDelSegmentable">Código del segmentable</param>
        /// <returns></returns>
        public bool ArticuloEsSegmentoDe(string CadenaDeConexion, string CodigoDeArticulo, string CodigoDelSegmentable)
        {
            bool Resultado = false;
            
            sCodigoArticulo = CodigoDeArticulo;
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);
            CodigoDelSegmentable = CodigoPrincipalArticulo(CadenaDeConexion,CodigoDelSegmentable);
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            System.Data.DataTable dtRecords = new System.Data.DataTable();
            dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, "SELECT COD_ART FROM tblSegmentables WHERE COD_SEG='" + TextoSql(sCodigoPpalArticulo) + "';");
            if (dtRecords.Rows.Count != 0)
            {
                for (int i = 0; i < dtRecords.Rows.Count; i++)
                {
                    // The segment may have several segmentable rows; a match on any one of them is
                    // enough. Both codes are resolved to principal codes before the comparison.
                    if (dtRecords.Rows[i]["COD_ART"].ToString() == CodigoDelSegmentable)
                    {
                        Resultado = true;
                        break;
                    }
                }
            }
            dtRecords.Dispose();
            myConexion.Close();
            myConexion.Dispose();
            return Resultado;
        }
        /// <summary>
        /// Determina el código segmentable al que pertenece un artículo. Si no se encuentra entonces devuelve ""
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns>Código del segmentable</returns>
        public string SegmentableDelArticulo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            string Resultado = "";
            sCodigoArticulo = CodigoDeArticulo;
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            // Only one value is taken from the query. An empty string means the item is not a
            // segment of anything.
            Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_ART FROM tblSegmentables WHERE COD_SEG='" + TextoSql(sCodigoPpalArticulo) + "';");
            myConexion.Close();
            myConexion.Dispose();
            if (Resultado.Length > 0)
            {
                sMensajeDevuelto = "El artículo " + CodigoDeArticulo + " es segmento de " + Resultado;
            }
            return Resultado;
        }
        /// <summary>
        /// Determina si un articulo debe declarar se como un segmentable
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns></returns>
        public bool ValidarCodigoParaSegmentable(string CadenaDeConexion, string CodigoDeArticulo)
        {
            bool Resultado = false;
            bool bValido = true;
            sCodigoArticulo = CodigoDeArticulo;
            // A reserved code is rejected immediately. The reserved-item message set by
            // ValidacionDeArticulo stays, because the method returns before the generic message
            // below.
            if (ValidacionDeArticulo(CadenaDeConexion, sCodigoArticulo, PSValidacionDeArticulo.EsArticuloReservado))
            {
                return Resultado;
            }
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion,CodigoDeArticulo);
            // Only a principal code can become a segmentable. An alternate code resolves to a
            // different code and is rejected.
            if (sCodigoArticulo != sCodigoPpalArticulo)
            {
                bValido = false;
            }
            if (bValido)
            {
                // The code is accepted if it is already a segmentable or if it does not exist yet,
                // so it can be created.
                if (ValidacionDeArticulo(CadenaDeConexion,sCodigoPpalArticulo, PSValidacionDeArticulo.EsSegmentable))
                {
                    Resultado = true;
                }
                else if (!ValidacionDeArticulo(CadenaDeConexion,sCodigoPpalArticulo, PSValidacionDeArticulo.Existe))
                {
                    Resultado = true;
                }
                else
                {
                    sMensajeDevuelto = "El código ya está asignado a un artículo";					
                }
            }
            if (bValido == false)
            {
                sMensajeDevuelto = "Código no válido para segmentable";
            }
            return Resultado;
        }
        /// <summary>
        /// Determina si un articulo cumple con las características para ser dado de alta como segmento
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoParaSegmento">Código que se validará para saber si puede ser segmento</param>
        /// <param name="CodigoDelSegmentable">Código del artículo segmentable</param>
        /// <param name="CodigoDeUnidadBase">Unidad base del artículo segmentable</param>
        /// <param name="Impuesto1">Código del IMP1 del artículo segmentable</param>
        /// <param name="Impuesto2">Código del IMP2 del artículo segmentable</param>
        /// <param name="DevolverMensajeEspecifico">true devuelve el mensaje correspondiente. false pone el mensaje genérico no válido para segmento</param>
        /// <returns>True si si cumple y false si no</returns>
        public bool ValidarCodigoParaSegmento(string CadenaDeConexion, string CodigoParaSegmento, string CodigoDelSegmentable, string CodigoDeUnidadBase, int Impuesto1, int Impuesto2, bool DevolverMensajeEspecifico)
        {
            bool Resultado = false;
            string Respuesta = "";
            bool bValido = true;
            sCodigoArticulo = CodigoParaSegmento;
            // All checks below use the principal code, while the messages quote the code exactly
            // as it was given.
            sCodigoArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);
            // A reserved code fails with an empty message. If DevolverMensajeEspecifico is false,
            // the generic message at the end replaces it.
            if (ValidacionDeArticulo(CadenaDeConexion, sCodigoArticulo, PSValidacionDeArticulo.EsArticuloReservado))
            {
                bValido = false;
                sMensajeDevuelto = "";
            }
            if (bValido)
            {
                if (!ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.Existe))
                {
                    bValido = false;
                    sMensajeDevuelto = "Artículo no encontrado : " + CodigoParaSegmento;
                }
                else
                {
                    sMensajeDevuelto = "";
                }
            }
            // Each later check runs only while bValido is still true. A ValidacionDeArticulo call
            // that returns true sets its own message, which explains the rejection.
            if (bValido && !ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsMercancia))
            {
                bValido = false;
                sMensajeDevuelto = "El artículo no pertenece a un almacén de mercancía";
            }
            if (bValido)
            {
                bValido = (!(ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsTiempoAire)));
            }
            if (bValido)
            {
                bValido = !(ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsServicio));
            }
            if (bValido)
            {
                bValido = !(ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsSegmentable));
            }
            if (bValido)
            {	//se puede cambiar segun el proceso, ya que en alta de artículo es posible dar de alta paquetes que esten en promocion, que se den de alta al mismo tiempo que se da de alya el segmento
                bValido = !(ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsPaquete));
            }
            if (bValido)
            {
                bValido = !(ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EstaEnPaquete));
            }
            if (bValido)
            {
                bValido = !(ValidacionDeMovimientos(CadenaDeConexion,sCodigoArticulo, PSValidacionDeMovimientos.Hay_MovimientosDeAlmacen));
            }
            
            // The connection is opened after the attribute checks. A failure returns false,
            // whatever those checks found.
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            // An item that is already a segment is accepted only if it is linked to the given
            // segmentable.
            if (bValido && ValidacionDeArticulo(CadenaDeConexion,sCodigoArticulo, PSValidacionDeArticulo.EsSegmento))
            {
                sMensajeDevuelto = "";
                System.Data.DataTable dtRecords = new System.Data.DataTable();
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, "SELECT COD_ART,COD_SEG FROM tblSegmentables WHERE COD_SEG='" + TextoSql(sCodigoArticulo) + "';");
                if (dtRecords.Rows.Count != 0)
                {
                    for (int i = 0; i < dtRecords.Rows.Count; i++)
                    {
                        if (dtRecords.Rows[i]["COD_ART"].ToString() != CodigoDelSegmentable)
                        {
                            bValido = false;
                            sMensajeDevuelto = "El artículo es segmento de otro segmentable";
                            break;
                        }
                    }
                }
                dtRecords.Clear();
                dtRecords.Dispose();
            }
            if (bValido)
            {
                // The base unit is the tblUndCosPreArt row with EQV_UND=1. No row means the
                // segment has no base unit and is rejected.
                Respuesta = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT * FROM tblUndCosPreArt WHERE COD1_ART='" + TextoSql(sCodigoArticulo) + "' AND EQV_UND=1;");
                if (Respuesta.Length > 0)
                {
                    if (Respuesta != CodigoDeUnidadBase)
                    {
                        bValido = false;
                        sMensajeDevuelto = "La unidad base del segmento no corresponde a la de su segmentable";
                    }
                }
                else
                {
                    bValido = false;
                    sMensajeDevuelto = "Unidad base no definida para " + CodigoParaSegmento;
                }
            }
            if (bValido)
            {
                System.Data.DataTable dtRecords = new System.Data.DataTable();
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, "SELECT COD_IMP,IMP2_ART FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoArticulo) + "');");
                if (dtRecords.Rows.Count != 0)
                {
                    // Both tax codes must equal those of the segmentable. If the item has no
                    // catalog row, this check is skipped.
                    if (Convert.ToInt32(dtRecords.Rows[0]["COD_IMP"].ToString()) != Impuesto1
                    || Convert.ToInt32(dtRecords.Rows[0]["IMP2_ART"].ToString()) != Impuesto2)
                    {
                        bValido = false;
                        sMensajeDevuelto = "Los impuestos del segmento no corresponden a los de su segmentable";
                    }
                }
                dtRecords.Clear();
                dtRecords.Dispose();
            }
            myConexion.Close();
            myConexion.Dispose();
            // When DevolverMensajeEspecifico is false, any specific message is replaced by the
            // generic one.
            if ((bValido == false) && (DevolverMensajeEspecifico == false))
            {
                sMensajeDevuelto = "Código no válido para segmento: " + CodigoParaSegmento;
            }
            Resultado = bValido;
            return Resultado;
        }
        /// <summary>
        /// Valida si el artículo es válido para venta en el sentido de que sea por ejemplo mercancía, o mercancía y consignación o en consignación que sea del almacén
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns>True ó False en caso de que el artíuclo pueda ser agregado a la venta o no</returns>
        public bool ValidarArticuloParaVenta(string CadenaDeConexion, string CodigoDeArticulo)
        {
            bool Resultado = false;
            sCodigoArticulo = CodigoDeArticulo;
            sCodigoArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            System.Data.DataTable dtRecords = new System.Data.DataTable();
            dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, "SELECT COD_TIP FROM tblArtTiposAlmacen WHERE COD1_ART= '" + TextoSql(sCodigoArticulo) + "'");
            // An item with no storage-type rows is treated as sellable.
            if (dtRecords.Rows.Count != 0)
            {
                for (int i = 0; i < dtRecords.Rows.Count; i++)
                {
                    // Type 1 or any type above 3 allows the sale; types 2 and 3 alone do not. For
                    // example, types {2,3} give false, and types {2,4} give true.
                    if (Convert.ToInt32(dtRecords.Rows[i]["COD_TIP"].ToString()) == 1 || Convert.ToInt32(dtRecords.Rows[i]["COD_TIP"].ToString()) > 3)
                    {
                        Resultado = true;
                    }
                }
            }
            else
            {
                Resultado = true;
            }
            dtRecords.Clear();
            dtRecords.Dispose();
            myConexion.Close();
            myConexion.Dispose();
            if (Resultado == false)
                sMensajeDevuelto = "El Artículo no pertenece al almacén";
            return Resultado;
        }
         
        
        /// <summary>
        /// Función privada que devuelve el código principal de un artículo
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código alterno o principal del artículo</param>
        /// <returns></returns>
        private string CodigoPrincipalArticulo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            string Resultado = "";
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                // On a connection failure this returns an empty string. Callers then run their
                // queries with an empty code.
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                Resultado = "";
                return Resultado;
            }
            Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA='" + TextoSql(CodigoDeArticulo) + "';");
            if (Resultado.Length == 0)
            {
                Resultado = CodigoDeArticulo;
            }
            // The comparison ignores case. It succeeds when no alternate mapping was found, or
            // when the code maps to itself. In that case the code is confirmed in the catalog, and
            // the stored spelling is returned if it exists.
            if (Resultado.ToUpper() == CodigoDeArticulo.ToUpper())
            {
                Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(CodigoDeArticulo) + "';");
                // If the code is neither an alternate nor in the catalog, the input comes back
                // unchanged. Callers therefore cannot tell "not found" from "already principal"
                // with this method alone.
                if (Resultado.Length == 0)
                {
                    Resultado = CodigoDeArticulo;
                }
            }            
            myConexion.Close();
            myConexion.Dispose();
            return Resultado;
        }
        /// <summary>
        /// Función privada que trae los tipos de códigos de un artículo
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <returns></returns>
        private PSTipoDeCodigo TipoDeCodigoDelArticulo(string CadenaDeConexion, string CodigoDeArticulo)
        {
            PSTipoDeCodigo Resultado = PSTipoDeCodigo.NoExiste;
            //Valores posibles: NoExiste   =0, EsCodigoPrincipal=1, EsCodigoAlterno=2
            string Campo = "";
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            Campo = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(CodigoDeArticulo) + "';");
            // A code found as principal is reported as principal, even if it also appears as an
            // alternate.
            if (Campo.Length > 0)
            {
                Resultado = PSTipoDeCodigo.EsCodigoPrincipal;
            }
            if (Resultado == PSTipoDeCodigo.NoExiste)
            {
                Campo = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA='" + TextoSql(CodigoDeArticulo) + "';");
                if (Campo.Length > 0)
                {
                    Resultado = PSTipoDeCodigo.EsCodigoAlterno;
                }
            }
            myConexion.Close();
            myConexion.Dispose();
            return Resultado;
        }
        /// <summary>
        /// Funcion Privada que valida un artículo
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <param name="OpcionDeValidacion">Opción de validación</param>
        /// <returns></returns>
        private bool ValidacionDeArticulo(string CadenaDeConexion, string CodigoDeArticulo, PSValidacionDeArticulo OpcionDeValidacion)
        {
            bool Resultado = false;            
            sCodigoArticulo = CodigoDeArticulo;
            // The reserved-code check compares the raw input without any database lookup. The
            // comparison is exact, so it is case-sensitive.
            if (OpcionDeValidacion != PSValidacionDeArticulo.EsArticuloReservado)
            {
                sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion, sCodigoArticulo);                
            }
            else
            {
                sCodigoPpalArticulo = CodigoDeArticulo;
            }
            // Opciones de validación
            // 0: Ninguno
            // 1: El Artículo contempla solo codigo principal
            // 2: Es un artículo reservado
            // 3: El Artículo esta en Caducidad política de venta
            // 4: Es un producto
            // 5: Es un servicio
            // 6: Es tiempo aire
            // 7: Es paquete
            // 8: Pertenece a un paquete
            // 9: Es paquete dependiente
            // 10: Pertenece a un paquete dependiente
            // 11: Es receta base
            // 12: Es receta modificable
            // 13: Es segmento
            // 14: Es segmentable
            // 15: Venta sólo Unidad Base
            // 16: Se puede vender
            // 17: Es Mercancía_Consignación
            // 18: Es Mercancía
            // 19: Es SoloMercancía
            // 20: Está es agrupación que se puede vender
            // 21: Está en agrupación que se puede vender y tiene permitido cambio en el precio
            // 22: Agrupación libre (solo para saber si pertenece a una agrupación)
            // 23: Es paquete en promocion
            // 24: Pertenece a un paquete en promocion
            string sMensaje = "";
            // The message is chosen before the query runs, but it is copied to sMensajeDevuelto
            // only when the result is true. A false result leaves the previous message in place.
            switch (OpcionDeValidacion)
            {
                case PSValidacionDeArticulo.EsArticuloReservado:
                    sMensaje = "Artículo reservado";
                    break;
                case PSValidacionDeArticulo.EsServicio:
                    sMensaje = "El código pertenece a un servicio";
                    break;
                case PSValidacionDeArticulo.EsTiempoAire:
                    sMensaje = "El código pertenece a recarga electrónica de tiempo aire";
                    break;
                case PSValidacionDeArticulo.EsPaquete:
                    sMensaje = "El Artículo es paquete";
                    break;
                case PSValidacionDeArticulo.EstaEnPaquete:
                    sMensaje = "El Artículo pertenece a un paquete.";
                    break;              
                case PSValidacionDeArticulo.EsPaqueteDependiente:
                    sMensaje = "El artículo es un paquete dependiente. No puede ser inventariado";
                    break;              
                case PSValidacionDeArticulo.EsRecetaBase:
                    sMensaje = "El código pertenece a una receta base";
                    break;
                case PSValidacionDeArticulo.EsRecetaModificable:
                    sMensaje = "El código pertenece a una receta modificable";
                    break;
                case PSValidacionDeArticulo.EsSegmento:
                    sMensaje = "El artículo es segmento";
                    break;
                case PSValidacionDeArticulo.EsSegmentable:
                    sMensaje = "El artículo es segmentable";
                    break;
                case PSValidacionDeArticulo.EsPaquetePromocion:
                    sMensaje = "El Artículo es paquete";
                    break;
                case PSValidacionDeArticulo.EstaEnPaquetePromo:
                    sMensaje = "El Artículo pertenece a un paquete";
                    break;
                case PSValidacionDeArticulo.EnAgrupaBloqueada:
                    sMensaje = "El artículo pertenece a una agrupación bloqueada";
                    break;
                case PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio:
                    sMensaje = "El artículo pertenece a una agrupación bloqueada que permite cambio de precios";
                    break;
            }
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            // If the connection fails, the method returns false. Callers that negate the result
            // will then treat the item as passing that check.
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";                                            
                return Resultado;
            }
            string strSQL = "";
            System.Data.DataTable dtRecords = new System.Data.DataTable();
            switch (OpcionDeValidacion)
            {
                case PSValidacionDeArticulo.Existe:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "';";
                    break;
                case PSValidacionDeArticulo.EsArticuloReservado:
                    if (CodigoDeArticulo == "VTADIA" ||
                        CodigoDeArticulo == "DEPURADO" ||
                        CodigoDeArticulo == "PSECOMISION" ||
                        CodigoDeArticulo == "PS_CFDI33_GLOBAL_SAT"
                       )
                    {
                        Resultado = true;
                    }
                    break;
                case PSValidacionDeArticulo.EstaCaducidadActiva:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (ART_CAD<>0);";
                    break;
                case PSValidacionDeArticulo.EsProducto:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIPO=1);";
                    break;
                case PSValidacionDeArticulo.EsServicio:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (ES_SERVICIO<>0);";
                    break;
                case PSValidacionDeArticulo.EsTiempoAire:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblMontosTA WHERE CLAVE_TA='" + TextoSql(sCodigoPpalArticulo) + "';"; 
                    break;
                case PSValidacionDeArticulo.EsPaquete:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (ART_PAQ<>0);"; 
                    break;
                case PSValidacionDeArticulo.EstaEnPaquete:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblRenPaquetes WHERE COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "';";
                    break;
                case PSValidacionDeArticulo.EsPaqueteDependiente:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + TextoSql(sCodigoPpalArticulo) + "') AND (ES_DEPEND=1);";
                    break;
                case PSValidacionDeArticulo.EstaEnPaqueteDependiente:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes INNER JOIN tblRenPaquetes ON tblEncPaquetes.COD1_PAQ=tblRenPaquetes.COD1_PAQ WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (ES_DEPEND=1);";
                    break;
                case PSValidacionDeArticulo.EsRecetaBase:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + TextoSql(sCodigoPpalArticulo) + "') AND (REC_BASE<>0);";
                    break;
                case PSValidacionDeArticulo.EsRecetaModificable:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + TextoSql(sCodigoPpalArticulo) + "') AND (REC_MODIF<>0);";
                    break;
                case PSValidacionDeArticulo.EsSegmento:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIPO=3);";
                    break;
                case PSValidacionDeArticulo.EsSegmentable:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIPO=2);";
                    break;
                case PSValidacionDeArticulo.VentaSoloUnidadBase:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (VTA_SOLOBASE=1);";
                    break;
                case PSValidacionDeArticulo.VentaPermitida:
                    // For VentaPermitida, every VTA_SOLOBASE value except 2 allows the sale.
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (VTA_SOLOBASE<>2);";
                    break;
                case PSValidacionDeArticulo.EsMercancia_y_Consignacion:
                    // For EsMercancia_y_Consignacion, the type codes 1, 4, 5 and 6 count.
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIP IN(1,4,5,6));";
                    break;
                case PSValidacionDeArticulo.EsMercancia:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIP = 1);";
                    break;
                case PSValidacionDeArticulo.EsSoloMercancia:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIP = 1);";
                    // For SoloMercancia the result is true only when the item has type 1 and no
                    // type above 1. For example, types {1} give true, and types {1,4} give false.
                    dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                    if (dtRecords.Rows.Count != 0)
                    {
                        if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                        {
                            Resultado = true;
                        }
                    }
                    dtRecords.Clear();
                    if (Resultado == true)
                    {
                        strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (COD_TIP > 1);";
                        dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                        if (dtRecords.Rows.Count != 0)
                        {
                            if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                            {
                                Resultado = false;
                            }
                        }
                        dtRecords.Clear();
                    }
                    strSQL = "";
                    break;
                case PSValidacionDeArticulo.EnAgrupaBloqueada:
                    // For EnAgrupaBloqueada, both BLOQ_CAMBIO and BLOQ_PCIO must be nonzero in the
                    // same grouping.
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND ((BLOQ_CAMBIO<>0) AND (BLOQ_PCIO<>0));";
                    break;
                case PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio:
                    // For EnAgrupaPermCambiaPrecio the result is true only when the item is in at
                    // least one grouping with BLOQ_PCIO=0 and in none with BLOQ_PCIO nonzero.
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (BLOQ_PCIO=0);";                    
                    dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                    if (dtRecords.Rows.Count != 0)
                    {
                        if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                        {
                            Resultado = true;
                        }
                    }
                    dtRecords.Clear();
                    if (Resultado == true)
                    {
                        strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (BLOQ_PCIO<>0);";
                        dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                        if (dtRecords.Rows.Count != 0)
                        {
                            if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                            {
                                Resultado = false;
                            }
                        }
                        dtRecords.Clear();
                    }
                    strSQL = "";
                    break;
                case PSValidacionDeArticulo.EnAgrupacionLibre:
                    // For EnAgrupacionLibre the result starts as true. It turns false when any
                    // grouping of the item has either lock set, so an item in no grouping counts
                    // as free.
                    Resultado = true;
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND ((BLOQ_CAMBIO<>0) OR (BLOQ_PCIO<>0));";
                    dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                    if (dtRecords.Rows.Count != 0)
                    {
                        if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                        {
                            Resultado = false;
                        }
                    }
                    dtRecords.Clear();
                    strSQL = "";
                    break;
                case PSValidacionDeArticulo.EsPaquetePromocion:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + TextoSql(sCodigoPpalArticulo) + "') AND (ES_DEPEND=2);";
                    break;
                case PSValidacionDeArticulo.EstaEnPaquetePromo:
                    strSQL = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes INNER JOIN tblRenPaquetes ON tblEncPaquetes.COD1_PAQ=tblRenPaquetes.COD1_PAQ WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (ES_DEPEND=2);";
                    break;
            }
            // EsArticuloReservado, EsSoloMercancia, EnAgrupaPermCambiaPrecio and EnAgrupacionLibre
            // compute their own result and leave strSQL empty, so this shared count query is
            // skipped for them. Ninguno, and any value without a case, also run no query and
            // return false.
            if (strSQL.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, strSQL);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["CAMPO_VAL"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            dtRecords.Dispose();
            myConexion.Close();
            myConexion.Dispose();
            if (Resultado == true)
            {
                sMensajeDevuelto = sMensaje;
            }
            return Resultado;
        }
        /// <summary>
        /// Función privada que valida si existen movimientos para un artículo
        /// </summary>
        /// <param name="CadenaDeConexion">Cadena de conexión SQL</param>
        /// <param name="CodigoDeArticulo">Código del artículo</param>
        /// <param name="OpcionDeValidacion">Opción de validación</param>
        /// <returns></returns>
        private bool ValidacionDeMovimientos(string CadenaDeConexion, string CodigoDeArticulo, PSValidacionDeMovimientos OpcionDeValidacion)
        {
            bool Resultado = false;
            string sMensaje = "El Artículo tiene movimientos registrados";
            string u_strSQL = "";
            string u_strSQL2 = "";
            string u_strSQL3 = "";
            string u_strSQL4 = "";
            string u_strSQL5 = "";
            string u_strSQL6 = "";
            sCodigoArticulo = CodigoDeArticulo;
            sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion,sCodigoArticulo);

            // A value without a case builds no query and returns false.
            switch (OpcionDeValidacion)
            {
                // Parámetro de validación: Devuelve true si existe algún movimiento
                case PSValidacionDeMovimientos.Hay_Movimientos:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblRenAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL2 = "SELECT COUNT(*) AS REGISTROS FROM tblCostos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL3 = "SELECT COUNT(*) AS REGISTROS FROM tblAdicionalCapas WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL4 = "SELECT COUNT(*) AS REGISTROS FROM tblRenVentas WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL5 = "SELECT COUNT(*) AS REGISTROS FROM tblFacturasRen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL6 = "SELECT COUNT(*) AS REGISTROS FROM tblComprasRen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen movimientos de almacén
                case PSValidacionDeMovimientos.Hay_MovimientosDeAlmacen:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblRenAlmacen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL2 = "SELECT COUNT(*) AS REGISTROS FROM tblCostos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL3 = "SELECT COUNT(*) AS REGISTROS FROM tblAdicionalCapas WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen capas de costos.
                case PSValidacionDeMovimientos.Hay_CapasDeCostos:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblCostos WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL2 = "SELECT COUNT(*) AS REGISTROS FROM tblAdicionalCapas WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen movimientos de entradas a almacén
                case PSValidacionDeMovimientos.Hay_EntradasDeAlmacen:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblRenAlmacen INNER JOIN tblGralAlmacen ON tblRenAlmacen.REF_MOV=tblGralAlmacen.REF_MOV AND CON_GRL='EALM' WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen movimientos de salidas a almacén.
                case PSValidacionDeMovimientos.Hay_SalidasDeAlmacen:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblRenAlmacen INNER JOIN tblGralAlmacen ON tblRenAlmacen.REF_MOV=tblGralAlmacen.REF_MOV AND CON_GRL='SALM' WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen ventas.
                case PSValidacionDeMovimientos.Hay_Ventas:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblRenVentas WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    u_strSQL2 = "SELECT COUNT(*) AS REGISTROS FROM tblFacturasRen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
                // Parámetro de validación: Devuelve true si existen movimientos de compras.
                case PSValidacionDeMovimientos.Hay_Compras:
                    u_strSQL = "SELECT COUNT(*) AS REGISTROS FROM tblComprasRen WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "');";
                    break;
            }
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            // The connection is opened only after the queries are built. On failure the method
            // returns false, meaning "no movements".
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            System.Data.DataTable dtRecords = new System.Data.DataTable();
            // The queries run in order and stop at the first positive count. Unused slots are
            // empty strings and are skipped.
            if (u_strSQL.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            if (Resultado == false && u_strSQL2.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL2);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            if (Resultado == false && u_strSQL3.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL3);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            if (Resultado == false && u_strSQL4.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL4);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            if (Resultado == false && u_strSQL5.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL5);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            if (Resultado == false && u_strSQL6.Length > 0)
            {
                dtRecords = PS_ConexionArtNet.Conexiones.DevuelveDataTable(myConexion, u_strSQL6);
                if (dtRecords.Rows.Count != 0)
                {
                    if (Convert.ToInt64(dtRecords.Rows[0]["REGISTROS"].ToString()) > 0)
                    {
                        Resultado = true;
                    }
                }
                dtRecords.Clear();
            }
            dtRecords.Dispose();
            myConexion.Close();
            myConexion.Dispose();            
            if (Resultado == true)
            {
                sMensajeDevuelto = sMensaje;
            }
            return Resultado;
        }
        /// <summary>
        /// Función privada que devuelve la unidad base del artículo
        /// </summary>
        /// <param name="CadenaDeConexion"></param>
        /// <param name="CodigoDeArticulo"></param>
        /// <returns></returns>
        private string UnidadBaseDelArticulo(string CadenaDeConexion,string CodigoDeArticulo) 
        {
            string Resultado = "";
            System.Data.Common.DbConnection myConexion = null;
            myConexion = PS_ConexionArtNet.Conexiones.Conexion(CadenaDeConexion);
            if (myConexion == null || myConexion.State == System.Data.ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return Resultado;
            }
            // The first lookup treats the code as a barcode, ordered by EQV_UND, so the row with
            // the smallest equivalence comes first. Only if that finds nothing is the code tried
            // as an item code with EQV_UND=1, and then as its principal code.
            Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_UND FROM tblUndCosPreArt WHERE (COD_BARRAS='" + TextoSql(CodigoDeArticulo) + "') ORDER BY EQV_UND;");
            if (Resultado.Length == 0)
            {
                Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_UND FROM tblUndCosPreArt WHERE (COD1_ART='" + TextoSql(CodigoDeArticulo) + "') AND (EQV_UND=1);");
                if (Resultado.Length == 0)
                {
                    // This also overwrites the shared sCodigoPpalArticulo.
                    sCodigoPpalArticulo = CodigoPrincipalArticulo(CadenaDeConexion, CodigoDeArticulo);
                    Resultado = PS_ConexionArtNet.Conexiones.DevuelveValorConSentencia(myConexion, "SELECT COD_UND FROM tblUndCosPreArt WHERE (COD1_ART='" + TextoSql(sCodigoPpalArticulo) + "') AND (EQV_UND=1);");
                }
            }
            myConexion.Close();
            myConexion.Dispose();
            // An empty result means no base unit was found by any of the three lookups.
            if (Resultado.Length == 0)
            {
                sMensajeDevuelto = "Unidad base no definida";
            }
            return Resultado;
        }
        /// <summary>
        /// Duplica las comillas simples de un valor que se incluye en una sentencia SQL
        /// </summary>
        /// <param name="Valor">Valor a incluir en la sentencia</param>
        /// <returns>Valor con las comillas simples duplicadas</returns>
        private static string TextoSql(string Valor)
        {
            if (Valor == null)
            {
                // A null value is returned unchanged.
                return Valor;
            }
            // Doubling single quotes keeps the value inside its SQL literal. For example, A'B
            // becomes A''B.
            return Valor.Replace("'", "''");
        }
    }// fin de la clase
}
