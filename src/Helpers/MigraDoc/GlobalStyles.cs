using System;
using MigraDocCore.DocumentObjectModel;

namespace Dalleno.Helpers.MigraDoc {
	/// <summary>
	/// The styles every report document starts from (documents take a clone).
	/// </summary>
	public static class GlobalStyles {
		public static Styles Styles { get; } = new Document().Styles;

		/// <summary>
		/// Heading n gets the Normal size times highestMult^(1/2^n): the exponent halves from one
		/// level to the next, so sizes fall off quickly towards Normal, e.g. 36 gives 6, 2.45, 1.57,
		/// 1.25, 1.12, 1.06 for Heading1 to 6 (the report uses Heading5 and 6 below the 12 pt test
		/// name).
		/// </summary>
		public static void SizeHeadingsExponential( double highestMult ) {
			double normalSize = Styles[StyleNames.Normal].Font.Size.Point;
			for(int n = 1; n <= 9; n++) {
				Styles["Heading" + n].Font.Size = normalSize * Math.Pow( highestMult, Math.Pow( 0.5, n ) );
			}
		}

		public static void BoldHeadings() {
			for(int n = 1; n <= 9; n++) {
				Styles["Heading" + n].Font.Bold = true;
			}
		}
	}
}
