/*
 * Checks how Foliaciones hands out document folios: the general folio per module, the concept
 * folio per company, the route folio, and the static helpers that add to a folio and find its
 * digits. General and concept calls return branch code, then concept code, then folio. With the
 * save flag set they advance and store the folio; without it they return the stored one. A series
 * that would outgrow its width switches to FOL_EXTRA when present. Otherwise the call returns an
 * empty string, and MensajeDevuelto or the AGOTADO column records why.
 */
using DalriRio;
using Xunit;
using static DalriRio.Foliaciones;

namespace Pruebas
{
    public class FoliacionesPruebas
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so this object and its
        /// MensajeDevuelto start fresh in every test and are shared only by the calls inside one
        /// test.
        /// </summary>
        private readonly Foliaciones fol = new Foliaciones();

        /// <summary>
        /// Each module keeps its general folios in its own table. Each row pairs the module with
        /// the table, code column and folio column that the test expects to change.
        /// </summary>
        [Theory]
        [InlineData(TipoDeFoliacion.Modulo_PuntoDeVenta, "tblTipoConcepto", "COD_TIP", "FOL_TIP")]
        [InlineData(TipoDeFoliacion.Modulo_ComprasPresupuestos, "tblFolioGralesCom", "COD_FOL", "FOL_FOL")]
        [InlineData(TipoDeFoliacion.Modulo_GastosTesoreria, "tblFolioGralesGyT", "COD_FOL", "FOL_FOL")]
        public void FolioGeneral_IncrementaYGuardaConSucursalYConcepto(TipoDeFoliacion tipo, string tabla, string codigo, string folio)
        {
            Bd.Sucursal("S01");
            Bd.Insertar(tabla, codigo + "," + folio, "VTA", "A0098");
            // With the save flag, A0098 advances to A0099, and the result joins branch S01,
            // concept VTA and A0099.
            Assert.Equal("S01VTAA0099", fol.DevuelveFolioGeneral(Bd.Cadena, tipo, true, "VTA"));
            Assert.Equal("A0099", Bd.Valor("SELECT " + folio + " FROM " + tabla + " WHERE " + codigo + "=?", "VTA"));
            // Without the save flag, the stored A0099 comes back as it is, not advanced to A0100.
            Assert.Equal("S01VTAA0099", fol.DevuelveFolioGeneral(Bd.Cadena, tipo, false, "VTA"));
        }

        [Fact]
        public void FolioGeneral_SinSucursalUsaPS1YTomaElFolioExtraAlCrecerLaSerie()
        {
            // With no branch code, the prefix becomes PS1.
            Bd.Sucursal(null);
            Bd.Insertar("tblTipoConcepto", "COD_TIP,FOL_TIP,FOL_EXTRA", "EXT", "A9999", "B0001");
            // A9999 + 1 would need five digits, so the call takes FOL_EXTRA B0001 instead and
            // stores it as the new current folio.
            Assert.Equal("PS1EXTB0001", fol.DevuelveFolioGeneral(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "EXT"));
            Assert.Equal("B0001", Bd.Valor("SELECT FOL_TIP FROM tblTipoConcepto WHERE COD_TIP=?", "EXT"));
        }

        [Fact]
        public void FolioGeneral_SerieAgotadaSinExtraQuedaMarcadaYConceptoDesconocidoDaMensaje()
        {
            Bd.Sucursal("S01");
            Bd.Insertar("tblTipoConcepto", "COD_TIP,FOL_TIP", "AGO", "9999");
            // 9999 has no room for 10000 and there is no extra folio, so the call returns an empty
            // string and flags the row as exhausted.
            Assert.Equal("", fol.DevuelveFolioGeneral(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "AGO"));
            Assert.Equal("1", Bd.Valor("SELECT AGOTADO FROM tblTipoConcepto WHERE COD_TIP=?", "AGO"));
            // An unknown concept also yields an empty string, but it leaves a message instead of a
            // flag.
            Assert.Equal("", fol.DevuelveFolioGeneral(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "NADA"));
            Assert.Equal("Folio inválido para el concepto NADA. Favor de avisar al supervisor", fol.MensajeDevuelto);
        }

