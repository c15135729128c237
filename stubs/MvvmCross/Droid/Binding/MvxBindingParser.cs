// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding): the MvxBind text parser, for the forms the layouts use. Written from this project's callers.
using System.Collections.Generic;
using System.Text;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.Binding.Parse
{
    /// <summary>
    /// One "Target Source[, Converter=X][, ConverterParameter='Y']" or "Target Conv(path, path2)" clause.
    /// </summary>
    internal sealed class MvxBindingDescription
    {
        internal string TargetName;
        internal string SourcePath;
        internal string ConverterName;
        internal object ConverterParameter;
        /// <summary>Path whose bound value is the converter parameter (second argument of the call form).</summary>
        internal string ConverterParameterPath;
    }

    internal static class MvxBindingParser
    {
        /// <summary>
        /// Parses the clauses separated by ';'. A clause that cannot be read is traced and skipped.
        /// </summary>
        internal static List<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var clause in SplitTopLevel(text, ';'))
            {
                if (clause.Length == 0)
                {
                    continue;
                }

                var description = ParseClause(clause);
                if (description == null)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Error, "Cannot read binding '{0}'", clause);
                }
                else
                {
                    result.Add(description);
                }
            }

            return result;
        }

        private static MvxBindingDescription ParseClause(string clause)
        {
            var space = clause.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            var description = new MvxBindingDescription { TargetName = space < 0 ? clause : clause.Substring(0, space) };
            var parts = SplitTopLevel(space < 0 ? string.Empty : clause.Substring(space + 1), ',');
            var source = parts.Count == 0 ? string.Empty : parts[0];
            var open = source.IndexOf('(');
            if (open > 0 && source.EndsWith(")"))
            {
                description.ConverterName = source.Substring(0, open).Trim();
                var arguments = SplitTopLevel(source.Substring(open + 1, source.Length - open - 2), ',');
                if (arguments.Count == 0 || arguments.Count > 2)
                {
                    return null;
                }

                description.SourcePath = arguments[0];
                if (arguments.Count == 2)
                {
                    description.ConverterParameterPath = arguments[1];
                }
            }
            else
            {
                description.SourcePath = source;
            }

            for (var i = 1; i < parts.Count; i++)
            {
                var equals = parts[i].IndexOf('=');
                if (equals < 0)
                {
                    return null;
                }

                var key = parts[i].Substring(0, equals).Trim();
                var value = parts[i].Substring(equals + 1).Trim();
                switch (key)
                {
                    case "Converter":
                        description.ConverterName = value;
                        break;
                    case "ConverterParameter":
                        description.ConverterParameter = Unquote(value);
                        break;
                    default:
                        return null;
                }
            }

            return description;
        }

        private static string Unquote(string value)
        {
            var quoted = value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0];
            return quoted ? value.Substring(1, value.Length - 2) : value;
        }

        /// <summary>
        /// Splits on the separator outside quotes and parentheses; parts are trimmed.
        /// </summary>
        private static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var depth = 0;
            var quote = '\0';
            foreach (var c in text ?? string.Empty)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            var last = current.ToString().Trim();
            if (last.Length > 0 || parts.Count > 0)
            {
                parts.Add(last);
            }

            return parts;
        }
    }
}
