/*
 * Provides two COM-visible classes: one prices received purchases from database tables, and one
 * checks a user's discount limit. Each public method opens its own connection with
 * Conexiones.Conexion and builds queries by joining in values escaped with
 * Formatos.EscaparCadenaSQL. It closes the connection when it finishes normally and reports
 * problems through a static message that MensajeDevuelto reads back.
 * ActualizarPreciosDesdeRecepcion makes two passes over a string matrix whose first index selects
 * a field and whose second index selects an item. The first pass computes margin, tax and prices
 * for each item, and the second adds extra rows for each item's other price lists.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;
using PS_ConexionPrecioNet;
using PS_FormatosPreNet;

namespace SolvaRia
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ControlPrecios
    {
        /// <summary>
        /// Static, so every ControlPrecios instance shares one message. It is set only when the
        /// connection fails and is never reset, so an older message can remain after a later
        /// successful call.
        /// </summary>
        internal static string sMensajeDevuelto = "";

        public string MensajeDevuelto
        {
            get { return sMensajeDevuelto; }
        }

        /// <summary>
        /// The matrix needs at least 12 rows in its first dimension, with one column per item: code
        /// in row 0, unit in row 1, last cost in row 3 and tax in row 11. Costs and taxes are
        /// parsed with the current culture. On return the reference points to a new, wider matrix.
        /// If the connection fails, the array is left as it came and only the message is set.
        /// </summary>
        public void ActualizarPreciosDesdeRecepcion(string CadenaDeConexion, ref string[,] ArregloComprasPrecios)
        {
            byte bytActualizarPrecios = 0;
            byte bytActualizarUnidad = 0;
            Int64 iTotalConsulta = 0;
            Int64 iTotalArregloAlimentado = 0;

            decimal dPorcentajeUtilidad = 0;
            decimal dPrecioUnitarioLista = 0;
            decimal dPrecioUnitarioListaNvo = 0;
            decimal dPrecioUnitarioListaNvaConImpuesto = 0;
            decimal dImpuesto = 0;
            decimal dCostoUltimo = 0;

            string sCodigoArticulo = "";
            string sUnidadMedida = "";
            string sCodigoPrecio = "";

            DbConnection cnx = null;

            cnx = Conexiones.Conexion(CadenaDeConexion);
            if (cnx == null || cnx.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                return;
            }

            DataTable registrosSQL = new DataTable();
            // Reads the two mode flags from the first parameter row. If there is no row, both stay
            // 0, so no margin formula applies and every item takes the last-purchase-price branch.
            registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT ACT_PRECOM,UND_PRECOM FROM tblParametrosGenerales;");
            if (registrosSQL.Rows.Count != 0)
            {
                bytActualizarPrecios = Convert.ToByte(registrosSQL.Rows[0]["ACT_PRECOM"].ToString());
                bytActualizarUnidad = Convert.ToByte(registrosSQL.Rows[0]["UND_PRECOM"].ToString());
            }
            //se liberan los recursos
            registrosSQL.Clear();
            registrosSQL.Dispose();

            // GetLongLength(1) is the item count. The counter starts from it and grows by each
            // item's extra price lists, which gives the final matrix width.
            iTotalConsulta = ArregloComprasPrecios.GetLongLength(1);
            string[,] ArregloComprasPreciosAux = new string[12, iTotalConsulta];
            iTotalArregloAlimentado = iTotalConsulta;

            for (Int64 I1 = 0; I1 < iTotalConsulta; I1++)
            {
                sCodigoArticulo = ArregloComprasPrecios[0, I1];
                sUnidadMedida = ArregloComprasPrecios[1, I1];
                dCostoUltimo = Convert.ToDecimal(ArregloComprasPrecios[3, I1]);
                // The incoming tax is converted to double, then to decimal, and echoed to row 11.
                // The tax used for prices is read again from tblUndCosPreArt further down, so the
                // two values can differ.
                Double fImpuesto = Convert.ToDouble(ArregloComprasPrecios[11, I1]);
                dImpuesto = (decimal)fImpuesto;

                // Rows 4 to 6, 9 and 10 get placeholders that the loop overwrites later. Rows 7
                // and 8 keep "1" and "", which marks this column as the item's base row.
                ArregloComprasPreciosAux[0, I1] = sCodigoArticulo;
                ArregloComprasPreciosAux[1, I1] = sUnidadMedida;
                ArregloComprasPreciosAux[2, I1] = ArregloComprasPrecios[2, I1];
                ArregloComprasPreciosAux[3, I1] = dCostoUltimo.ToString();
                ArregloComprasPreciosAux[4, I1] = "0";
                ArregloComprasPreciosAux[5, I1] = "0";
                ArregloComprasPreciosAux[6, I1] = "0";
                ArregloComprasPreciosAux[7, I1] = "1";
                ArregloComprasPreciosAux[8, I1] = "";
                ArregloComprasPreciosAux[9, I1] = "0";
                ArregloComprasPreciosAux[10, I1] = "0";
                ArregloComprasPreciosAux[11, I1] = dImpuesto.ToString();

                dPorcentajeUtilidad = 0;
                registrosSQL = new DataTable();
                // If the article is missing, the margin stays 0, so the item gets no extra list
                // rows and falls back to its stored price.
                registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT PTO_MAR FROM tblCatArticulos WHERE COD1_ART='" + Formatos.EscaparCadenaSQL(sCodigoArticulo) + "';");
                if (registrosSQL.Rows.Count != 0)
                {
                    dPorcentajeUtilidad = Convert.ToDecimal(registrosSQL.Rows[0]["PTO_MAR"].ToString());
                }
                //se liberan los recursos
                registrosSQL.Clear();
                registrosSQL.Dispose();

                ArregloComprasPreciosAux[4, I1] = dPorcentajeUtilidad.ToString();

                //Cuenta las listas de precios para agregarlo al contador de la consulta y poder actualizar todas las listas
                if (dPorcentajeUtilidad > 0)
                {
                    registrosSQL = new DataTable();
                    // Uses the same filter as the second-pass query that writes these rows, and
                    // runs under the same positive-margin condition, so the width added here
                    // matches the rows written later.
                    registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT COUNT(COD_LISTA) AS TOTLISTAS" +
                        " FROM tblPrecios" +
                        " WHERE (COD1_ART='" + Formatos.EscaparCadenaSQL(sCodigoArticulo) + "') AND (COD_UND='" + Formatos.EscaparCadenaSQL(sUnidadMedida) + "') AND (COD_LISTA<>1);");
                    if (registrosSQL.Rows.Count != 0)
                    {
                        //Son las listas menos la lista 1
                        iTotalArregloAlimentado = iTotalArregloAlimentado + Convert.ToInt32(registrosSQL.Rows[0]["TOTLISTAS"].ToString());
                    }
                    //se liberan los recursos
                    registrosSQL.Clear();
                    registrosSQL.Dispose();
                }


                //se realiza un calculo de precio sin descuento 
                dPrecioUnitarioListaNvo = 0;
                dPrecioUnitarioLista = 0;
                dPrecioUnitarioListaNvaConImpuesto = 0;
                if (dPorcentajeUtilidad > 0)
                {
                    if (bytActualizarPrecios == 1)
                    {
                        // Mode 1 treats the margin as a share of the selling price: a cost of 80
                        // with a margin of 20 gives 80 / 0.8 = 100. A margin of 100 divides by
                        // zero and throws. A margin above 100 gives a negative price, so the item
                        // takes the fallback branch.
                        dPrecioUnitarioListaNvo = dCostoUltimo / (1 - (dPorcentajeUtilidad / 100));
                    }
                    else
                    {
                        if (bytActualizarPrecios == 2)
                        {
                            // Mode 2 marks up the cost: a cost of 80 with a margin of 20 gives 80
                            // × 1.2 = 96. Any other mode leaves the price at 0.
                            dPrecioUnitarioListaNvo = dCostoUltimo * (1 + (dPorcentajeUtilidad / 100));
                        }
                    }
                }

                //Busca impuesto de articulo
                dImpuesto = 0;
                registrosSQL = new DataTable();
                // Tax for this article and unit. If there is no row, it stays 0 and is still
                // passed to both price routines.
                registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE (COD1_ART='" + Formatos.EscaparCadenaSQL(sCodigoArticulo) + "') AND (COD_UND='" + Formatos.EscaparCadenaSQL(sUnidadMedida) + "');");
                if (registrosSQL.Rows.Count != 0)
                {
                    dImpuesto = Convert.ToDecimal(registrosSQL.Rows[0]["IMPTO_IMP"].ToString());
                }
                //se liberan los recursos
                registrosSQL.Clear();
                registrosSQL.Dispose();

                ArregloComprasPreciosAux[5, I1] = dImpuesto.ToString();

                PoliticasPrecios objPoliticasPrecios = new PoliticasPrecios();

                //Aplicar los cambios
                if (dPrecioUnitarioListaNvo > 0)
                {
                    // Row 6 keeps the computed price from before CalcularPrecioConImpuesto. That
                    // call's PrecioSinImpuesto and PrecioConImpuesto then replace the local
                    // prices.
                    ArregloComprasPreciosAux[6, I1] = dPrecioUnitarioListaNvo.ToString();

                    //busca impuesto de articulo para calcular el precio con impuesto
                    objPoliticasPrecios.CalcularPrecioConImpuesto(CadenaDeConexion, sCodigoArticulo, dPrecioUnitarioListaNvo, dImpuesto);

                    dPrecioUnitarioLista = objPoliticasPrecios.PrecioSinImpuesto;
                    dPrecioUnitarioListaNvaConImpuesto = objPoliticasPrecios.PrecioConImpuesto;
                }
                else
                {
                    //CARGAR PRECIO DE ULTIMA COMPRA
                    DataTable registrosSQL2 = new DataTable();
                    // Fallback: loads the stored unit price and price with tax. If there is no
                    // row, all three prices stay 0.
                    registrosSQL2 = Conexiones.DevuelveDataTable(cnx, "SELECT PRE_UND,PRE_IVA FROM tblUndCosPreArt WHERE (COD1_ART='" + Formatos.EscaparCadenaSQL(sCodigoArticulo) + "') AND (COD_UND='" + Formatos.EscaparCadenaSQL(sUnidadMedida) + "');");
                    if (registrosSQL2.Rows.Count != 0)
                    {
                        dPrecioUnitarioListaNvo = Convert.ToDecimal(registrosSQL2.Rows[0]["PRE_UND"].ToString());
                        dPrecioUnitarioLista = Convert.ToDecimal(registrosSQL2.Rows[0]["PRE_UND"].ToString());
                        dPrecioUnitarioListaNvaConImpuesto = Convert.ToDecimal(registrosSQL2.Rows[0]["PRE_IVA"].ToString());
                    }
                    //se liberan los recursos
                    registrosSQL2.Clear();
                    registrosSQL2.Dispose();

                    ArregloComprasPreciosAux[6, I1] = dPrecioUnitarioListaNvo.ToString();
                }

                //Ya sea que haya utilidad o no, recalcula precio por configuracion
                objPoliticasPrecios.RecalcularPrecioPorParametros(CadenaDeConexion, sCodigoArticulo, dPrecioUnitarioLista, dPrecioUnitarioListaNvaConImpuesto, dImpuesto);

                dPrecioUnitarioLista = objPoliticasPrecios.PrecioSinImpuesto;
                dPrecioUnitarioListaNvaConImpuesto = objPoliticasPrecios.PrecioConImpuesto;

                ArregloComprasPreciosAux[9, I1] = dPrecioUnitarioLista.ToString();
                ArregloComprasPreciosAux[10, I1] = dPrecioUnitarioListaNvaConImpuesto.ToString();
            }

            // The write index restarts at 0. Each item writes its base column, then one column for
            // each other price list. For example, item A with a margin and two other lists, plus
            // item B with margin 0, gives a width of 2 + 2 = 4, filled as A, A-list, A-list, B.
            string[,] ArregloComprasPreciosAuxiliar = new string[12, iTotalArregloAlimentado];
            iTotalArregloAlimentado = 0;

            for (Int64 I1 = 0; I1 < iTotalConsulta; I1++)
            {
                sCodigoArticulo = ArregloComprasPreciosAux[0, I1];
                sUnidadMedida = ArregloComprasPreciosAux[1, I1];
                dPorcentajeUtilidad = Convert.ToDecimal(ArregloComprasPreciosAux[4, I1]);

                ArregloComprasPreciosAuxiliar[0, iTotalArregloAlimentado] = ArregloComprasPreciosAux[0, I1];
                ArregloComprasPreciosAuxiliar[1, iTotalArregloAlimentado] = ArregloComprasPreciosAux[1, I1];
                ArregloComprasPreciosAuxiliar[2, iTotalArregloAlimentado] = ArregloComprasPreciosAux[2, I1];
                ArregloComprasPreciosAuxiliar[3, iTotalArregloAlimentado] = ArregloComprasPreciosAux[3, I1];
                ArregloComprasPreciosAuxiliar[4, iTotalArregloAlimentado] = ArregloComprasPreciosAux[4, I1];
                ArregloComprasPreciosAuxiliar[5, iTotalArregloAlimentado] = ArregloComprasPreciosAux[5, I1];
                ArregloComprasPreciosAuxiliar[6, iTotalArregloAlimentado] = ArregloComprasPreciosAux[6, I1];
                ArregloComprasPreciosAuxiliar[7, iTotalArregloAlimentado] = ArregloComprasPreciosAux[7, I1];
                ArregloComprasPreciosAuxiliar[8, iTotalArregloAlimentado] = ArregloComprasPreciosAux[8, I1];
                ArregloComprasPreciosAuxiliar[9, iTotalArregloAlimentado] = ArregloComprasPreciosAux[9, I1];
                ArregloComprasPreciosAuxiliar[10, iTotalArregloAlimentado] = ArregloComprasPreciosAux[10, I1];
                ArregloComprasPreciosAuxiliar[11, iTotalArregloAlimentado] = ArregloComprasPreciosAux[11, I1];
                iTotalArregloAlimentado++;

                // These recalculated prices are reused for every list row of the item, so each
                // extra list gets the same prices.
                dPrecioUnitarioLista = Convert.ToDecimal(ArregloComprasPreciosAux[9, I1]);
                dPrecioUnitarioListaNvaConImpuesto = Convert.ToDecimal(ArregloComprasPreciosAux[10, I1]);

                if (dPorcentajeUtilidad > 0)
                {
                    DataTable registrosSQL2 = new DataTable();
                    registrosSQL2 = Conexiones.DevuelveDataTable(cnx, "SELECT COD_PRECIO,COD_LISTA" +
                        " FROM tblPrecios" +
                        " WHERE (COD1_ART='" + Formatos.EscaparCadenaSQL(sCodigoArticulo) + "') AND (COD_UND='" + Formatos.EscaparCadenaSQL(sUnidadMedida) + "') AND (COD_LISTA<>1)" +
                        " ORDER BY COD1_ART;");
                    if (registrosSQL2.Rows.Count != 0)
                    {
                        for (int I2 = 0; I2 < registrosSQL2.Rows.Count; I2++)
                        {
                            sCodigoPrecio = registrosSQL2.Rows[I2]["COD_PRECIO"].ToString();

                            ArregloComprasPreciosAuxiliar[0, iTotalArregloAlimentado] = ArregloComprasPreciosAux[0, I1];
                            ArregloComprasPreciosAuxiliar[1, iTotalArregloAlimentado] = ArregloComprasPreciosAux[1, I1];
                            ArregloComprasPreciosAuxiliar[2, iTotalArregloAlimentado] = ArregloComprasPreciosAux[2, I1];
                            ArregloComprasPreciosAuxiliar[3, iTotalArregloAlimentado] = ArregloComprasPreciosAux[3, I1];
                            ArregloComprasPreciosAuxiliar[4, iTotalArregloAlimentado] = ArregloComprasPreciosAux[4, I1];
                            ArregloComprasPreciosAuxiliar[5, iTotalArregloAlimentado] = ArregloComprasPreciosAux[5, I1];
                            // In a list row, row 6 holds the recalculated price, while a base
                            // row's row 6 holds the price from before recalculation. Rows 7 and 8
                            // carry the list code and the price code.
                            ArregloComprasPreciosAuxiliar[6, iTotalArregloAlimentado] = dPrecioUnitarioLista.ToString();
                            ArregloComprasPreciosAuxiliar[7, iTotalArregloAlimentado] = registrosSQL2.Rows[I2]["COD_LISTA"].ToString();
                            ArregloComprasPreciosAuxiliar[8, iTotalArregloAlimentado] = sCodigoPrecio;
                            ArregloComprasPreciosAuxiliar[9, iTotalArregloAlimentado] = dPrecioUnitarioLista.ToString();
                            ArregloComprasPreciosAuxiliar[10, iTotalArregloAlimentado] = dPrecioUnitarioListaNvaConImpuesto.ToString();
                            ArregloComprasPreciosAuxiliar[11, iTotalArregloAlimentado] = ArregloComprasPreciosAux[11, I1];
                            iTotalArregloAlimentado++;
                        }
                    }
                    //se liberan los recursos
                    registrosSQL2.Clear();
                    registrosSQL2.Dispose();
                }
            }

            cnx.Close();
            cnx.Dispose();

            // Replaces the caller's reference with the expanded matrix, so GetLongLength(1) on the
            // caller's side now returns the new width.
            ArregloComprasPrecios = ArregloComprasPreciosAuxiliar;
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Descuentos
    {
        /// <summary>
        /// Separate from ControlPrecios's message. All Descuentos instances share it, and a
        /// successful check does not clear it.
        /// </summary>
        internal static string sMensajeDevuelto = "";

        public string MensajeDevuelto
        {
            get { return sMensajeDevuelto; }
        }

        /// <summary>
        /// Returns true only when the connection opens, the user code matches a row, and MAX_DES in
        /// the first matching row is not zero. A negative limit passes here but is rejected by
        /// PermitirPorcentajeDescuento. A database null in MAX_DES makes Convert.ToInt32 throw.
        /// </summary>
        public bool PermitirDescuento(string CadenaDeConexion, string CodigoDeUsuario)
        {
            bool bRetorno = false;

            DbConnection cnx = null;

            cnx = Conexiones.Conexion(CadenaDeConexion);
            if (cnx == null || cnx.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                bRetorno = false;
                return bRetorno;
            }

            bRetorno = true;

            DataTable registrosSQL = new DataTable();
            registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU='" + Formatos.EscaparCadenaSQL(CodigoDeUsuario) + "';");
            if (registrosSQL.Rows.Count != 0)
            {
                Int32 iMaximoDescuento = Convert.ToInt32(registrosSQL.Rows[0]["MAX_DES"]);
                if (iMaximoDescuento == 0)
                {
                    sMensajeDevuelto = "El usuario no puede otorgar descuentos";
                    bRetorno = false;
                }
            }
            else
            {
                sMensajeDevuelto = "No se encontró el usuario o la contraseña es incorrecta";
                bRetorno = false;
            }
            //se liberan los recursos
            registrosSQL.Clear();
            registrosSQL.Dispose();

            cnx.Close();
            cnx.Dispose();

            return bRetorno;
        }


        /// <summary>
        /// Uses the same lookup as PermitirDescuento, then compares the captured percentage with
        /// the integer limit. With a limit of 15, a discount of 15 passes and 15.5 fails. A limit
        /// of 0 or below rejects every discount, including 0.
        /// </summary>
        public bool PermitirPorcentajeDescuento(string CadenaDeConexion, string CodigoDeUsuario, decimal DescuentoCapturado)
        {
            bool bRetorno = false;

            DbConnection cnx = null;

            cnx = Conexiones.Conexion(CadenaDeConexion);
            if (cnx == null || cnx.State == ConnectionState.Closed)
            {
                sMensajeDevuelto = "No se pudo realizar la conexión con la base de datos";
                bRetorno = false;
                return bRetorno;
            }

            bRetorno = true;

            DataTable registrosSQL = new DataTable();
            registrosSQL = Conexiones.DevuelveDataTable(cnx, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU='" + Formatos.EscaparCadenaSQL(CodigoDeUsuario) + "';");
            if (registrosSQL.Rows.Count != 0)
            {
                Int32 iMaximoDescuento = Convert.ToInt32(registrosSQL.Rows[0]["MAX_DES"]);
                if (iMaximoDescuento > 0)
                {
                    if (DescuentoCapturado > iMaximoDescuento)
                    {
                        sMensajeDevuelto = "El descuento es mayor al permitido";
                        bRetorno = false;
                    }
                }
                else
                {
                    sMensajeDevuelto = "El usuario no puede otorgar descuentos";
                    bRetorno = false;
                }
            }
            else
            {
                sMensajeDevuelto = "No se encontró el usuario o la contraseña es incorrecta";
                bRetorno = false;
            }

            //se liberan los recursos
            registrosSQL.Clear();
            registrosSQL.Dispose();

            cnx.Close();
            cnx.Dispose();

            return bRetorno;
        }
    }
}
