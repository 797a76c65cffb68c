/*
 * Parses a space-separated condition text into an expression tree and evaluates it against an
 * actor. Operands are numbers or StatType names read from the actor. Comparisons use the words LT,
 * GT, LTE, GTE and EQ, and comparisons are combined with AND and OR. Create caches one instance
 * per text, and parsing waits until the first IsTrue call. A text that fails to parse logs an
 * error and from then on evaluates true.
 */
using System.Linq;
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public class EffectCondition
{
    private readonly string m_SourceString;
    private Expression<bool> m_Expr;

    abstract class Expression<T>
    {
        public abstract T Evaluate(IActor actor);
    }

    class Constant<T> : Expression<T>
    {
        private readonly T m_Value;

        public Constant(T value)
        {
            m_Value = value;
        }

        public override T Evaluate(IActor a) { return m_Value; }
    }

    class StatValue : Expression<float>
    {
        private readonly StatType m_Stat;

        public StatValue(StatType stat) 
        {
            m_Stat = stat;
        }

        public override float Evaluate(IActor actor)
        {
            // The stat is read on every evaluation, so the result follows changes to the actor's
            // stats.
            return actor.GetStat(m_Stat).value;
        }
    }

    abstract class BinaryOperation<TIn, TOut> : Expression<TOut>
    {
        private Expression<TIn> m_Left, m_Right;

        protected abstract TOut Evaluate(TIn left, TIn right);

        public BinaryOperation(Expression<TIn> left, Expression<TIn> right)
        {
            m_Left = left;
            m_Right = right;
        }

        /// <summary>
        /// Both sides are always evaluated before they are combined, so AND and OR do not
        /// short-circuit.
        /// </summary>
        public sealed override TOut Evaluate(IActor actor)
        {
            return Evaluate(m_Left.Evaluate(actor), m_Right.Evaluate(actor));
        }
    }

    class Comparison : BinaryOperation<float, bool>
    {
        public enum Op
        {
            LT, GT, LTE, GTE, EQ
        }

        private readonly Op m_Op;

        public Comparison(Op op, Expression<float> left, Expression<float> right) : base (left, right)
        {
            m_Op = op;
        }

        protected override bool Evaluate(float left, float right)
        {
            switch (m_Op)
            {
                case Op.EQ: return left == right;
                case Op.GT: return left > right;
                case Op.LT: return left < right;
                case Op.GTE: return left >= right;
                case Op.LTE: return left <= right;
                default:
                    throw new InvalidOperationException("Invalid Comparison.Op");
            }
        }
    }

    class BinaryBooleanOperation : BinaryOperation<bool, bool>
    {
        public enum Op
        {
            AND, OR
        }

        private readonly Op m_Op;

        public BinaryBooleanOperation(Op op, Expression<bool> left, Expression<bool> right) : base(left, right)
        {
            m_Op = op;
        }

        protected override bool Evaluate(bool left, bool right)
        {
            switch (m_Op)
            {
                case Op.AND: return left && right;
                case Op.OR: return left || right;
                default:
                    throw new InvalidOperationException("Invalid BinaryBooleanOperation.Op");
            }
        }
    }

    private static char[] s_Separators = new[] { ' ' };

    private static Expression<float> ParseNumericOperand(string str)
    {
        float val;
        // This uses the invariant culture's number format; text that is not a number must be a
        // StatType name, otherwise parsing throws.
        if (float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
            return new Constant<float>(val);

        // Enum.Parse here is case-sensitive, so the operand must match a StatType member name
        // exactly.
        return new StatValue((StatType)Enum.Parse(typeof(StatType), str));
    }
    private static Comparison.Op ParseNumericOp(string str)
    {
        return (Comparison.Op)Enum.Parse(typeof(Comparison.Op), str);
    }

    /// <summary>
    /// Splitting on AND before OR makes AND bind loosest: with A, B and C standing for comparisons,
    /// "A OR B AND C" becomes (A OR B) AND C. Each leaf must be exactly three tokens in the form
    /// operand, op, operand, such as "10 LT 20"; anything else throws.
    /// </summary>
    private static Expression<bool> Parse(string[] tokens)
    {
        // Binary operations
        var idx = Array.IndexOf(tokens, "AND");
        if (idx != -1)
            return new BinaryBooleanOperation(BinaryBooleanOperation.Op.AND,
                Parse(tokens.Take(idx).ToArray()), Parse(tokens.Skip(idx + 1).ToArray()));

        idx = Array.IndexOf(tokens, "OR");
        if (idx != -1)
            return new BinaryBooleanOperation(BinaryBooleanOperation.Op.OR,
                Parse(tokens.Take(idx).ToArray()), Parse(tokens.Skip(idx + 1).ToArray()));

        // If single expression
        if (tokens.Length == 3)
            return new Comparison(ParseNumericOp(tokens[1]), ParseNumericOperand(tokens[0]), ParseNumericOperand(tokens[2]));

        throw new ArgumentException("Invalid expression");
    }

    private static string[] Tokenize(string text)
    {
        // Runs of spaces collapse, so "10  LT 20" gives three tokens; tabs and other whitespace
        // are not separators.
        return text.Split(s_Separators, StringSplitOptions.RemoveEmptyEntries);
    }

    private EffectCondition(string expression)
    {
        m_SourceString = expression;
    }

    public bool IsTrue(IActor actor)
    {
        // The tree is built once per instance and reused, and because Create shares instances, one
        // parse serves every behaviour that uses the same text.
        if(m_Expr == null)
        {
            if (string.IsNullOrEmpty(m_SourceString)) m_Expr = new Constant<bool>(true);
            else
            {
                try
                {
                    m_Expr = Parse(Tokenize(m_SourceString));
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("EffectCondition: Error while parsing expression '{0}'. Exception: {1}",
                        m_SourceString, ex.ToString());

                    // Falling back to true means a condition that fails to parse never blocks an
                    // effect.
                    m_Expr = new Constant<bool>(true);
                }
            }
        }

        return m_Expr.Evaluate(actor);
    }

    private static Dictionary<string, EffectCondition> s_Conditions = new Dictionary<string, EffectCondition>();

    public static EffectCondition Create(string expression)
    {
        EffectCondition condition;
        // A null expression throws ArgumentNullException from the dictionary lookup.
        if (!s_Conditions.TryGetValue(expression, out condition))
            s_Conditions[expression] = condition = new EffectCondition(expression);

        return condition;
    }

    public static EffectCondition True()
    {
        // Every behaviour without a condition shares this one empty-text instance, which evaluates
        // true.
        return Create(string.Empty);
    }
}
