/*
 * Integration tests for two SolvaRia classes on the ODBC test database. The first feeds reception
 * arrays to ControlPrecios.ActualizarPreciosDesdeRecepcion. It checks the rows the call fills and
 * the columns it adds under two values of the ACT_PRECOM setting. The second checks Descuentos
 * against each user's MAX_DES limit, an unknown user and an invalid connection string.
 */
using System;
using SolvaRia;
using Xunit;

namespace Pruebas
{
    public class ControlPreciosPruebas
    {
        /// <summary>
        /// Builds the 12-row reception array with one column per article: row 0 article, row 1 unit
        /// PZA, row 2 "R" plus the index, row 3 cost and row 11 "0", with the other rows left null.
        /// Arguments come as article and cost pairs, and an odd count drops the last one through
        /// integer division.
        /// </summary>
        private static string[,] Recepcion(params string[] articuloYCosto)
        {
            int n = articuloYCosto.Length / 2;
            var arreglo = new string[12, n];
            for (int i = 0; i < n; i++)
            {
                arreglo[0, i] = articuloYCosto[2 * i];
                arreglo[1, i] = "PZA";
                arreglo[2, i] = "R" + i;
                arreglo[3, i] = articuloYCosto[2 * i + 1];
                arreglo[11, i] = "0";
            }
            return arreglo;
        }

        [Fact]
        public void ActualizarPreciosDesdeRecepcion_PorMargenCostoOGuardadosConUnaColumnaPorLista()
        {
            // ACT_PRECOM 1 with PRECIO_DECIMAL 2, and tax 16 at 16% with GRAVA_IMP 0.
            Bd.Parametros(1, 0, 2, 0);
            Bd.Impuesto(16, 16, 0);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,PTO_MAR", "CR1", 16, 20);
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND", "PZA", "CR1", 1);
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO", "CR1", "PZA", 1, "L1");
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO", "CR1", "PZA", 2, "L2");
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO", "CR1", "PZA", 3, "L3");
            // CR3 no está en el catálogo: se toman sus precios guardados, sin el margen de la línea anterior.
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,PRE_UND,PRE_IVA", "PZA", "CR3", 1, 30, 34.80m);
            var control = new ControlPrecios();

            string[,] arreglo = Recepcion("CR1", "80", "CR3", "40");
            control.ActualizarPreciosDesdeRecepcion(Bd.Cadena, ref arreglo);
            // CR1 has three lists in tblPrecios, so its single column becomes three, one per list,
            // and CR3 keeps one: two columns in, four out.
            Assert.Equal(4, arreglo.GetLength(1));
            Assert.Equal(new[] { "CR1", "CR1", "CR1", "CR3" }, new[] { arreglo[0, 0], arreglo[0, 1], arreglo[0, 2], arreglo[0, 3] });
            Assert.Equal(new[] { "1", "2", "3", "1" }, new[] { arreglo[7, 0], arreglo[7, 1], arreglo[7, 2], arreglo[7, 3] });
            // Row 7 holds the list number and row 8 its COD_PRECIO, blank for list 1 of CR1 and
            // for CR3.
            Assert.Equal(new[] { "", "L2", "L3", "" }, new[] { arreglo[8, 0], arreglo[8, 1], arreglo[8, 2], arreglo[8, 3] });
            // With setting 1, cost 80 and margin 20 give 100 without tax and 116 with the 16% tax,
            // on every CR1 list.
            Assert.Equal(20m, Convert.ToDecimal(arreglo[4, 0]));
            Assert.Equal(100m, Convert.ToDecimal(arreglo[6, 0]));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(100m, Convert.ToDecimal(arreglo[9, i]));
                Assert.Equal(116m, Convert.ToDecimal(arreglo[10, i]));
            }
            Assert.Equal(0m, Convert.ToDecimal(arreglo[4, 3]));
            Assert.Equal(30m, Convert.ToDecimal(arreglo[9, 3]));
            // CRX no tiene fila en tblUndCosPreArt: sus precios quedan en 0, no los de la línea anterior.
            arreglo = Recepcion("CR3", "40", "CRX", "50");
            control.ActualizarPreciosDesdeRecepcion(Bd.Cadena, ref arreglo);
            Assert.Equal(new[] { 0m, 0m }, new[] { Convert.ToDecimal(arreglo[9, 1]), Convert.ToDecimal(arreglo[10, 1]) });

            Bd.Parametros(2, 0, 2, 0);
            arreglo = Recepcion("CR1", "80");
            control.ActualizarPreciosDesdeRecepcion(Bd.Cadena, ref arreglo);
            // With setting 2, the same cost 80 gives 80 × 1.20 = 96 without tax and 96 × 1.16 =
            // 111.36 with it.
            Assert.Equal(96m, Convert.ToDecimal(arreglo[9, 0]));
            Assert.Equal(111.36m, Convert.ToDecimal(arreglo[10, 0]));
        }

        [Fact]
        public void Descuentos_LimiteDelUsuario()
        {
            Bd.Insertar("tblUsuarios", "COD_USU,MAX_DES", "DU10", 10);
            Bd.Insertar("tblUsuarios", "COD_USU,MAX_DES", "DU0", 0);
            var desc = new Descuentos();
            // A user with MAX_DES 10 may give exactly 10% but not 10.5%, while MAX_DES 0 refuses
            // any discount with its own message.
            Assert.True(desc.PermitirDescuento(Bd.Cadena, "DU10"));
            Assert.True(desc.PermitirPorcentajeDescuento(Bd.Cadena, "DU10", 10));
            Assert.False(desc.PermitirPorcentajeDescuento(Bd.Cadena, "DU10", 10.5m));
            Assert.Equal("El descuento es mayor al permitido", desc.MensajeDevuelto);
            Assert.False(desc.PermitirDescuento(Bd.Cadena, "DU0"));
            Assert.Equal("El usuario no puede otorgar descuentos", desc.MensajeDevuelto);
            Assert.False(desc.PermitirPorcentajeDescuento(Bd.Cadena, "DU0", 1));
            Assert.Equal("El usuario no puede otorgar descuentos", desc.MensajeDevuelto);
            Assert.False(desc.PermitirDescuento(Bd.Cadena, "DUX"));
            Assert.Equal("No se encontró el usuario o la contraseña es incorrecta", desc.MensajeDevuelto);
            Assert.False(desc.PermitirPorcentajeDescuento(Bd.Cadena, "DUX", 1));
            Assert.False(desc.PermitirDescuento(Bd.CadenaInvalida, "DU10"));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", desc.MensajeDevuelto);
        }
    }
}
