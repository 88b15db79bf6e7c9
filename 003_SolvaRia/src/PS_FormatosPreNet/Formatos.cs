/*
 * Static helpers for building SQL text and handling strings: date and time literals written for
 * the same handler codes that Conexiones uses (2 OleDb, 3 SqlClient, 4 Odbc), plus thin wrappers
 * over framework string and char operations.
 */
using System;
using System.Text;

namespace PS_FormatosPreNet
{
    class Formatos
    {
        #region FECHAS_HORAS

        /// <summary>
        /// The "0#" format pads to at least two digits, so month 3 becomes "03". Code 2 gives
        /// #yyyy/MM/dd#, code 4 gives 'yyyy-MM-dd', and code 3 or any other code gives 'yyyyMMdd'
        /// with no separators.
        /// </summary>
        public static string GenerarFecha(DateTime dtFecha, byte bytManejador)
        {
            string sFecha = "";

            switch (bytManejador)
            {
                case 2:
                    sFecha = "#" + dtFecha.Year.ToString("0#") + "/" + dtFecha.Month.ToString("0#") + "/" + dtFecha.Day.ToString("0#") + "#";
                    break;
                case 3:
                    sFecha = "'" + dtFecha.Year.ToString("0#") + dtFecha.Month.ToString("0#") + dtFecha.Day.ToString("0#") + "'";
                    break;
                case 4:
                    sFecha = "'" + dtFecha.Year.ToString("0#") + "-" + dtFecha.Month.ToString("0#") + "-" + dtFecha.Day.ToString("0#") + "'";
                    break;
                default:
                    sFecha = "'" + dtFecha.Year.ToString("0#") + dtFecha.Month.ToString("0#") + dtFecha.Day.ToString("0#") + "'";
                    break;
            }
            return sFecha;
        }

        /// <summary>
        /// Uses the 24-hour DateTime.Hour. Code 2 wraps HH:mm:ss in # marks, and every other code
        /// wraps it in single quotes.
        /// </summary>
        public static string GenerarHora(DateTime dtHora, byte bytManejador)
        {
            string sHora = "";
            switch (bytManejador)
            {
                case 2:
                    sHora = "#" + dtHora.Hour.ToString("0#") + ":" + dtHora.Minute.ToString("0#") + ":" + dtHora.Second.ToString("0#") + "#";
                    break;
                default:
                    sHora = "'" + dtHora.Hour.ToString("0#") + ":" + dtHora.Minute.ToString("0#") + ":" + dtHora.Second.ToString("0#") + "'";
                    break;
            }
            return sHora;
        }

        #endregion

        #region FUNCIONES_DE_CADENAS

        /// <summary>
        /// Returns the first byte of the ASCII encoding. A non-ASCII first character encodes as '?'
        /// (63), and an empty string throws IndexOutOfRangeException.
        /// </summary>
        public static int Asc(string s)
        {
            ASCIIEncoding ascEncoding = new ASCIIEncoding();
            byte[] byteArray = ascEncoding.GetBytes(s);
            return byteArray[0];
        }

        /// <summary>
        /// Convert.ToChar throws OverflowException for values outside 0 to 65535.
        /// </summary>
        public static char Chr(int c)
        {
            return Convert.ToChar(c);
        }

        public static string InvertirCadena(string sCadenaOriginal)
        {
            char[] caracteres = sCadenaOriginal.ToCharArray();
            Array.Reverse(caracteres);
            return new string(caracteres);
        }

        public static string ReemplazarCadena(string sCadenaOriginal, string sCadenaBuscada, string sCadenaNueva)
        {
            return sCadenaOriginal.Replace(sCadenaBuscada, sCadenaNueva);
        }

        /// <summary>
        /// Doubles each apostrophe so the value stays inside one quoted SQL literal, so a'b becomes
        /// a''b. A null input gives an empty string.
        /// </summary>
        public static string EscaparCadenaSQL(string sCadenaOriginal)
        {
            if (sCadenaOriginal == null)
            {
                return "";
            }
            return sCadenaOriginal.Replace("'", "''");
        }

        #endregion

    }
}
