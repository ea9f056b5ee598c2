/*
 * Renders a value given as text, together with its .NET type, as an SQL literal for the engine
 * chosen at construction. Formatar dispatches on the type's full name to helpers that fall back to
 * a fixed default literal when the text doesn't parse. ConstrutorSQL calls it for every value it
 * writes.
 */
using System;
using System.Linq;

namespace Ferramentas.Database
{
    public class TipoValor
    {
        public TipoDatabase TipoDatabase { get; private set; }
        public TipoValor(TipoDatabase tipoDb)
        {
            this.TipoDatabase = tipoDb;
        }

        public string Formatar(string valor, Type tipo)
        {
            // Types not listed, nullable wrappers included, return the text unchanged and
            // unquoted.
            switch (tipo.FullName)
            {
                case "System.Int16": return Inteiro(valor);
                case "System.Int32": return Inteiro(valor);
                case "System.Decimal": return Decimal(valor);
                // Only the decimal comma changes and the rest of the text passes through, e.g.
                // 1,25 becomes 1.25.
                case "System.Single": return valor.Replace(',', '.');
                case "System.Double": return valor.Replace(',', '.');
                case "System.String": return String(valor);
                case "System.DateTime": return DataHora(valor);
                case "System.MySqlDateTime": return DataHora(valor);
                case "System.Boolean": return Booleano(valor);
                default: return valor;
            }
        }

        public string Inteiro(string valor)
        {
            int num;
            // Unparsable text becomes 0, e.g. 12a gives 0.
            if (int.TryParse(valor, out num)) return num.ToString();
            else return "0";
        }
        public string Decimal(string valor)
        {
            decimal num;
            // At least one decimal place is kept and the comma becomes a point, so 3 gives 3.0 and
            // 2,5 read under a comma culture gives 2.5; unparsable text gives 0.0.
            if (decimal.TryParse(valor, out num)) return num.ToString("0.0###########################").Replace(',','.');
            else return "0.0";
        }
        public string String(string valor)
        {
            // Text is trimmed, backslashes are doubled only for MySQL, and single quotes are
            // doubled for every engine: it's becomes 'it''s'.
            string texto = valor.Trim();
            if (TipoDatabase == TipoDatabase.MySQL)
                texto = texto.Replace("\\", "\\\\");
            return string.Format("'{0}'", texto.Replace("'", "''"));
        }
        public string DataHora(string valor)
        {
            DateTime da;
            // Parsing follows the current culture; a parsed value is written in a year-first
            // layout chosen per engine.
            if (DateTime.TryParse(valor, out da))
                switch (TipoDatabase)
                {
                    case TipoDatabase.VisualFoxPRO:
                        return string.Format("DATETIME({0})", da.ToString("yyyy,M,d,H,m,s"));
                    case TipoDatabase.Firebird:
                        return string.Format("TIMESTAMP '{0}'", da.ToString("yyyy.MM.dd HH:mm:ss"));
                    case TipoDatabase.MySQL:
                        return string.Format("'{0}'", da.ToString("yyyy.MM.dd HH:mm:ss"));
                    case TipoDatabase.SQLServer:
                        return string.Format("'{0}'", da.ToString("yyyy.MM.dd HH:mm:ss"));
                    case TipoDatabase.PostgresSQL:
                        return string.Format("'{0}'", da.ToString("yyyy.MM.dd HH:mm:ss"));
                    default:
                        return string.Format("'{0}'", da.ToString("yyyy.MM.dd HH:mm:ss"));//poss viram erros em dbs que nao conheco
                }
            else
                switch (TipoDatabase)
                {
                    // Text that doesn't parse becomes a fixed placeholder: an empty FoxPro date,
                    // or a constant early timestamp for the other engines.
                    case TipoDatabase.VisualFoxPRO:
                        return "{  /  /  }";
                    case TipoDatabase.Firebird:
                        return "timestamp '1900.01.01 00:00:00'";
                    case TipoDatabase.MySQL:
                        return "'1900.01.01 00:00:00'";
                    case TipoDatabase.SQLServer:
                        return "'1900.01.01 00:00:00'";
                    case TipoDatabase.PostgresSQL:
                        return "'1900.01.01 00:00:00'";
                    default:
                        return "'1900.01.01 00:00:00'"; //poss viram erros em dbs que nao conheco
                }
        }
        public string Booleano(string valor)
        {
            // Any text containing a t in either case counts as true, so True and t are true while
            // False, 1 and an empty string are false.
            bool _valor = valor.ToLower().Contains("t");
            switch (TipoDatabase)
            {
                case TipoDatabase.VisualFoxPRO: if (_valor) return ".T."; else return ".F.";
                case TipoDatabase.Firebird: if (_valor) return "TRUE"; else return "FALSE";
                case TipoDatabase.MySQL: if (_valor) return "TRUE"; else return "FALSE";
                // SQL Server gets 1 or 0 instead of TRUE or FALSE.
                case TipoDatabase.SQLServer: if (_valor) return "1"; else return "0";
                case TipoDatabase.PostgresSQL: if (_valor) return "TRUE"; else return "FALSE";
                default: if (_valor) return "TRUE"; else return "FALSE";//poss viram erros em dbs que nao conheco
            }
        }
    }
}
