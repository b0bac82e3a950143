using System;
using MigraDocCore.DocumentObjectModel;

namespace Dalleno.Helpers.MigraDoc {
	/// <summary>
	/// The styles every report document starts from (documents take a clone).
	/// </summary>
	public static class GlobalStyles {
		public static Styles Styles { get; } = new Document().Styles;

		/// <summary>
		/// Heading n gets the Normal size times highestMult^(1/(2n)), so sizes fall off from
		/// Heading1 towards Normal, e.g. 36 gives 6, 2.45, 1.82, ... for Heading1, 2, 3.
		/// </summary>
		public static void SizeHeadingsExponential( double highestMult ) {
			double normalSize = Styles[StyleNames.Normal].Font.Size.Point;
			for(int n = 1; n <= 9; n++) {
				Styles["Heading" + n].Font.Size = normalSize * Math.Pow( highestMult, 1.0 / (2 * n) );
			}
		}

		public static void BoldHeadings() {
			for(int n = 1; n <= 9; n++) {
				Styles["Heading" + n].Font.Bold = true;
			}
		}
	}
}
