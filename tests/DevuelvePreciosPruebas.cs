/*
 * Integration tests for SolvaRia.DevuelvePrecios on the ODBC test database. They cover catalog,
 * list and client prices, volume tiers, offers by date, hour, weekday, client group and quantity
 * limit, time-air recharges, recorded list prices, the tax split, list formulas, and the failure
 * values for an invalid connection string. xUnit builds a new instance per test, so the
 * constructor resets the general parameters and tax 16 before each test, and each test seeds its
 * own article codes. The helpers insert offers active around the current time and count the
 * server's connections, so tests can check that a failing call leaves none open. MensajeDevuelto
 * and UnidadActual are read from the type because they are static.
 */
using System;
using SolvaRia;
using Xunit;

namespace Pruebas
{
    public class DevuelvePreciosPruebas
    {
        private readonly DevuelvePrecios dp = new DevuelvePrecios();

        public DevuelvePreciosPruebas()
        {
            // PRECIO_DECIMAL 2 and every other price setting 0, with tax 16 redefined as 16% and
            // GRAVA_IMP 0.
            Bd.Parametros(0, 0, 2, 0);
            Bd.Impuesto(16, 16, 0);
        }

        /// <summary>Una oferta de hoy, en todos los días de la semana, con su fórmula, su unidad y su límite.</summary>
        private static void Oferta(string clave, string articulo, string formula, int limite, DateTime desde, DateTime hasta, DateTime horaInicio, DateTime horaFin, int dias = 1)
        {
            // dias sets all seven ACT_ weekday flags, so 0 makes the offer inactive on every day;
            // dates go in as yyyy-MM-dd and hours as HH:mm:ss.
            Bd.Insertar("tblOfertas", "CVE_OFR,FOR_OFR,FEC_INI,FEC_FIN,HORA_INI,HORA_FIN,ACT_DOM,ACT_LUN,ACT_MAR,ACT_MIE,ACT_JUE,ACT_VIE,ACT_SAB",
                clave, formula, desde.ToString("yyyy-MM-dd"), hasta.ToString("yyyy-MM-dd"), horaInicio.ToString("HH:mm:ss"), horaFin.ToString("HH:mm:ss"), dias, dias, dias, dias, dias, dias, dias);
            Bd.Insertar("tblListaDeOfertas", "COD1_ART,CVE_OFR", articulo, clave);
            // The quantity limit is tied to unit PZA, the only unit the article helpers create.
            Bd.Insertar("tblOfertasUni", "CVE_OFR,COD_UND,CANT_LIM", clave, "PZA", limite);
        }

        /// <summary>Cuántas conexiones tiene abiertas el usuario de la base.</summary>
        private static string Conexiones()
        {
            // Returns the count of rows in information_schema.PROCESSLIST as text, so two counts
            // are compared as strings.
            return Bd.Valor("SELECT COUNT(*) FROM information_schema.PROCESSLIST");
        }

