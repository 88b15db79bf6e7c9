// STAND-IN: replaces the formula evaluator DLL ("DLL Evaluadora") that DevuelvePrecios uses for offer
// (tblOfertas.FOR_OFR) and list (tblPrecios.FOR_PRECIO) formulas. Written from its callers alone, with only
// the members they call. Symbols are replaced by their values and the arithmetic is handed to
// System.Data.DataTable.Compute; it has no expression parser of its own.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace LansaNixDLL
{
    public class LansaNix
    {
        /// <summary>Kind of a quoted literal; EvalContenido then holds the text inside the quotes.</summary>
        public char C_STRING = 'S';
        /// <summary>TipoResultado when the formula gives no value.</summary>
        public short C_NULO = 0;
        /// <summary>Kind of the current token: (char)13 at the end.</summary>
        public char EvalToken = (char)13;
        /// <summary>Text of the current token.</summary>
        public string EvalContenido = "";

        private const char C_NUMERO = 'N', C_NOMBRE = 'I', C_OPERADOR = 'O', C_FIN = (char)13;
        private const short C_VALOR = 1;
        private readonly Dictionary<string, string> simbolos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string formula = "";
        private int posicion = 0;

        /// <summary>Forgets every symbol.</summary>
        public void EvalInicia()
        {
            simbolos.Clear();
        }

        /// <summary>Sets a symbol's value.</summary>
        public void EvalModificarSimbolo(ref string Simbolo, ref string Valor)
        {
            simbolos[Simbolo] = Valor ?? "";
        }

        /// <summary>Starts reading the tokens of a formula.</summary>
        public void EvalInitLex(ref string Formula)
        {
            formula = Formula ?? "";
            posicion = 0;
            EvalToken = C_FIN;
            EvalContenido = "";
        }

        /// <summary>Reads the next token into EvalToken and EvalContenido.</summary>
        public void EvalGetToken()
        {
            while (posicion < formula.Length && char.IsWhiteSpace(formula[posicion])) posicion++;
            if (posicion >= formula.Length)
            {
                EvalToken = C_FIN;
                EvalContenido = "";
                return;
            }
            int inicio = posicion;
            char c = formula[posicion];
            if (c == '"' || c == '\'')
            {
                int fin = formula.IndexOf(c, posicion + 1);
                if (fin < 0) throw new FormatException("Cadena sin cerrar en la posición " + inicio);
                EvalToken = C_STRING;
                EvalContenido = formula.Substring(inicio + 1, fin - inicio - 1);
                posicion = fin + 1;
                return;
            }
            if (char.IsDigit(c) || (c == '.' && posicion + 1 < formula.Length && char.IsDigit(formula[posicion + 1])))
            {
                while (posicion < formula.Length && (char.IsDigit(formula[posicion]) || formula[posicion] == '.')) posicion++;
                EvalToken = C_NUMERO;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (posicion < formula.Length && (char.IsLetterOrDigit(formula[posicion]) || formula[posicion] == '_')) posicion++;
                EvalToken = C_NOMBRE;
            }
            else
            {
                posicion++;
                string doble = posicion < formula.Length ? formula.Substring(inicio, 2) : "";
                if (doble == "<=" || doble == ">=" || doble == "<>") posicion++;
                EvalToken = C_OPERADOR;
            }
            EvalContenido = formula.Substring(inicio, posicion - inicio);
        }

        /// <summary>
        /// Evaluates the formula with the symbols' values and returns the result as text in the current culture.
        /// Error stays "" on success and holds the reason otherwise; TipoResultado is C_NULO when there is no value.
        /// </summary>
        public string EvalEvaluar(ref string Formula, ref short Manejador, ref short TipoResultado, ref string Error)
        {
            Error = "";
            TipoResultado = C_NULO;
            StringBuilder expresion = new StringBuilder();
            try
            {
                EvalInitLex(ref Formula);
                for (EvalGetToken(); EvalToken != C_FIN; EvalGetToken())
                {
                    string texto = EvalContenido;
                    if (EvalToken == C_STRING)
                        texto = "'" + EvalContenido.Replace("'", "''") + "'";
                    else if (EvalToken == C_NOMBRE && simbolos.ContainsKey(EvalContenido))
                        texto = Literal(simbolos[EvalContenido]);
                    else if (EvalToken == C_NOMBRE && Array.IndexOf(new[] { "AND", "OR", "NOT", "IIF", "TRUE", "FALSE" }, EvalContenido.ToUpperInvariant()) < 0)
                    {
                        Error = "Símbolo desconocido: " + EvalContenido;
                        return "";
                    }
                    expresion.Append(texto).Append(' ');
                }
                if (expresion.Length == 0) return "";
                object resultado = new DataTable().Compute(expresion.ToString(), "");
                if (resultado == null || resultado == DBNull.Value) return "";
                if (resultado is bool) resultado = (bool)resultado ? 1 : 0;
                TipoResultado = C_VALOR;
                return Convert.ToString(resultado, CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return "";
            }
        }

        /// <summary>A symbol's value as a literal for the expression: numbers in invariant form, an empty value as 0.</summary>
        private static string Literal(string valor)
        {
            decimal numero;
            if (valor.Trim().Length == 0) return "0";
            if (decimal.TryParse(valor, NumberStyles.Float, CultureInfo.CurrentCulture, out numero))
                return numero.ToString(CultureInfo.InvariantCulture);
            return "'" + valor.Replace("'", "''") + "'";
        }
    }
}
