/*
 * Provides a fluent switch: On captures a value and an equality test that defaults to
 * object.Equals, and each Case compares against it only until some case has matched. The first
 * match runs its delegate and sets a handled flag, so later matching cases are skipped. The
 * generic class keeps the matched delegate's result, and Default returns it or computes a fallback
 * when nothing matched. The non-generic class runs actions, can test the value's runtime type, and
 * hands off to the generic class once a Case supplies a result function. A chain is meant to end
 * with Default, whose parameterless form throws ArgumentException when no case matched.
 */
using System;

namespace Dalleno.Helpers.CSharp
{
    public static class SwitchValue<TResult>
    {
        public static Switch<TExpr> On<TExpr>(TExpr expr, Func<TExpr, TExpr, bool> comparer = null)
        {
            // object.Equals handles null and compares boxed values by value, so On(2).Case(2, ...)
            // matches even when TExpr is object.
            return new Switch<TExpr>(expr, comparer ?? ((expr1, expr2) => object.Equals(expr1, expr2)));
        }
        public sealed class Switch<TExpr>
        {
            private readonly TExpr expr;
            private Func<TExpr, TExpr, bool> comparer;
            /// <summary>
            /// Once true, it stays true, so only the first matching Case has any effect.
            /// </summary>
            private bool handled = false;
            private TResult result;

            internal Switch(TExpr expr, Func<TExpr, TExpr, bool> comparer)
            {
                this.expr = expr;
                this.comparer = comparer;
            }

            #region 'Case' routines ordered alphabetically

            public Switch<TExpr> Case(TExpr caseValue, Func<TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                return Case(caseValue, _ => func());
            }

            public Switch<TExpr> Case(TExpr caseValue, Func<TExpr, TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                // The handled check comes first, so the comparer is never called after a match.
                if (!this.handled && this.comparer(this.expr, caseValue))
                {
                    this.result = func(this.expr);
                    this.handled = true;
                }

                return this;
            }

            #endregion 'Case' routines ordered alphabetically

            #region 'Default' routines ordered alphabetically

            public TResult Default()
            {
                return Default(() =>
                {
                    // This fallback never returns a value, so the no-argument Default fails only
                    // when no case matched.
                    throw new ArgumentException(string.Format("SwitchValue {0} {1}", typeof(TExpr), this.expr), "expr");
                });
            }

            public TResult Default(Func<TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                return Default(_ => func());
            }

            public TResult Default(Func<TExpr, TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                // Default never sets handled, so on an unmatched switch each call runs func again
                // and overwrites result.
                if (!this.handled)
                {
                    this.result = func(this.expr);
                }

                return this.result;
            }

            #endregion 'Default' routines ordered alphabetically
        }
    }
}

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// Runs the first case whose value equals the input (or, for a type case, whose type the
    /// input is an instance of); also called as x.On(). A value case with a result continues as a
    /// SwitchValue&lt;TResult&gt;.
    /// </summary>
    public static class SwitchValue
    {
        public static Switch<TExpr> On<TExpr>(this TExpr expr, Func<TExpr, TExpr, bool> comparer = null)
        {
            return new Switch<TExpr>(expr, comparer ?? ((expr1, expr2) => object.Equals(expr1, expr2)));
        }

        public sealed class Switch<TExpr>
        {
            private readonly TExpr expr;
            private readonly Func<TExpr, TExpr, bool> comparer;
            private bool handled = false;

            internal Switch(TExpr expr, Func<TExpr, TExpr, bool> comparer)
            {
                this.expr = expr;
                this.comparer = comparer;
            }

            public Switch<TExpr> Case(TExpr caseValue, Action action)
            {
                if (!this.handled && this.comparer(this.expr, caseValue))
                {
                    // The flag is set before the action runs, so an action that throws still
                    // leaves the switch handled.
                    this.handled = true;
                    action();
                }
                return this;
            }

            public SwitchValue<TResult>.Switch<TExpr> Case<TResult>(TExpr caseValue, Func<TResult> func)
            {
                // If an earlier action case already matched, the new switch gets a comparer that
                // always returns false. That case and every later one are then skipped, and only
                // Default can supply the result.
                return SwitchValue<TResult>.On(this.expr, this.handled ? (expr1, expr2) => false : this.comparer).Case(caseValue, func);
            }

            public Switch<TExpr> Case<TCase>(Action<TCase> action)
            {
                // A null value is never an instance of TCase, so type cases never match null.
                if (!this.handled && this.expr is TCase)
                {
                    this.handled = true;
                    // Casting through object is needed because the compiler cannot convert between
                    // two unrelated type parameters directly.
                    action((TCase)(object)this.expr);
                }
                return this;
            }

            public void Default()
            {
                Default(() =>
                {
                    throw new ArgumentException(string.Format("SwitchValue {0} {1}", typeof(TExpr), this.expr), "expr");
                });
            }

            public void Default(Action action)
            {
                if (!this.handled)
                {
                    // Setting handled makes a second Default call on the same switch do nothing.
                    this.handled = true;
                    action();
                }
            }
        }
    }
}