        private static void OfertaDeHoy(string clave, string articulo, string formula, int limite)
        {
            // A window from yesterday to tomorrow and from an hour ago to an hour ahead, active on
            // every weekday.
            Oferta(clave, articulo, formula, limite, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
        }

        [Fact]
        public void DevuelvePrecio_CatalogoListaClienteYErrores()
        {
            Bd.Articulo("DP1", 16, 0, 100, 116);
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO,PRE_ART,PRE_IVA", "DP1", "PZA", 2, "L2", 90, 104.40m);
            Bd.Insertar("tblCatClientes", "COD_CLI,POR_DES", "DC10", 10);
            string cliente = "";
            // With list 1 and an empty client, the catalog prices 100 and 116 apply and the client
            // comes back as PUBLIC.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DP1", "PZA", 1));
            Assert.Equal("PUBLIC", cliente);
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal(116m, dp.PrecioConImpuestos);
            // List 2 takes the tblPrecios row for L2: 90 and 104.40.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DP1", "PZA", 2));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
            Assert.Equal(104.40m, dp.PrecioConImpuestos);
            cliente = "DC10";
            // For client DC10, with list 1 and no unit, the result equals 100 and 116 less the
            // client's 10% POR_DES.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DP1", "", 1));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
            Assert.Equal(104.40m, dp.PrecioConImpuestos);

            // Result 1 means an unknown article; result 4 below means a unit with no row for the
            // article.
            Assert.Equal(1, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DP9", "PZA", 1));
            Assert.Equal("Artículo no Encontrado: DP9", DevuelvePrecios.MensajeDevuelto);
            // Taken just before the call that fails on the unit, to compare with the count after
            // it.
            string conexiones = Conexiones();
            Assert.Equal(4, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DP1", "CJA", 1));
            Assert.Equal("Unidad inventariable no definida", DevuelvePrecios.MensajeDevuelto);
            // La conexión se cierra también cuando falta la unidad.
            Assert.Equal(conexiones, Conexiones());
        }

        [Fact]
        public void DevuelvePrecio_PrecioPorVolumenDelEscalonAlcanzado()
        {
            Bd.Articulo("DV1", 16, 0, 100, 116);
            Bd.Insertar("tblPrecVolum", "COD1_ART,COD_UND,PRE_ART,PRE_IVA,CAN_VOL", "DV1", "PZA", 90, 104.40m, 5);
            Bd.Insertar("tblPrecVolum", "COD1_ART,COD_UND,PRE_ART,PRE_IVA,CAN_VOL", "DV1", "PZA", 80, 92.80m, 10);
            string cliente = "";
            // Quantity 12 reaches both tiers, 5 and 10, and the tier of 10 gives 80 and 92.80;
            // CantidadPorVolumen reports that tier's quantity.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DV1", 12, "PZA", 1, 0, false));
            Assert.Equal(80m, dp.PrecioSinImpuestos);
            Assert.Equal(92.80m, dp.PrecioConImpuestos);
            Assert.Equal(10m, dp.CantidadPorVolumen);
            // Quantity 7 reaches only the tier of 5, giving 90, and 3 reaches none, leaving the
            // catalog 100.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DV1", 7, "PZA", 1, 0, false));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DV1", 3, "PZA", 1, 0, false));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            // Un escalón alcanzado con neto mayor no reemplaza al de neto menor, aunque su neto quede bajo el bruto de éste.
            Bd.Articulo("DV2", 16, 0, 100, 116);
            Bd.Insertar("tblPrecVolum", "COD1_ART,COD_UND,PRE_ART,PRE_IVA,CAN_VOL", "DV2", "PZA", 90, 104.40m, 5);
            Bd.Insertar("tblPrecVolum", "COD1_ART,COD_UND,PRE_ART,PRE_IVA,CAN_VOL", "DV2", "PZA", 95, 110.20m, 10);
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DV2", 12, "PZA", 1, 0, false));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
        }

        [Fact]
        public void DevuelvePrecio_OfertaDelDiaLaHoraYElGrupoConSuLimite()
        {
            Bd.Articulo("DO1", 16, 0, 100, 116);
            // PL * 0.8 on 100 gives 80, or 92.80 with 16%; the limit is 2 pieces and the offer is
            // tied to group GDO1.
            OfertaDeHoy("OFDO1", "DO1", "PL * 0.8", 2);
            Bd.Insertar("tblOfertasAgr", "CVE_OFR,COD_AGR,CAT_AGR", "OFDO1", "GDO1", 1);
            Bd.Insertar("tblGpoClientes", "COD_AGR,COD_CLI", "GDO1", "CDO1");
            // Más bajas, pero fuera de sus fechas, de su horario o de sus días.
            Oferta("OFDO1F", "DO1", "PL * 0.5", 0, DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-2), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
            Oferta("OFDO1H", "DO1", "PL * 0.4", 0, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Now.AddHours(2), DateTime.Now.AddHours(3));
            Oferta("OFDO1D", "DO1", "PL * 0.3", 0, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 0);

            string cliente = "";
            // The empty client gets the offer, as does CDO1 in group GDO1, while CDOX, outside the
            // group, gets the catalog 100 and no applied offer.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DO1", 1, "PZA", 1, 0, false, true));
            Assert.Equal(80m, dp.PrecioSinImpuestos);
            Assert.Equal(92.80m, dp.PrecioConImpuestos);
            Assert.Equal("OFDO1", dp.OfertaAplicada);
            Assert.True(dp.ArticuloEstaOfertado);
            cliente = "CDO1";
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DO1", 1, "PZA", 1, 0, false, true));
            Assert.Equal(80m, dp.PrecioSinImpuestos);
            cliente = "CDOX";
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DO1", 1, "PZA", 1, 0, false, true));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal("", dp.OfertaAplicada);
            cliente = "";
            // Quantity 3 exceeds the limit of 2, so the offer is dropped and the catalog price
            // returns with a message, yet the result is still 0.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DO1", 3, "PZA", 1, 0, false, true));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal("Se ha excedido el número de artículos permitidos para la oferta OFDO1", DevuelvePrecios.MensajeDevuelto);

            // En otra moneda, los costos de la fórmula se convierten como los precios: CR = 6 * 20.
            Bd.Ejecutar("DELETE FROM tblMonedas WHERE COD_MON=?", 4);
            Bd.Insertar("tblMonedas", "COD_MON,TIP_CAM", 4, 20);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,COD_MON", "DO3", 16, 4);
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,PRE_UND,PRE_IVA,COS_REP", "PZA", "DO3", 1, 10, 11.60m, 6);
            OfertaDeHoy("OFDO3", "DO3", "CR * 1.5", 0);
            // Replacement cost 6 in currency 4 at rate 20 gives 120, and the formula's 1.5 makes
            // 180.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "DO3", 1, "PZA", 1, 0, false, true));
            Assert.Equal(180m, dp.PrecioSinImpuestos);
        }

        [Fact]
        public void DevuelvePrecio_RecargaDeTiempoAireNoTomaListas()
        {
            Bd.Articulo("TA100", 0, 0, 100, 100);
            Bd.Insertar("tblMontosTA", "CLAVE_TA", "TA100");
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO,PRE_ART,PRE_IVA", "TA100", "PZA", 2, "L2", 50, 50);
            string cliente = "", conexiones = Conexiones();
            // Even though list 2 holds 50 for TA100, the recharge listed in tblMontosTA keeps its
            // catalog 100, and no connection is left open.
            Assert.Equal(0, dp.DevuelvePrecio(Bd.Cadena, ref cliente, "TA100", "PZA", 2));
            Assert.Equal(100m, dp.PrecioConImpuestos);
            Assert.Equal(conexiones, Conexiones());
        }

        [Fact]
        public void PrecioDeListaGrabadoYCalculaPreciosImpuestos()
        {
            Bd.Articulo("DL1", 16, 0, 100, 116);
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO,PRE_ART,PRE_IVA", "DL1", "PZA", 2, "L2", 90, 104.40m);
            // List 1 gives the catalog prices and list 2 the recorded L2 row.
            Assert.True(dp.DevuelvePrecioDeListaGrabado(Bd.Cadena, "DL1", 1, "PZA", 0));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal(116m, dp.PrecioConImpuestos);
            Assert.True(dp.DevuelvePrecioDeListaGrabado(Bd.Cadena, "DL1", 2, "PZA", 0));
            Assert.Equal(104.40m, dp.PrecioConImpuestos);
            // A price with tax of 110.20 sets the result: 110.20 / 1.16 = 95 without tax, and with
            // an empty unit UnidadActual comes back as PZA.
            Assert.True(dp.DevuelvePrecioDeListaGrabado(Bd.Cadena, "DL1", 1, "", 110.20m));
            Assert.Equal(95m, dp.PrecioSinImpuestos);
            Assert.Equal("PZA", DevuelvePrecios.UnidadActual);
            // El precio que fija la política manda también sobre la lista 2.
            Assert.True(dp.DevuelvePrecioDeListaGrabado(Bd.Cadena, "DL1", 2, "PZA", 110.20m));
            Assert.Equal(95m, dp.PrecioSinImpuestos);
            // An article without a catalog row gives false.
            Assert.False(dp.DevuelvePrecioDeListaGrabado(Bd.Cadena, "DL9", 1, "PZA", 0));

            // 116 with 16% splits into 100 without tax and 16 recorded as tax 1.
            Assert.True(dp.CalculaPrecios_Impuestos(Bd.Cadena, "DL1", 116, 0, 16, 0, false, false, false));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal(16m, dp.ImpuestoRegistrado1);

            // Los códigos de impuesto que se pasan mandan, no los del último artículo (DL1, con 16%).
            Bd.Impuesto(5, 5, 0);
            Bd.Articulo("DL5", 5, 0, 100, 105);
            Assert.True(dp.CalculaPrecios_Impuestos(Bd.Cadena, "DL5", 105, 0, 5, 0, false, false, false, 5, 0));
            Assert.Equal(100m, dp.PrecioSinImpuestos);
            Assert.Equal(105m, dp.PrecioConImpuestos);
            // El impuesto por importe que deja la política se devuelve en ImpuestoEnImporte.
            Assert.True(dp.CalculaPrecios_Impuestos(Bd.Cadena, "DL1", 25.20m, 2, 16, 0, false, false, false, 16, 0));
            // The value 2 passed right after the price 25.20 comes back here as ImpuestoEnImporte.
            Assert.Equal(2m, dp.ImpuestoEnImporte);
        }

        [Fact]
        public void PrecioDeOfertaYOfertaParaCliente()
        {
            Bd.Articulo("DO2", 16, 0, 100, 116);
            // PL - 10 on 100 gives 90, or 104.40 with tax, and a discount of 100 − 90 = 10.
            OfertaDeHoy("OFDO2", "DO2", "PL - 10", 0);
            Bd.Insertar("tblOfertasAgr", "CVE_OFR,COD_AGR,CAT_AGR", "OFDO2", "GDO2", 1);
            Bd.Insertar("tblGpoClientes", "COD_AGR,COD_CLI", "GDO2", "CDO2");
            // Costos NULL en la base: la oferta los toma como 0.
            Bd.Ejecutar("UPDATE tblUndCosPreArt SET COS_REP=NULL, COS_UCO=NULL WHERE COD1_ART=?", "DO2");
            Assert.True(dp.DevuelvePrecioDeOferta(Bd.Cadena, "DO2", "OFDO2", "CDO2", "PZA"));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
            Assert.Equal(104.40m, dp.PrecioConImpuestos);
            Assert.Equal(10m, dp.DescuentoAplicadoAlPrecio);
            // Called with an empty client and no unit, the offer still applies, while CDOX outside
            // group GDO2 is refused.
            Assert.True(dp.DevuelvePrecioDeOferta(Bd.Cadena, "DO2", "OFDO2", ""));
            Assert.False(dp.DevuelvePrecioDeOferta(Bd.Cadena, "DO2", "OFDO2", "CDOX"));
            // Sin fila para la unidad no hay equivalencia; la oferta no aplica a esa unidad.
            Assert.False(dp.DevuelvePrecioDeOferta(Bd.Cadena, "DO2", "OFDO2", "CDO2", "CJA"));

            // An offer with no tblOfertasAgr rows, such as OFSINGRUPO, is valid for any client;
            // one with groups is valid only for their members.
            Assert.True(dp.ValidarOfertaParaCliente(Bd.Cadena, "CDO2", "OFDO2"));
            Assert.False(dp.ValidarOfertaParaCliente(Bd.Cadena, "CDOX", "OFDO2"));
            Assert.True(dp.ValidarOfertaParaCliente(Bd.Cadena, "CDOX", "OFSINGRUPO"));
        }

        [Fact]
        public void CalcularPrecioDeLista_ConFormula()
        {
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,FEC_ING", "CL1", 16, "2026-01-15");
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,PRE_UND,PRE_IVA", "PZA", "CL1", 1, 100, 116);
            // For CL1 the IIF condition holds, so PL * 0.9 applies.
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO,FOR_PRECIO", "CL1", "PZA", 5, "L5", "IIF(FAA >= '2026-01-01', PL * 0.9, PL)");
            // 100 × 0.9 = 90 without tax, and the returned value is 90 × 1.16 = 104.40; an unknown
            // list code returns -1.
            Assert.Equal(104.40m, dp.CalcularPrecioDeLista(Bd.Cadena, "CL1", "PZA", "L5", 100, 116));
            Assert.Equal(90m, dp.PrecioSinImpuestos);
            Assert.Equal(-1m, dp.CalcularPrecioDeLista(Bd.Cadena, "CL1", "PZA", "L9", 100, 116));
            // La política de precios redondea el resultado de la fórmula: 38.1235 queda en 38.12 sin impuesto.
            Bd.Insertar("tblPrecios", "COD1_ART,COD_UND,COD_LISTA,COD_PRECIO,FOR_PRECIO", "CL1", "PZA", 6, "L6", "PL * 0.95");
            // 40.13 × 0.95 = 38.1235, rounded to 38.12, and 38.12 × 1.16 = 44.2192 is returned.
            Assert.Equal(44.2192m, dp.CalcularPrecioDeLista(Bd.Cadena, "CL1", "PZA", "L6", 40.13m, 0));
        }

        [Fact]
        public void SinConexionDevuelveElValorDeFallaYMensaje()
        {
            // Each method reports the failed connection with its own failure value, -1 for a price
            // and false for a check, and leaves the message in the static MensajeDevuelto.
            Assert.Equal(-1m, dp.CalcularPrecioDeLista(Bd.CadenaInvalida, "X", "PZA", "L5", 100, 116));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", DevuelvePrecios.MensajeDevuelto);
            Assert.False(dp.ValidarOfertaParaCliente(Bd.CadenaInvalida, "C", "O"));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", DevuelvePrecios.MensajeDevuelto);
        }
    }
}