        [Fact]
        public void FolioConcepto_NotaDeVentaDeLaEmpresa1ActualizaEmpresaYConcepto()
        {
            Bd.Sucursal("S01");
            Bd.Ejecutar("DELETE FROM tblEmpresa");
            // Company 1's sale-note folio and the NVEN concept folio both start at 000010. The
            // test expects both to move to 000011, keeping six digits.
            Bd.Insertar("tblEmpresa", "COD_EMPRESA,FOLIO_NV", 1, "000010");
            Bd.Insertar("tblConceptos", "COD_CON,FOL_CON", "NVEN", "000010");
            Assert.Equal("S01NVEN000011", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "NVEN"));
            Assert.Equal("000011", Bd.Valor("SELECT FOLIO_NV FROM tblEmpresa WHERE COD_EMPRESA=?", 1));
            Assert.Equal("000011", Bd.Valor("SELECT FOL_CON FROM tblConceptos WHERE COD_CON=?", "NVEN"));
        }

        [Fact]
        public void FolioConcepto_FacturaPorEmpresaConSeriePropiaCompartidaYAgotada()
        {
            Bd.Sucursal("S01");
            Bd.Ejecutar("DELETE FROM tblEmpresa");
            // Company 1 holds the shared series C100, company 2 its own series F0005, and company
            // 4 the series 99, which has no room to grow.
            Bd.Insertar("tblEmpresa", "COD_EMPRESA,FOLIO_FACT", 1, "C100");
            Bd.Insertar("tblEmpresa", "COD_EMPRESA,FOLIO_FACT", 2, "F0005");
            Bd.Insertar("tblEmpresa", "COD_EMPRESA,FOLIO_FACT", 4, "99");
            // Serie propia: solo cambia la fila de la empresa 2.
            Assert.Equal("S01FACTF0006", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "FACT", 2, true));
            Assert.Equal("F0006", Bd.Valor("SELECT FOLIO_FACT FROM tblEmpresa WHERE COD_EMPRESA=?", 2));
            Assert.Equal("C100", Bd.Valor("SELECT FOLIO_FACT FROM tblEmpresa WHERE COD_EMPRESA=?", 1));
            // Sin serie propia: comparte la de la empresa 1.
            Assert.Equal("S01FACTC101", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "FACT", 3, true));
            // Company 3 has no row, so the call advanced company 1's C100 to C101.
            Assert.Equal("C101", Bd.Valor("SELECT FOLIO_FACT FROM tblEmpresa WHERE COD_EMPRESA=?", 1));
            // Empresa arriba de 1 con su serie agotada: no pasa a la serie del concepto.
            Assert.Equal("", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "FACT", 4, true));
            // 99 would grow to 100, so the call fails with a message that names both the concept
            // and the company.
            Assert.Equal("Agotada foliación del concepto FACT para la empresa 4. Favor de avisar al supervisor.", fol.MensajeDevuelto);
        }

        [Fact]
        public void FolioConcepto_TablaDelModuloConFolioExtra()
        {
            Bd.Sucursal("S01");
            Bd.Insertar("tblConceptosCom", "COD_CON,FOL_CON", "OC", "0099");
            Bd.Insertar("tblConceptosGyT", "COD_CON,FOL_CON,FOL_EXTRA", "GT", "99", "X01");
            // Compras reads tblConceptosCom, where 0099 becomes 0100 and keeps four digits.
            Assert.Equal("S01OC0100", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_ComprasPresupuestos, true, "OC"));
            Assert.Equal("0100", Bd.Valor("SELECT FOL_CON FROM tblConceptosCom WHERE COD_CON=?", "OC"));
            // The GyT table's 99 cannot grow to 100, so its FOL_EXTRA X01 becomes both the
            // returned folio and the stored one.
            Assert.Equal("S01GTX01", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_GastosTesoreria, true, "GT"));
            Assert.Equal("X01", Bd.Valor("SELECT FOL_CON FROM tblConceptosGyT WHERE COD_CON=?", "GT"));
        }

        [Fact]
        public void FolioConcepto_SerieDeFacturasAgotadaQuedaMarcadaConSuMensaje()
        {
            Bd.Sucursal("S01");
            Bd.Ejecutar("DELETE FROM tblConceptos WHERE COD_CON=?", "FACT");
            Bd.Insertar("tblConceptos", "COD_CON,FOL_CON", "FACT", "9");
            // With no company argument, the FACT concept folio 9 cannot become 10. The call fails
            // with an invoice-series message and flags the concept row.
            Assert.Equal("", fol.DevuelveFolioConcepto(Bd.Cadena, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "FACT"));
            Assert.Equal("Agotada serie de facturas FACT. Favor de avisar al supervisor.", fol.MensajeDevuelto);
            Assert.Equal("1", Bd.Valor("SELECT AGOTADO FROM tblConceptos WHERE COD_CON=?", "FACT"));
        }

        /// <summary>
        /// Each kind of route folio maps to its own column in tblRutas.
        /// </summary>
        [Theory]
        [InlineData(TipoDeFolioRutas.Venta, "FOL_VTA")]
        [InlineData(TipoDeFolioRutas.Pedido, "FOL_PED")]
        [InlineData(TipoDeFolioRutas.Pago, "FOL_PAG")]
        [InlineData(TipoDeFolioRutas.Devolucion, "FOL_DEV")]
        [InlineData(TipoDeFolioRutas.Intercambio, "FOL_CAM")]
        public void FolioRuta_LeeEIncrementaCadaColumna(TipoDeFolioRutas tipo, string columna)
        {
            Bd.Ejecutar("DELETE FROM tblRutas WHERE COD_RUTA=?", "R1");
            Bd.Insertar("tblRutas", "COD_RUTA," + columna, "R1", "R0999");
            // Route folios carry no branch or concept prefix. Reading without the save flag
            // returns the stored value as it is.
            Assert.Equal("R0999", fol.FolioRuta(Bd.Cadena, tipo, "R1", false));
            // R0999 + 1 still fits in four digits as R1000, so no switch to another series happens
            // here.
            Assert.Equal("R1000", fol.FolioRuta(Bd.Cadena, tipo, "R1", true));
            Assert.Equal("R1000", Bd.Valor("SELECT " + columna + " FROM tblRutas WHERE COD_RUTA=?", "R1"));
        }

        [Fact]
        public void SumaFolioYParteNumerica()
        {
            int pos = 0;
            // SumaFolio keeps the letter prefix and pads the number to its old width: A0099 + 1
            // gives A0100.
            Assert.Equal("A0100", SumaFolio("A0099", 1));
            // An all-digit folio may widen: 999 + 1 gives 1000, so SumaFolio by itself does not
            // reject a wider result.
            Assert.Equal("1000", SumaFolio("999", 1));
            // ParteNumericaDelFolio returns the trailing digits and sets pos to the index where
            // they start, which is 2 for AB12.
            Assert.Equal("12", ParteNumericaDelFolio("AB12", ref pos));
            Assert.Equal(2, pos);
            // With no digits it returns an empty string and sets pos to -1.
            Assert.Equal("", ParteNumericaDelFolio("ABC", ref pos));
            Assert.Equal(-1, pos);
        }

        [Fact]
        public void SinConexionDevuelveVacioYMensaje()
        {
            // An unusable connection string gives an empty folio plus the connection message.
            Assert.Equal("", fol.DevuelveFolioGeneral(Bd.CadenaInvalida, TipoDeFoliacion.Modulo_PuntoDeVenta, true, "VTA"));
            Assert.Equal("No se pudo realizar la conexión con la base de datos", fol.MensajeDevuelto);
        }
    }
}
