using System;
using System.Data;
using System.Data.Common;
using PS_Articulos = PS_ArticulosNet;

namespace SolvaRia
{
    /// <summary>
    /// AutoDual exposes the class and its public members to COM clients through both early and late
    /// binding. Results are read back through the read-only properties rather than return values.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PoliticasPrecios
    {

        #region "Variables Internas"
        /// <summary>
        /// All state is static. Every instance and every COM client in the process shares these
        /// values, and the properties return whatever the most recent calculation on any instance
        /// left behind.
        /// </summary>
        internal static Boolean bImpuestoGravable = false;
        internal static int iCodigoMonedaArticulo = 1;
        internal static decimal cPrecioConImpuesto = 0;
        internal static decimal cPrecioSinImpuesto = 0;
        internal static decimal cImpuestoPorImporte = 0;
        internal static decimal cPorcentajeImpuesto1 = 0;
        internal static decimal cPorcentajeImpuesto2 = 0;
        internal static decimal cCostoArticulo = 0;
        internal static string sMensajeDevuelto = "";
        #endregion


        #region "Propiedades Publicas"
            public Boolean Impuesto1Gravable
            {
                get { return bImpuestoGravable; }
            }

            public int CodigoMonedaArticulo
            {
                get { return iCodigoMonedaArticulo; }
            }

            public decimal ImpuestoEnImporte
            {
                get { return cImpuestoPorImporte; }
            }

            public decimal PorcentajeImpuesto1
            {
                get { return cPorcentajeImpuesto1; }
            }

            public decimal PorcentajeImpuesto2
            {
                get { return cPorcentajeImpuesto2; }
            }

            public decimal PrecioConImpuesto
            {
                get { return cPrecioConImpuesto; }
            }

            public decimal PrecioSinImpuesto
            {
                get { return cPrecioSinImpuesto; }
            }

            public decimal CostoArticulo
            {
                get { return cCostoArticulo; }
            }

            public string MensajeDevuelto
            {
                get { return sMensajeDevuelto; }
            }

        #endregion


            /// <summary>
            /// Looks up the item's tax codes and compounding flag, then recalculates the prices
            /// with the current system settings.
            /// </summary>
            public Boolean RecalcularPrecioPorParametros(string CadenaDeConexion,string CodigoDeArticulo, decimal PrecioActualSinImpuesto, decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte)
            {
                Boolean bRetorno = false;
                PS_Articulos.Articulo oArticulo = new PS_Articulos.Articulo();
                oArticulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

                Boolean bPRI_GRAVABLE = oArticulo.Impuesto1Gravable;
                Int32 iCOD_IMPUESTO1 = oArticulo.CodigoImpuesto1;
                Int32 iCOD_IMPUESTO2 = oArticulo.CodigoImpuesto2;
                
                oArticulo = null;
                
                bRetorno = RecalcularPrecioPorParametros(CadenaDeConexion, PrecioActualSinImpuesto,PrecioActualConImpuesto,ImpuestoActualEnImporte,iCOD_IMPUESTO1,iCOD_IMPUESTO2);

                return bRetorno;
            }

            /// <summary>
            /// Reads both tax rates and the system price settings, then applies them through
            /// RecalcularPorParametros. This returns false only when the connection cannot be
            /// opened.
            /// </summary>
            public Boolean RecalcularPrecioPorParametros(string CadenaDeConexion, decimal PrecioActualSinImpuesto,decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte, int CodigoDeImpuesto1, int CodigoDeImpuesto2)
            {
                Boolean bRetorno = false;
                
                Boolean bTruncarPrecio = false;
                Boolean bImpuestoGravable1 = false;
                byte bytDecimalesBasePrecio = 0;
                byte bytDecimalesParaPrecio = 0;
                // The tax rates go to the static fields that PorcentajeImpuesto1 and
                // PorcentajeImpuesto2 read.
                cPorcentajeImpuesto1 = 0;
                cPorcentajeImpuesto2 = 0;
                DataTable dtbImpuestos;
                DbConnection oConn = null;

                //ABRIMOS CONEXION
                oConn = PS_ConexionPrecioNet.Conexiones.Conexion(CadenaDeConexion);
                // A connection that comes back closed ends the call with false and a message. In
                // that case, the shared prices are left unchanged.
                if (oConn == null || oConn.State == System.Data.ConnectionState.Closed)
                {
                    PoliticasPrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return bRetorno;
                }
                //OBTENGO EL IMPUESTO1
                if (CodigoDeImpuesto1 >= 0)
                {
                    dtbImpuestos = new DataTable();
                    dtbImpuestos = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT POR_IMP,GRAVA_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoDeImpuesto1 + ";");
                    if (dtbImpuestos.Rows.Count != 0)
                    {
                        //cPorcentajeImpuesto1 = Porcentaje de Impuesto 1
                        cPorcentajeImpuesto1 = Convert.ToDecimal(dtbImpuestos.Rows[0]["POR_IMP"].ToString());
                        //bImpuestoGravable1   = Si el Impuesto 1 es gravable?
                        if (Convert.ToByte(dtbImpuestos.Rows[0]["GRAVA_IMP"].ToString()) == 1)
                            bImpuestoGravable1 = true;
                        else
                            bImpuestoGravable1 = false;
                    }
                    dtbImpuestos.Clear();
                    dtbImpuestos.Dispose();
                }

                //OBTENGO EL IMPUESTO2
                if (CodigoDeImpuesto2 >= 0)
                {
                    dtbImpuestos = new DataTable();
                    dtbImpuestos = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoDeImpuesto2 + ";");
                    if (dtbImpuestos.Rows.Count != 0)
                    {
                        //cPorcentajeImpuesto2 = Porcentaje de Impuesto 2
                        cPorcentajeImpuesto2 = Convert.ToDecimal(dtbImpuestos.Rows[0]["POR_IMP"].ToString());
                    }
                    dtbImpuestos.Clear();
                    dtbImpuestos.Dispose();
                }

