using System;
using System.Collections.Generic;
using System.Globalization;

namespace Seltalia.Shared
{
    /// <summary>
    /// A designer-editable arithmetic expression such as "MIN(60, x * 10 + 10)". It knows numbers,
    /// + - * / ^ (power, right-associative), unary minus, parentheses and the functions MIN and MAX
    /// (two or more arguments). A name is looked up in the named values; any other name is the
    /// parameter (x, d, ...). Saved as its text; parsed on first use.
    /// </summary>
    public class Formula
    {
        [Persist]
        private string expression;

        [NonSerialized]
        private Node root;

        public Formula()
        {
        }

        public Formula(string expression)
        {
            this.expression = expression;
        }

        public string Expression
        {
            get { return expression; }
        }

        public float Evaluate(IDictionary<string, float> namedValues, float x)
        {
            // The tree is built once, on first use. root is not saved, so a loaded Formula parses
            // again. Syntax errors surface here as FormatException, not in the constructor, and a
            // null expression fails with "unexpected end".
            if (root == null)
                root = new Parser(expression).Parse();
            return root.Evaluate(namedValues, x);
        }

        public override string ToString()
        {
            return expression;
        }

        private abstract class Node
        {
            public abstract float Evaluate(IDictionary<string, float> values, float x);
        }

        private class Number : Node
        {
            public float Value;
            public override float Evaluate(IDictionary<string, float> values, float x) { return Value; }
        }

        private class Name : Node
        {
            public string Id;
            public override float Evaluate(IDictionary<string, float> values, float x)
            {
                float v;
                // Any name missing from the values, a misspelt one included, evaluates to x. With
                // null values, every name is x.
                return values != null && values.TryGetValue(Id, out v) ? v : x;
            }
        }

        private class Operation : Node
        {
            public char Op;
            public Node Left, Right;
            public override float Evaluate(IDictionary<string, float> values, float x)
            {
                float a = Left.Evaluate(values, x), b = Right.Evaluate(values, x);
                switch (Op)
                {
                    case '+': return a + b;
                    case '-': return a - b;
                    case '*': return a * b;
                    // Division follows float rules: dividing by zero gives infinity or NaN instead
                    // of throwing.
                    case '/': return a / b;
                    default: return (float)Math.Pow(a, b);
                }
            }
        }

        private class Negate : Node
        {
            public Node Operand;
            public override float Evaluate(IDictionary<string, float> values, float x) { return -Operand.Evaluate(values, x); }
        }

        private class Function : Node
        {
            public bool IsMax;
            public List<Node> Arguments = new List<Node>();
            public override float Evaluate(IDictionary<string, float> values, float x)
            {
                // MIN or MAX of a single argument returns that argument. Example: MIN(60, x * 10 +
                // 10) is 40 for x = 3 and 60 for x = 6.
                float result = Arguments[0].Evaluate(values, x);
                for (int i = 1; i < Arguments.Count; i++)
                {
                    float v = Arguments[i].Evaluate(values, x);
                    result = IsMax ? Math.Max(result, v) : Math.Min(result, v);
                }
                return result;
            }
        }

        private class Parser
        {
            private readonly string text;
            private int pos;

            public Parser(string text)
            {
                this.text = text ?? string.Empty;
            }

            public Node Parse()
            {
                Node node = ParseSum();
                SkipSpaces();
                // Text left over after a full expression is an error, so "1 2" fails at the '2'.
                if (pos < text.Length)
                    throw Error("unexpected '" + text[pos] + "'");
                return node;
            }

            private Node ParseSum()
            {
                Node left = ParseProduct();
                while (Peek('+') || Peek('-'))
                    left = new Operation { Op = text[pos++], Left = left, Right = ParseProduct() };
                return left;
            }

            private Node ParseProduct()
            {
                Node left = ParseUnary();
                while (Peek('*') || Peek('/'))
                    left = new Operation { Op = text[pos++], Left = left, Right = ParseUnary() };
                return left;
            }

            private Node ParseUnary()
            {
                // Unary minus binds looser than ^: -2^2 is -(2^2) = -4.
                if (Peek('-'))
                {
                    pos++;
                    return new Negate { Operand = ParseUnary() };
                }
                return ParsePower();
            }

            private Node ParsePower()
            {
                Node left = ParsePrimary();
                if (Peek('^'))
                {
                    pos++;
                    // Parsing the exponent through ParseUnary makes ^ right-associative and allows
                    // a sign. So 2^3^2 is 2^9 = 512, and 2^-1 is 0.5.
                    return new Operation { Op = '^', Left = left, Right = ParseUnary() };
                }
                return left;
            }

            private Node ParsePrimary()
            {
                SkipSpaces();
                if (pos >= text.Length)
                    throw Error("unexpected end");
                char c = text[pos];
                if (c == '(')
                {
                    pos++;
                    Node inner = ParseSum();
                    Expect(')');
                    return inner;
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = pos;
                    while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                        pos++;
                    // Invariant culture keeps '.' as the decimal point on every locale. A run such
                    // as "1.2.3" is taken whole, and float.Parse rejects it.
                    return new Number { Value = float.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture) };
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = pos;
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                        pos++;
                    string id = text.Substring(start, pos - start);
                    if (!Peek('('))
                        return new Name { Id = id };
                    // Function names are case-insensitive, and MIN and MAX are the only ones.
                    string upper = id.ToUpperInvariant();
                    if (upper != "MIN" && upper != "MAX")
                        throw Error("unknown function " + id);
                    pos++;
                    var function = new Function { IsMax = upper == "MAX" };
                    function.Arguments.Add(ParseSum());
                    while (Peek(','))
                    {
                        pos++;
                        function.Arguments.Add(ParseSum());
                    }
                    Expect(')');
                    return function;
                }
                throw Error("unexpected '" + c + "'");
            }

            private bool Peek(char c)
            {
                SkipSpaces();
                return pos < text.Length && text[pos] == c;
            }

            private void Expect(char c)
            {
                if (!Peek(c))
                    throw Error("'" + c + "' expected");
                pos++;
            }

            private void SkipSpaces()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    pos++;
            }

            private FormatException Error(string message)
            {
                return new FormatException("Formula \"" + text + "\" at " + pos + ": " + message);
            }
        }
    }
}
