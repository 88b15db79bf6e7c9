-- Datos de demostración para el ejemplo (ejemplo/): una sucursal, un concepto, un artículo con código alterno,
-- su unidad, sus impuestos y moneda, un precio por volumen y una oferta vigente hoy todo el día.
INSERT INTO tblParametrosGenerales (COD_SUCU, PRECIO_BASE, PRECIO_DECIMAL) VALUES ('S01', 0, 2);
INSERT INTO tblConceptos (COD_CON, FOL_CON) VALUES ('TICK', '000100');
INSERT INTO tblImpuestos (COD_IMP, POR_IMP) VALUES (1, 16);
INSERT INTO tblMonedas (COD_MON, TIP_CAM) VALUES (1, 1);
INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, COD_MON) VALUES ('REF600', 'Refresco 600 ml', 1, 1);
INSERT INTO tblCodArticuloExtra (COD_ART, CODART_EXTRA) VALUES ('REF600', 'COLA600');
INSERT INTO tblUndCosPreArt (COD_UND, COD1_ART, EQV_UND, COD_BARRAS, PRE_UND, PRE_IVA) VALUES ('PZA', 'REF600', 1, '7501000000017', 20, 23.20);
INSERT INTO tblPrecVolum (COD1_ART, COD_UND, PRE_ART, PRE_IVA, CAN_VOL) VALUES ('REF600', 'PZA', 18, 20.88, 6);
INSERT INTO tblOfertas (CVE_OFR, FOR_OFR, FEC_INI, FEC_FIN, HORA_INI, HORA_FIN, ACT_DOM, ACT_LUN, ACT_MAR, ACT_MIE, ACT_JUE, ACT_VIE, ACT_SAB)
  VALUES ('OFHOY', 'PL - 1', CURDATE(), CURDATE(), '00:00:00', '23:59:59', 1, 1, 1, 1, 1, 1, 1);
INSERT INTO tblListaDeOfertas (COD1_ART, CVE_OFR) VALUES ('REF600', 'OFHOY');
INSERT INTO tblOfertasUni (CVE_OFR, COD_UND, CANT_LIM) VALUES ('OFHOY', 'PZA', 0);
