/*
 * Pins the arithmetic of PoliticasPrecios. It covers prices worked out with or without tax, from
 * explicit parameters or from an article's tax codes, along with discounts, discount limits per
 * user, and costs converted by the currency's exchange rate. Each call stores its results in
 * properties such as PrecioSinImpuesto, PrecioConImpuesto, CostoArticulo and MensajeDevuelto. The
 * asserts read these right after the call, since the next call on the same instance replaces them.
 */
using SolvaRia;
using Xunit;

namespace Pruebas
{
    public class PoliticasPreciosPruebas
    {
        private readonly PoliticasPrecios pp = new PoliticasPrecios();

        [Fact]
        public void RecalcularPorParametros_BaseDecimalesTruncadoEImpuestos()
        {
            // The pre-tax price 10.456 rounds to 10.46. The taxed price 10.46 × 1.16 = 12.1336 is
            // kept without rounding.
            pp.RecalcularPorParametros(0, false, false, 2, 16, 0, 10.456m, 0, 0);
            Assert.Equal(10.46m, pp.PrecioSinImpuesto);
            Assert.Equal(12.1336m, pp.PrecioConImpuesto);
            // With the second flag set, the pre-tax price is truncated instead: 10.459 gives
            // 10.45, and 10.45 × 1.16 = 12.122.
            pp.RecalcularPorParametros(0, true, false, 2, 16, 0, 10.459m, 0, 0);
            Assert.Equal(10.45m, pp.PrecioSinImpuesto);
            Assert.Equal(12.122m, pp.PrecioConImpuesto);
            // With the third flag set, the two rates compound: 100 × 1.10 × 1.05 = 115.5. Without
            // it they add: 100 × 1.15 = 115.
            pp.RecalcularPorParametros(0, false, true, 2, 10, 5, 100, 0, 0);
            Assert.Equal(115.5m, pp.PrecioConImpuesto);
            pp.RecalcularPorParametros(0, false, false, 2, 10, 5, 100, 0, 0);
            Assert.Equal(115m, pp.PrecioConImpuesto);
            // Base 1 starts from the taxed price. 116.129 rounds to 116.13, and 116.13 / 1.16 =
            // 100.11206… comes back to four decimals as 100.1121.
            pp.RecalcularPorParametros(1, false, false, 2, 16, 0, 0, 116.129m, 0);
            Assert.Equal(116.13m, pp.PrecioConImpuesto);
            Assert.Equal(100.1121m, pp.PrecioSinImpuesto);
            // The last argument acts as a tax amount. 121 matches (105 − 5) × 1.16 + 5, and the 5
            // comes back in ImpuestoEnImporte.
            pp.RecalcularPorParametros(0, false, false, 2, 16, 0, 105, 0, 5);
            Assert.Equal(121m, pp.PrecioConImpuesto);
            Assert.Equal(5m, pp.ImpuestoEnImporte);
            // TruncarImporte cuts toward zero for both signs, so −12.345 gives −12.34, not −12.35.
            Assert.Equal(12.34m, PoliticasPrecios.TruncarImporte(12.3456m, 2));
            Assert.Equal(-12.34m, PoliticasPrecios.TruncarImporte(-12.345m, 2));
        }

        [Fact]
        public void RecalcularPrecioPorParametros_PorArticuloYPorCodigosDeImpuesto()
        {
            Bd.Parametros(0, 0, 1, 1);
            Bd.Impuesto(110, 10, 1);
            Bd.Impuesto(105, 5, 0);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,IMP2_ART", "PP1", 110, 105);
            // The expected numbers match truncating 100.19 to 100.1 and compounding 10% and then
            // 5%: 100.1 × 1.10 × 1.05 = 115.6155. Here the first tax is gravable.
            Assert.True(pp.RecalcularPrecioPorParametros(Bd.Cadena, "PP1", 100.19m, 0, 0));
            Assert.Equal(100.1m, pp.PrecioSinImpuesto);
            Assert.Equal(115.6155m, pp.PrecioConImpuesto);
            Assert.Equal(10m, pp.PorcentajeImpuesto1);
            Assert.Equal(5m, pp.PorcentajeImpuesto2);
            Assert.True(pp.Impuesto1Gravable);

            // This overload takes tax codes directly. The non-gravable 5% code comes first, so the
            // rates add: 100 × 1.15 = 115, as in the uncompounded case above.
            Assert.True(pp.RecalcularPrecioPorParametros(Bd.Cadena, 100, 0, 0, 105, 110));
            Assert.Equal(115m, pp.PrecioConImpuesto);
            Assert.Equal(5m, pp.PorcentajeImpuesto1);
            Assert.False(pp.Impuesto1Gravable);

            // A bad connection gives false and the connection message.
            Assert.False(pp.RecalcularPrecioPorParametros(Bd.CadenaInvalida, 100, 0, 0, 105, 110));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", pp.MensajeDevuelto);
        }

