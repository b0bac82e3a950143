using System.Collections.Generic;
using System.Linq;
using Dalleno.Helpers.S9a;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace Dalleno.Helpers.MigraDoc {
	/// <summary>
	/// A table for layout only: no borders and no padding.
	/// </summary>
	public class SlimLayoutTable : Table {
		public SlimLayoutTable() {
			Borders.Visible = false;
			LeftPadding = 0;
			RightPadding = 0;
			TopPadding = 0;
			BottomPadding = 0;
		}
	}

	/// <summary>
	/// A one-column layout table that starts with an empty spacing row.
	/// </summary>
	public class SlimLayoutSpacingTable : SlimLayoutTable {
		/// <summary>
		/// Adds an empty row spanning all columns, as vertical space.
		/// </summary>
		public static IList<DocumentObject> Fill( Table layoutTable ) {
			var spare = layoutTable.AddRow();
			spare.Cells[0].MergeRight = layoutTable.Columns.Count == 0 ? 0 : layoutTable.Columns.Count - 1;
			spare.Cells[0].AddParagraph();

			return new List<DocumentObject> { spare };
		}

		public SlimLayoutSpacingTable() {
			this.ColumnCount( 1 );
			SlimLayoutSpacingTable.Fill( this );
		}
	}

	/// <summary>
	/// A bordered table of text: a bold header row, then the rows; cells that start with a number
	/// are right-aligned. The columns share the width of a default page's body equally (callers
	/// narrow or widen it by column count); the paddings are set, so WidthAuto counts them.
	/// </summary>
	public class StaticTable : Table {
		public StaticTable( IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows ) {
			Borders.Width = 0.5;
			LeftPadding = Unit.FromMillimeter( 1.2 );
			RightPadding = Unit.FromMillimeter( 1.2 );

			var setup = new Document().DefaultPageSetup;
			foreach(var header in headers) AddColumn();
			this.SetWidth( setup.PageWidth - setup.LeftMargin - setup.RightMargin );
			// Without columns, rows cannot be created, so the row data is ignored.
			if(Columns.Count == 0) return;

			var headerRow = AddRow();
			headerRow.HeadingFormat = true;
			headerRow.Format.Font.Bold = true;
			int c = 0;
			foreach(var header in headers) headerRow.Cells[c++].AddParagraph( header ?? "" );

			foreach(var rowValues in rows) {
				var row = AddRow();
				c = 0;
				foreach(var value in rowValues.Take( Columns.Count )) {
					var paragraph = row.Cells[c++].AddParagraph( value ?? "" );
					decimal _;
					if(decimal.TryParse( (value ?? "").Split( ' ' ).First(), out _ )) paragraph.Format.Alignment = ParagraphAlignment.Right;
				}
			}
		}
	}

	public static class LabeledValueDocumentObject {
		/// <summary>
		/// Adds a row of label and value to a two-column layout table. Without a label, the value
		/// spans both columns.
		/// </summary>
		public static IList<DocumentObject> Fill( Table layoutTable, string label, string value ) {
			var paragraphs = new List<DocumentObject>();
			var row = layoutTable.AddRow();

			if(label != null) paragraphs.Add( row.Cells[0].AddParagraph( S9aPrettify.Prettify( label + ":" ) ) );
			else row.Cells[0].MergeRight = 1;

			paragraphs.Add( row.Cells[paragraphs.Count].AddParagraph( value ?? "" ) );

			return paragraphs;
		}
	}
}
