/*
 * Works out the price to charge for a catalogue item, and its taxes, for a COM client. It loads
 * the item's definition and reads the price row for the item's unit. It then applies list prices,
 * a client discount, volume breaks and offers that are valid on the current day and time. Finally
 * it splits the chosen gross price into net price and taxes and runs a price-policy check. Every
 * result lives in static fields read through the properties, so all instances share one set of
 * results and each call overwrites what the previous call left.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using LansaNixDLL;
using PS_FormatosPreNet;
using PS_Articulos = PS_ArticulosNet;
using PS_ConexionPrecioNet;

namespace SolvaRia
{   
//ERROR_NOERROR            = 0            no error
//ERROR_ARTICULO_NO_EXISTE = 1            no se encontró el artículo en el catálogo de artículos
//ERROR_NO_HAY_CONEXION_DB = 1            no se pudo conectar a la base de datos
//ERROR_EVALUADOR          = 5            problema en la DLL Evaluadora
//ERROR_UNDMEDIDA_ARTICULO = 3            no se encontró la unidad base del artículo
//ERROR_UNDMEDIDA_INVENT   = 4            no se encontró la Unidad Inventariable
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class DevuelvePrecios
    {
        
            //'++ VARIABLES CONTENEDORAS PARA ACCESO A PROPIEDADES
            //--------------------------------------------------------------------
            private static bool bImpuestoGravable = false;
            /// <summary>
            /// Like every field in this block, these are static. All instances read and write the
            /// same values, including the instance DevuelvePrecio creates for its final tax step,
            /// so a property only reflects the most recent call that set it.
            /// </summary>
            private static bool bImpuesto1EsIntegrado = false;
            private static bool bImpuesto2EsIntegrado = false;
            private static bool bArticuloGeneraPuntos = false;
            private static bool bArticuloEstaOfertado = false;
            private static int iCodigoMonedaArticulo = 0;
            private static int iCodigoImpuesto1 = 0;
            private static int iCodigoImpuesto2 = 0;
            /// <summary>
            /// Filled only by DevuelvePrecio from PCIO_PUNTOS of the unit row; the other entry
            /// points leave whatever value was there before.
            /// </summary>
            private static int iPrecioEnPuntos = 0;
            /// <summary>
            /// Set by DevuelvePrecio from its quantity argument, once at the start and again after
            /// the tax step.
            /// </summary>
            private static decimal cCantidadArticulo = 0;
            /// <summary>
            /// Gross catalogue price before any list, client, volume or offer change.
            /// DevuelvePrecio and DevuelvePrecioDeOferta reset it to 0 first and use it as the base
            /// of the discount percentage.
            /// </summary>
            private static decimal cPrecioAntesOferta = 0;
            /// <summary>
            /// Final gross and net prices. CalculaPrecios_Impuestos or CalcularPrecioDeLista write
            /// them last, from the price-policy results, so they hold post-policy values.
            /// </summary>
            private static decimal cPrecioConImpuesto = 0;
            private static decimal cPrecioSinImpuesto = 0;
            /// <summary>
            /// Tax charged as a fixed amount rather than a percentage. The tax arithmetic subtracts
            /// it before applying the percentage rates and adds it back afterwards. It is set from
            /// IMPTO_IMP of the unit row and is also read by the static helpers, so it must be
            /// loaded before they run.
            /// </summary>
            private static decimal cImpuestoPorImporte = 0;

            /// <summary>
            /// Percentage by which the final gross price is below cPrecioAntesOferta, clamped at 0.
            /// When cPrecioAntesOferta is 0 it is not recomputed and keeps an earlier value.
            /// </summary>
            private static decimal cDescuentoAplicado = 0;
            /// <summary>
            /// Client discount percent. It is written when DevuelvePrecio ends up charging the
            /// client price and cleared when an offer wins, so on other paths it keeps an earlier
            /// value.
            /// </summary>
            private static decimal cDescuentoDelCliente = 0;
            private static decimal cPorcentajeImpuesto1 = 0;
            private static decimal cPorcentajeImpuesto2 = 0;
            /// <summary>
            /// The pricing methods multiply every price and cost they read from tblUndCosPreArt,
            /// tblPrecios and tblPrecVolum by this rate. For example, a stored 10.00 at a rate of
            /// 18.5 becomes 185.00, and a rate of 0 turns every price into 0.
            /// </summary>
            private static decimal cTipoDeCambioArticulo = 0;
            private static decimal cCostoPromedio = 0;
            /// <summary>
            /// Tax amounts from the last CalculaPrecios_Impuestos run, rounded to 4 decimals. They
            /// are zeroed before each recomputation.
            /// </summary>
            private static decimal cImpuestoRegistrado1 = 0;
            private static decimal cImpuestoRegistrado2 = 0;
            /// <summary>
            /// Break quantity of the volume price that DevuelvePrecio charged; 0 when the client
            /// price won.
            /// </summary>
            private static decimal cCantidadPorVolumen = 0;
            /// <summary>
            /// Last error or warning text. DevuelvePrecio clears it at the start, but the other
            /// entry points only overwrite it, so it can still hold text from an earlier call.
            /// </summary>
            private static string sMensajeDevuelto;
            private static string sCodigo1Articulo;
            private static string sDescripcion1Articulo;
            /// <summary>
            /// Unit the last price was resolved for. When the caller passed no unit, it is filled
            /// from the unit row that was found.
            /// </summary>
            private static string sUnidadActual;
            /// <summary>
            /// Key of the offer whose price was taken, or empty. CalcularPrecioDeOferta clears it
            /// first and then sets it to the cheapest matching offer.
            /// </summary>
            private static string sCodigoOferta;

            /// <summary>
            /// Exposes bImpuestoGravable, the flag that switches the tax arithmetic to compounding.
            /// When it is true and the second rate is non-zero, the second tax is charged on net
            /// price plus first tax.
            /// </summary>
            public bool Impuesto1Gravable
            {
                get
                {
                    return bImpuestoGravable;
                }
            }

            /// <summary>
            /// Written by CalcularPrecioDeOferta and possibly cleared again by the caller's price
            /// choice. It is only true when a promotional price was the one charged.
            /// </summary>
            public bool ArticuloEstaOfertado
            {
                get
                {
                    return DevuelvePrecios.bArticuloEstaOfertado;
                }
            }

            public bool ArticuloGeneraPuntos
            {
                get
                {
                    return bArticuloGeneraPuntos;
                }
            }
            public bool Impuesto1EsIntegrado
            {
                get
                {
                    return bImpuesto1EsIntegrado;
                }
            }
            public bool Impuesto2EsIntegrado
            {
                get
                {
                    return bImpuesto2EsIntegrado;
                }
            }

            public int CodigoMonedaArticulo
            {
                get
                {
                    return iCodigoMonedaArticulo;
                }
            }

            public int PrecioEnPuntos
            {
                get
                {
                    return iPrecioEnPuntos;
                }
            }

            public int CodigoDeImpuesto1
            {
                get
                {
                    return iCodigoImpuesto1;
                }
            }
            public int CodigoDeImpuesto2
            {
                get
                {
                    return iCodigoImpuesto2;
                }
            }
            public decimal CantidadDelArticulo
            {
                get
                {
                    return DevuelvePrecios.cCantidadArticulo;
                }
            }

            public decimal PrecioAntesDeOferta
            {
                get
                {
                    return DevuelvePrecios.cPrecioAntesOferta;
                }
            }
            public decimal PrecioConImpuestos
            {
                get
                {
                    return cPrecioConImpuesto;
                }
            }
            public decimal PrecioSinImpuestos
            {
                get
                {
                    return DevuelvePrecios.cPrecioSinImpuesto;
                }
            }
            public decimal CantidadPorVolumen
            {
                get
                {
                    return DevuelvePrecios.cCantidadPorVolumen;
                }
            }
            public decimal CostoPromedio
            {
                get
                {
                    return cCostoPromedio;
                }
            }
            public decimal ImpuestoEnImporte
            {
                get
                {
                    return cImpuestoPorImporte;
                }
            }
            public decimal DescuentoAplicadoAlPrecio
            {
                get
                {
                    return cDescuentoAplicado;
                }
            }
            public decimal DescuentoDelCliente
            {
                get
                {
                    return cDescuentoDelCliente;
                }
            }
            public decimal PorcentajeImpuesto1
            {
                get
                {
                    return cPorcentajeImpuesto1;
                }
            }
            public decimal PorcentajeImpuesto2
            {
                get
                {
                    return cPorcentajeImpuesto2;
                }
            }
            public decimal TipoDeCambioArticulo
            {
                get
                {
                    return cTipoDeCambioArticulo;
                }
            }
            public decimal ImpuestoRegistrado1
            {
                get
                {
                    return cImpuestoRegistrado1;
                }
            }
            public decimal ImpuestoRegistrado2
            {
                get
                {
                    return cImpuestoRegistrado2;
                }
            }
            /// <summary>
            /// Main code of the last item loaded, which may differ from the code the caller passed
            /// in.
            /// </summary>
            public string Codigo1Articulo
            {
                get
                {
                    return DevuelvePrecios.sCodigo1Articulo;
                }
            }

            public string Descripcion1Articulo
            {
                get
                {
                    return sDescripcion1Articulo;
                }
            }
            /// <summary>
            /// Static, so COM clients cannot reach it through the class interface; .NET callers
            /// read it as DevuelvePrecios.UnidadActual.
            /// </summary>
            public static string UnidadActual
            {
                get
                {
                    return sUnidadActual;
                }
            }
            public string OfertaAplicada
            {
                get
                {
                    return sCodigoOferta;
                }
            }
            /// <summary>
            /// Static like UnidadActual and outside the COM class interface, yet it is the only
            /// channel for failure text from every method.
            /// </summary>
            public static string MensajeDevuelto
            {
                get
                {
                    return sMensajeDevuelto;
                }
            }

            /// <summary>
            /// Prices an item from its stored unit row and, for lists above 1, from tblPrecios,
            /// then splits the gross price into net price and taxes. Returns false when the item is
            /// not defined or a connection fails, with the reason in MensajeDevuelto. Otherwise it
            /// returns true, whatever the price policy reports. A positive
            /// PrecioModificadoConImpuesto replaces the stored gross price and suppresses the list
            /// lookup, and top-up items skip the list step.
            /// </summary>
            public bool DevuelvePrecioDeListaGrabado(string CadenaDeConexion, string CodigoDeArticulo, int CodigoDeLista, string UnidadDeSalida, decimal PrecioModificadoConImpuesto)
            {
                bool lRes;
                bool lOk;
                bool lEsRecarga;
                decimal cPrecioLista;
                decimal cPrecioConImpto;
                string sConsulta;
                string sCodigo1;
                string sUnidadConsulta;
                string UnidadInventariableArticulo;
                string UnidadBaseDelArticuloCapturado;
                lRes = false;
                lOk = false;
                lEsRecarga = false;
                cPrecioLista = 0;
                cPrecioConImpto = 0;
                sCodigo1 = "";
                UnidadInventariableArticulo = "";
                UnidadBaseDelArticuloCapturado = "";
                // Cleared first so that a failed call reports no tax amounts from an earlier call;
                // CalculaPrecios_Impuestos refills them.
                cImpuestoRegistrado1 = 0;
                cImpuestoRegistrado2 = 0;

                var Articulo = new PS_Articulos.Articulo();

                // CodigoDeArticulo goes by reference and may be changed by the call. The queries
                // below use CodigoPrincipalArticulo instead.
                lOk = Articulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);
                if (lOk != true)
                {
                    DevuelvePrecios.sMensajeDevuelto = Articulo.MensajeDevuelto;
                    return lRes;
                }

                // Read before the item object is dropped; it decides the early return after the
                // unit row is read.
                lEsRecarga = Articulo.EsRecargaDeTiempoAire;
                sCodigo1 = Articulo.CodigoPrincipalArticulo;
                sCodigo1Articulo = sCodigo1;
                sDescripcion1Articulo = Articulo.Descripcion1Articulo;
                UnidadBaseDelArticuloCapturado = Articulo.UnidadBaseArticulo;
                UnidadInventariableArticulo = Articulo.UnidadCodigoArticulo;
                cTipoDeCambioArticulo = Articulo.TipoDeCambio;
                iCodigoMonedaArticulo = Articulo.CodigoDeMoneda;
                iCodigoImpuesto1 = Articulo.CodigoImpuesto1;
                iCodigoImpuesto2 = Articulo.CodigoImpuesto2;
                cPorcentajeImpuesto1 = Articulo.PorcentajeImpuesto1;
                cPorcentajeImpuesto2 = Articulo.PorcentajeImpuesto2;
                bImpuestoGravable = Articulo.Impuesto1Gravable;
                bImpuesto1EsIntegrado = Articulo.Impuesto1Integrado;
                bImpuesto2EsIntegrado = Articulo.Impuesto2Integrado;
                bArticuloGeneraPuntos = Articulo.ArticuloGeneraPuntos;
                Articulo = null;

                
                System.Data.Common.DbConnection conexionDB = null;
                conexionDB = Conexiones.Conexion(CadenaDeConexion);
                // A null or closed connection ends the call with false and a message.
                if (conexionDB == null || conexionDB.State == System.Data.ConnectionState.Closed)
                {
                    DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return lRes;
                }
                // Unit choice: the caller's unit, else the item's inventory unit, else its base
                // unit. For example, an empty UnidadDeSalida with inventory unit BOX queries the
                // BOX row.
                sUnidadConsulta = UnidadDeSalida;
                if (sUnidadConsulta.Length == 0)
                {
                    //usaremos la unidad inventariable
                    sUnidadConsulta = UnidadInventariableArticulo;
                    if(sUnidadConsulta.Length == 0)
                    {
                        //siempre debe haber Unidad inventariable, si no, usaremos la unidad base
                        sUnidadConsulta = UnidadBaseDelArticuloCapturado;
                    }
                }
                //tenemos que restructurar la consulta
                //buscaremos la equivalencia necesaria
                sConsulta = "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP FROM tblUndCosPreArt WHERE ((COD1_ART=@p0) AND COD_UND=@p1)";

                System.Data.DataTable tuplaUndCosPrec = new System.Data.DataTable();
                tuplaUndCosPrec = ConsultaTabla(conexionDB, sConsulta, sCodigo1, sUnidadConsulta);
                // With no matching row, the list and gross prices stay 0, while
                // cImpuestoPorImporte and cCostoPromedio keep whatever an earlier call left.
                if (tuplaUndCosPrec.Rows.Count != 0)
                {
                    cPrecioLista = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["PRE_UND"].ToString())*cTipoDeCambioArticulo;
                    cPrecioConImpto = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["PRE_IVA"].ToString())*cTipoDeCambioArticulo;
                    cImpuestoPorImporte = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["IMPTO_IMP"].ToString()) * cTipoDeCambioArticulo;
                    cCostoPromedio = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["COS_PRO"].ToString())*cTipoDeCambioArticulo;
                    // When the unit came from the item rather than the caller, the row's unit code
                    // becomes the output unit. sUnidadActual and the list lookup then use it.
                    if (UnidadDeSalida.Length == 0)
                        UnidadDeSalida = tuplaUndCosPrec.Rows[0]["COD_UND"].ToString();
                }
                tuplaUndCosPrec.Dispose();

                //determinar si el precio con impuesto fue modificado por servicios de politica de precios
                if(PrecioModificadoConImpuesto > 0)
                    cPrecioConImpto = PrecioModificadoConImpuesto;

                //este parámetro se necesitará para cuando el código del artículo llega con unidad
                //en esos casos hay que reemplazar el parámetro de unidad de salida que viene en 
                //blanco por la unidad que se parseó de código de artículo original que incluía la
                //unidad de salida
                sUnidadActual = UnidadDeSalida;
                // The first connection is closed before the top-up check; the list lookup below
                // opens a fresh one.
                conexionDB.Close();
                conexionDB.Dispose();

                // Top-ups are priced from the stored gross price alone and return true even when
                // the policy check fails.
                if(lEsRecarga == true)
                {
                    CalculaPrecios_Impuestos(CadenaDeConexion, sCodigo1, cPrecioConImpto, cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable, bImpuesto1EsIntegrado, bImpuesto2EsIntegrado);
                    return true;
                }

                // List 1 and below are the catalogue itself, so only higher lists are looked up,
                // and only when no policy gross price was given.
                if(CodigoDeLista > 1 && PrecioModificadoConImpuesto <= 0)
                {
                    // A second connection is needed because the first one was already closed;
                    // failing to open it returns false before any tax step.
                    System.Data.Common.DbConnection conexionDB2 = null;
                    conexionDB2 = Conexiones.Conexion(CadenaDeConexion);
                    if (conexionDB2 == null || conexionDB2.State == System.Data.ConnectionState.Closed)
                    {
                        DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                        return lRes;
                    }
                    // Only cPrecioConImpto is carried on. cPrecioLista is updated alongside it,
                    // but the tax step derives the net price again from the gross one.
                    DevuelvePrecioDeLista(conexionDB2, sCodigo1, UnidadDeSalida, CodigoDeLista, ref cPrecioLista, ref cPrecioConImpto, cTipoDeCambioArticulo);
                    conexionDB2.Close();
                    conexionDB2.Dispose();
                }
                
                // The policy result is not passed on; lRes becomes true once the tax step has run.
                CalculaPrecios_Impuestos(CadenaDeConexion, sCodigo1, cPrecioConImpto, cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable, bImpuesto1EsIntegrado, bImpuesto2EsIntegrado);
                lRes = true;

                return lRes;
            }

            /// <summary>
            /// Shorthand for the full overload with both tax codes at -1, which makes the policy
            /// check use the item code instead of explicit tax codes.
            /// </summary>
            public bool CalculaPrecios_Impuestos(string CadenaDeConexion, string CodigoDeArticulo, decimal PrecioFijoConImpuesto, decimal ImpuestoPorImporte, decimal PorcentajeImpto1, decimal PorcentajeImpto2, bool Impto1Gravable, bool Impto1Integrado, bool Impto2Integrado)
            {
                bool lRes = false;
                lRes = CalculaPrecios_Impuestos(CadenaDeConexion, CodigoDeArticulo, PrecioFijoConImpuesto, ImpuestoPorImporte, PorcentajeImpto1, PorcentajeImpto2, Impto1Gravable, Impto1Integrado, Impto2Integrado, -1, -1); 
                return lRes;
            }

            /// <summary>
            /// Splits a gross price into a net price and two percentage taxes, then lets the price
            /// policy adjust the result. The fixed tax is taken off before the split and added back
            /// to both prices afterwards. The rates and flags passed in are also stored in the
            /// shared fields, replacing what the item load set. The final net, gross and fixed-tax
            /// values come from PoliticasPrecios whether or not its check succeeded, and the return
            /// value is that check's result.
            /// </summary>
            public bool CalculaPrecios_Impuestos(string CadenaDeConexion, string CodigoDeArticulo, decimal PrecioFijoConImpuesto, decimal ImpuestoPorImporte, decimal PorcentajeImpto1, decimal PorcentajeImpto2, bool Impto1Gravable, bool Impto1Integrado, bool Impto2Integrado, int CodImpuesto1, int CodImpuesto2)
            {
                bool lRes;
                decimal cImpto1;
                decimal cImpto2;
                decimal PrecioConImpt;
                var PoliticasPrecios = new PoliticasPrecios();
                decimal cPorcentaje1;
                decimal cPorcentaje2;
                lRes = false;
                cImpto1 = 0;
                cImpto2 = 0;
                

                cImpuestoRegistrado1 = 0;
                cImpuestoRegistrado2 = 0;
                cPorcentajeImpuesto1 = PorcentajeImpto1;
                cPorcentajeImpuesto2 = PorcentajeImpto2;
                bImpuestoGravable = Impto1Gravable;
                bImpuesto1EsIntegrado = Impto1Integrado;
                bImpuesto2EsIntegrado = Impto2Integrado;
                PrecioConImpt = PrecioFijoConImpuesto;

                //calcular nuevo precio sin impuesto
                //calcular los dos impuestos sin usar la DLL Evaluadora
                cPorcentaje1 = cPorcentajeImpuesto1 / 100;
                cPorcentaje2 = cPorcentajeImpuesto2 / 100;
                PrecioConImpt = PrecioConImpt - ImpuestoPorImporte;
                //caso 1: No es gravable
                if (bImpuestoGravable == false || cPorcentaje2 == 0)
                {
                    // Non-compounding case: both rates apply to the net price. For example, gross
                    // 116, no fixed tax, rates 16 and 0 give net 116 / 1.16 = 100, tax1 16 and
                    // tax2 0. Each step rounds to 4 decimals, so net plus taxes can differ from
                    // the gross by a few ten-thousandths.
                    cPrecioSinImpuesto = System.Math.Round(PrecioConImpt / (1 + cPorcentaje1 + cPorcentaje2), 4);
                    cImpto2 = System.Math.Round(cPrecioSinImpuesto * cPorcentaje2, 4);
                    cImpto1 = System.Math.Round(cPrecioSinImpuesto * cPorcentaje1, 4);
                }
                else
                {
                    // Compounding case: the second tax is charged on net plus first tax, so it is
                    // removed first. For example, gross 125.28 with rates 16 and 8: 125.28 / 1.08
                    // = 116, then 116 / 1.16 = 100, so tax1 is 16 and tax2 is 116 × 0.08 = 9.28.
                    cPrecioSinImpuesto = System.Math.Round(PrecioConImpt / (1 + cPorcentaje2), 4);
                    cPrecioSinImpuesto = System.Math.Round(cPrecioSinImpuesto / (1 + cPorcentaje1), 4);
                    cImpto1 = System.Math.Round(cPrecioSinImpuesto * cPorcentaje1, 4);
                    cImpto2 = System.Math.Round((cPrecioSinImpuesto + cImpto1) * cPorcentaje2, 4);
                }

                cImpuestoRegistrado1 = cImpto1;
                cImpuestoRegistrado2 = cImpto2;

                // Adding the fixed tax back means the net price sent to the policy includes it.
                // For example, gross 126 with fixed tax 10 and rate 16: (126 − 10) / 1.16 = 100,
                // so net 110 is sent.
                PrecioConImpt = PrecioConImpt + ImpuestoPorImporte;
                cPrecioSinImpuesto += ImpuestoPorImporte;

                //
                //'++ AHORA VOLVEMOS A INVOCAR A LA POLITICA DE PRECIO PARA VERIFICAR 
                //'++ QUE EL PRECIO ESTÉ EN EL RANGO ADMITIDO
                //'++ ESTA CHECADA LA VOLVEREMOS A HACER SI EL PRECIO ES MODIFICADO POR OFERTA O LISTA DE 
                //'++ PRECIOS
                //'++ June 18/2018 --ADDED PARAMETERS FOR TAX TYPES
                if (CodImpuesto1 == -1 || CodImpuesto2 == -1)
                {
                    // If either code is -1, the overload keyed by item code is used; otherwise
                    // both tax codes are passed instead of the item code.
                    lRes = PoliticasPrecios.RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, PrecioConImpt, ImpuestoPorImporte);
                }
                else
                {
                    lRes = PoliticasPrecios.RecalcularPrecioPorParametros(CadenaDeConexion, cPrecioSinImpuesto, PrecioConImpt, ImpuestoPorImporte, CodImpuesto1, CodImpuesto2);
                }
                    
                // Results are taken from the policy object even when lRes is false.
                cPrecioSinImpuesto = PoliticasPrecios.PrecioSinImpuesto;
                cPrecioConImpuesto = PoliticasPrecios.PrecioConImpuesto;
                cImpuestoPorImporte = PoliticasPrecios.ImpuestoEnImporte;
                PoliticasPrecios = null;

                return lRes;
            }

            /// <summary>
            /// Same as the full call with no unit, which then takes the base unit.
            /// </summary>
            public bool DevuelvePrecioDeOferta(string CadenaDeConexion, string CodigoDeArticulo,  string OfertaActiva, string CodigoDeCliente)
            {
                bool lRes = false;
                lRes = DevuelvePrecioDeOferta(CadenaDeConexion, CodigoDeArticulo, OfertaActiva, CodigoDeCliente, "");
                return lRes; 
            }

            /// <summary>
            /// Prices an item at one offer (OfertaActiva) or, when that is empty, at the cheapest
            /// offer valid now for the client with quantity 1. Returns true only when an offer
            /// applied, after splitting the offer price into net and taxes. Returns false when no
            /// offer matched, the item is undefined or a connection failed. Top-up items return
            /// true at the catalogue price without looking at offers.
            /// </summary>
            public bool DevuelvePrecioDeOferta(string CadenaDeConexion, string CodigoDeArticulo, string OfertaActiva, string CodigoDeCliente, string UnidadDeSalida)
            {
                bool lRes = false;
                bool lOk;
                bool lEsRecarga;
                byte bManejadorBaseDatos = 0;
                decimal cMargenArticulo = 0;
                decimal cPrecioSinImpto = 0;
                decimal cPrecioConImpto = 0;
                decimal cPrecioOfer1 = 0;
                decimal cPrecioOfer2 = 0;
                string sEquivalenciaUnidad = "";
                DateTime dFechaUltimaCompra = new DateTime();
                DateTime dFechaCambioPrecio = new DateTime();
                DateTime dFechaAlta = new DateTime();

                //   Parámetros Evaluador
                string PorcImpto1 = "I1";
                //   cPorcImpuesto1 valores del artículo
                string PorcImpto2 = "I2";
                //   cPorcImpuesto2
                string Margen = "MU";
                string MonedaArticulo = "MB";
                string FUCosto = "FUCA";
                string FUPCambio = "FUCP";
                string FechaAlta = "FAA";
                string Precio1 = "PL";
                string Precio2 = "PI";
                string DCosPromedio = "CP";
                string DCosRepos = "CR";
                string CUCosto = "CUC";

                string sPorcImpuesto1 = "";
                string sPorcImpuesto2 = "";
                string sMargeArticulo = "";
                string sMonedaArticulo = "";
                string sEvaPrecio1_f = "";
                string sEvaPrecio2_f = "";
                string sEvaDCosPromedio = "";
                string sEvaDCostoComp = "";
                string sEvaDCosRepos = "";
                string sEvaFecha;


                //inicializar variable
                cPrecioAntesOferta = 0;
                bArticuloEstaOfertado = false;

                PS_Articulos.Articulo Articulo = new PS_Articulos.Articulo();
                // On failure the message is stored, but the item fields are still copied below;
                // the call only returns at the lOk check that follows them.
                lOk = Articulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);
                if (lOk == false)
                    DevuelvePrecios.sMensajeDevuelto = Articulo.MensajeDevuelto;

                lEsRecarga = Articulo.EsRecargaDeTiempoAire;
                sCodigo1Articulo = Articulo.CodigoPrincipalArticulo;
                sDescripcion1Articulo = Articulo.Descripcion1Articulo;
                cTipoDeCambioArticulo = Articulo.TipoDeCambio;
                iCodigoMonedaArticulo = Articulo.CodigoDeMoneda;
                cMargenArticulo = Articulo.MargenDeUtilidad;
                cPorcentajeImpuesto1 = Articulo.PorcentajeImpuesto1;
                cPorcentajeImpuesto2 = Articulo.PorcentajeImpuesto2;
                bImpuestoGravable = Articulo.Impuesto1Gravable;
                bImpuesto1EsIntegrado = Articulo.Impuesto1Integrado;
                bImpuesto2EsIntegrado = Articulo.Impuesto2Integrado;
                bArticuloGeneraPuntos = Articulo.ArticuloGeneraPuntos;
                dFechaUltimaCompra = Articulo.FechaDeUltimaCompra;
                dFechaAlta = Articulo.FechaDeAlta;
                dFechaCambioPrecio = Articulo.FechaDeCambioDePrecio;
                Articulo = null;

                // Rates, margin and currency are turned into evaluator text with Convert.ToString,
                // which formats with the current culture.
                sPorcImpuesto1 = Convert.ToString(cPorcentajeImpuesto1);
                sPorcImpuesto2 = Convert.ToString(cPorcentajeImpuesto2);
                sMargeArticulo = Convert.ToString(cMargenArticulo);
                sMonedaArticulo = Convert.ToString(iCodigoMonedaArticulo);

                if (lOk == false) return lRes;

                System.Data.Common.DbConnection conexionDB = null;
                conexionDB = Conexiones.Conexion(CadenaDeConexion);
                if (conexionDB == null || conexionDB.State == System.Data.ConnectionState.Closed)
                {
                    DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return lRes;
                }

                //tenemos que restructurar la consulta
                //buscaremos la equivalencia necesaria
                string sConsulta = "";

                string[] aParametros;

                // With no unit, the row whose EQV_UND is 1 is taken, and its unit code then
                // becomes the output unit.
                if (UnidadDeSalida.Length == 0)
                {
                    sConsulta = "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP FROM tblUndCosPreArt WHERE ((COD1_ART=@p0) AND EQV_UND=1);";
                    aParametros = new string[] { sCodigo1Articulo };
                } else {
                    sConsulta = "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP FROM tblUndCosPreArt WHERE ((COD1_ART=@p0) AND COD_UND=@p1);";
                    aParametros = new string[] { sCodigo1Articulo, UnidadDeSalida };
                }

                System.Data.DataTable tuplaUndCosPrec = new System.Data.DataTable();
                tuplaUndCosPrec = ConsultaTabla(conexionDB, sConsulta, aParametros);
                if (tuplaUndCosPrec.Rows.Count != 0)
                {
                    cPrecioSinImpto = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["PRE_UND"].ToString())*cTipoDeCambioArticulo;
                    cPrecioConImpto = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["PRE_IVA"].ToString())* cTipoDeCambioArticulo;
                    cImpuestoPorImporte = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["IMPTO_IMP"].ToString()) * cTipoDeCambioArticulo;
                    cCostoPromedio = Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["COS_PRO"].ToString())*cTipoDeCambioArticulo;
                    // A NULL cost is DBNull in the row and goes to the evaluator as 0.
                    if (tuplaUndCosPrec.Rows[0]["COS_REP"] != DBNull.Value)
                        sEvaDCosRepos = Convert.ToString(Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["COS_REP"].ToString()) * cTipoDeCambioArticulo);
                    else
                        sEvaDCosRepos = "0";

                    if (tuplaUndCosPrec.Rows[0]["COS_UCO"] != DBNull.Value)
                        sEvaDCostoComp = Convert.ToString(Convert.ToDecimal(tuplaUndCosPrec.Rows[0]["COS_UCO"].ToString()) * cTipoDeCambioArticulo);
                    else
                        sEvaDCostoComp = "0";

                    if (UnidadDeSalida.Length == 0)
                        UnidadDeSalida = tuplaUndCosPrec.Rows[0]["COD_UND"].ToString();

                    // The equivalence is kept as text for CalcularPrecioDeOferta, which truncates
                    // it to match limit rows. With no row it stays empty and counts as 0 there.
                    sEquivalenciaUnidad = tuplaUndCosPrec.Rows[0]["EQV_UND"].ToString();
                }
                
                tuplaUndCosPrec.Dispose();
                conexionDB.Close();
                conexionDB.Dispose();

                // Captured after the unit row is read, so a missing row gives 0 and disables the
                // discount percentage below.
                cPrecioAntesOferta = cPrecioConImpto;

                //este parámetro se necesitará para cuando el código del artículo llega con unidad
                //en esos casos hay que reemplazar el parámetro de unidad de salida que viene en 
                //blanco por la unidad que se parseó de código de artículo original que incluía la
                //unidad de salida
                sUnidadActual = UnidadDeSalida;

                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                //++ CONFIGURACION EVALUADOR PARA OBTENER PRECIO SIN IMPUESTO
                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                LansaNix OprEvaluador = new LansaNix();

                // EvalInicia comes before any symbol is set. Each EvalModificarSimbolo call then
                // pairs a symbol name with its value text, and the same evaluator is handed to
                // CalcularPrecioDeOferta so offer formulas see these values.
                OprEvaluador.EvalInicia();
                OprEvaluador.EvalModificarSimbolo(ref PorcImpto1, ref sPorcImpuesto1);
                OprEvaluador.EvalModificarSimbolo(ref PorcImpto2, ref sPorcImpuesto2);
                OprEvaluador.EvalModificarSimbolo(ref Margen, ref sMargeArticulo);
                OprEvaluador.EvalModificarSimbolo(ref MonedaArticulo, ref sMonedaArticulo);
                // Dates go to the evaluator as OLE Automation day numbers, the same form ConvFecha
                // gives date literals inside formulas, so the two can be compared.
                sEvaFecha = dFechaUltimaCompra.ToOADate().ToString();
                OprEvaluador.EvalModificarSimbolo(ref FUCosto, ref sEvaFecha);
                sEvaFecha = dFechaCambioPrecio.ToOADate().ToString();
                OprEvaluador.EvalModificarSimbolo(ref FUPCambio, ref sEvaFecha);
                sEvaFecha = dFechaAlta.ToOADate().ToString();
                OprEvaluador.EvalModificarSimbolo(ref FechaAlta, ref sEvaFecha);

                // PL carries the gross price when the item has a fixed tax and the net price
                // otherwise; PI always carries the gross price.
                if (cImpuestoPorImporte > 0)
                    sEvaPrecio1_f = cPrecioConImpto.ToString();
                else
                    sEvaPrecio1_f = cPrecioSinImpto.ToString();

                sEvaPrecio2_f = Convert.ToString(cPrecioConImpto);

                sEvaDCosPromedio = cCostoPromedio.ToString();
                OprEvaluador.EvalModificarSimbolo(ref Precio1, ref sEvaPrecio1_f);
                OprEvaluador.EvalModificarSimbolo(ref Precio2, ref sEvaPrecio2_f);
                OprEvaluador.EvalModificarSimbolo(ref DCosPromedio, ref sEvaDCosPromedio);
                OprEvaluador.EvalModificarSimbolo(ref DCosRepos, ref sEvaDCosRepos);
                OprEvaluador.EvalModificarSimbolo(ref CUCosto, ref sEvaDCostoComp);

                // Top-ups stop before the offer search and are priced at the catalogue gross
                // price; true is returned whatever the policy reports.
                if (lEsRecarga == true)
                {
                    CalculaPrecios_Impuestos(CadenaDeConexion, sCodigo1Articulo, cPrecioConImpto, cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable, bImpuesto1EsIntegrado, bImpuesto2EsIntegrado);
                    return true;
                }

                // These inputs do not affect the outcome, because CalcularPrecioDeOferta zeroes
                // both and fills them only from a matching offer.
                cPrecioOfer1 = cPrecioSinImpto;
                cPrecioOfer2 = cPrecioSinImpto;

                System.Data.Common.DbConnection conexionDB2 = null;
                conexionDB2 = Conexiones.Conexion(CadenaDeConexion);
                // The manager code chooses which SQL dialect the offer query is written in.
                bManejadorBaseDatos = Conexiones.DevuelveManejadorBaseDeDatos(CadenaDeConexion);
                if (conexionDB2 == null || conexionDB2.State == System.Data.ConnectionState.Closed)
                {
                    DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return lRes;
                }
                bool bErrorProc;
                // Quantity 1 and nothing on other lines means any positive offer limit lets the
                // offer through. An empty OfertaActiva searches all offers for the item.
                bErrorProc = CalcularPrecioDeOferta(conexionDB2, bManejadorBaseDatos, OprEvaluador, CodigoDeCliente, sCodigo1Articulo, 1, UnidadDeSalida, sEquivalenciaUnidad, 0, ref cPrecioOfer1, ref cPrecioOfer2, OfertaActiva);
                conexionDB2.Close();
                conexionDB2.Dispose();

                OprEvaluador = null;
                if (bErrorProc == false)
                {
                    return false;
                }

                // The offered flag is written by CalcularPrecioDeOferta, so false here means no
                // offer matched.
                if(bArticuloEstaOfertado == false)
                {
                    return false;
                }
                else {
                    // A zero offer net price keeps the catalogue prices, so the discount below
                    // comes out as 0.
                    if (cPrecioOfer1 > 0)
                    {
                        //++ OFER1 es precio x item
                        cPrecioSinImpto = cPrecioOfer1;
                        cPrecioConImpto = cPrecioOfer2;
                    }
                        
                    //++ CALCULAMOS EL PORCENTAJE DE DESCUENTO
                    if (cPrecioAntesOferta != 0) {
                        // For example, catalogue gross 116 and offer gross 104.40 give (116 −
                        // 104.40) × 100 / 116 = 10.
                        cDescuentoAplicado = (cPrecioAntesOferta-cPrecioConImpto) * 100 / cPrecioAntesOferta;
                    }
                    
                    if( cDescuentoAplicado < 0)
                        cDescuentoAplicado = 0;

                    // Here the caller's code, as returned through the reference parameter of
                    // DefinicionArticulo, goes to the policy check, whereas the top-up path passes
                    // the main code.
                    CalculaPrecios_Impuestos(CadenaDeConexion, CodigoDeArticulo, cPrecioConImpto, cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable, bImpuesto1EsIntegrado, bImpuesto2EsIntegrado);
                    lRes = true;
                }
    
                return lRes;
           }

            //************************************************
            //++ Función: DevuelvePrecio
            //++ Descripcion: Devuelve los precios de cualquier artículo del catálogo
            //**************************************************
            public byte DevuelvePrecio(string CadenaDeConexion, ref string CodigoDeCliente, string CodigoDeArticulo, string UnidadSalida, int CodListaPrecios)
            {
                // Prices one unit with nothing on other lines and returns the same codes as the
                // full overload.
                byte bResError;
                bResError = 0;
                bResError = DevuelvePrecio(CadenaDeConexion, ref CodigoDeCliente, CodigoDeArticulo, 1, UnidadSalida, CodListaPrecios, 0, true, false);
                return bResError;
            }

            //************************************************
            //++ Función: DevuelvePrecio
            //++ Descripcion: Devuelve los precios de cualquier artículo del catálogo
            //**************************************************        
            public byte DevuelvePrecio(string CadenaDeConexion, ref string CodigoDeCliente, string CodigoDeArticulo, decimal CantidadDeArticulo, 
                                        string UnidadSalida, int CodListaPrecios, decimal SumaArticuloEnOtrasPartidas, bool LlamadoDesdeChecador)
            {
                // Forwards to the full overload with false for AplicarOfertas.
                byte bResError;
                bResError = 0;
                bResError = DevuelvePrecio(CadenaDeConexion, ref CodigoDeCliente, CodigoDeArticulo, CantidadDeArticulo, UnidadSalida, CodListaPrecios, SumaArticuloEnOtrasPartidas, LlamadoDesdeChecador, false);
                return bResError;
            }

            //************************************************
            //++ Función: DevuelvePrecio
            //++ Descripcion: Devuelve los precios de cualquier artículo del catálogo
            //**************************************************        
            public byte DevuelvePrecio(string CadenaDeConexion, ref string CodigoDeCliente, string CodigoDeArticulo, decimal CantidadDeArticulo,
                                        string UnidadSalida, int CodListaPrecios, decimal SumaArticuloEnOtrasPartidas, bool LlamadoDesdeChecador, 
                                        bool AplicarOfertas)
            {
                // Main pricing path. Returns 0 on success; 1 when the item is not found or no
                // connection opens; 3 when no output unit can be found; 4 when the item has no row
                // for the unit; 5 when the offer step reports failure. MensajeDevuelto carries the
                // text. On success, the charged price is chosen among list, client, volume and
                // offer candidates by the rules below, then split into net and taxes and checked
                // against the price policy. An empty client code is replaced with PUBLIC and
                // returned through the reference parameter.
                byte bResError = 0;
                bool lOk;
                bool b_RecargaTiempoAire;
                // 4 is only a starting value; it is replaced by the connection's manager code
                // before the offer query, the only place that reads it.
                byte bManejadorBaseDatos = 4;  
                decimal cPrecioSinImpto = 0, cPrecioConImpto = 0;
                decimal cPrecioOfer1 = 0, cPrecioOfer2 = 0;
                decimal cPrecioVolum = 0, cPrecioVolum2 = 0;
                decimal cMargenArticulo = 0;
                decimal cPrecioLista = 0;
                decimal cPrecioListaConImp = 0;
                decimal cPrecioCliente = 0, cPrecioClienteConImp = 0;
                decimal cDescuentoCliente = 0;
                decimal cPrecioElegido = 0, cPrecioElegidoConImp = 0;
                decimal cChecCantVolum = 0;
                double dFechaOADate = 0;
                
                string sCodigoPrincipal;
                string sEquivalenciaUnidad = "";
                string sConsulta;
           
                DateTime dFechaCambioPrecio = new DateTime();
                DateTime dFechaUltimaCompra = new DateTime();
                DateTime dFechaAlta = new DateTime();

                // Both tables are disposed once at the end, whichever path was taken; the query
                // helpers return new tables that replace these.
                System.Data.DataTable tuplaUndPreCos = new System.Data.DataTable();
                System.Data.DataTable tuplaPrecioVol = new System.Data.DataTable();

                //'++ ESTABLECEMOS SI EL ARTÍCULO HA SIDO OFERTADO
                bArticuloEstaOfertado = false;

                //'++ ASIGNAMOS LOS VALORES DE CANTIDAD INICIALES
                cPrecioAntesOferta = 0;
                cCantidadArticulo = CantidadDeArticulo;
                DevuelvePrecios.sMensajeDevuelto = "";

                if(CodigoDeCliente.Length == 0)
                    CodigoDeCliente = "PUBLIC";

                PS_Articulos.Articulo Articulo = new PS_Articulos.Articulo();

                // A copy is passed so the caller's CodigoDeArticulo stays as typed; it is reused
                // below to ask ValidacionArticulo for the base unit.
                sCodigoPrincipal = CodigoDeArticulo;
                lOk = Articulo.DefinicionArticulo(CadenaDeConexion, ref sCodigoPrincipal);
                if (lOk == false)
                {
                    DevuelvePrecios.sMensajeDevuelto = "Artículo no Encontrado: " + CodigoDeArticulo;
                    bResError = 1;
                }
                else
                {
                    b_RecargaTiempoAire = Articulo.EsRecargaDeTiempoAire;
                    sCodigoPrincipal = Articulo.CodigoPrincipalArticulo;
                    sCodigo1Articulo = Articulo.CodigoPrincipalArticulo;
                    sDescripcion1Articulo = Articulo.Descripcion1Articulo;
                    cTipoDeCambioArticulo = Articulo.TipoDeCambio;
                    cMargenArticulo = Articulo.MargenDeUtilidad;
                    iCodigoMonedaArticulo = Articulo.CodigoDeMoneda;
                    iCodigoImpuesto1 = Articulo.CodigoImpuesto1;
                    iCodigoImpuesto2 = Articulo.CodigoImpuesto2;
                    cPorcentajeImpuesto1 = Articulo.PorcentajeImpuesto1;
                    cPorcentajeImpuesto2 = Articulo.PorcentajeImpuesto2;
                    bImpuestoGravable = Articulo.Impuesto1Gravable;
                    bImpuesto1EsIntegrado = Articulo.Impuesto1Integrado;
                    bImpuesto2EsIntegrado = Articulo.Impuesto2Integrado;
                    bArticuloGeneraPuntos = Articulo.ArticuloGeneraPuntos;
                    dFechaUltimaCompra = Articulo.FechaDeUltimaCompra;
                    dFechaAlta = Articulo.FechaDeAlta;
                    dFechaCambioPrecio = Articulo.FechaDeCambioDePrecio;
                    Articulo = null;
                    
                    // A blank or whitespace unit is replaced by the item's base unit, looked up
                    // from the code as the caller gave it. An empty answer ends with code 3.
                    if (UnidadSalida.Trim().Length == 0)
                    {
                        PS_Articulos.ValidacionArticulo ValidacionArticulo = new PS_Articulos.ValidacionArticulo();
                        UnidadSalida = ValidacionArticulo.UnidadBaseDelArticuloCapturado(CadenaDeConexion, CodigoDeArticulo);
                        if (UnidadSalida.Trim().Length == 0)
                        {
                            DevuelvePrecios.sMensajeDevuelto = ValidacionArticulo.MensajeDevuelto;
                            bResError = 3;
                        }
                    }

                    if (bResError == 0)
                    {
                    System.Data.Common.DbConnection conexionDB = null;
                    conexionDB = Conexiones.Conexion(CadenaDeConexion);
                    bManejadorBaseDatos = Conexiones.DevuelveManejadorBaseDeDatos(CadenaDeConexion);
                    if (conexionDB == null || conexionDB.State == System.Data.ConnectionState.Closed)
                    {
                        DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                        bResError = 1;
                    }
                    else
                    {

                        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                        //++ PARÁMETROS QUE NECESITA EL EVALUADOR
                        //++ CONFIGURACION EVALUADOR PARA OBTENER PRECIO SIN IMPUESTO
                        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                        string PorcImp1= "I1";
                        string PorcImp2= "I2";
                        string Marg = "MU";
                        string MonArticulo= "MB";
                        string FUCos = "FUCA";
                        string FUPCam = "FUCP";
                        string FecAlta = "FAA";
                        string Precio1 = "PL";
                        string Precio2 = "PI";
                        string DCosPromedio = "CP";
                        string DCosRepos = "CR";
                        string CUCosto = "CUC";
                        string c_Descuento = "DC";
                        string c_Saldo = "SA";
                        string FechaAltaCte = "FAC";
                        string FechaUltCompra= "FUCC";
                        string FechaUltPago= "FUPC";
                    
                        // Symbol values are text; decimals are formatted by Convert.ToString with
                        // the current culture's separator.
                        string sPorcImpuesto1= Convert.ToString(cPorcentajeImpuesto1);
                        string sPorcImpuesto2= Convert.ToString(cPorcentajeImpuesto2);
                        string sMargeArticulo= Convert.ToString(cMargenArticulo);
                        string sMonedaArticulo= Convert.ToString(iCodigoMonedaArticulo);

                        string sSaldoCliente = "";
                        string sFechaAlta = "";
                        string sFechaUltCompra = "";
                        string sFechaUltPago = "";

                        string sEvalF_ulPrecio = "0";
                        string sEvalF_ulPreSP = "0";
                        string sEvaDCostoComp = "0";
                        string sEvaDCosRepos = "0";

                        LansaNix OprEvaluador = new LansaNix();
                        OprEvaluador.EvalInicia();
                        OprEvaluador.EvalModificarSimbolo(ref PorcImp1, ref sPorcImpuesto1);
                        OprEvaluador.EvalModificarSimbolo(ref PorcImp2, ref sPorcImpuesto2);
                        OprEvaluador.EvalModificarSimbolo(ref Marg, ref sMargeArticulo);
                        OprEvaluador.EvalModificarSimbolo(ref MonArticulo, ref sMonedaArticulo);
                        dFechaOADate = dFechaUltimaCompra.ToOADate();
                        string sEvaFecha = System.Convert.ToString(dFechaOADate);
                        OprEvaluador.EvalModificarSimbolo(ref FUCos, ref sEvaFecha);
                        dFechaOADate = dFechaCambioPrecio.ToOADate();
                        sEvaFecha = System.Convert.ToString(dFechaOADate);
                        OprEvaluador.EvalModificarSimbolo(ref FUPCam, ref sEvaFecha);
                        dFechaOADate = dFechaAlta.ToOADate();
                        sEvaFecha = System.Convert.ToString(dFechaOADate);
                        OprEvaluador.EvalModificarSimbolo(ref FecAlta, ref sEvaFecha);

                        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                        //++ OBTENER LOS PRECIOS DEL ARTÍCULO DEL CATÁLOGO
                        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++

                        sConsulta = "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP,PCIO_PUNTOS FROM tblUndCosPreArt " +
                                                        "WHERE ((COD1_ART=@p0) AND COD_UND=@p1);";
                        // UnidadSalida is the caller's unit or the base unit here. The row's own
                        // COD_UND replaces it so that later queries and sUnidadActual use the
                        // stored value.
                        tuplaUndPreCos = ConsultaTabla(conexionDB, sConsulta, sCodigoPrincipal, UnidadSalida);

                        // Code 4 is set, the connection is still closed below, and the method
                        // returns without pricing.
                        if (tuplaUndPreCos.Rows.Count == 0)
                        {
                            DevuelvePrecios.sMensajeDevuelto = "Unidad inventariable no definida";
                            bResError = 4;
                            tuplaUndPreCos.Clear();
                        }
                        else {

                            sEquivalenciaUnidad = tuplaUndPreCos.Rows[0]["EQV_UND"].ToString().Trim();
                            UnidadSalida = tuplaUndPreCos.Rows[0]["COD_UND"].ToString();
                            cPrecioSinImpto = Convert.ToDecimal(tuplaUndPreCos.Rows[0]["PRE_UND"].ToString()) * cTipoDeCambioArticulo;
                            cPrecioConImpto = Convert.ToDecimal(tuplaUndPreCos.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambioArticulo;
                            cImpuestoPorImporte = Convert.ToDecimal(tuplaUndPreCos.Rows[0]["IMPTO_IMP"].ToString()) * cTipoDeCambioArticulo;
                            cCostoPromedio = Convert.ToDecimal(tuplaUndPreCos.Rows[0]["COS_PRO"].ToString()) * cTipoDeCambioArticulo;
                            // PCIO_PUNTOS is parsed as an integer, so a NULL (empty text) or a
                            // fractional value throws here.
                            iPrecioEnPuntos = Convert.ToInt32(tuplaUndPreCos.Rows[0]["PCIO_PUNTOS"].ToString());

                            // The catalogue gross price, after the exchange rate, stays the base
                            // for the discount percentage even when list, client or volume prices
                            // lower the charge.
                            cPrecioAntesOferta = cPrecioConImpto;

                            // As in DevuelvePrecioDeOferta, PL gets the gross price for items with
                            // a fixed tax and the net price otherwise.
                            if (cImpuestoPorImporte > 0)
                            {
                                sEvalF_ulPrecio = Convert.ToString(cPrecioConImpto);
                                OprEvaluador.EvalModificarSimbolo(ref Precio1, ref sEvalF_ulPrecio);
                            }
                                
                            else
                            {
                                sEvalF_ulPrecio = Convert.ToString(cPrecioSinImpto);
                                OprEvaluador.EvalModificarSimbolo(ref Precio1, ref sEvalF_ulPrecio);
                            }
                                

                            sEvalF_ulPreSP = Convert.ToString(cPrecioConImpto);
                            OprEvaluador.EvalModificarSimbolo(ref Precio2, ref sEvalF_ulPreSP);

                            // These conditions are always true (a field is never null), so
                            // CP/CR/CUC are always set. The costs are converted by the exchange
                            // rate like the prices; a NULL cost goes as "".
                            if (tuplaUndPreCos.Rows[0]["COS_PRO"].ToString() != "" || tuplaUndPreCos.Rows[0]["COS_PRO"] != null)
                            {
                                sEvaDCostoComp = cCostoPromedio.ToString();
                                OprEvaluador.EvalModificarSimbolo(ref DCosPromedio, ref sEvaDCostoComp);
                            }

                            if (tuplaUndPreCos.Rows[0]["COS_REP"].ToString() != "" || tuplaUndPreCos.Rows[0]["COS_REP"] != null)
                            {
                                sEvaDCosRepos = tuplaUndPreCos.Rows[0]["COS_REP"].ToString();
                                if (sEvaDCosRepos != "") sEvaDCosRepos = Convert.ToString(Convert.ToDecimal(sEvaDCosRepos) * cTipoDeCambioArticulo);
                                OprEvaluador.EvalModificarSimbolo(ref DCosRepos, ref sEvaDCosRepos);
                            }
                            
                            if (tuplaUndPreCos.Rows[0]["COS_UCO"].ToString()!="" || tuplaUndPreCos.Rows[0]["COS_UCO"] != null)
                            {
                                string sEvaC_Uco = tuplaUndPreCos.Rows[0]["COS_UCO"].ToString();
                                if (sEvaC_Uco != "") sEvaC_Uco = Convert.ToString(Convert.ToDecimal(sEvaC_Uco) * cTipoDeCambioArticulo);
                                OprEvaluador.EvalModificarSimbolo(ref CUCosto, ref sEvaC_Uco);
                            }

                            // Clear empties the rows; the table object itself is disposed at the
                            // end of the method.
                            tuplaUndPreCos.Clear();

                            //'++ ESTE PARÁMETRO SE NECESITARÁ PARA CUANDO EL CÓDIGO DEL ARTÍCULO LLEGUE CON UNIDAD
                            //'++ EN ESOS CASOS HAY QUE REEMPLAZAR EL PARÁMETRO DE UNIDAD DE SALIDA QUE VIENE EN 
                            //'++ BLANCO POR LA UNIDAD QUE SE PARSEÓ DE CÓDIGO DE ARTÍCULO ORIGINAL QUE INCLUÍA LA
                            //'++ UNIDAD DE SALIDA
                            sUnidadActual = UnidadSalida;
                            
                            // Top-up items skip lists, client discount, volume and offers, keep
                            // code 0 and go straight to the tax step with the catalogue gross
                            // price.
                            if (b_RecargaTiempoAire == false)
                            {    
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                //++ OBTENER LOS PRECIOS DE LISTA SI EL CLIENTE DEFINIÓ QUE SE
                                //++ TRABAJARA CON LISTA DE PRECIOS
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                cPrecioLista = cPrecioSinImpto;
                                cPrecioListaConImp = cPrecioConImpto;
                            
                                DevuelvePrecioDeLista(conexionDB, sCodigoPrincipal, UnidadSalida, CodListaPrecios, ref cPrecioLista, ref cPrecioListaConImp, cTipoDeCambioArticulo);                        
                            
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                //++ CALCULAR EL PRECIO IMPLICITO CON EL DESCUENTO DEL CLIENTE
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                cPrecioCliente = cPrecioLista;
                                cPrecioClienteConImp = cPrecioListaConImp;
                                cDescuentoCliente = 0;
                                CalculaPrecioDelCliente(conexionDB, CodigoDeCliente, ref cPrecioCliente, ref cPrecioClienteConImp, 
                                    ref cDescuentoCliente, ref sSaldoCliente, ref sFechaAlta, ref sFechaUltCompra, ref sFechaUltPago);
                                // Client symbols are passed even for PUBLIC, where balance and
                                // dates remain empty text.
                                string sDescuentoCliente = Convert.ToString(cDescuentoCliente);
                                OprEvaluador.EvalModificarSimbolo(ref c_Descuento, ref sDescuentoCliente);
                                OprEvaluador.EvalModificarSimbolo(ref c_Saldo, ref sSaldoCliente);
                                OprEvaluador.EvalModificarSimbolo(ref FechaAltaCte, ref sFechaAlta);
                                OprEvaluador.EvalModificarSimbolo(ref FechaUltCompra, ref sFechaUltCompra);
                                OprEvaluador.EvalModificarSimbolo(ref FechaUltPago, ref sFechaUltPago);
                            
                            
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                //++ OBTENER LOS PRECIOS POR VOLUMEN
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                cPrecioVolum = 0;
                                cPrecioVolum2 = 0;
                                // Volume prices are only looked up for more than one unit; a
                                // quantity of 1 or less leaves both at 0.
                                if (CantidadDeArticulo> 1)
                                {
                                    sConsulta = "SELECT PRE_ART,PRE_IVA,CAN_VOL FROM tblPrecVolum WHERE COD1_ART=@p0 AND COD_UND=@p1 ORDER BY CAN_VOL;";
                                    tuplaPrecioVol = ConsultaTabla(conexionDB, sConsulta, sCodigoPrincipal, UnidadSalida);
                                    if(tuplaPrecioVol.Rows.Count>0)
                                    {
                                        // Rows are sorted with the smallest CAN_VOL first; the
                                        // first row sets the start only if the quantity reaches
                                        // its break, so a quantity below the smallest break gets
                                        // no volume price at all.
                                        if(CantidadDeArticulo >= Convert.ToDecimal(tuplaPrecioVol.Rows[0]["CAN_VOL"].ToString()))
                                        {
                                            //++ Verificaremos cuales precios se obtienen por volumenes y establecemos uno como predeterminado
                                            cPrecioVolum = Convert.ToDecimal(tuplaPrecioVol.Rows[0]["PRE_ART"].ToString())*cTipoDeCambioArticulo;
                                            cPrecioVolum2 = Convert.ToDecimal(tuplaPrecioVol.Rows[0]["PRE_IVA"].ToString())*cTipoDeCambioArticulo;
                                            cChecCantVolum = Convert.ToDecimal(tuplaPrecioVol.Rows[0]["CAN_VOL"].ToString());
                                        
                                            // Worked example with breaks 6 at 9.50, 12 at 9.00 and
                                            // 24 at 8.50, and quantity 15. The first row starts at
                                            // 9.50; row 12 is reached and cheaper, so 9.00 and
                                            // break 12 win; row 24 is not reached. Row 0 is
                                            // visited again but is never strictly cheaper than
                                            // itself.
                                            for (int i = 0; i < tuplaPrecioVol.Rows.Count; i++)
                                            {          
                                                // A reached break replaces the current one only when
                                                // its net price is lower.
                                                if (CantidadDeArticulo >= Convert.ToDecimal(tuplaPrecioVol.Rows[i]["CAN_VOL"].ToString()) 
                                                    && cPrecioVolum > Convert.ToDecimal(tuplaPrecioVol.Rows[i]["PRE_ART"].ToString())*cTipoDeCambioArticulo)
                                                {
                                                    cPrecioVolum = Convert.ToDecimal(tuplaPrecioVol.Rows[i]["PRE_ART"].ToString())*cTipoDeCambioArticulo;
                                                    cPrecioVolum2 = Convert.ToDecimal(tuplaPrecioVol.Rows[i]["PRE_IVA"].ToString())*cTipoDeCambioArticulo;
                                                    cChecCantVolum = Convert.ToDecimal(tuplaPrecioVol.Rows[i]["CAN_VOL"].ToString());
                                                }
                                            }   
                                       }
                                    }
                                }

                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                //++ CALCULAR EL PRECIO IMPLICITO CON OFERTA
                                //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                cPrecioOfer1 = cPrecioSinImpto;
                                cPrecioOfer2 = cPrecioConImpto;
                                if (CalcularPrecioDeOferta(conexionDB, bManejadorBaseDatos, OprEvaluador, CodigoDeCliente, 
                                    sCodigoPrincipal, CantidadDeArticulo, UnidadSalida, sEquivalenciaUnidad, 
                                    SumaArticuloEnOtrasPartidas, ref cPrecioOfer1, ref cPrecioOfer2) == false)
                                {
                                    bResError = 5;
                                }
                                else
                                {
                                    //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                    //++ COMPARAR EL PRECIO CON OFERTA POR VOLUMEN Y CON OFERTA Y DESIDIR
                                    //++ CUÁL DE LOS TRES USAR PARA EL COBRO
                                    //++ EN EL ÚLTIMO CASO ELEGIR EL PRECIO MÁS BAJO
                                    //++ OFER1 ES PRECIO X ITEM
                                    //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                                    if (cPrecioOfer1 > 0)
                                    {
                                        // A volume price replaces an offer only when it is
                                        // positive and lower. Choosing it also clears the offered
                                        // flag and records its break.
                                        if (cPrecioVolum < cPrecioOfer1 && cPrecioVolum > 0)
                                        {
                                            cPrecioOfer1 = cPrecioVolum;
                                            cPrecioOfer2 = cPrecioVolum2;
                                            bArticuloEstaOfertado = false;
                                            cCantidadPorVolumen = cChecCantVolum;
                                        }
                                    }else{
                                        // With no offer, the volume price (possibly 0) takes the
                                        // offer's place, so the rest of the decision treats it as
                                        // the promotional price.
                                        cPrecioOfer1 = cPrecioVolum;
                                        cPrecioOfer2 = cPrecioVolum2;
                                        bArticuloEstaOfertado = false;
                                        cCantidadPorVolumen = cChecCantVolum;
                                    }


                                    // The promotional and client prices are compared on net
                                    // values, and the promotional one wins only when strictly
                                    // lower. For example, a client with 15% off pays 85 against an
                                    // offer of 90: the client price is chosen, its discount
                                    // recorded and the item is not flagged as offered.
                                    if (cPrecioOfer1 > 0 && cPrecioOfer1 < cPrecioCliente)
                                    {
                                        cPrecioElegido = cPrecioOfer1;
                                        cPrecioElegidoConImp = cPrecioOfer2;
                                    }else{
                                        cPrecioElegido = cPrecioCliente;
                                        cPrecioElegidoConImp = cPrecioClienteConImp;
                                        cDescuentoDelCliente = cDescuentoCliente;
                                        bArticuloEstaOfertado = false;
                                        cCantidadPorVolumen = 0;
                                    }
                                    
                                    //'++ SI NO TENGO PRECIO PROMOCIONAL JALARÉ EL PRECIO DEL CLIENTE
                                    if (cPrecioOfer1 == 0)
                                    {
                                        // No promotional price at all: the client price is
                                        // charged, which for a client without discount is the list
                                        // price.
                                        cPrecioSinImpto = cPrecioCliente;
                                        cPrecioConImpto = cPrecioClienteConImp;
                                        cDescuentoDelCliente = 0;
                                        bArticuloEstaOfertado = false;
                                        sCodigoOferta = "";
                                    }else if(CodListaPrecios <= 1 && cDescuentoCliente == 0){
                                        //'++ SI TENGO CLIENTE SIN DESCUENTO Y LA LISTA PREDETERMINADA LA OFERTA SÍ APLICA
                                        cPrecioSinImpto = cPrecioOfer1;
                                        // On this branch the promotional price is charged even
                                        // when it is not below the client price. The flag is set
                                        // to true whether cPrecioOfer1 came from an offer or from
                                        // a volume break.
                                        cPrecioConImpto = cPrecioOfer2;
                                        cDescuentoDelCliente = 0;
                                        bArticuloEstaOfertado = true;
                                            
                                    }else{
                                        // Remaining case, a list above 1 or a client discount: the
                                        // earlier choice stands, and the offer code is kept only
                                        // while the item is still flagged as offered.
                                        cPrecioSinImpto = cPrecioElegido;
                                        cPrecioConImpto = cPrecioElegidoConImp;
                                        if (bArticuloEstaOfertado == false)
                                            sCodigoOferta = "";
                                    }


                                    //'++ CALCULAMOS EL PORCENTAJE DE DESCUENTO
                                    if (cPrecioAntesOferta != 0) {
                                        // Measured on gross prices. A charged price above the
                                        // catalogue price would give a negative value, which the
                                        // next test turns into 0.
                                        cDescuentoAplicado = (cPrecioAntesOferta - cPrecioConImpto) * 100 / cPrecioAntesOferta;
                                    }

                                    if (cDescuentoAplicado < 0)
                                        cDescuentoAplicado = 0;
                                }

                            }//***************** FIN VALIDACION SI SE PUEDE DEVOLVER PRECIO O NO  b_RecargaTiempoAire

            
                            // Skipped after an offer error; otherwise, top-ups included, this is
                            // where the final prices, taxes and policy check are produced.
                            if (bResError == 0)
                            {
                                //***************************************************************
                                //++ AQUÍ REVISAREMOS SI LOS PRECIOS OBTENIDOS SE ENCUENTRAN
                                //++ DENTRO DEL RANGO PERMITIDO, DE LO CONTRARIO SE JALARÁ
                                //++ EL PRECIO PERMITIDO.
                                //++ ESTE SERVICIO ES OPCIONAL Y ÚNICAMENTE DEBERÁ LLAMARSE CUANDO
                                //++ VALIDEMOS QUE EL CLIENTE TIENE LAS POLITICAS DE PRECIO ACTIVADAS
                                //++ TAMBIÉN IMPLICA UN MONTO EN EL RESPONSABLE DE VENTAS
                                //****************************************************************/
                                var oDevuelvePrecios = new DevuelvePrecios();                            
                                // A new instance is used, but every field is static, so this
                                // writes the same results every instance's properties return.
                                // Passing the item's tax codes selects the policy overload keyed
                                // by tax codes.
                                oDevuelvePrecios.CalculaPrecios_Impuestos(CadenaDeConexion, sCodigoPrincipal, cPrecioConImpto, cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable, bImpuesto1EsIntegrado, bImpuesto2EsIntegrado, iCodigoImpuesto1, iCodigoImpuesto2);
                                cCantidadArticulo = CantidadDeArticulo;
                            }

                        }
                        // Closed on every path: a missing unit, a top-up or an offer error too.
                        conexionDB.Close();
                        conexionDB.Dispose();
                    }
                    }
                }
           
                tuplaPrecioVol.Dispose();
                tuplaUndPreCos.Dispose();
                return bResError;
            }

          
            /// <summary>
            /// Opens its own connection and reports whether the client may use the offer by group
            /// membership. Returns false, with the message set, when no connection opens.
            /// </summary>
            public bool ValidarOfertaParaCliente(string CadenaDeConexion, string CodigoDeCliente, string OfertaConsultada)
            {
                bool lRes = false;
                System.Data.Common.DbConnection conexionDB = null;
                conexionDB = Conexiones.Conexion(CadenaDeConexion);
                if (conexionDB == null || conexionDB.State == System.Data.ConnectionState.Closed)
                {
                    DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return lRes;
                }

                lRes = VerificarOfertaParaCliente(conexionDB, OfertaConsultada, CodigoDeCliente);
                conexionDB.Close();
                conexionDB.Dispose();
                return lRes;
            }

            //****************************************************************************
            //++ Función: CalcularPrecioDeLista
            //++ Descripción: Don't use use
            //*****************************************************************************/
            public decimal CalcularPrecioDeLista(string CadenaDeConexion, string CodigoDeArticulo, string UnidadDelArticulo,
                                                    string ListaDePrecios, decimal PrecioSinImpuestoModificado, decimal PrecioConImpuestoModificado)
            {
                // Evaluates the price formula stored in tblPrecios for the item, unit and list,
                // starting from the caller's modified net or gross price. Returns the resulting
                // gross price after the policy check, and leaves the net and gross prices in the
                // shared fields. Returns -1 for top-up items, when no connection opens, or when no
                // formula is stored. Its unit row is read without the exchange rate.
                decimal cFormulaDevuelta = -1; 
                decimal cPorcentaje1 = 0,  cPorcentaje2 = 0;
                decimal cPercepcion = 0;
                decimal cValorSinImpto = 0;
                decimal cMargenArticulo = 0;
                decimal cPrecioSinImpto;
                double dTmp = 0;
                string sEvalAux = "";
                string sEvalMensaje = "";
                string sEvalError = "";
                string sEvalFormula;
                short iCodTmp = 0, iCod2Tmp = 0;
               
                
                string sEvaPorcImpuesto1 = "I1";
                string sEvaPorcImpuesto2 = "I2";
                string sEvaMargen = "MU";
                string sEvaMonedaArticulo = "MB";
                string sEvaPrecio1_f = "PL";
                string sEvaPrecio2_f = "PI";
                string sEvaDCosPromedio = "CP";
                string sEvaDCostoComp = "CR";
                string sEvaCUCosto = "CUC";
                string sEvaFUCosto = "FUCA";
                string sEvaFUPCambio = "FUCP";
                string sEvaFAA = "FAA";

                string sPorcImpuesto1 = "";
                string sPorcImpuesto2 = "";
                string sMargeArticulo = "";
                string sMonedaArticulo = "";
                string sEvaPrecioConImpuesto = "";
                string sEvaPrecioIva = "";
                string sCosPromedio = "";
                string sCosRepos = "";
                string sCosUltCompra = "";
                string sEvaFecha;

                DateTime dFechaUltimaCompra = new DateTime();
                DateTime dFechaCambioPrecio = new DateTime();
                DateTime dFechaAlta = new DateTime();

                PS_Articulos.Articulo Articulo = new PS_Articulos.Articulo();
                Articulo.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

                // Top-ups return -1 before any query runs.
                if (Articulo.EsRecargaDeTiempoAire == true)
                    return cFormulaDevuelta;

                CodigoDeArticulo = Articulo.CodigoPrincipalArticulo;
                iCodigoMonedaArticulo = Articulo.CodigoDeMoneda;
                cMargenArticulo = Articulo.MargenDeUtilidad;
                cPorcentajeImpuesto1 = Articulo.PorcentajeImpuesto1;
                cPorcentajeImpuesto2 = Articulo.PorcentajeImpuesto2;
                bImpuestoGravable = Articulo.Impuesto1Gravable;
                dFechaUltimaCompra = Articulo.FechaDeUltimaCompra;
                dFechaAlta = Articulo.FechaDeAlta;
                dFechaCambioPrecio = Articulo.FechaDeCambioDePrecio;

                sPorcImpuesto1 = Convert.ToString(cPorcentajeImpuesto1);
                sPorcImpuesto2 = Convert.ToString(cPorcentajeImpuesto2);
                sMargeArticulo = Convert.ToString(cMargenArticulo);
                sMonedaArticulo = Convert.ToString(iCodigoMonedaArticulo);

                System.Data.Common.DbConnection conexionDB = null;
                conexionDB = Conexiones.Conexion(CadenaDeConexion);
                if (conexionDB == null || conexionDB.State == System.Data.ConnectionState.Closed)
                {
                    DevuelvePrecios.sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                    return cFormulaDevuelta;
                }

                // ListaDePrecios is matched against COD_PRECIO. An empty result, whether no row or
                // a NULL formula, ends with -1 after the connection is closed.
                string sConsulta = "SELECT FOR_PRECIO FROM tblPrecios WHERE (COD1_ART=@p0) AND (COD_UND=@p1) AND (COD_PRECIO=@p2);";                
                sEvalAux = ConsultaValor(conexionDB, sConsulta, CodigoDeArticulo, UnidadDelArticulo, ListaDePrecios);

                System.Data.DataTable tuplaUndPreCos = new System.Data.DataTable();
                sConsulta = "SELECT COD_IMP,IMP2_ART,IMPTO_IMP,COS_UCO,EQV_UND,tblCatArticulos.COD1_ART,DES1_ART,COD_UND,PTO_MAR,COD_MON,FEC_UCO,FEC_UCP,FEC_ING,PRE_UND,PRE_IVA,COS_PRO,COS_REP FROM tblCatArticulos INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART WHERE tblCatArticulos.COD1_ART=@p0 AND COD_UND=@p1;";
                tuplaUndPreCos = ConsultaTabla(conexionDB, sConsulta, CodigoDeArticulo, UnidadDelArticulo);
                if (tuplaUndPreCos.Rows.Count != 0)
                {
                    cImpuestoPorImporte = 0;
                    // Taken without exchange rate. If the join finds no row, the fixed tax from an
                    // earlier call stays in force.
                    cImpuestoPorImporte = System.Convert.ToDecimal(tuplaUndPreCos.Rows[0]["IMPTO_IMP"].ToString());
                    Convert.ToDecimal(tuplaUndPreCos.Rows[0]["EQV_UND"].ToString());
                    sEvaPrecioIva = tuplaUndPreCos.Rows[0]["PRE_IVA"].ToString();
                    // A NULL cost reads as DBNull, which is not null, so it reaches the evaluator
                    // as empty text rather than "0".
                    if(tuplaUndPreCos.Rows[0]["COS_PRO"]!=null)
                        sCosPromedio = tuplaUndPreCos.Rows[0]["COS_PRO"].ToString();
                    else
                        sCosPromedio = "0";

                    if(tuplaUndPreCos.Rows[0]["COS_REP"]!=null)
                        sCosRepos = tuplaUndPreCos.Rows[0]["COS_REP"].ToString();
                    else
                        sCosRepos = "0";

                    if (tuplaUndPreCos.Rows[0]["COS_UCO"] != null)
                        sCosUltCompra = tuplaUndPreCos.Rows[0]["COS_UCO"].ToString();
                    else
                        sCosUltCompra = "0";
                }
                tuplaUndPreCos.Dispose();
                conexionDB.Close();
                conexionDB.Dispose();
                if (sEvalAux == null || sEvalAux == "")
                {
                    return cFormulaDevuelta;
                }else {

                    cPercepcion = 0;
                    cPorcentaje1 = 0;
                    cPorcentaje2 = 0;
                    // Rates become fractions here, and cPercepcion collects the percentage taxes.
                    cPorcentaje1 = (cPorcentajeImpuesto1) / 100;
                    cPorcentaje2 = (cPorcentajeImpuesto2) / 100;
                    // PL gets the modified gross price when there is a fixed tax and the modified
                    // net price otherwise. PI gets the stored PRE_IVA, and the CR symbol receives
                    // COS_REP.
                    if (cImpuestoPorImporte > 0)
                    {
                        sEvaPrecioConImpuesto = PrecioConImpuestoModificado.ToString();
                    }
                    else
                    {
                        sEvaPrecioConImpuesto = PrecioSinImpuestoModificado.ToString();
                    }
                    LansaNix OprEvaluador = new LansaNix();
                    OprEvaluador.EvalInicia();
                    OprEvaluador.EvalModificarSimbolo(ref sEvaPorcImpuesto1, ref sPorcImpuesto1);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaPorcImpuesto2, ref sPorcImpuesto2);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaMargen, ref sMargeArticulo);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaMonedaArticulo, ref sMonedaArticulo);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaPrecio1_f, ref sEvaPrecioConImpuesto);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaPrecio2_f, ref sEvaPrecioIva);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaDCosPromedio, ref sCosPromedio);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaDCostoComp, ref sCosRepos);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaCUCosto, ref sCosUltCompra);

                    dTmp = dFechaUltimaCompra.ToOADate();
                    sEvaFecha = System.Convert.ToString(dTmp);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaFUCosto, ref sEvaFecha);

                    dTmp = dFechaCambioPrecio.ToOADate();
                    sEvaFecha = System.Convert.ToString(dTmp);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaFUPCambio, ref sEvaFecha);

                    dTmp = dFechaAlta.ToOADate();
                    sEvaFecha = System.Convert.ToString(dTmp);
                    OprEvaluador.EvalModificarSimbolo(ref sEvaFAA, ref sEvaFecha);

                    //'++CALCULAR EL PRECIO CON LA FÓRMULA DE LA LISTA
                    sEvalFormula = ConvFecha(sEvalAux, OprEvaluador);
                    sEvalMensaje = OprEvaluador.EvalEvaluar(ref sEvalFormula, ref iCodTmp, ref iCod2Tmp, ref sEvalError);
                    // When the evaluation fails, cPrecioSinImpuesto/cPrecioConImpuesto keep
                    // whatever an earlier call left, and the policy check starts from those.
                    if (sEvalError == "" && iCod2Tmp != OprEvaluador.C_NULO)
                    {
                        // A non-zero result is read as a gross price when there is a fixed tax and
                        // as a net price otherwise. A result of 0 sets both prices to 0, and a
                        // non-numeric message throws.
                        if (Convert.ToDecimal(sEvalMensaje) != 0)
                        {
                            cPrecioSinImpto = Convert.ToDecimal(sEvalMensaje);
                            cPrecioSinImpto = System.Math.Round(cPrecioSinImpto, 4);
                            cValorSinImpto = cPrecioSinImpto;
                            cValorSinImpto = cValorSinImpto - cImpuestoPorImporte;
                            // Fixed-tax case: strip the fixed tax, back out the percentages, add
                            // the fixed tax back, and keep the difference as percentage taxes. For
                            // example, result 126, fixed 10, rate 16: (126 − 10) / 1.16 = 100, so
                            // net is 110 and taxes are 126 − 110 = 16.
                            if (cImpuestoPorImporte > 0)
                            {
                                cPercepcion = cPrecioSinImpto;
                                if( (cPorcentaje1+cPorcentaje2) > 0)
                                {
                                    if (bImpuestoGravable == false || cPorcentaje2 == 0)
                                    {
                                        cValorSinImpto = cValorSinImpto / (1 + cPorcentaje1 + cPorcentaje2);
                                    }
                                    else
                                    {
                                        cValorSinImpto = cValorSinImpto / (1 + cPorcentaje2);
                                        cValorSinImpto = cValorSinImpto / (1 + cPorcentaje1);
                                    }
                                }

                                cValorSinImpto += cImpuestoPorImporte;
                                cPercepcion -= cValorSinImpto;
                            }
                            else
                            {
                                // Net case: taxes go on top. For example, result 100 with rates 16
                                // and 8 gives 16 + (100 + 16) × 0.08 = 25.28 when compounding, or
                                // 100 × 0.24 = 24 when not.
                                if (bImpuestoGravable == false || cPorcentaje2 == 0)
                                {
                                    cPercepcion = cValorSinImpto * (cPorcentaje1 + cPorcentaje2);
                                }
                                else
                                {
                                    cPercepcion = cValorSinImpto * cPorcentaje1;
                                    cPercepcion += (cValorSinImpto + cPercepcion) * cPorcentaje2;
                                }                                

                                cValorSinImpto += cImpuestoPorImporte;
                            }
                        }
                        else
                        {
                            cPercepcion = 0;
                            cValorSinImpto = 0;
                        }

                        // The stored net price includes the fixed tax, the same convention
                        // CalculaPrecios_Impuestos uses for the policy.
                        cPrecioSinImpuesto = cValorSinImpto;
                        cPrecioConImpuesto = cValorSinImpto + cPercepcion;
                    }

                    // The check's own success flag is not read; its gross price becomes the return
                    // value.
                    PoliticasPrecios PoliticasPrecios = new PoliticasPrecios();
                    PoliticasPrecios.RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, cPrecioConImpuesto, cImpuestoPorImporte);
                    cPrecioSinImpuesto = PoliticasPrecios.PrecioSinImpuesto;
                    cPrecioConImpuesto = PoliticasPrecios.PrecioConImpuesto;
                    PoliticasPrecios = null;

                    cFormulaDevuelta = cPrecioConImpuesto;
                    return cFormulaDevuelta;

                }
            }

        /// <summary>
        /// Applies the client's discount from tblCatClientes to the prices passed by reference and
        /// returns the client's balance and dates as evaluator text. For an empty code or PUBLIC it
        /// returns at once, leaving every reference argument as the caller set it. It reads the
        /// shared tax fields, so the item and its unit row must be loaded first. A missing client
        /// row leaves prices unchanged, discount 0 and balance "0".
        /// </summary>
        private static void CalculaPrecioDelCliente(System.Data.Common.DbConnection conexionDB, string sCodigoDelCliente, ref decimal cPrecioSinImpuesto,
                ref decimal cPrecioConImpuesto, ref decimal cDescuentoDelCliente, ref string sSaldoClienteParaEvaluador, 
                ref string sFechaAltaParaEvaluador, ref string sFechaUltCompraParaEvaluador, ref string sFechaUltPagoEvaluador)
            {
                if (sCodigoDelCliente.Trim().Length == 0 || sCodigoDelCliente == "PUBLIC")
                    return;

                decimal cTmp = 0;
                decimal cTmpIVA = 0;
                double dFechaOADate = 0;

                cTmp = cPrecioSinImpuesto;
                cTmpIVA = cPrecioConImpuesto;

                cDescuentoDelCliente = 0;
                sSaldoClienteParaEvaluador = "0";
                
                string sCadena = "SELECT POR_DES,SAL_CLI,FEC_ING,FEC_UVEN,FEC_UPAG FROM tblCatClientes WHERE COD_CLI=@p0;";
                System.Data.DataTable tuplaCliente = new System.Data.DataTable();
                tuplaCliente = ConsultaTabla(conexionDB, sCadena, sCodigoDelCliente);
                if (tuplaCliente.Rows.Count != 0)
                {
                    // A NULL column is DBNull, whose text is empty, so it is the second test that
                    // skips it.
                    if( tuplaCliente.Rows[0]["POR_DES"] != null && tuplaCliente.Rows[0]["POR_DES"].ToString() != "")
                    {
                        cDescuentoDelCliente = Convert.ToDecimal(tuplaCliente.Rows[0]["POR_DES"].ToString());
                        // A zero or negative discount is returned as read but leaves the prices
                        // untouched.
                        if (cDescuentoDelCliente > 0)
                        {
                            //'++ Si el articulo tiene impuesto independiente este se resta del neto para calcular el descuento
                            //'++ porque no se le aplica el descuento al impuesto que se cobra en forma independiente
                            //'++ despues de que se le aplica el descuento al resto se le suma el impuesto independiente
                            if (cImpuestoPorImporte > 0)
                            {
                                // The discount applies to the gross price; then the fixed tax is
                                // taken off and the percentages backed out, so the net result
                                // excludes the fixed tax. For example, gross 126, fixed 10, 10%
                                // off, rate 16: 113.40, then 103.40, then 103.40 / 1.16 ≈ 89.1379.
                                cPrecioConImpuesto = cTmpIVA - (cTmpIVA * (cDescuentoDelCliente / 100)); //'++ RECALCULAR IMPUESTO TRADICIONAL
                                cPrecioSinImpuesto = cPrecioConImpuesto - cImpuestoPorImporte; // '++ RECALCULAR IMPUESTO TRADICIONAL
                                if ( (cPorcentajeImpuesto1 + cPorcentajeImpuesto2) > 0)
                                {
                                    if (bImpuestoGravable == false || cPorcentajeImpuesto2 == 0)
                                    {
                                        cPrecioSinImpuesto /= 1 + ((cPorcentajeImpuesto1 + cPorcentajeImpuesto2) / 100);
                                    }
                                    else
                                    {
                                        cPrecioSinImpuesto /= 1 + (cPorcentajeImpuesto1 / 100);
                                        cPrecioSinImpuesto /= 1 + (cPorcentajeImpuesto2 / 100);
                                    }
                                }
                                
                            }
                            else
                            {
                                // The discount applies to the net price and taxes go on top. For
                                // example, net 100 with 10% off and rate 16 gives 90 and 104.40;
                                // compounding with a second rate of 8 gives 90 × 1.16 × 1.08 =
                                // 112.752.
                                cPrecioSinImpuesto = cTmp - (cTmp * (cDescuentoDelCliente / 100));//'++ RECALCULAR IMPUESTO TRADICIONAL
                                if (bImpuestoGravable == false || cPorcentajeImpuesto2 == 0)
                                {
                                    cPrecioConImpuesto = cPrecioSinImpuesto * (1 + ((cPorcentajeImpuesto1 + cPorcentajeImpuesto2) / 100));
                                }
                                else
                                {
                                    cPrecioConImpuesto = cPrecioSinImpuesto * (1 + (cPorcentajeImpuesto1 / 100));
                                    cPrecioConImpuesto = cPrecioConImpuesto * (1 + (cPorcentajeImpuesto2 / 100));
                                }                               
                            }

                        }

                    }

                    if( tuplaCliente.Rows[0]["SAL_CLI"] != null && tuplaCliente.Rows[0]["SAL_CLI"].ToString() != "")
                    {
                        sSaldoClienteParaEvaluador = tuplaCliente.Rows[0]["SAL_CLI"].ToString();
                    }

                    // Each date becomes an OLE Automation day number, or 0 when the column is
                    // empty.
                    dFechaOADate = 0;
                    if (tuplaCliente.Rows[0]["FEC_ING"] != null && tuplaCliente.Rows[0]["FEC_ING"].ToString() != "")
                    {
                        DateTime fechaTmp = Convert.ToDateTime(tuplaCliente.Rows[0]["FEC_ING"]);
                        dFechaOADate = fechaTmp.ToOADate();
                    }
                    sFechaAltaParaEvaluador = dFechaOADate.ToString();

                    dFechaOADate = 0;
                    if (tuplaCliente.Rows[0]["FEC_UVEN"] != null && tuplaCliente.Rows[0]["FEC_UVEN"].ToString() != "")
                    {
                        DateTime fechaTmp = Convert.ToDateTime(tuplaCliente.Rows[0]["FEC_UVEN"]);
                        dFechaOADate = fechaTmp.ToOADate();
                    }
                    sFechaUltCompraParaEvaluador = dFechaOADate.ToString();

                    dFechaOADate = 0;
                    if (tuplaCliente.Rows[0]["FEC_UPAG"] != null && tuplaCliente.Rows[0]["FEC_UPAG"].ToString() != "")
                    {
                        dFechaOADate = Convert.ToDateTime(tuplaCliente.Rows[0]["FEC_UPAG"]).ToOADate();
                    }
                    sFechaUltPagoEvaluador = dFechaOADate.ToString();

                }
                tuplaCliente.Dispose();
   
            }

            /// <summary>
            /// Replaces the prices passed by reference with the item's tblPrecios row for the given
            /// list and unit, both multiplied by the exchange rate. For list 0 or 1 the row is
            /// taken only if its net price is not above the current one; for higher lists it is
            /// taken whatever its value. For example, with current 100 and list price 120, list 2
            /// gives 120 and list 1 keeps 100. With no row the prices are left alone.
            /// </summary>
            private static void DevuelvePrecioDeLista(System.Data.Common.DbConnection conexionDB, string sCodigoArticuloLista, string sUnidadLista,
                                int iCodigoListaPrecios, ref decimal cPrecioListaSinImpuesto, ref decimal cPrecioListaConImpuesto, decimal cTipoDeCambio)
            {
                string sConsulta;
                System.Data.DataTable tuplaPreLis = new System.Data.DataTable(); 
                // The list code is an int written into the SQL text; article and unit go as
                // parameters @p0 and @p1.
                sConsulta = "SELECT PRE_ART,PRE_IVA FROM tblPrecios WHERE COD1_ART=@p0 AND COD_UND=@p1" +
                            " AND COD_LISTA=" + iCodigoListaPrecios + ";";

                tuplaPreLis = ConsultaTabla(conexionDB, sConsulta, sCodigoArticuloLista, sUnidadLista);
                if (tuplaPreLis.Rows.Count != 0)
                {
                    if (cPrecioListaSinImpuesto >= Convert.ToDecimal(tuplaPreLis.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio)
                    {
                        cPrecioListaSinImpuesto = Convert.ToDecimal(tuplaPreLis.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio;
                        cPrecioListaConImpuesto = Convert.ToDecimal(tuplaPreLis.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambio;
                    }else if(iCodigoListaPrecios > 1){
                        cPrecioListaSinImpuesto = Convert.ToDecimal(tuplaPreLis.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio;
                        cPrecioListaConImpuesto = Convert.ToDecimal(tuplaPreLis.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambio;
                    }
                }
                tuplaPreLis.Dispose();
               
            }

            /// <summary>
            /// Same search with no offer key, so every offer linked to the item is considered.
            /// </summary>
            private static bool CalcularPrecioDeOferta(System.Data.Common.DbConnection conexionDB, byte ManejadorBD, LansaNix OprEvaluador,
                string sCodigoDelCliente, string sCodigoDeArticulo, decimal cCantidadDelArticulo, string sUnidadDelArticulo, string sEquivalenciaDeUnidad,
                decimal cCantidadTotalOferta, ref decimal cPrecioSinImpuestoOferta, ref decimal cPrecioConImpuestoOferta)
            {
                bool bRes = false;
                bRes = CalcularPrecioDeOferta(conexionDB, ManejadorBD, OprEvaluador, sCodigoDelCliente, sCodigoDeArticulo, cCantidadDelArticulo, sUnidadDelArticulo,
                    sEquivalenciaDeUnidad, cCantidadTotalOferta, ref cPrecioSinImpuestoOferta, ref cPrecioConImpuestoOferta, "");
                return bRes;
            }

            /// <summary>
            /// Finds the offers for the item that are valid right now by weekday, date range and
            /// time window. It checks client eligibility and each offer's per-unit limit, evaluates
            /// each formula as a net price and keeps the cheapest. Results go out through the
            /// reference prices (0 when none matched), sCodigoOferta and bArticuloEstaOfertado. It
            /// returns true on every path, so the flag, not the return value, tells whether an
            /// offer matched. The caller must load the item and its unit row first, because the tax
            /// arithmetic reads the shared rate and fixed-tax fields.
            /// </summary>
            private static bool CalcularPrecioDeOferta(System.Data.Common.DbConnection conexionDB, byte ManejadorBD, LansaNix OprEvaluador,
                string sCodigoDelCliente, string sCodigoDeArticulo, decimal cCantidadDelArticulo, string sUnidadDelArticulo, string sEquivalenciaDeUnidad,
                decimal cCantidadTotalOferta, ref decimal cPrecioSinImpuestoOferta, ref decimal cPrecioConImpuestoOferta, string sCodigoDeOferta)
            {
                //++ DEPENDNDE DE LA TESIS SE USARÁN LOS SIGUIENTES PARÁMETROS
                //++ sCodigoDelCliente
                //++ sCodigoDeArticulo
                //++ sUnidadDelArticulo
                //++ cCantidadDelArticulo -- acumulada actual
                //++ cPrecioSinImpuestoOferta
                //++ cPrecioConImpuestoOferta
                //++ sCodigoDelCliente

                bool bRes = false;
                
                bool bEnPrimeraEvaluacion = true;
                short iManejadorEvaluador1 = 0;
                short iManejadorEvaluador2 = 0;

                DateTime dtmFechaHoy = new DateTime();

                decimal cPrecioSinOferta = 0;
                decimal cPrecioConOferta = 0;
                decimal cPrecioSinOfertaComparacion = 0;
                decimal cPrecioConOfertaComparacion = 0;

                string sCadena = "";
                string sClaveDeLaOferta = "";
                string sContenidoEval = "";
                string sMensajeEval = "";
                string sEvalFormula = "";
                string sEvalError = "";
                string sClaveParaOfertaUnidades = "";
              
                

                System.Data.DataTable tuplaOfertasUnd = new System.Data.DataTable();
                System.Data.DataTable tuplaOfertas = new System.Data.DataTable();
                
                // Incoming prices are saved as comparison values, but the first matching offer
                // overwrites them, so they never reach the result.
                cPrecioSinOfertaComparacion = cPrecioSinImpuestoOferta;
                cPrecioConOfertaComparacion = cPrecioConImpuestoOferta;
                cPrecioSinImpuestoOferta = 0;
                cPrecioConImpuestoOferta = 0;
                cPrecioSinOferta = 0;
                cPrecioConOferta = 0;
                sCodigoOferta = "";
                // Today's date without time drives the weekday and date-range tests.
                dtmFechaHoy = System.DateTime.Now.Date;

                // An empty client is treated as PUBLIC; the change stays inside this method.
                if(sCodigoDelCliente.Length == 0)
                    sCodigoDelCliente = "PUBLIC";


                string[] aParametrosOferta;
                if (sCodigoDeOferta.Length>0)
                {
                    sClaveParaOfertaUnidades = " AND (tblOfertas.CVE_OFR=@p1)";
                    aParametrosOferta = new string[] { sCodigoDeArticulo, sCodigoDeOferta };
                }else{
                    sClaveParaOfertaUnidades = "";
                    aParametrosOferta = new string[] { sCodigoDeArticulo };
                }

                //'++ Formatear la fecha actual para compararla con el rango de ofertas
                string sEvaDiaDeHoyTmp = PS_FormatosPreNet.Formatos.GenerarFecha(dtmFechaHoy, ManejadorBD);
                string sEvaHora = PS_FormatosPreNet.Formatos.GenerarHora(DateTime.Now, ManejadorBD);
                // Date and time text come from the formatting library for this database manager.
                // The date loses its last character and the time its first before they are joined
                // with a space, so for example 'D' and 'T' become 'D T'.
                string sEvaDHoraUnida = sEvaDiaDeHoyTmp.Substring(0, sEvaDiaDeHoyTmp.Length - 1) + " " + sEvaHora.Substring(1);

            
                // Candidates are offers linked to the item in tblListaDeOfertas, active, with both
                // PROM_CANT fields 0, and limited to one offer key when one was given.
                sCadena = "SELECT DISTINCT tblOfertas.CVE_OFR,ACT_DOM,ACT_LUN,ACT_MAR,ACT_MIE,ACT_JUE,ACT_VIE,ACT_SAB,FOR_OFR,FEC_INI,FEC_FIN,HORA_INI,HORA_FIN,ART_INI,ART_FIN " +
                            " FROM tblListaDeOfertas INNER JOIN tblOfertas ON tblListaDeOfertas.COD1_ART=@p0" + 
                            " AND tblListaDeOfertas.CVE_OFR=tblOfertas.CVE_OFR AND tblOfertas.OFR_ACT<>0" +
                            " AND (tblOfertas.PROM_CANT1=0 AND tblOfertas.PROM_CANT2=0)" + sClaveParaOfertaUnidades;

                // Manager code 4 gets the form built on DAYOFWEEK, CONCAT and DATE_ADD; any other
                // code gets the DATEPART, DATEADD and CONVERT form. Both map weekday number 1 to
                // ACT_DOM through 7 to ACT_SAB.
                if (ManejadorBD == 4) {
                    sCadena += " WHERE ((DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 1 AND ACT_DOM <> 0) OR" +
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 2 AND ACT_LUN <> 0) OR" +
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 3 AND ACT_MAR <> 0) OR" + 
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 4 AND ACT_MIE <> 0) OR" + 
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 5 AND ACT_JUE <> 0) OR" +
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 6 AND ACT_VIE <> 0) OR" +
                              " (DAYOFWEEK(" + sEvaDiaDeHoyTmp + ") = 7 AND ACT_SAB <> 0)) AND (" + sEvaDiaDeHoyTmp + " BETWEEN FEC_INI AND FEC_FIN) " +
                              " AND ((HORA_FIN > HORA_INI AND (" + sEvaDHoraUnida + " BETWEEN CONCAT(" + sEvaDiaDeHoyTmp + ",' ', HORA_INI) AND CONCAT(" + sEvaDiaDeHoyTmp + ",' ',HORA_FIN) ) )"+
                              " OR" +
                              " (HORA_FIN <= HORA_INI AND ((" + sEvaHora + " >= HORA_INI AND (" + sEvaDHoraUnida + " BETWEEN CONCAT(" + sEvaDiaDeHoyTmp + ", ' ', HORA_INI) AND CONCAT( DATE_ADD(" + sEvaDiaDeHoyTmp + ", INTERVAL 1 DAY),' ', HORA_FIN ))) OR (" +
                              sEvaHora + " < HORA_FIN AND (" + sEvaDHoraUnida + " BETWEEN CONCAT(DATE_ADD(" + sEvaDiaDeHoyTmp + ", INTERVAL -1 DAY),' ', HORA_INI) AND CONCAT(" + sEvaDiaDeHoyTmp + ",' ', HORA_FIN ))))))";
                }else {
                    // When a window's end is after its start, the current date-time must fall
                    // between today's start and end. When the end is at or before the start, the
                    // window crosses midnight: at or after the start it runs from today's start to
                    // tomorrow's end, and before the end it runs from yesterday's start to today's
                    // end. For example, 22:00 to 06:00 matches at 23:00 by the first test and at
                    // 02:00 by the second.
                    sCadena += " WHERE ((DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 1 AND ACT_DOM <> 0) OR" + 
                                " (DATEPART(dw,"+ sEvaDiaDeHoyTmp + ") = 2 AND ACT_LUN <> 0) OR" +
                                " (DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 3 AND ACT_MAR <> 0) OR" +
                                " (DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 4 AND ACT_MIE <> 0) OR" +
                                " (DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 5 AND ACT_JUE <> 0) OR" +
                                " (DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 6 AND ACT_VIE <> 0) OR" +
                                " (DATEPART(dw," + sEvaDiaDeHoyTmp + ") = 7 AND ACT_SAB <> 0)) AND (" + sEvaDiaDeHoyTmp + " BETWEEN FEC_INI AND FEC_FIN) " +
                                " AND ((HORA_FIN > HORA_INI AND (" + sEvaDHoraUnida + " BETWEEN ( CAST(" + sEvaDiaDeHoyTmp + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST(" + sEvaDiaDeHoyTmp + " AS VARCHAR) +  CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) )))" +
                                " OR" +
                                " (HORA_FIN <= HORA_INI AND ((" + sEvaHora + " >= HORA_INI AND (" + sEvaDHoraUnida + " BETWEEN ( CAST(" + sEvaDiaDeHoyTmp + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST( CONVERT(DATE, DATEADD(d,1," + sEvaDiaDeHoyTmp + ")) AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) ))) OR (" +
                                sEvaHora + " < HORA_FIN AND (" + sEvaDHoraUnida + " BETWEEN ( CAST( CONVERT(DATE, DATEADD(d,-1," + sEvaDiaDeHoyTmp + ")) AS VARCHAR) +  CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST(" + sEvaDiaDeHoyTmp + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) ))))))";

                } 

                // aParametrosOferta holds the item and, when given, the offer key, in the order
                // @p0 and @p1 appear in the text.
                tuplaOfertas = ConsultaTabla(conexionDB, sCadena, aParametrosOferta);
                if (tuplaOfertas.Rows.Count != 0)
                {
                    // Rows are visited in the order returned, which decides ties: on an equal net
                    // price the earlier offer keeps the code.
                    for(int i = 0; i <tuplaOfertas.Rows.Count; i++)
                    {                        

                        sContenidoEval = tuplaOfertas.Rows[i]["FOR_OFR"].ToString();
                        // PUBLIC skips the group check; any other client must pass
                        // VerificarOfertaParaCliente.
                        sClaveDeLaOferta = tuplaOfertas.Rows[i]["CVE_OFR"].ToString();

                        //'++ Esta validación se hará cuando tengamos definido el catálogo de descuentos con clave de esquema
                        if (sCodigoDelCliente == "PUBLIC" || VerificarOfertaParaCliente(conexionDB, sClaveDeLaOferta, sCodigoDelCliente))
                        {
                            //'++ Verificar que no se haya excedido el numero de articulos a vender con esta oferta
                            int CantMinOfer = 0;
                            int iEqv = Convert.ToInt32(Math.Truncate(Convert.ToDecimal(sEquivalenciaDeUnidad == "" ? "0" : sEquivalenciaDeUnidad)));
                            // The unit equivalence is truncated to a whole number and matched as a
                            // unit code, so a limit row may be keyed either by the equivalence
                            // (e.g. "12") or by the unit name itself. An empty equivalence (no unit
                            // row) counts as 0; any other non-numeric one throws here.
                            sCadena = "SELECT CANT_LIM FROM tblOfertasUni WHERE (CVE_OFR=@p0) AND (COD_UND='" + iEqv + "' OR COD_UND=@p1);";

                            // An offer is evaluated only when a limit row exists for this unit;
                            // offers with no matching tblOfertasUni row are skipped.
                            tuplaOfertasUnd = ConsultaTabla(conexionDB, sCadena, sClaveDeLaOferta, sUnidadDelArticulo);
                            if(tuplaOfertasUnd.Rows.Count > 0)
                            {
                                bool bLimiteExcedido = false;
                                // CANT_LIM 0 means no limit. With a limit, the offer is refused
                                // when other lines already reach it or when this quantity would go
                                // over it. For example, with limit 10, 8 on other lines plus 3
                                // here makes 11, which is refused with a message because the
                                // quantity is above 1; 8 plus 2 makes 10 and passes.
                                CantMinOfer = Convert.ToInt32(tuplaOfertasUnd.Rows[0]["CANT_LIM"].ToString());
                                if (CantMinOfer > 0)
                                {
                                    decimal dCanTotal = cCantidadTotalOferta + cCantidadDelArticulo;
                                    if (cCantidadTotalOferta >= CantMinOfer)
                                    {
                                        bLimiteExcedido = true;
                                    }else if(dCanTotal > CantMinOfer) {
                                        if (cCantidadDelArticulo > 1)
                                            sMensajeDevuelto = "Se ha excedido el número de artículos permitidos para la oferta " + sClaveDeLaOferta;

                                        bLimiteExcedido = true;
                                    }

                                }

                                if (bLimiteExcedido == false)
                                {
                                    //'++ EVALUAMOS SI LA OFERTA CUMPLE LOS CRITERIOS DE FECHA, HORA, DIA, ETCETERA
                                    sEvalFormula = ConvFecha(sContenidoEval, OprEvaluador);
                                    // Each formula is rewritten with dates as day numbers and
                                    // evaluated with the symbols the caller set. An evaluation
                                    // error or a C_NULO result skips that offer.
                                    sMensajeEval = OprEvaluador.EvalEvaluar(ref sEvalFormula, ref iManejadorEvaluador1, ref iManejadorEvaluador2, ref sEvalError);

                                    if (sEvalError == "" && iManejadorEvaluador2 != OprEvaluador.C_NULO)
                                    {
                                        // The result is the offer's net price including any fixed
                                        // tax. The gross price is (net − fixed tax) × rate factors
                                        // + fixed tax; for example, net 90, no fixed tax, rate 16
                                        // gives 104.40.
                                        cPrecioSinOferta = Convert.ToDecimal(String.Format("{0:##0.0000}", sMensajeEval));

                                        //+++ SI TODO SE OBTUVO CORRECTAMENTE OBTENEMOS EL PRECIO CALCULADO CON IMPUESTOS
                                        if (bImpuestoGravable == false || cPorcentajeImpuesto2 == 0)
                                            cPrecioConOferta = (cPrecioSinOferta - cImpuestoPorImporte) * (1 + ((cPorcentajeImpuesto1 + cPorcentajeImpuesto2) / 100));
                                        else
                                        {
                                            cPrecioConOferta = (cPrecioSinOferta - cImpuestoPorImporte) * (1 + (cPorcentajeImpuesto1 / 100));
                                            cPrecioConOferta *= 1 + (cPorcentajeImpuesto2 / 100);
                                        }

                                        // The fixed tax is added after the percentages, so it is
                                        // never taxed itself.
                                        cPrecioConOferta += cImpuestoPorImporte;

                                        bRes = true;
                                        // The first success always sets the comparison values.
                                        // Later ones replace them only with a strictly lower net
                                        // price, and the offer code follows the price kept.
                                        if (bEnPrimeraEvaluacion == true)
                                        {
                                            cPrecioSinOfertaComparacion = cPrecioSinOferta;
                                            cPrecioConOfertaComparacion = cPrecioConOferta;
                                            bEnPrimeraEvaluacion = false;
                                            sCodigoOferta = sClaveDeLaOferta;
                                        }
                                        else if (cPrecioSinOferta <  cPrecioSinOfertaComparacion)
                                        {
                                            cPrecioSinOfertaComparacion = cPrecioSinOferta;
                                            cPrecioConOfertaComparacion = cPrecioConOferta;
                                            sCodigoOferta = sClaveDeLaOferta;
                                        }
                                    }
                                }
                            }
                        }

                        iManejadorEvaluador1 = 0;
                    }

                }

                tuplaOfertas.Dispose();

                // With a match the cheapest prices go out. sCodigoOferta was already set by the
                // first match, so the fallback to the last row's key applies only if it is empty.
                if (bRes == true)
                {
                    cPrecioSinImpuestoOferta = cPrecioSinOfertaComparacion;
                    cPrecioConImpuestoOferta = cPrecioConOfertaComparacion;
                    if(string.IsNullOrEmpty(sCodigoOferta))
                        sCodigoOferta = sClaveDeLaOferta;
                }
                else
                {
                    sCodigoOferta = "";
                }


                // This shared flag carries the real outcome that callers test after the call.
                bArticuloEstaOfertado = bRes;
            return true;
        }

        /// <summary>
        /// An offer with no client groups (CAT_AGR 1) in tblOfertasAgr is open to every client;
        /// otherwise the client must belong to one of its groups through tblGpoClientes. For
        /// example, an offer with two groups and a client in neither gives a count of 0 and false.
        /// Empty text from a NULL count is also treated as no groups.
        /// </summary>
        private static bool VerificarOfertaParaCliente(System.Data.Common.DbConnection conexionDB, string sOferta, string sCliente)
        {
            bool bOk = false;

            string sCadena = ConsultaValor(conexionDB,"SELECT COUNT(COD_AGR) AS TOTAGR FROM tblOfertasAgr WHERE CVE_OFR=@p0 AND CAT_AGR=1;", sOferta);
            if (sCadena != null && sCadena != "0" && sCadena != "")
            {
                sCadena = ConsultaValor(conexionDB, "SELECT COUNT(COD_CLI) AS TOTCLI FROM tblOfertasAgr INNER JOIN tblGpoClientes ON tblOfertasAgr.COD_AGR=tblGpoClientes.COD_AGR" +
                                                             " AND CVE_OFR=@p0 AND tblOfertasAgr.CAT_AGR=1 AND tblGpoClientes.COD_CLI=@p1;", sOferta, sCliente);

                if (sCadena == null || (sCadena != "0" && sCadena != ""))
                {
                    bOk = true;
                }
                 
            }
            else
            {
                bOk = true;
            }

            return bOk;
        }

        /// <summary>
        /// Rebuilds a formula token by token with the evaluator's lexer. Every string token becomes
        /// its OLE Automation day number and other tokens are copied as they are, each preceded by
        /// a space. Lexing ends at a token equal to character 13. If any string token does not
        /// parse as a date, the whole result is empty text.
        /// </summary>
        private static string ConvFecha(string sFormu, LansaNix OprEvaluador)
        {
            string _ConvFecha = "";
            DateTime dFecha;
            double dFechaOADate=0;
        
            OprEvaluador.EvalInitLex(ref sFormu);
            do {
                OprEvaluador.EvalGetToken();
                // Character 13 marks the end of the token stream and is neither copied nor
                // converted.
                if (OprEvaluador.EvalToken != Convert.ToChar(13))
                {
                    if (OprEvaluador.EvalToken == OprEvaluador.C_STRING)
                    {
                        try
                        {
                            // Convert.ToDateTime parses with the current culture, so which
                            // literals count as dates depends on it.
                            dFecha = Convert.ToDateTime(OprEvaluador.EvalContenido);

                        }catch(Exception){
                            return "";
                        }

                        dFechaOADate = dFecha.ToOADate();
                        // The fractional part carries the time of day; a literal for noon gives a
                        // number ending in .5.
                        _ConvFecha = _ConvFecha + " " + dFechaOADate.ToString();
                    }else{
                        _ConvFecha = _ConvFecha + " " + OprEvaluador.EvalContenido;
                    }
                }                
            } while (OprEvaluador.EvalToken != Convert.ToChar(13));
            return _ConvFecha;

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null comes back as
        /// null.
        /// </summary>
        private static string TextoSql(string sValor)
        {
            if (sValor == null)
                return sValor;
            return sValor.Replace("'", "''");
        }

        private static System.Data.Common.DbCommand ComandoConParametros(System.Data.Common.DbConnection conexionDB, string sConsulta, string[] valores)
        {
            System.Data.Common.DbCommand comando = conexionDB.CreateCommand();
            if (conexionDB is OleDbConnection || conexionDB is OdbcConnection)
                sConsulta = Regex.Replace(sConsulta, @"@p\d+", "?");
            comando.CommandText = sConsulta;
            for (int i = 0; i < valores.Length; i++)
            {
                System.Data.Common.DbParameter parametro = comando.CreateParameter();
                parametro.ParameterName = "@p" + i;
                parametro.Value = (object)valores[i] ?? DBNull.Value;
                comando.Parameters.Add(parametro);
            }
            return comando;
        }

        /// <summary>
        /// Runs the query and loads every row into a new table. Command and reader are disposed,
        /// but the connection stays open for the caller.
        /// </summary>
        private static System.Data.DataTable ConsultaTabla(System.Data.Common.DbConnection conexionDB, string sConsulta, params string[] valores)
        {
            System.Data.DataTable tabla = new System.Data.DataTable();
            using (System.Data.Common.DbCommand comando = ComandoConParametros(conexionDB, sConsulta, valores))
            using (System.Data.Common.DbDataReader lector = comando.ExecuteReader())
            {
                tabla.Load(lector);
            }
            return tabla;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or empty text when there is no row or
        /// the value is NULL.
        /// </summary>
        private static string ConsultaValor(System.Data.Common.DbConnection conexionDB, string sConsulta, params string[] valores)
        {
            using (System.Data.Common.DbCommand comando = ComandoConParametros(conexionDB, sConsulta, valores))
            {
                object valor = comando.ExecuteScalar();
                return (valor == null || valor == DBNull.Value) ? "" : valor.ToString();
            }
        }
           
    }
}
