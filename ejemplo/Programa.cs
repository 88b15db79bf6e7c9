/*
 * Console sample that takes a connection string as its only argument and makes one call into each
 * library: the folio for concept TICK in the point-of-sale module, the code type and principal
 * code of a fixed article code, and the price for two units of it. The exit code is 2 for wrong
 * usage and otherwise the byte returned by the price call.
 */
using System;
using DalriRio;
using PS_ArticulosNet;
using SolvaRia;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo corto de un programa que llama a las tres bibliotecas con la cadena de conexión de su argumento.
    /// </summary>
    internal static class Programa
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Uso: Ejemplo \"DSN=...\"");
                return 2;
            }
            string cadena = args[0];
            const string codigo = "COLA600";
            const decimal cantidad = 2;

            var folios = new Foliaciones();
            string folio = folios.DevuelveFolioConcepto(cadena, Foliaciones.TipoDeFoliacion.Modulo_PuntoDeVenta, true, "TICK");
            // An empty folio is taken as failure, and the library's message is printed in its
            // place.
            Console.WriteLine("Folio del concepto TICK: " + (folio.Length > 0 ? folio : folios.MensajeDevuelto));

            var validacion = new ValidacionArticulo();
            Console.WriteLine("Código " + codigo + ": " + validacion.ValidarTipoDeCodigo(cadena, codigo)
                + ", código principal " + validacion.CodigoPrincipalDelArticulo(cadena, codigo));

            var precios = new DevuelvePrecios();
            // Passed by ref, so the price call may write the client back; in the tests an empty
            // client returns as PUBLIC.
            string cliente = "";
            byte resultado = precios.DevuelvePrecio(cadena, ref cliente, codigo, cantidad, "", 1, 0, false);
            // Only result 0 prints prices; any other value prints the static
            // DevuelvePrecios.MensajeDevuelto, read from the type rather than the instance.
            if (resultado == 0)
                Console.WriteLine("Precio de " + cantidad + " " + codigo + ": resultado 0, sin impuesto " + precios.PrecioSinImpuestos
                    + ", con impuesto " + precios.PrecioConImpuestos + ", oferta " + (precios.OfertaAplicada.Length > 0 ? precios.OfertaAplicada : "ninguna"));
            else
                Console.WriteLine("Precio de " + cantidad + " " + codigo + ": resultado " + resultado + ", " + DevuelvePrecios.MensajeDevuelto);
            return resultado;
        }
    }
}
