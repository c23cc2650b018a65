/*
 * Computes a numeric formula from its text on every call, with no cached parse. Evaluate makes a
 * fresh Parser over the text and the given arguments. The Parser walks the string once with a
 * single cursor and computes values as it reads them, then End checks that nothing is left over.
 * Precedence follows the chain of methods: sum, product, unary sign, power, atom, each calling the
 * next tighter one. Syntax errors surface as FormatException, unknown names or functions as
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A formula of the game's data, such as "3600/max(L,1)" or "50 + 25*(R*3+L^1.3)": numbers,
/// named arguments, + - * / ^ (power), parentheses and the functions min, max and round. An empty formula is 0.
/// </summary>
[Serializable]
public class Expression
{
    /// <summary> A named value of the formula </summary>
    public struct Arg
    {
        public string Name;
        public double Value;

        public Arg(string _name, double _value)
        {
            Name = _name;
            Value = _value;
        }
    }

    [SerializeField]
    private string formula;

    public Expression(string _formula)
    {
        formula = _formula;
    }

    public double Evaluate(params Arg[] _arguments)
    {
        // Whitespace-only text also counts as empty, so a blank field yields 0 without parsing.
        if (string.IsNullOrWhiteSpace(formula))
            return 0d;
        var parser = new Parser(formula, _arguments);
        // Sum reads the widest rule. End must follow it, or the trailing text of "2 3" would be
        // ignored and 2 returned.
        double value = parser.Sum();
        parser.End();
        return value;
    }

    public int EvaluateToInt(params Arg[] _arguments)
    {
        // The double is narrowed to float before rounding, and RoundToInt sends halves to the even
        // neighbour, so 2.5 gives 2 and 3.5 gives 4.
        return Mathf.RoundToInt((float)Evaluate(_arguments));
    }

    public override string ToString()
    {
        return formula;
    }

    /// <summary> Reads the formula by recursive descent and computes it on the way </summary>
    private class Parser
    {
        private readonly string text;
        private readonly Arg[] args;
        private int pos;

        public Parser(string _text, Arg[] _args)
        {
            text = _text;
            args = _args;
        }

        /// <summary>
        /// Skips whitespace by moving pos, so every reader sees the next real character; '\0' marks
        /// the end of the text.
        /// </summary>
        private char Peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        private bool Take(char _c)
        {
            if (Peek() != _c)
                return false;
            pos++;
            return true;
        }

        public void End()
        {
            if (Peek() != '\0')
                throw new FormatException("Unexpected '" + text[pos] + "' in expression: " + text);
        }

        public double Sum()
        {
            double value = Product();
            while (true)
            {
                if (Take('+')) value += Product();
                else if (Take('-')) value -= Product();
                else return value;
            }
        }

        private double Product()
        {
            double value = Unary();
            while (true)
            {
                if (Take('*')) value *= Unary();
                else if (Take('/')) value /= Unary();
                else return value;
            }
        }

        /// <summary>
        /// Signs bind looser than ^, so "-2^2" is -(2^2) = -4, and repeated signs stack, so "--3"
        /// is 3.
        /// </summary>
        private double Unary()
        {
            if (Take('-')) return -Unary();
            if (Take('+')) return Unary();
            return Power();
        }

        private double Power()
        {
            double value = Atom();
            // The exponent is read through Unary, so it can carry a sign and ^ is
            // right-associative: "2^-1" is 0.5 and "2^3^2" is 2^9 = 512.
            return Take('^') ? Math.Pow(value, Unary()) : value;
        }

        private double Atom()
        {
            char c = Peek();
            if (Take('('))
            {
                double value = Sum();
                if (!Take(')'))
                    throw new FormatException("Missing ')' in expression: " + text);
                return value;
            }
            int start = pos;
            // A number is a run of digits and dots parsed in the invariant culture, so "1.5" means
            // one and a half whatever the device's locale.
            if (char.IsDigit(c) || c == '.')
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c) || c == '_')
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                    pos++;
                string name = text.Substring(start, pos - start);
                // A name directly followed by '(' is a function call. Otherwise it must equal an
                // argument's name exactly, case included, and the first match wins.
                if (Take('('))
                    return Call(name);
                foreach (var arg in args)
                    if (arg.Name == name)
                        return arg.Value;
                throw new ArgumentException("No value for '" + name + "' in expression: " + text);
            }
            throw new FormatException("Unexpected '" + c + "' in expression: " + text);
        }

        private double Call(string _name)
        {
            var values = new List<double>();
            if (!Take(')'))
            {
                do values.Add(Sum()); while (Take(','));
                if (!Take(')'))
                    throw new FormatException("Missing ')' in expression: " + text);
            }
            // Function names match in any case, unlike arguments. min and max read the first two
            // values. round takes an optional digit count, truncated to int, and rounds halves to
            // even, so round(2.5) is 2 and round(1.256, 2) is 1.26.
            switch (_name.ToLowerInvariant())
            {
                case "min": return Math.Min(values[0], values[1]);
                case "max": return Math.Max(values[0], values[1]);
                case "round": return Math.Round(values[0], values.Count > 1 ? (int)values[1] : 0);
                default: throw new ArgumentException("Unknown function '" + _name + "' in expression: " + text);
            }
        }
    }
}

/// <summary> Names an argument that a formula field may use, with its default and meaning </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public class ExpressionArgumentAttribute : Attribute
{
    public ExpressionArgumentAttribute(string _name, double _default, string _description)
    {
    }
}