                //OBTENEMOS LOS PARAMETROS DE DECIMALES DEL SISTEMA
                DataTable dtbDatos = new DataTable();
                dtbDatos = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT PRECIO_BASE,PRECIO_DECIMAL,PRECIO_TRUNCAR FROM tblParametrosGenerales;");
                // If the parameters table is empty, the defaults apply: a before-tax base, 0
                // decimals (format F0) and no truncation.
                if (dtbDatos.Rows.Count != 0)
                {
                    //bytDecimalesBasePrecio  = Decimales para base del precio
                    bytDecimalesBasePrecio = Convert.ToByte(dtbDatos.Rows[0]["PRECIO_BASE"].ToString());
                    //bytDecimalesParaPrecio  = Decimales para precio
                    bytDecimalesParaPrecio = Convert.ToByte(dtbDatos.Rows[0]["PRECIO_DECIMAL"].ToString());
                    //bTruncarPrecio = Truncar precio
                    if (Convert.ToByte(dtbDatos.Rows[0]["PRECIO_TRUNCAR"].ToString()) == 1)
                        bTruncarPrecio = true;
                    else
                        bTruncarPrecio = false;
                }
                dtbDatos.Clear();
                dtbDatos.Dispose();
                bImpuestoGravable = bImpuestoGravable1;
                
                //CERRAMOS CONEXION
                oConn.Close();
                oConn.Dispose();
                
