using System;

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// Runs the first case whose type the input is an instance of; cases run as they are reached,
    /// so a chain needs no Default.
    /// </summary>
    public static class SwitchType
    {
        public static Switch<TExpr> On<TExpr>(TExpr expr)
        {
            return new Switch<TExpr>(expr);
        }

        public sealed class Switch<TExpr>
        {
            private readonly TExpr expr;
            private bool handled = false;

            internal Switch(TExpr expr)
            {
                this.expr = expr;
            }

            public Switch<TExpr> Case<TCase>(Action<TCase> action)
            {
                // is is false for a null expr, so null matches no case and falls through to
                // Default.
                if (!this.handled && this.expr is TCase)
                {
                    this.handled = true;
                    // The cast goes through object because a generic TExpr cannot be cast to TCase
                    // directly.
                    action((TCase)(object)this.expr);
                }
                return this;
            }

            /// <summary>
            /// This runs only when no earlier case matched. Later calls do nothing.
            /// </summary>
            public void Default(Action action)
            {
                if (!this.handled)
                {
                    this.handled = true;
                    action();
                }
            }
        }
    }

    /// <summary>
    /// Chooses a TResult by the type of the input; the first matching case wins.
    /// </summary>
    public static class SwitchType<TResult>
    {
        public static Switch<TExpr> On<TExpr>(TExpr expr)
        {
            return new Switch<TExpr>(expr);
        }

        public sealed class Switch<TExpr>
        {
            private readonly TExpr expr;
            private bool handled = false;
            private TResult result;

            internal Switch(TExpr expr)
            {
                this.expr = expr;
            }

            public Switch<TExpr> Case<TCase>(Func<TCase, TResult> func)
            {
                // Only the first matching case runs; later matching cases leave result as it is.
                if (!this.handled && this.expr is TCase)
                {
                    this.result = func((TCase)(object)this.expr);
                    this.handled = true;
                }
                return this;
            }

            /// <summary>
            /// For cases whose result does not need the input value.
            /// </summary>
            public Switch<TExpr> Case<TCase>(Func<TResult> func)
            {
                return Case<TCase>(_ => func());
            }

            public TResult Default()
            {
                return Default(() =>
                {
                    // Without a fallback, an unmatched input throws, naming its static type and
                    // value.
                    throw new ArgumentException(string.Format("SwitchType {0} {1}", typeof(TExpr), this.expr), "expr");
                });
            }

            public TResult Default(Func<TResult> func)
            {
                return Default(_ => func());
            }

            public TResult Default(Func<TExpr, TResult> func)
            {
                // Case returns the switch, so a chain needs a Default call to obtain the result.
                return this.handled ? this.result : func(this.expr);
            }
        }
    }
}