        [Fact]
        public void PrecioDescuentoYPrecioConImpuestoConMonedaYCosto()
        {
            Bd.Parametros(0, 0, 2, 0);
            Bd.Impuesto(16, 16, 0);
            Bd.Ejecutar("DELETE FROM tblMonedas WHERE COD_MON=?", 2);
            Bd.Insertar("tblMonedas", "COD_MON,TIP_CAM", 2, 20);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,COD_MON", "PD1", 16, 2);
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COS_UCO", "PZA", "PD1", 1, 10);

            decimal precio = 100;
            // A 10% discount turns the ref price 100 into 90, and 90 × 1.16 = 104.40.
            Assert.True(pp.PrecioDescuentoConImpuesto(Bd.Cadena, "PD1", "PZA", ref precio, 0, 10, true));
            Assert.Equal(90m, precio);
            Assert.Equal(104.40m, pp.PrecioConImpuesto);
            Assert.Equal(2, pp.CodigoMonedaArticulo);
            // The unit cost 10 at the currency's exchange rate of 20 gives a cost of 200.
            Assert.Equal(200m, pp.CostoArticulo);

            Assert.Equal(116m, pp.CalcularPrecioConImpuesto(Bd.Cadena, "PD1", 100, 0));
            // The last argument acts as a tax amount here too: (100 − 5) × 1.16 + 5 = 115.2.
            Assert.Equal(115.2m, pp.CalcularPrecioConImpuesto(Bd.Cadena, "PD1", 100, 5));
            Assert.Equal(100m, pp.PrecioSinImpuesto);
        }

        [Fact]
        public void PrecioModificadoConImpuesto_LimiteDeDescuentoYCostoEnLaMoneda()
        {
            Bd.Parametros(0, 0, 2, 0);
            Bd.Impuesto(16, 16, 0);
            Bd.Insertar("tblUsuarios", "COD_USU,MAX_DES", "PM10", 10);
            Bd.Insertar("tblUsuarios", "COD_USU,MAX_DES", "PM0", 0);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP", "PM1", 16);
            // The new taxed price 104.40 works back to 90 before tax. That is a 10% discount,
            // which PM10's limit of 10 allows.
            Assert.True(pp.PrecioModificadoConImpuesto(Bd.Cadena, "PM10", "PM1", "PZA", 100, 0, 104.40m, true, false));
            Assert.Equal(90m, pp.PrecioSinImpuesto);
            // 92.80 / 1.16 = 80, a 20% discount, which is above the limit.
            Assert.False(pp.PrecioModificadoConImpuesto(Bd.Cadena, "PM10", "PM1", "PZA", 100, 0, 92.80m, true, false));
            Assert.Equal("El descuento es mayor al permitido", pp.MensajeDevuelto);
            // A user whose limit is 0 cannot give any discount at all.
            Assert.False(pp.PrecioModificadoConImpuesto(Bd.Cadena, "PM0", "PM1", "PZA", 100, 0, 104.40m, true, false));
            Assert.Equal("El usuario no puede otorgar descuentos", pp.MensajeDevuelto);

            Bd.Ejecutar("DELETE FROM tblMonedas WHERE COD_MON=?", 3);
            Bd.Insertar("tblMonedas", "COD_MON,TIP_CAM", 3, 20);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_IMP,COD_MON", "PM2", 16, 3);
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COS_UCO", "PZA", "PM2", 1, 10);
            // 116 is 100 plus 16% tax, so there is no discount. The cost 10 at rate 20 comes to
            // 200 in currency 3.
            Assert.True(pp.PrecioModificadoConImpuesto(Bd.Cadena, "PM10", "PM2", "PZA", 100, 0, 116, false, true));
            Assert.Equal(200m, pp.CostoArticulo);
            Assert.Equal(3, pp.CodigoMonedaArticulo);
        }
    }
}