                // The arguments are passed in a different order from this method's parameters:
                // PRECIO_BASE becomes BaseParaCalcularPrecio and PRECIO_DECIMAL becomes
                // DecimalesParaPrecioBase. This overwrites the shared price fields with the
                // rounded or truncated result, so callers must read the properties only after this
                // call.
                this.RecalcularPorParametros(bytDecimalesBasePrecio, bTruncarPrecio, bImpuestoGravable1, bytDecimalesParaPrecio, cPorcentajeImpuesto1, cPorcentajeImpuesto2, PrecioActualSinImpuesto, PrecioActualConImpuesto, ImpuestoActualEnImporte);
                bRetorno = true;
                return bRetorno;
            }

            /// <summary>
            /// Applies the system rounding rules to the base price and derives the other price.
            /// Results are written only to the shared fields.
            /// </summary>
            public void RecalcularPorParametros(byte BaseParaCalcularPrecio, Boolean TruncarPrecio, Boolean Impuesto1EsGravable, byte DecimalesParaPrecioBase, decimal PorcentajeDeImpuesto1, decimal PorcentajeDeImpuesto2, decimal PrecioActualSinImpuesto, decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte)
            {
            
                //REDONDEAMOS A 4 DECIMALES PARA QUE TODO EL PROCESO SEA PRECISO
                PrecioActualSinImpuesto = Math.Round (PrecioActualSinImpuesto,4);
                // Math.Round on decimal uses banker's rounding (to even) at the midpoint.
                // ImpuestoActualEnImporte is not rounded.
                PrecioActualConImpuesto = Math.Round (PrecioActualConImpuesto,4);


                String strFormato = "";

                // Only 0 to 4 decimals are honoured; any other setting falls back to 2.
                switch (DecimalesParaPrecioBase)
                {
                    case 0:
                        strFormato = "F0";
                        break;
                    case 1:
                        strFormato = "F1";
                        break;
                    case 2:
                        strFormato = "F2";
                        break;
                    case 3:
                        strFormato = "F3";
                        break;
                    case 4:
                        strFormato = "F4";
                        break;
                    default:
                        strFormato="F2";
                        break;

                }
                
                // The three shared fields are seeded before branching. In each branch, the field
                // not recalculated keeps its incoming value; only the PrecioActual values were
                // rounded to 4 places.
                PoliticasPrecios.cPrecioSinImpuesto = PrecioActualSinImpuesto;
                PoliticasPrecios.cPrecioConImpuesto = PrecioActualConImpuesto;
                PoliticasPrecios.cImpuestoPorImporte = ImpuestoActualEnImporte;
                //SI EL PRECIO BASE ES ANTES DE IMPUESTOS
                if (BaseParaCalcularPrecio == 0)
                {
                    //TRUNCAMOS O REDONDEAMOS EL PRECIO DE ACUERDO A LOS PARAMETROS
                    //PRECIO TRUNCAR
                    if (TruncarPrecio == true)
                        PoliticasPrecios.cPrecioSinImpuesto = PoliticasPrecios.TruncarImporte(PoliticasPrecios.cPrecioSinImpuesto, DecimalesParaPrecioBase);
                    //TANTO POR DECIMALES
                    else
                        PoliticasPrecios.cPrecioSinImpuesto = Convert.ToDecimal(PoliticasPrecios.cPrecioSinImpuesto.ToString(strFormato));
                
                    //SI EL IMPUESTO ES POR IMPORTE RESTAMOS EL IMPORTE DE IMPUESTO AL PRECIO CON IMPUESTO PARA OBTENER EL PRECIO SIN IMPUESTO
                    if (PoliticasPrecios.cImpuestoPorImporte > 0)
                    {
                        //PRIMERO RESTAMOS EL IMPORTE DE IMPUESTO, PARA CALCULAR SOBRE EL PRECIO SIN IMPUESTO
                        decimal PrecioConDescuentoSinImpuesto = cPrecioSinImpuesto - PoliticasPrecios.cImpuestoPorImporte;
                        //CALCULAMOS EL IMPUESTO SIGUIENDO LOS PARAMETROS
                        //CASO 1 (IMPUESTO 1 GRAVABLE)
                        if ((Impuesto1EsGravable == true) && (PorcentajeDeImpuesto2 != 0))
                        {
                            //CALCULAMOS EL IMPUESTO1, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                            //SE REDONDEA A 4 PARA CUANDO SE TENGAN PARAMETROS DONDE SE MUESTRE PRECIOS EN 4 DECIMALES
                            PrecioConDescuentoSinImpuesto = Math.Round(PrecioConDescuentoSinImpuesto * (1 + (PorcentajeDeImpuesto1/100)), 4);
                            //CALCULAMOS EL IMPUESTO2, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                            PrecioConDescuentoSinImpuesto = Math.Round(PrecioConDescuentoSinImpuesto * (1 + (PorcentajeDeImpuesto2/100)), 4);
                        }
                        //CASO 2 
                        else
                        {
                            // With separate taxes, the two rates are added and applied once. With
                            // 16% and 5% on 100, the result is 100 × 1.21 = 121.00, whereas the
                            // compounded case gives 121.80.
                            PrecioConDescuentoSinImpuesto = Math.Round(PrecioConDescuentoSinImpuesto * (1 + ((PorcentajeDeImpuesto1 + PorcentajeDeImpuesto2) / 100)), 4);
                        }
                        PrecioConDescuentoSinImpuesto = PrecioConDescuentoSinImpuesto + PoliticasPrecios.cImpuestoPorImporte;
                        PoliticasPrecios.cPrecioConImpuesto = PrecioConDescuentoSinImpuesto;
                        //SALIMOS DE LA FUNCION
                        return;
                    }
                    //CALCULAMOS EL IMPUESTO SIGUIENDO LOS PARAMETROS
                    decimal decCalculo = cPrecioSinImpuesto;
                    //CASO 1 (IMPUESTO 1 GRAVABLE)
                    if ((Impuesto1EsGravable == true) && (PorcentajeDeImpuesto2 != 0))
                    {
                        //CALCULAMOS EL IMPUESTO1, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                        //SE REDONDEA A 4 PARA CUANDO SE TENGAN PARAMETROS DONDE SE MUESTRE PRECIOS EN 4 DECIMALES
                        decCalculo = Math.Round(decCalculo * (1 + (PorcentajeDeImpuesto1/100)), 4);
                        //CALCULAMOS EL IMPUESTO2, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                        decCalculo = Math.Round(decCalculo * (1 + (PorcentajeDeImpuesto2/100)), 4);
                    }
                    //CASO 2 
                    else
                    {
                        decCalculo = Math.Round(decCalculo * (1 + ((PorcentajeDeImpuesto1 + PorcentajeDeImpuesto2) / 100)),4);
                    }
                    PoliticasPrecios.cPrecioConImpuesto = decCalculo;
                    //SALIMOS DE LA FUNCION
                    return;
                }
                else
                //SI EL PRECIO BASE ES CON IMPUESTOS
                //EL PRECIO CON IMPUESTO YA VIENE DEFINIDO, SOLO APLICAMOS LAS REGLAS PARA OBTENER EL PRECIO SIN IMPUESTOS
                {
                    //TRUNCAMOS O REDONDEAMOS EL PRECIO DE ACUERDO A LOS PARAMETROS
                    //PRECIO TRUNCAR
                    if (TruncarPrecio == true)
                        PoliticasPrecios.cPrecioConImpuesto = PoliticasPrecios.TruncarImporte(PoliticasPrecios.cPrecioConImpuesto, DecimalesParaPrecioBase);
                    //TANTO POR DECIMALES
                    else
                        PoliticasPrecios.cPrecioConImpuesto = Convert.ToDecimal(PoliticasPrecios.cPrecioConImpuesto.ToString(strFormato));
                    
                    //EL PRECIO SIN IMPUESTO SE TOMA DEL PRECIO CON IMPUESTO MENOS EL IMPUESTO POR IMPORTE
                    PoliticasPrecios.cPrecioSinImpuesto = PoliticasPrecios.cPrecioConImpuesto - PoliticasPrecios.cImpuestoPorImporte;
                    //CALCULAR IMPUESTOS SEGUN LAS REGLAS
                    if ((Impuesto1EsGravable == false) || (PorcentajeDeImpuesto2 == 0))
                    {
                        //CALCULAMOS EL IMPUESTO1 GLOBAL
                        PoliticasPrecios.cPrecioSinImpuesto = Math.Round(PoliticasPrecios.cPrecioSinImpuesto / (1 + ((PorcentajeDeImpuesto1 + PorcentajeDeImpuesto2) / 100)), 4);
                    }
                    else
                    {
                        //CALCULAMOS EL IMPUESTO2, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                        PoliticasPrecios.cPrecioSinImpuesto = Math.Round(PoliticasPrecios.cPrecioSinImpuesto / (1 + (PorcentajeDeImpuesto2 / 100)), 4);
                        //CALCULAMOS EL IMPUESTO1, Y REDONDEAMOS, ESTO PARA OBTENER EL PRECIO CALCULADO COMO SE MUESTRA EN LA PANTALLA,
                        //SE REDONDEA A 4 PARA CUANDO SE TENGAN PARAMETROS DONDE SE MUESTRE PRECIOS EN 4 DECIMALES
                        PoliticasPrecios.cPrecioSinImpuesto = Math.Round(PoliticasPrecios.cPrecioSinImpuesto / (1 + (PorcentajeDeImpuesto1 / 100)), 4);
                    }
                    //OBTENEMOS EL PRECIO SIN IMPUESTO
                    PoliticasPrecios.cPrecioSinImpuesto = PoliticasPrecios.cPrecioSinImpuesto + PoliticasPrecios.cImpuestoPorImporte;
                    return;
                }

            }


            /// <summary>
            /// Truncates toward zero at the given number of decimals instead of rounding.
            /// </summary>
            public static decimal TruncarImporte(decimal Importe, byte Decimales)
            {
                decimal Trunco = 0;
                decimal Resultado = 0;
                decimal decFactor = 0;
                decFactor = (decimal)Math.Pow(10, Decimales);
                // Math.Truncate cuts toward zero. For example, 12.3456 with 2 decimals gives
                // 1234.56, then 1234, then 12.34, and -12.345 gives -12.34. A Decimales value
                // above 28 makes 10^n exceed the decimal range, so the cast throws
                // OverflowException.
                Trunco = Math.Truncate(Importe * decFactor);
                Resultado = Trunco / decFactor;
                return Resultado;
            }
            

            #region "PRECIO CON DESCUENTO, CALCULAR IMPUESTOS"
            /// <summary>
            /// Recibe el porcentaje de descuento tomando como base el precio calculado por el procedimiento, y devuelve el nuevo precio con
            /// descuento e impuesto incluido.
            /// Lo recibe en la propiedad PrecioConImpuesto.
            /// </summary>
            public Boolean PrecioDescuentoConImpuesto(string CadenaDeConexion,string CodigoDeArticulo, string UnidadMovimiento, ref decimal PrecioActualSinImpuesto, decimal ImpuestoEnImporte, decimal PorcentajeDeDescuento, Boolean ValidarCosto)
            {
                Boolean bRetorno = false;

                //REDONDEAMOS A 4 DECIMALES PARA QUE TODO EL PROCESO SEA PRECISO
                PrecioActualSinImpuesto = Math.Round(PrecioActualSinImpuesto, 4);

                Boolean bPRI_GRAVABLE = false;
                int iCodigoDeMoneda = 1;
                decimal decIMPUESTO1 = 0;
                decimal decIMPUESTO2 = 0;
                decimal decResultado = 0;
                PS_Articulos.Articulo oArticulo = new PS_Articulos.Articulo();
                oArticulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);


                bPRI_GRAVABLE = oArticulo.Impuesto1Gravable;
                decIMPUESTO1 = oArticulo.PorcentajeImpuesto1;
                decIMPUESTO2 = oArticulo.PorcentajeImpuesto2;
                iCodigoMonedaArticulo = iCodigoDeMoneda = oArticulo.CodigoDeMoneda;
                
                // With a fixed tax amount, the discount is applied to the price with tax after it
                // has been built. Without one, the discount is applied to the before-tax price.
                // With 100, 10% and 16% combined, the result is 90 × 1.16 = 104.40.
                if (ImpuestoEnImporte > 0)
                {
                    decResultado = PrecioActualSinImpuesto - ImpuestoEnImporte;
                    if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                    {
                        //CALCULAMOS EL IMPUESTO GLOBAL
                        decResultado = decResultado * (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                    }
                    else
                    {
                        //CALCULAMOS EL IMPUESTO1
                        decResultado = decResultado * (1 + (decIMPUESTO1 / 100));
                        //CALCULAMOS EL IMPUESTO2
                        decResultado = decResultado * (1 + (decIMPUESTO2 / 100));
                    }
                    
                    decResultado = decResultado + ImpuestoEnImporte;
                    
                    cPrecioConImpuesto = decResultado;
                    cPrecioSinImpuesto = PrecioActualSinImpuesto;
                
                    // The discount percentage comes off the full price with tax, including the
                    // fixed amount.
                    cPrecioConImpuesto = cPrecioConImpuesto - (cPrecioConImpuesto * (PorcentajeDeDescuento / 100));
                    
                    cPrecioSinImpuesto = cPrecioConImpuesto - ImpuestoEnImporte;
                    // When both percentages are 0, the price with tax minus the fixed amount is
                    // already the net value, so no division is done.
                    if (decIMPUESTO1 + decIMPUESTO2 > 0)
                    {
                        if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                        {
                            //CALCULAMOS EL IMPUESTO GLOBAL
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                        }
                        else
                        {
                            //CALCULAMOS EL IMPUESTO2
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + (decIMPUESTO2 / 100));
                            //CALCULAMOS EL IMPUESTO1
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + (decIMPUESTO1 / 100));
                        }
                    }
                    
                    cPrecioSinImpuesto = cPrecioSinImpuesto + ImpuestoEnImporte;
                }
                else
                {

                    // The discounted value is also written back to the caller through the ref
                    // parameter. In the fixed-amount branch, the caller only sees the value
                    // rounded to 4 places.
                    PrecioActualSinImpuesto =  PrecioActualSinImpuesto - ( PrecioActualSinImpuesto *(PorcentajeDeDescuento/100));
                    //CALCULAMOS EL IMPUESTO SIGUIENDO LOS PARAMETROS
                    decResultado = PrecioActualSinImpuesto;
                    if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                    {
                        //CALCULAMOS EL IMPUESTO GLOBAL
                        decResultado = decResultado * (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                    }
                    else
                    {
                        //CALCULAMOS EL IMPUESTO1
                        decResultado = decResultado * (1 + (decIMPUESTO1 / 100));
                        //CALCULAMOS EL IMPUESTO2
                        decResultado = decResultado * (1 + (decIMPUESTO2 / 100));
                    }
                    
                    cPrecioConImpuesto = decResultado;
                    cPrecioSinImpuesto = PrecioActualSinImpuesto;
                    
                
                }

                // The cost lookup only writes CostoArticulo, which is 0 when no cost row is found.
                if (ValidarCosto)
                {
                    //OBTENEMOS EL COSTO
                    this.CostoDelArticulo(CadenaDeConexion, CodigoDeArticulo, UnidadMovimiento, iCodigoDeMoneda);
                }
                
                // The rounding and truncation rules run last and overwrite both prices. Without a
                // connection they cannot run, and the method returns false.
                bRetorno = RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, cPrecioConImpuesto,ImpuestoEnImporte);
                return bRetorno;
            }
            #endregion


            #region "PRECIO CON IMPUESTO, CALCULAR IMPUESTOS"
            /// <summary>
            /// Recibe el precio con impuesto, y calcula el precio antes de impuesto.
            /// CostoArticulo = Costo del Articulo convertido a la moneda del precio.
            /// </summary>
            public Boolean PrecioModificadoConImpuesto(string CadenaDeConexion,string CodigoDeUsuario,string CodigoDeArticulo, string UnidadMovimiento, decimal PrecioActualSinImpuesto,decimal ImpuestoEnImporte,decimal PrecioNuevoConImpuesto,Boolean ValidarDescuento,Boolean ValidarCosto)
            {
                Boolean bRetorno = false;

                Boolean bPRI_GRAVABLE = false;
                int iCodigoDeMoneda = 1;
                decimal decIMPUESTO1 = 0;
                decimal decIMPUESTO2 = 0;
                decimal decTipoDeCambio = 0;
                decimal decResultado = 0;

                PS_Articulos.Articulo oArticulo = new PS_Articulos.Articulo();
                oArticulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);
                
                bPRI_GRAVABLE = oArticulo.Impuesto1Gravable;
                decIMPUESTO1 = oArticulo.PorcentajeImpuesto1;
                decIMPUESTO2 = oArticulo.PorcentajeImpuesto2;
                iCodigoMonedaArticulo = iCodigoDeMoneda = oArticulo.CodigoDeMoneda;
                decTipoDeCambio = oArticulo.TipoDeCambio;
                //MultiplicamosXTipoDeCambio el precio
                PrecioNuevoConImpuesto = PrecioNuevoConImpuesto * decTipoDeCambio;
                //Obtenemos el precio sin impuestos
                decResultado = PrecioNuevoConImpuesto - ImpuestoEnImporte;
                if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                {
                    //CALCULAMOS EL IMPUESTO GLOBAL
                    decResultado = decResultado / (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                }
                else
                {
                    //CALCULAMOS EL IMPUESTO2
                    decResultado = decResultado / (1 + (decIMPUESTO2 / 100));
                    //CALCULAMOS EL IMPUESTO1
                    decResultado = decResultado / (1 + (decIMPUESTO1 / 100));
                }
                // Formatting with F4 rounds the price with tax to 4 places; the before-tax value
                // keeps full precision until the final recalculation.
                cPrecioConImpuesto = Convert.ToDecimal(PrecioNuevoConImpuesto.ToString("F4"));
                cPrecioSinImpuesto = decResultado + ImpuestoEnImporte;
                
                bRetorno = true;


                if (ValidarDescuento)
                {
                    // The discount check compares the before-tax prices. A refusal returns false,
                    // skips both the cost lookup and the recalculation, and leaves the message in
                    // MensajeDevuelto.
                    bRetorno = this.ValidarCambioDePrecios(CadenaDeConexion,CodigoDeUsuario, PrecioActualSinImpuesto, cPrecioSinImpuesto);
                }
                if (bRetorno)
                {
                    if (ValidarCosto)
                    {
                        //OBTENEMOS EL COSTO
                        this.CostoDelArticulo(CadenaDeConexion,CodigoDeArticulo,UnidadMovimiento, iCodigoDeMoneda);
                    }
                }
                if (bRetorno)
                {
                    // This runs only when validation passed. It applies the system rounding
                    // settings to the prices computed above, and fails without a connection.
                    bRetorno = RecalcularPrecioPorParametros(CadenaDeConexion,CodigoDeArticulo,cPrecioSinImpuesto, cPrecioConImpuesto, ImpuestoEnImporte);
                }
                return bRetorno;
            }
            #endregion


            #region "PRECIO SIN IMPUESTO, CALCULAR IMPUESTOS"
            /// <summary>
            /// Recibe el precio sin impuesto y calcula el precio con impuesto.
            /// </summary>
            public decimal CalcularPrecioConImpuesto(string CadenaDeConexion,string CodigoDeArticulo, decimal PrecioNuevoSinImpuestos, decimal ImpuestoEnImporte)
            {
                decimal decResultado = 0;

                Boolean bPRI_GRAVABLE = false;
                decimal decIMPUESTO1 = 0;
                decimal decIMPUESTO2 = 0;
                decimal decCalculo = 0;

                PS_Articulos.Articulo oArticulo = new PS_Articulos.Articulo();
                oArticulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

                bPRI_GRAVABLE = oArticulo.Impuesto1Gravable;
                decIMPUESTO1 = oArticulo.PorcentajeImpuesto1;
                decIMPUESTO2 = oArticulo.PorcentajeImpuesto2;

                if (ImpuestoEnImporte > 0)
                {
                    decCalculo = PrecioNuevoSinImpuestos - ImpuestoEnImporte;
                    if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                    {
                        //CALCULAMOS EL IMPUESTO DEL PRECIO MAS EL IMPUESTO POR IMPORTE
                        //CALCULAMOS EL IMPUESTO GLOBAL
                        decCalculo = decCalculo * (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                    }
                    else
                    {
                        //CALCULAMOS EL IMPUESTO1
                        decCalculo = decCalculo * (1 + (decIMPUESTO1 / 100));
                        //CALCULAMOS EL IMPUESTO2
                        decCalculo = decCalculo * (1 + (decIMPUESTO2 / 100));
                    }
                    //SUMAMOS EL IMPUESTO
                    decCalculo = decCalculo + ImpuestoEnImporte;
                    //DEVOLVEMOS EL RESULTADO
                    cPrecioConImpuesto = decCalculo;
                    cPrecioSinImpuesto = PrecioNuevoSinImpuestos;
                    // The before-tax value is rebuilt from the price with tax by reversing the
                    // same formula, so it replaces the value from the line above. Without
                    // rounding, the result equals the input up to decimal precision.
                    cPrecioSinImpuesto = cPrecioConImpuesto - ImpuestoEnImporte;
                    if (decIMPUESTO1 + decIMPUESTO2 > 0)
                    {
                        if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                        {
                            //CALCULAMOS EL IMPUESTO GLOBAL
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                        }
                        else
                        {
                            //CALCULAMOS EL IMPUESTO2
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + (decIMPUESTO2 / 100));
                            //CALCULAMOS EL IMPUESTO1
                            cPrecioSinImpuesto = cPrecioSinImpuesto / (1 + (decIMPUESTO1 / 100));
                        }
                    }
                    //SUMAMOS EL IMPUESTO A EL PRECIO SIN IMPUESTO PARA QUE QUEDE CON IMPUESTO ENCIMA
                    cPrecioSinImpuesto = cPrecioSinImpuesto + ImpuestoEnImporte;
                }
                else
                {
                    //CALCULO NORMAL
                    //CALCULAMOS EL IMPUESTO SIGUIENDO LOS PARAMETROS
                    decCalculo = PrecioNuevoSinImpuestos;
                    if ((!bPRI_GRAVABLE) || (decIMPUESTO2 == 0))
                    {
                        //CALCULAMOS EL IMPUESTO GLOBAL
                        decCalculo = decCalculo * (1 + ((decIMPUESTO1 + decIMPUESTO2) / 100));
                    }
                    else
                    {
                        //CALCULAMOS EL IMPUESTO1
                        decCalculo = decCalculo * (1 + (decIMPUESTO1 / 100));
                        //CALCULAMOS EL IMPUESTO2
                        decCalculo = decCalculo * (1 + (decIMPUESTO2 / 100));
                    }
                    //DEVOLVEMOS EL RESULTADO
                    cPrecioConImpuesto = decCalculo;
                    cPrecioSinImpuesto = PrecioNuevoSinImpuestos;
                }
                // The returned value is the price with tax after the system rounding or
                // truncation, not the raw product computed above.
                RecalcularPrecioPorParametros(CadenaDeConexion,CodigoDeArticulo,cPrecioSinImpuesto, cPrecioConImpuesto, ImpuestoEnImporte);
                decResultado = cPrecioConImpuesto;

                return decResultado;
            }
            #endregion


        private void CalcularPreciosRecepcionPorUnidad(string CadenaDeConexion, ref string[,] ArregloArticulos)
        {
        }


        /// <summary>
        /// Returns false when the new price breaks the user's discount limit, when the user has no
        /// row, or when the connection fails.
        /// </summary>
        private Boolean ValidarCambioDePrecios(string CadenaDeConexion, string CodigoDeUsuario, decimal PrecioActual, decimal PrecioNuevo)
        {
            Boolean bRetorno = true;

            decimal decPrecioMinimo = 0;
            //SI EL PRECIO ES MENOR AL ACTUAL, VALIDAREMOS SI ES VALIDO EL DESCUENTO
            if (PrecioNuevo < PrecioActual)
            {
                //ABRIMOS CONEXION
                DbConnection oConn = null; oConn = PS_ConexionPrecioNet.Conexiones.Conexion(CadenaDeConexion);
                if (oConn == null || oConn.State == System.Data.ConnectionState.Closed)
                {
                    PoliticasPrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return false;
                }
                //OBTENEMOS EL MAXIMO DE DESCUENTO DEL USUARIO
                DataTable dtbUsuario = new DataTable();
                dtbUsuario = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU='" + TextoSql(CodigoDeUsuario) + "';");
                if (dtbUsuario.Rows.Count != 0)
                {
                    decimal decDescuentoUsuario = 0;
                    decDescuentoUsuario = Convert.ToDecimal(dtbUsuario.Rows[0]["MAX_DES"].ToString());
                    // A limit of 0 or less means the user may not discount at all.
                    if (decDescuentoUsuario > 0)
                    {
                        //OBTENEMOS EL PRECIO MINIMO
                        decPrecioMinimo = PrecioActual - (PrecioActual * (decDescuentoUsuario / 100));
                        //SI EL PRECIO MINIMO ES MAYOR AL DESEADO, NO SE PUEDE OTORGAR EL DESCUENTO
                        if (Math.Round(decPrecioMinimo, 2) > Math.Round(PrecioNuevo, 2))
                        {
                            PoliticasPrecios.sMensajeDevuelto = "El descuento es mayor al permitido";
                            bRetorno = false;
                        }
                    }
                    else
                    {
                        PoliticasPrecios.sMensajeDevuelto = "El usuario no puede otorgar descuentos";
                        bRetorno = false;
                    }
                }
                else
                {
                    PoliticasPrecios.sMensajeDevuelto = "No se encontró el usuario o la contraseña es incorrecta";
                    bRetorno = false;
                }
                
                dtbUsuario.Clear(); dtbUsuario.Dispose();

                //CERRAMOS CONEXION
                oConn.Close(); oConn.Dispose();
            }
            return bRetorno;
        }


        /// <summary>
        /// Sets CostoArticulo to the cost of the item in the given unit, converted by the rate of
        /// the given currency.
        /// </summary>
        private void CostoDelArticulo(string CadenaDeConexion,string CodigoDeArticulo,string Unidad, int Moneda)
        {
        
            //ABRIMOS CONEXION
            DbConnection oConn = null; oConn = PS_ConexionPrecioNet.Conexiones.Conexion(CadenaDeConexion);
            // On a connection failure, only the message is set and the cost keeps its previous
            // value. The caller carries on regardless.
            if (oConn == null || oConn.State == System.Data.ConnectionState.Closed)
            {
                PoliticasPrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return;
            }
            // With no cost row the cost is 0, not an earlier call's cost converted again.
            cCostoArticulo = 0;
            DataTable dtbCosto = new DataTable();
            dtbCosto = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT COS_UCO FROM tblUndCosPreArt WHERE (COD1_ART='" + TextoSql(CodigoDeArticulo) + "' AND COD_UND='" + TextoSql(Unidad) + "');");
            if (dtbCosto.Rows.Count != 0)
            {
                cCostoArticulo = Convert.ToDecimal(dtbCosto.Rows[0]["COS_UCO"].ToString());
            }
            dtbCosto.Clear();
            //CONVERTIMOS EL COSTO A LA MONEDA MONETARIA
            dtbCosto = PS_ConexionPrecioNet.Conexiones.DevuelveDataTable(oConn, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + Moneda + ";");
            if (dtbCosto.Rows.Count != 0)
            {
                cCostoArticulo = cCostoArticulo * Convert.ToDecimal(dtbCosto.Rows[0]["TIP_CAM"].ToString());
            }
            dtbCosto.Clear(); dtbCosto.Dispose();

            //CERRAMOS CONEXION
            oConn.Close(); oConn.Dispose();
        }


        /// <summary>
        /// Single quotes are doubled so the value can sit inside a quoted SQL literal; null becomes
        /// an empty string.
        /// </summary>
        private static string TextoSql(string Valor)
        {
            if (Valor == null)
                return "";
            return Valor.Replace("'", "''");
        }

    }
}
