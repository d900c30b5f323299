// Stand-in for B83.ExpressionParser: a small working arithmetic expression parser with named members.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace B83.ExpressionParser
{
    /// <summary>A named value inside a parsed expression ("$ITEM_LEVEL"); set it before reading Value.</summary>
    public class ExpressionMember
    {
        public string name;
        public double value;

        public ExpressionMember(string name)
        {
            this.name = name;
        }
    }

    /// <summary>An expression parsed once; Value evaluates it with the members' current values.</summary>
    public class ParsedExpression
    {
        private readonly Func<double> root;
        public readonly Dictionary<string, ExpressionMember> MemberMap;

        internal ParsedExpression(Func<double> root, Dictionary<string, ExpressionMember> members)
        {
            this.root = root;
            MemberMap = members;
        }

        public double Value
        {
            get { return root(); }
        }
    }

    /// <summary>
    /// Parses + - * / % ^, unary minus, parentheses, numbers, members (letters, digits, '_', '$', '.')
    /// and the functions abs, min, max, floor, ceil, round, sqrt, pow.
    /// </summary>
    public class ExpressionEvaluator
    {
        private string text;
        private int pos;
        private Dictionary<string, ExpressionMember> members;

        public ParsedExpression Parse(string expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            text = expression;
            pos = 0;
            members = new Dictionary<string, ExpressionMember>();
            Func<double> root = ParseSum();
            SkipSpaces();
            if (pos < text.Length)
                throw new FormatException("Unexpected '" + text[pos] + "' at " + pos + " in \"" + text + "\"");
            return new ParsedExpression(root, members);
        }

        public ParsedExpression Evaluate(string expression)
        {
            return Parse(expression);
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        private bool Take(char c)
        {
            SkipSpaces();
            if (pos < text.Length && text[pos] == c)
            {
                pos++;
                return true;
            }
            return false;
        }

        private Func<double> ParseSum()
        {
            Func<double> left = ParseProduct();
            while (true)
            {
                if (Take('+'))
                {
                    Func<double> a = left, b = ParseProduct();
                    left = () => a() + b();
                }
                else if (Take('-'))
                {
                    Func<double> a = left, b = ParseProduct();
                    left = () => a() - b();
                }
                else
                    return left;
            }
        }

        private Func<double> ParseProduct()
        {
            Func<double> left = ParseUnary();
            while (true)
            {
                if (Take('*'))
                {
                    Func<double> a = left, b = ParseUnary();
                    left = () => a() * b();
                }
                else if (Take('/'))
                {
                    Func<double> a = left, b = ParseUnary();
                    left = () => a() / b();
                }
                else if (Take('%'))
                {
                    Func<double> a = left, b = ParseUnary();
                    left = () => a() % b();
                }
                else
                    return left;
            }
        }

        private Func<double> ParseUnary()
        {
            if (Take('-'))
            {
                Func<double> a = ParseUnary();
                return () => -a();
            }
            if (Take('+'))
                return ParseUnary();
            return ParsePower();
        }

        private Func<double> ParsePower()
        {
            Func<double> left = ParsePrimary();
            if (Take('^'))
            {
                Func<double> a = left, b = ParseUnary();
                return () => Math.Pow(a(), b());
            }
            return left;
        }

        private Func<double> ParsePrimary()
        {
            SkipSpaces();
            if (pos >= text.Length)
                throw new FormatException("Unexpected end of \"" + text + "\"");
            if (Take('('))
            {
                Func<double> inner = ParseSum();
                if (!Take(')'))
                    throw new FormatException("Missing ')' in \"" + text + "\"");
                return inner;
            }
            char c = text[pos];
            if (char.IsDigit(c) || c == '.')
            {
                int start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
                {
                    pos++;
                    if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                        pos++;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                        pos++;
                }
                double number = double.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
                return () => number;
            }
            if (char.IsLetter(c) || c == '_' || c == '$')
            {
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '$' || text[pos] == '.'))
                    pos++;
                string name = text.Substring(start, pos - start);
                if (Take('('))
                    return ParseFunction(name);
                ExpressionMember member;
                if (!members.TryGetValue(name, out member))
                {
                    member = new ExpressionMember(name);
                    members.Add(name, member);
                }
                return () => member.value;
            }
            throw new FormatException("Unexpected '" + c + "' at " + pos + " in \"" + text + "\"");
        }

        private Func<double> ParseFunction(string name)
        {
            var args = new List<Func<double>>();
            if (!Take(')'))
            {
                do
                {
                    args.Add(ParseSum());
                } while (Take(','));
                if (!Take(')'))
                    throw new FormatException("Missing ')' after arguments of " + name);
            }
            Func<double>[] a = args.ToArray();
            switch (name.ToLowerInvariant())
            {
                case "abs": Need(name, a, 1); return () => Math.Abs(a[0]());
                case "floor": Need(name, a, 1); return () => Math.Floor(a[0]());
                case "ceil": Need(name, a, 1); return () => Math.Ceiling(a[0]());
                case "round": Need(name, a, 1); return () => Math.Round(a[0]());
                case "sqrt": Need(name, a, 1); return () => Math.Sqrt(a[0]());
                case "pow": Need(name, a, 2); return () => Math.Pow(a[0](), a[1]());
                case "min":
                    return () =>
                    {
                        double m = a[0]();
                        for (int i = 1; i < a.Length; i++) m = Math.Min(m, a[i]());
                        return m;
                    };
                case "max":
                    return () =>
                    {
                        double m = a[0]();
                        for (int i = 1; i < a.Length; i++) m = Math.Max(m, a[i]());
                        return m;
                    };
            }
            throw new FormatException("Unknown function " + name + " in \"" + text + "\"");
        }

        private static void Need(string name, Func<double>[] args, int count)
        {
            if (args.Length != count)
                throw new FormatException(name + " takes " + count + " argument(s)");
        }
    }
}
