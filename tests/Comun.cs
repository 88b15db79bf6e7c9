using System;
using System.Data.Odbc;
using Xunit;

// Las clases guardan su estado en campos estáticos: las pruebas corren una a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    /// <summary>
    /// Acceso directo a la base de prueba para preparar y leer filas; el DSN sale de PS_DSN, que pone basedatos/servidor.sh.
    /// </summary>
    internal static class Bd
    {
        internal static readonly string Cadena = "DSN=" + (Environment.GetEnvironmentVariable("PS_DSN") ?? "PuntoVentaPS");
        internal const string CadenaInvalida = "DSN=NoExisteEsteDSN";

        /// <summary>Ejecuta una sentencia con sus valores como parámetros "?".</summary>
        internal static void Ejecutar(string sql, params object[] valores)
        {
            using (var cnx = new OdbcConnection(Cadena))
            using (var cmd = new OdbcCommand(sql, cnx))
            {
                foreach (var v in valores) cmd.Parameters.AddWithValue("?", v ?? DBNull.Value);
                cnx.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Devuelve como texto la primera columna de la primera fila ("" si no hay).</summary>
        internal static string Valor(string sql, params object[] valores)
        {
            using (var cnx = new OdbcConnection(Cadena))
            using (var cmd = new OdbcCommand(sql, cnx))
            {
                foreach (var v in valores) cmd.Parameters.AddWithValue("?", v ?? DBNull.Value);
                cnx.Open();
                var r = cmd.ExecuteScalar();
                return r == null || r == DBNull.Value ? "" : r.ToString();
            }
        }

        /// <summary>Inserta una fila con los valores dados como parámetros.</summary>
        internal static void Insertar(string tabla, string columnas, params object[] valores)
        {
            Ejecutar("INSERT INTO " + tabla + " (" + columnas + ") VALUES (" + string.Join(",", new string('?', valores.Length).ToCharArray()) + ")", valores);
        }

        /// <summary>Deja una sola fila de parámetros generales con los ajustes de precios dados.</summary>
        internal static void Parametros(int actualizarPrecios, int precioBase, int decimales, int truncar)
        {
            Ejecutar("DELETE FROM tblParametrosGenerales");
            Insertar("tblParametrosGenerales", "COD_SUCU,ACT_PRECOM,PRECIO_BASE,PRECIO_DECIMAL,PRECIO_TRUNCAR", "S01", actualizarPrecios, precioBase, decimales, truncar);
        }

        /// <summary>Define (o redefine) un impuesto.</summary>
        internal static void Impuesto(int codigo, decimal porcentaje, int gravable)
        {
            Ejecutar("DELETE FROM tblImpuestos WHERE COD_IMP=?", codigo);
            Insertar("tblImpuestos", "COD_IMP,POR_IMP,GRAVA_IMP", codigo, porcentaje, gravable);
        }

        /// <summary>Un artículo del catálogo con sus impuestos y su unidad base PZA con precios sin y con impuesto.</summary>
        internal static void Articulo(string codigo, int impuesto1, int impuesto2, decimal precio, decimal precioConImpuesto)
        {
            Insertar("tblCatArticulos", "COD1_ART,COD_IMP,IMP2_ART", codigo, impuesto1, impuesto2);
            Insertar("tblUndCosPreArt", "COD_UND,COD1_ART,EQV_UND,PRE_UND,PRE_IVA", "PZA", codigo, 1, precio, precioConImpuesto);
        }

        /// <summary>Deja una sola fila de parámetros generales con la sucursal dada.</summary>
        internal static void Sucursal(string sucursal)
        {
            Ejecutar("DELETE FROM tblParametrosGenerales");
            if (sucursal != null) Insertar("tblParametrosGenerales", "COD_SUCU", sucursal);
        }
    }
}
