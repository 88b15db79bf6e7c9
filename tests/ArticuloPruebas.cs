/*
 * Integration test of Articulo.DefinicionArticulo on the ODBC test database. It seeds two taxes, a
 * currency, one article with an alternate code and two unit rows with barcodes, then resolves the
 * alternate code, a barcode, an unknown code and an invalid connection string. One Articulo
 * instance serves every case, so the later cases also show that a call doesn't keep the previous
 * article's unit or message.
 */
using PS_ArticulosNet;
using Xunit;

namespace Pruebas
{
    public class ArticuloPruebas
    {
        [Fact]
        public void DefinicionArticulo_PorCodigoAlternoBarrasYDesconocido()
        {
            Bd.Insertar("tblImpuestos", "COD_IMP,POR_IMP,GRAVA_IMP,INTEGRA_IMP", 41, 16, 1, 1);
            Bd.Insertar("tblImpuestos", "COD_IMP,POR_IMP", 42, 8);
            Bd.Insertar("tblMonedas", "COD_MON,TIP_CAM", 42, 18.5m);
            // Tax 41 goes to COD_IMP and tax 42 to IMP2_ART, and the same 42 is also the currency
            // code, looked up in a different table.
            Bd.Insertar("tblCatArticulos", "COD1_ART,DES1_ART,COD_IMP,IMP2_ART,COD_MON,PTO_MAR,FEC_ING", "AR1", "Refresco", 41, 42, 42, 25, "2026-01-15");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "AR1", "AR1ALT");
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COD_BARRAS", "PZA", "AR1", 1, "AR1PZA");
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COD_BARRAS", "CJA", "AR1", 12, "AR1CJA");
            var art = new Articulo();

            string codigo = "AR1ALT";
            Assert.True(art.DefinicionArticulo(Bd.Cadena, ref codigo));
            Assert.Equal("AR1", codigo);
            Assert.Equal("Refresco", art.Descripcion1Articulo);
            Assert.Equal(41, art.CodigoImpuesto1);
            Assert.Equal(16m, art.PorcentajeImpuesto1);
            Assert.Equal(8m, art.PorcentajeImpuesto2);
            Assert.True(art.Impuesto1Gravable && art.Impuesto1Integrado && !art.Impuesto2Integrado);
            Assert.Equal(42, art.CodigoDeMoneda);
            Assert.Equal(18.5m, art.TipoDeCambio);
            Assert.Equal(25m, art.MargenDeUtilidad);
            Assert.Equal(new System.DateTime(2026, 1, 15), art.FechaDeAlta);
            Assert.Equal("PZA", art.UnidadBaseArticulo);
            // Found through the alternate code, no unit code is set; only the barcode path fills
            // it.
            Assert.Equal("", art.UnidadCodigoArticulo);

            codigo = "AR1CJA";
            Assert.True(art.DefinicionArticulo(Bd.Cadena, ref codigo));
            Assert.Equal("AR1", codigo);
            // The barcode on the row with equivalence 12 yields unit CJA, while the code still
            // comes back as AR1.
            Assert.Equal("CJA", art.UnidadCodigoArticulo);

            codigo = "AR9";
            Assert.False(art.DefinicionArticulo(Bd.Cadena, ref codigo));
            Assert.Equal("Artículo no encontrado: AR9", art.MensajeDevuelto);
            // codigo still holds AR9 here, since the failed lookup left it as captured.
            Assert.False(art.DefinicionArticulo(Bd.CadenaInvalida, ref codigo));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", art.MensajeDevuelto);
        }
    }
}
