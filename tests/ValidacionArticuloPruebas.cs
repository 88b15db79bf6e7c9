/*
 * Exercises ValidacionArticulo, which answers questions about an article code from the catalog and
 * related tables. It covers the main code, the code type, yes/no flags chosen through
 * PSValidacionDeArticulo, recorded movements, company, base unit, extra codes, sale restrictions,
 * segment rules and sale eligibility by warehouse type. Many checks accept an alternate code in
 * place of the main one. Many calls also leave text in MensajeDevuelto, on some positive answers
 * such as a reserved code or a service as well as on failures. The asserts read it right after the
 * call that set it.
 */
using System;
using PS_ArticulosNet;
using Xunit;
using static PS_ArticulosNet.ValidacionArticulo;

namespace Pruebas
{
    public class ValidacionArticuloPruebas
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this object and its message start empty in every
        /// test.
        /// </summary>
        private readonly ValidacionArticulo val = new ValidacionArticulo();

        /// <summary>
        /// Shortens the many single-flag checks to one call that uses the test's connection string.
        /// </summary>
        private bool Opcion(string codigo, PSValidacionDeArticulo opcion)
        {
            return val.ValidarArticulo(Bd.Cadena, codigo, opcion);
        }

        [Fact]
        public void CodigoPrincipalYTipoDeCodigo()
        {
            Bd.Insertar("tblCatArticulos", "COD1_ART", "CP1");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "CP1", "CP1ALT");
            // An alternate code resolves to its main code. A lowercase main code still finds CP1,
            // which is returned as stored.
            Assert.Equal("CP1", val.CodigoPrincipalDelArticulo(Bd.Cadena, "CP1ALT"));
            Assert.Equal("CP1", val.CodigoPrincipalDelArticulo(Bd.Cadena, "cp1"));
            // The code type tells a main code, an alternate code and an unknown code apart.
            Assert.Equal(PSTipoDeCodigo.EsCodigoPrincipal, val.ValidarTipoDeCodigo(Bd.Cadena, "CP1"));
            Assert.Equal(PSTipoDeCodigo.EsCodigoAlterno, val.ValidarTipoDeCodigo(Bd.Cadena, "CP1ALT"));
            Assert.Equal(PSTipoDeCodigo.NoExiste, val.ValidarTipoDeCodigo(Bd.Cadena, "CP9"));
        }

        [Fact]
        public void ValidarArticulo_CodigosReservadosYBanderasDelCatalogo()
        {
            Bd.Insertar("tblCatArticulos", "COD1_ART,ART_CAD,COD_TIPO,VTA_SOLOBASE", "VA1", 1, 1, 1);
            Bd.Insertar("tblCatArticulos", "COD1_ART,ES_SERVICIO,COD_TIPO,ART_PAQ,VTA_SOLOBASE", "VA2", 1, 3, 1, 2);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_TIPO", "VA3", 2);
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "VA1", "VA1ALT");
            Bd.Insertar("tblMontosTA", "CLAVE_TA", "VATA");

            // VTADIA counts as reserved only in upper case, and a reserved answer comes with a
            // message.
            Assert.True(Opcion("VTADIA", PSValidacionDeArticulo.EsArticuloReservado));
            Assert.Equal("Artículo reservado", val.MensajeDevuelto);
            Assert.False(Opcion("vtadia", PSValidacionDeArticulo.EsArticuloReservado));
            // Ninguno asks nothing, so it gives false even for an article that exists.
            Assert.False(Opcion("VA1", PSValidacionDeArticulo.Ninguno));
            // Existe accepts an alternate code; VA9 is unknown.
            Assert.True(Opcion("VA1ALT", PSValidacionDeArticulo.Existe));
            Assert.False(Opcion("VA9", PSValidacionDeArticulo.Existe));
            // ART_CAD 1 on VA1 turns expiry tracking on. VA2 has no such value.
            Assert.True(Opcion("VA1", PSValidacionDeArticulo.EstaCaducidadActiva));
            Assert.False(Opcion("VA2", PSValidacionDeArticulo.EstaCaducidadActiva));
            Assert.True(Opcion("VA1", PSValidacionDeArticulo.EsProducto));
            // VA2's ES_SERVICIO 1 makes it a service, and that answer comes with a message.
            Assert.False(Opcion("VA1", PSValidacionDeArticulo.EsServicio));
            Assert.True(Opcion("VA2", PSValidacionDeArticulo.EsServicio));
            Assert.Equal("El código pertenece a un servicio", val.MensajeDevuelto);
            // VATA appears only in tblMontosTA under CLAVE_TA, yet it counts for EsTiempoAire.
            Assert.True(Opcion("VATA", PSValidacionDeArticulo.EsTiempoAire));
            Assert.False(Opcion("VA1", PSValidacionDeArticulo.EsTiempoAire));
            // ART_PAQ 1 marks VA2 as a package, again with a message.
            Assert.True(Opcion("VA2", PSValidacionDeArticulo.EsPaquete));
            Assert.Equal("El Artículo es paquete", val.MensajeDevuelto);
            // COD_TIPO 3 marks VA2 as a segment and COD_TIPO 2 marks VA3 as segmentable. VA1, with
            // type 1, is not segmentable.
            Assert.True(Opcion("VA2", PSValidacionDeArticulo.EsSegmento));
            Assert.True(Opcion("VA3", PSValidacionDeArticulo.EsSegmentable));
            Assert.False(Opcion("VA1", PSValidacionDeArticulo.EsSegmentable));
            // VA1 has VTA_SOLOBASE 1. For VentaPermitida the test expects true for VA1 and false
            // for VA2, whose VTA_SOLOBASE is 2.
            Assert.True(Opcion("VA1", PSValidacionDeArticulo.VentaSoloUnidadBase));
            Assert.True(Opcion("VA1", PSValidacionDeArticulo.VentaPermitida));
            Assert.False(Opcion("VA2", PSValidacionDeArticulo.VentaPermitida));
        }

        [Fact]
        public void ValidarArticulo_PaquetesYRecetas()
        {
            // PQ1 has ES_DEPEND 1 and REC_BASE 1, and PQ2 has ES_DEPEND 2 and REC_MODIF 1. PQA and
            // PQB are their respective components.
            Bd.Insertar("tblEncPaquetes", "COD1_PAQ,ES_DEPEND,REC_BASE", "PQ1", 1, 1);
            Bd.Insertar("tblEncPaquetes", "COD1_PAQ,ES_DEPEND,REC_MODIF", "PQ2", 2, 1);
            Bd.Insertar("tblRenPaquetes", "COD1_PAQ,COD1_ART", "PQ1", "PQA");
            Bd.Insertar("tblRenPaquetes", "COD1_PAQ,COD1_ART", "PQ2", "PQB");

            // EstaEnPaquete is about components: PQA is one, while the package code PQ1 is not.
            Assert.True(Opcion("PQA", PSValidacionDeArticulo.EstaEnPaquete));
            Assert.False(Opcion("PQ1", PSValidacionDeArticulo.EstaEnPaquete));
            // ES_DEPEND 1 makes PQ1 dependent, with a message that it cannot be inventoried.
            // ES_DEPEND 2 on PQ2 does not.
            Assert.True(Opcion("PQ1", PSValidacionDeArticulo.EsPaqueteDependiente));
            Assert.Equal("El artículo es un paquete dependiente. No puede ser inventariado", val.MensajeDevuelto);
            Assert.False(Opcion("PQ2", PSValidacionDeArticulo.EsPaqueteDependiente));
            // A component follows its package: PQA sits in a dependent package, PQB does not.
            Assert.True(Opcion("PQA", PSValidacionDeArticulo.EstaEnPaqueteDependiente));
            Assert.False(Opcion("PQB", PSValidacionDeArticulo.EstaEnPaqueteDependiente));
            Assert.True(Opcion("PQ1", PSValidacionDeArticulo.EsRecetaBase));
            Assert.False(Opcion("PQ2", PSValidacionDeArticulo.EsRecetaBase));
            Assert.True(Opcion("PQ2", PSValidacionDeArticulo.EsRecetaModificable));
            // PQ2, the ES_DEPEND 2 package, counts as a promotion package, and its component PQB
            // counts as being in a promotion.
            Assert.True(Opcion("PQ2", PSValidacionDeArticulo.EsPaquetePromocion));
            Assert.False(Opcion("PQ1", PSValidacionDeArticulo.EsPaquetePromocion));
            Assert.True(Opcion("PQB", PSValidacionDeArticulo.EstaEnPaquetePromo));
            Assert.False(Opcion("PQA", PSValidacionDeArticulo.EstaEnPaquetePromo));
        }

        [Fact]
        public void ValidarArticulo_TiposDeAlmacenYAgrupaciones()
        {
            // TA1 has only type 1, TA2 has types 1 and 4, and TA3 has only type 2.
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "TA1", 1);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "TA2", 1);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "TA2", 4);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "TA3", 2);
            // EsSoloMercancia needs type 1 alone. TA2's extra type 4 rules it out but qualifies it
            // for EsMercancia_y_Consignacion.
            Assert.True(Opcion("TA1", PSValidacionDeArticulo.EsSoloMercancia));
            Assert.False(Opcion("TA2", PSValidacionDeArticulo.EsSoloMercancia));
            Assert.True(Opcion("TA2", PSValidacionDeArticulo.EsMercancia_y_Consignacion));
            Assert.False(Opcion("TA3", PSValidacionDeArticulo.EsMercancia_y_Consignacion));
            // EsMercancia only needs a type 1 row among the article's rows.
            Assert.True(Opcion("TA2", PSValidacionDeArticulo.EsMercancia));
            Assert.False(Opcion("TA3", PSValidacionDeArticulo.EsMercancia));

            // GB blocks both change and price, GL blocks neither, and GC blocks only change.
            Bd.Insertar("tblCatAgrupacionArt", "COD_AGR,BLOQ_CAMBIO,BLOQ_PCIO", "GB", 1, 1);
            Bd.Insertar("tblCatAgrupacionArt", "COD_AGR,BLOQ_CAMBIO,BLOQ_PCIO", "GL", 0, 0);
            Bd.Insertar("tblCatAgrupacionArt", "COD_AGR,BLOQ_CAMBIO,BLOQ_PCIO", "GC", 1, 0);
            Bd.Insertar("tblGpoArticulos", "COD_AGR,COD1_ART", "GB", "AG1");
            Bd.Insertar("tblGpoArticulos", "COD_AGR,COD1_ART", "GL", "AG2");
            Bd.Insertar("tblGpoArticulos", "COD_AGR,COD1_ART", "GL", "AG3");
            Bd.Insertar("tblGpoArticulos", "COD_AGR,COD1_ART", "GB", "AG3");
            Bd.Insertar("tblGpoArticulos", "COD_AGR,COD1_ART", "GC", "AG4");
            // AG1 in GB counts as blocked, with a message. AG4 in GC, blocked only for change,
            // does not.
            Assert.True(Opcion("AG1", PSValidacionDeArticulo.EnAgrupaBloqueada));
            Assert.Equal("El artículo pertenece a una agrupación bloqueada", val.MensajeDevuelto);
            Assert.False(Opcion("AG4", PSValidacionDeArticulo.EnAgrupaBloqueada));
            // Price change is allowed when none of the article's groups sets BLOQ_PCIO. AG2 and
            // AG4 pass; AG3 fails because it is also in GB.
            Assert.True(Opcion("AG2", PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio));
            Assert.True(Opcion("AG4", PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio));
            Assert.False(Opcion("AG3", PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio));
            // A free grouping means no BLOQ_CAMBIO. AG2 passes, an article in no group passes, and
            // AG4 in GC fails.
            Assert.True(Opcion("AG2", PSValidacionDeArticulo.EnAgrupacionLibre));
            Assert.True(Opcion("AG9", PSValidacionDeArticulo.EnAgrupacionLibre));
            Assert.False(Opcion("AG4", PSValidacionDeArticulo.EnAgrupacionLibre));
        }

        [Fact]
        public void ValidarMovimientos_PorCodigoAlterno()
        {
            // Movement lines link to their header by REF_MOV. In these expectations the header's
            // CON_GRL tells an entry (EALM) from an exit (SALM).
            Bd.Insertar("tblCatArticulos", "COD1_ART", "MV1");
            Bd.Insertar("tblCatArticulos", "COD1_ART", "MV2");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "MV1", "MV1ALT");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "MV2", "MV2ALT");
            Bd.Insertar("tblRenAlmacen", "REF_MOV,COD1_ART", "E1", "MV1");
            Bd.Insertar("tblGralAlmacen", "REF_MOV,CON_GRL", "E1", "EALM");
            Bd.Insertar("tblRenAlmacen", "REF_MOV,COD1_ART", "S1", "MV2");
            Bd.Insertar("tblGralAlmacen", "REF_MOV,CON_GRL", "S1", "SALM");
            Bd.Insertar("tblAdicionalCapas", "COD1_ART", "MV2");
            Bd.Insertar("tblFacturasRen", "COD1_ART", "MV2");
            Bd.Insertar("tblComprasRen", "COD1_ART", "MV2");

            // Both articles are queried through alternate codes. Any movement makes
            // Hay_Movimientos true, with a message.
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_Movimientos));
            Assert.Equal("El Artículo tiene movimientos registrados", val.MensajeDevuelto);
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_MovimientosDeAlmacen));
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_EntradasDeAlmacen));
            // MV1 has only an entry, so the exit, cost-layer, sale and purchase checks are false.
            Assert.False(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_SalidasDeAlmacen));
            Assert.False(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_CapasDeCostos));
            Assert.False(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_Ventas));
            Assert.False(val.ValidarMovimientos(Bd.Cadena, "MV1ALT", PSValidacionDeMovimientos.Hay_Compras));
            // MV2 has an exit, a cost layer, a sale line and a purchase line, but no entry.
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV2ALT", PSValidacionDeMovimientos.Hay_SalidasDeAlmacen));
            Assert.False(val.ValidarMovimientos(Bd.Cadena, "MV2ALT", PSValidacionDeMovimientos.Hay_EntradasDeAlmacen));
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV2ALT", PSValidacionDeMovimientos.Hay_CapasDeCostos));
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV2ALT", PSValidacionDeMovimientos.Hay_Ventas));
            Assert.True(val.ValidarMovimientos(Bd.Cadena, "MV2ALT", PSValidacionDeMovimientos.Hay_Compras));
        }

        [Fact]
        public void EmpresaYUnidadBaseDelArticulo()
        {
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_EMPRESA", "EM1", 3);
            Bd.Insertar("tblCatArticulos", "COD1_ART", "EM2");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "EM1", "EM1ALT");
            // The company is found through the alternate code. An article with no COD_EMPRESA
            // reports company 1.
            Assert.Equal(3, val.EmpresaDelArticulo(Bd.Cadena, "EM1ALT"));
            Assert.Equal(1, val.EmpresaDelArticulo(Bd.Cadena, "EM2"));

            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COD_BARRAS", "PZA", "EM1", 1, "7501");
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,COD_BARRAS", "CJA", "EM1", 12, "7512");
            // A barcode resolves to the unit it belongs to, so 7512 gives CJA even though CJA's
            // equivalence is 12.
            Assert.Equal("CJA", val.UnidadBaseDelArticuloCapturado(Bd.Cadena, "7512"));
            // By article code, main or alternate, the expected base unit is PZA, the unit whose
            // equivalence is 1.
            Assert.Equal("PZA", val.UnidadBaseDelArticuloCapturado(Bd.Cadena, "EM1"));
            Assert.Equal("PZA", val.UnidadBaseDelArticuloCapturado(Bd.Cadena, "EM1ALT"));
            // With no units defined, the result is empty and the message says the base unit is
            // missing.
            Assert.Equal("", val.UnidadBaseDelArticuloCapturado(Bd.Cadena, "EM2"));
            Assert.Equal("Unidad base no definida", val.MensajeDevuelto);
        }

        [Fact]
        public void ValidarCodigoExtraEnBD()
        {
            Bd.Insertar("tblCatArticulos", "COD1_ART", "CE1");
            Bd.Insertar("tblCatArticulos", "COD1_ART", "CE2");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "CE1", "CE1A");
            // An extra code the same article already owns passes, and so does a code nobody owns.
            Assert.True(val.ValidarCodigoExtraEnBD(Bd.Cadena, "CE1", "CE1A"));
            Assert.True(val.ValidarCodigoExtraEnBD(Bd.Cadena, "CE2", "CE2NUEVO"));
            // An extra code owned by another article fails with a message, and so does another
            // article's main code.
            Assert.False(val.ValidarCodigoExtraEnBD(Bd.Cadena, "CE2", "CE1A"));
            Assert.Equal("El código ya está asignado a un artículo", val.MensajeDevuelto);
            Assert.False(val.ValidarCodigoExtraEnBD(Bd.Cadena, "CE2", "CE1"));
        }

        /// <summary>
        /// Builds a restriction row for the article that is active on every weekday with the date
        /// range switched on. Times are written as HH:mm:ss strings and dates as yyyy-MM-dd
        /// strings.
        /// </summary>
        private static void Restriccion(string articulo, DateTime inicio, DateTime fin, DateTime fecIni, DateTime fecFin)
        {
            Bd.Insertar("tblArtRestringe", "COD1_ART,HORA_INI,HORA_FIN,ACT_FEC,FEC_INI,FEC_FIN,ACT_LUN,ACT_MAR,ACT_MIE,ACT_JUE,ACT_VIE,ACT_SAB,ACT_DOM",
                articulo, inicio.ToString("HH:mm:ss"), fin.ToString("HH:mm:ss"), 1, fecIni.ToString("yyyy-MM-dd"), fecFin.ToString("yyyy-MM-dd"), 1, 1, 1, 1, 1, 1, 1);
        }

        [Fact]
        public void ArticuloEstaRestringidoYAplicaAlDia()
        {
            DateTime ahora = DateTime.Now, hoy = DateTime.Today;
            Bd.Insertar("tblCatArticulos", "COD1_ART", "RS1");
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "RS1", "RS1ALT");
            // The window runs from an hour before now to an hour after, inside a date range around
            // today, so the article is restricted now even when given by its alternate code.
            Restriccion("RS1", ahora.AddHours(-1), ahora.AddHours(1), hoy.AddDays(-1), hoy.AddDays(1));
            Assert.True(val.ArticuloEstaRestringido(Bd.Cadena, "RS1ALT"));
            Assert.Equal("Restringida la venta del artículo", val.MensajeDevuelto);

            // Fuera de su rango de fechas no restringe.
            Restriccion("RS2", ahora.AddHours(-1), ahora.AddHours(1), hoy.AddDays(-10), hoy.AddDays(-5));
            // The same hour window with a date range that ended five days ago does not restrict.
            Assert.False(val.ArticuloEstaRestringido(Bd.Cadena, "RS2"));

            // Una ventana que cruza la medianoche (casi todo el día, hasta un minuto después de ahora).
            Restriccion("RS3", ahora.AddMinutes(2), ahora.AddMinutes(1), hoy.AddDays(-1), hoy.AddDays(1));
            // The window starts two minutes after now and ends one minute after now, so it wraps
            // past midnight and now falls inside it.
            Assert.True(val.ArticuloEstaRestringido(Bd.Cadena, "RS3"));

            // A fixed date that falls on a Monday, so the day flags can be checked without
            // depending on today.
            DateTime lunes = new DateTime(2026, 12, 14);
            // The seven flags run Monday to Sunday. Only the Monday flag is set, so it matches the
            // Monday and not the Tuesday after it.
            Assert.True(val.AplicaAlDia(1, 0, 0, 0, 0, 0, 0, lunes));
            Assert.False(val.AplicaAlDia(1, 0, 0, 0, 0, 0, 0, lunes.AddDays(1)));
            // Six days later is Sunday, and a Sunday flag of 2 still counts as set.
            Assert.True(val.AplicaAlDia(0, 0, 0, 0, 0, 0, 2, lunes.AddDays(6)));
        }

        [Fact]
        public void ReglasDeSegmentos()
        {
            // SGB is segmentable (type 2), and SG1 is a segment (type 3) linked to it with tax
            // codes 1 and 0, warehouse type 1 and unit PZA. SG2 is a plain type 1 article.
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_TIPO", "SGB", 2);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_TIPO,COD_IMP,IMP2_ART", "SG1", 3, 1, 0);
            Bd.Insertar("tblCatArticulos", "COD1_ART,COD_TIPO", "SG2", 1);
            Bd.Insertar("tblCodArticuloExtra", "COD_ART,CODART_EXTRA", "SG1", "SG1ALT");
            Bd.Insertar("tblSegmentables", "COD_ART,COD_SEG", "SGB", "SG1");
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "SG1", 1);
            Bd.Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND", "PZA", "SG1", 1);

            // The link holds through SG1's alternate code; SG2 is not linked.
            Assert.True(val.ArticuloEsSegmentoDe(Bd.Cadena, "SG1ALT", "SGB"));
            Assert.False(val.ArticuloEsSegmentoDe(Bd.Cadena, "SG2", "SGB"));
            // Looking up the segmentable also fills a message that names both codes.
            Assert.Equal("SGB", val.SegmentableDelArticulo(Bd.Cadena, "SG1"));
            Assert.Equal("El artículo SG1 es segmento de SGB", val.MensajeDevuelto);

            // A code passes as segmentable when it already is one or is new. An existing ordinary
            // article, an alternate code or a reserved code fails.
            Assert.True(val.ValidarCodigoParaSegmentable(Bd.Cadena, "SGB"));
            Assert.True(val.ValidarCodigoParaSegmentable(Bd.Cadena, "SGNUEVO"));
            Assert.False(val.ValidarCodigoParaSegmentable(Bd.Cadena, "SG2"));
            Assert.Equal("El código ya está asignado a un artículo", val.MensajeDevuelto);
            Assert.False(val.ValidarCodigoParaSegmentable(Bd.Cadena, "SG1ALT"));
            Assert.False(val.ValidarCodigoParaSegmentable(Bd.Cadena, "VTADIA"));
            Assert.Equal("Artículo reservado", val.MensajeDevuelto);

            // Passing SG1's own unit PZA and tax codes 1 and 0 with its link to SGB passes. Each
            // mismatch below gives its own message.
            Assert.True(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG1", "SGB", "PZA", 1, 0, true));
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG1", "SGB", "KG", 1, 0, true));
            Assert.Equal("La unidad base del segmento no corresponde a la de su segmentable", val.MensajeDevuelto);
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG1", "SGB", "PZA", 2, 0, true));
            Assert.Equal("Los impuestos del segmento no corresponden a los de su segmentable", val.MensajeDevuelto);
            // A segmentable other than the linked SGB fails.
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG1", "OTRO", "PZA", 1, 0, true));
            Assert.Equal("El artículo es segmento de otro segmentable", val.MensajeDevuelto);
            // SG2 has no type 1 warehouse row, so it fails the merchandise-warehouse rule.
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG2", "SGB", "PZA", 1, 0, true));
            Assert.Equal("El artículo no pertenece a un almacén de mercancía", val.MensajeDevuelto);
            // An unknown code fails, and the message includes the code.
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG9", "SGB", "PZA", 1, 0, true));
            Assert.Equal("Artículo no encontrado : SG9", val.MensajeDevuelto);
            // With the last flag false, the same unit mismatch gives a general invalid-code
            // message instead of the unit message.
            Assert.False(val.ValidarCodigoParaSegmento(Bd.Cadena, "SG1", "SGB", "KG", 1, 0, false));
            Assert.Equal("Código no válido para segmento: SG1", val.MensajeDevuelto);
        }

        [Fact]
        public void ValidarArticuloParaVenta()
        {
            // PV1 has type 1, PV2 has types 2 and 3, PV3 has types 2 and 4, and PV9 has no rows.
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "PV1", 1);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "PV2", 2);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "PV2", 3);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "PV3", 2);
            Bd.Insertar("tblArtTiposAlmacen", "COD1_ART,COD_TIP", "PV3", 4);
            // An article with no warehouse-type rows passes. Only PV2 fails, with a message.
            Assert.True(val.ValidarArticuloParaVenta(Bd.Cadena, "PV1"));
            Assert.True(val.ValidarArticuloParaVenta(Bd.Cadena, "PV3"));
            Assert.True(val.ValidarArticuloParaVenta(Bd.Cadena, "PV9"));
            Assert.False(val.ValidarArticuloParaVenta(Bd.Cadena, "PV2"));
            Assert.Equal("El Artículo no pertenece al almacén", val.MensajeDevuelto);
        }

        [Fact]
        public void SinConexionDevuelveElValorDeFallaYMensaje()
        {
            // Every call below uses an unusable connection string and must return its own failure
            // value: NoExiste, false, company 1 or an empty string.
            const string msj = "No se pudo realizar la conexión con la base de datos";
            Assert.Equal(PSTipoDeCodigo.NoExiste, val.ValidarTipoDeCodigo(Bd.CadenaInvalida, "X"));
            Assert.Equal(msj, val.MensajeDevuelto);
            Assert.False(val.ValidarArticulo(Bd.CadenaInvalida, "X", PSValidacionDeArticulo.Existe));
            Assert.False(val.ValidarMovimientos(Bd.CadenaInvalida, "X", PSValidacionDeMovimientos.Hay_Ventas));
            Assert.Equal(1, val.EmpresaDelArticulo(Bd.CadenaInvalida, "X"));
            Assert.Equal("", val.UnidadBaseDelArticuloCapturado(Bd.CadenaInvalida, "X"));
            Assert.False(val.ValidarCodigoExtraEnBD(Bd.CadenaInvalida, "X", "Y"));
            Assert.False(val.ArticuloEstaRestringido(Bd.CadenaInvalida, "X"));
            Assert.False(val.ArticuloEsSegmentoDe(Bd.CadenaInvalida, "X", "Y"));
            Assert.Equal("", val.SegmentableDelArticulo(Bd.CadenaInvalida, "X"));
            Assert.False(val.ValidarCodigoParaSegmento(Bd.CadenaInvalida, "X", "Y", "PZA", 1, 0, true));
            Assert.False(val.ValidarArticuloParaVenta(Bd.CadenaInvalida, "X"));
            // After the whole series, the last failing call has also left the connection message.
            Assert.Equal(msj, val.MensajeDevuelto);
        }
    }
}
