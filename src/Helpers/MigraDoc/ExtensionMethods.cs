using Dalleno.Helpers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Internals;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PdfSharpCore.Drawing;

namespace Dalleno.Helpers.MigraDoc {
	public static class ExtensionMethods {
		/// <summary>
		/// Only grows the table: asking for fewer columns than it has throws, and an equal count
		/// leaves it as is. For example, a 2-column table asked for 4 gets two AddColumn calls. The
		/// same table is returned so calls chain.
		/// </summary>
		public static T ColumnCount<T>( this T thisTable, int columnCount ) where T : Table {
			if(thisTable.Columns.Count > columnCount) throw new NotSupportedException(); // I cannot know, for sure, which direction (Left/Right) to remove columns from
			while(thisTable.Columns.Count < columnCount) thisTable.AddColumn();
			return thisTable;
		}
		public static T SetWidth<T>( this T thisTable, Unit width ) where T : Table {
			// Every column gets an equal share, so a width of 300 over 3 columns gives 100 each; a
			// table without columns is left unchanged.
			foreach(Column column in thisTable.Columns) column.Width = (float)width / thisTable.Columns.Count;
			return thisTable;
		}
		/// <summary>
		/// The first columnsExtraWide columns get extraWidth on top of an equal share of what is
		/// left. With width 300, 3 columns, 1 wide column and extraWidth 60, 240 remains, each
		/// column gets 80 and the first becomes 140, which still totals 300.
		/// </summary>
		public static T SetWidth<T>( this T thisTable, Unit width, int columnsExtraWide, Unit extraWidth ) where T : Table {
			width = (float)width - columnsExtraWide * (float)extraWidth;
			int c = 0;
			foreach(Column column in thisTable.Columns) {
				column.Width = (float)width / thisTable.Columns.Count;
				if(c < columnsExtraWide) column.Width = (float)column.Width + (float)extraWidth;
				++c;
			}
			return thisTable;
		}

		/// <summary>
		/// Looks the parent up through DocumentRelations; AppliedFont takes a null result as the
		/// top of the tree and falls back to the Normal style there.
		/// </summary>
		public static DocumentObject Parent( this DocumentObject thisDocumentObject ) {
			return DocumentRelations.GetParent( thisDocumentObject );
		}

		/// <summary>
		/// A Document is cloned as is, and a Sections collection gets a new Document around a
		/// clone. Anything else is made into a section by ToSection, which may itself go on to
		/// ToParagraph. New documents get a clone of the global styles, so edits to their styles
		/// stay in that document.
		/// </summary>
		public static Document ToDocument( this DocumentObject thisDocumentObject ) =>
			CSharp.SwitchType<Document>.On( thisDocumentObject )
				.Case<Document>( document => document.Clone() )
				.Case<Sections>( sections => new Document() {
					Styles = GlobalStyles.Styles.Clone(),
					Sections = sections.Clone(),
				} )
				.Default( documentObject => {
					Document document = new Document() {
						Styles = GlobalStyles.Styles.Clone(),
					};

					document.Sections.Add( thisDocumentObject.ToSection() );

					return document;
				} ).ResetCachedTableParents();

		/// <summary>
		/// MigraDocCore's Clone keeps the cached Table, Row and Column of cells, rows and columns,
		/// so a copied table would be laid out with the original's unprepared widths and paddings.
		/// Clearing them makes each part look its own up again.
		/// </summary>
		private static T ResetCachedTableParents<T>( this T thisDocumentObject ) where T : DocumentObject {
			// Only instances of these four types have their private table, row and clm fields
			// cleared. GetField returns null where a type lacks one of the names, and the
			// null-conditional call then skips it.
			foreach(var type in new[] { typeof( Cell ), typeof( Cells ), typeof( Row ), typeof( Column ) })
				if(type.IsInstanceOfType( thisDocumentObject ))
					foreach(var name in new[] { "table", "row", "clm" })
						type.GetField( name, BindingFlags.NonPublic | BindingFlags.Instance )?.SetValue( thisDocumentObject, null );

			// Children are read with GetNull, so the walk creates no empty headers or footers (a
			// section without them takes the previous section's).
			IEnumerable<string> childNames = CSharp.SwitchType<IEnumerable<string>>.On( (DocumentObject)thisDocumentObject )
				.Case<Document>( () => new[] { "Sections" } )
				.Case<Section>( () => new[] { "Elements", "Headers", "Footers" } )
				.Case<HeadersFooters>( () => new[] { "Primary", "FirstPage", "EvenPage" } )
				.Case<Table>( () => new[] { "Columns", "Rows" } )
				.Case<Row>( () => new[] { "Cells" } )
				.Case<HeaderFooter>( () => new[] { "Elements" } )
				.Case<Cell>( () => new[] { "Elements" } )
				.Case<TextFrame>( () => new[] { "Elements" } )
				.Default( () => new string[0] );
			// A collection walks its own items, and any other object walks the named children
			// found above. A type with no names ends the recursion there.
			IEnumerable<DocumentObject> children = (thisDocumentObject as DocumentObjectCollection)?.Cast<DocumentObject>()
				?? childNames.Select( name => thisDocumentObject.GetValue( name, GV.GetNull ) ).OfType<DocumentObject>();
			foreach(var child in children) child.ResetCachedTableParents();

			return thisDocumentObject;
		}

		public static Section ToSection( this DocumentObject thisDocumentObject ) =>
			CSharp.SwitchType<Section>.On( thisDocumentObject )
				.Case<Section>( section => section.Clone() )
				.Case<DocumentElements>( documentElements => new Section() {
					Elements = documentElements.Clone(),
				} )
				.Case<TextFrame>( textFrame => {
					Section section = new Section();
					section.Elements.Add( textFrame.Clone() );
					return section;
				} )
				.Case<Table>( table => {
					Section section = new Section();
					section.Elements.Add( table.Clone() );
					return section;
				} )
				.Default( () => {
					Section section = new Section();
					section.Elements.Add( thisDocumentObject.ToParagraph() );

					return section;
				} );


		/// <summary>
		/// A Paragraph is cloned, and a ParagraphElements collection becomes the new paragraph's
		/// elements. Any other object is cloned and added as the only element of a new paragraph.
		/// </summary>
		public static Paragraph ToParagraph( this DocumentObject thisDocumentObject ) =>
			CSharp.SwitchType<Paragraph>.On( thisDocumentObject )
				.Case<Paragraph>( paragraph => paragraph.Clone() )
				.Case<ParagraphElements>( paragraphElements => new Paragraph() {
					Elements = paragraphElements.Clone(),
				} )
				.Default( () => {
					Paragraph paragraph = new Paragraph();
					paragraph.Elements.Add( (DocumentObject)thisDocumentObject.Clone() );

					return paragraph;
				} );

		/// <summary>
		/// Resolves by recursion the font an object would be drawn with. The root starts from the
		/// Normal style's font, and each level below that has a font of its own applies it over its
		/// parent's result.
		/// </summary>
		public static Font AppliedFont( this DocumentObject thisDocumentObject ) {
			// A named style that exists wins over the object's own direct font; otherwise that
			// direct font is used.
			Func<string, Font, Font> styleFontOrDefault = ( styleName, defaultFont ) => {
				Style style = GlobalStyles.Styles[styleName];
				if(style != null) return style.Font;
				else return defaultFont;
			};

			var parent = thisDocumentObject.Parent();
			// Objects of types not listed below return their parent's Font object itself, not a
			// copy. Callers that change it should clone it first, as the Character case of
			// WidthAuto does.
			Font retVal = (parent != null) ? parent.AppliedFont() : GlobalStyles.Styles[StyleNames.Normal].Font;

			Font myFont = CSharp.SwitchType<Font>.On( thisDocumentObject )
				.Case<Table>( table => styleFontOrDefault( table.Style, table.Format.Font ) )
				.Case<Paragraph>( paragraph => styleFontOrDefault( paragraph.Style, paragraph.Format.Font ) )
				.Case<FormattedText>( formattedText => styleFontOrDefault( formattedText.Style, formattedText.Font ) )
				.Case<Hyperlink>( hyperlink => styleFontOrDefault( null, hyperlink.Font ) )
				.Default( () => null );

			if(myFont != null) {
				// Cloning before ApplyFont keeps the parent's result, which may be a style's own
				// Font, from being changed.
				retVal = retVal.Clone();
				retVal.ApplyFont( myFont );
			}

			return retVal;
		}

		// Finds largest width of this object if it was placed on a document and each individual element set to auto width
		public static double WidthAuto( this DocumentObject thisDocumentObject ) =>
			CSharp.SwitchType<double>.On( thisDocumentObject )
				.Case<Document>( document =>  document.Sections.Cast<Section>()
					.Select( section => section.WidthAuto() ).DefaultIfEmpty().Max() )
				.Case<PageBreak>( pageBreak => 0 ) // Having a fixed width, necessary to add this one in explicitly, otherwise it returns null
				.Case<DocumentElements>( documentElements => documentElements.Cast<DocumentObject>()
					.Select( element => element.WidthAuto() ).DefaultIfEmpty().Max() )
				.Case<Section>( section => section.Elements.WidthAuto() )
				.Case<TextFrame>( textFrame => (double)(textFrame.Width = textFrame.Elements.WidthAuto()) )
				.Case<Table>( table => table.Columns.Cast<Column>()
					.Select( column => (column.Width = table.Borders.Width.Point + Math.Max( 0, table.LeftPadding.Point ) +
						table.Rows.Cast<Row>().Select( row => row.Cells[column.Index].Elements.WidthAuto() ).DefaultIfEmpty().Max() +
						Math.Max( 0, table.RightPadding.Point ) + table.Borders.Width.Point).Point
					).Sum() )
				.Case<ParagraphElements>( paragraphElements => paragraphElements.Cast<DocumentObject>()
					.Select( element => element.WidthAuto() ).DefaultIfEmpty().Max() )
				.Case<Paragraph>( paragraph => paragraph.Elements.WidthAuto() )
				.Case<FormattedText>( formattedText => formattedText.Elements.WidthAuto() )
				.Case<Hyperlink>( hyperlink => hyperlink.Elements.WidthAuto() )
				.Case<Image>( image => (double)image.Width )
				.Case<Chart>( chart => (double)chart.Width )
				.Case<Text>( text => {
					// The font comes from the text's ancestry, as AppliedFont resolves it, so a
					// style set on an enclosing paragraph or table is taken into account.
					Font font = text.AppliedFont();
					if(font == null || font.Name == "") font = GlobalStyles.Styles[StyleNames.Normal].Font; // Cannot measure empty font
					// Only name, size, bold and italic reach the XFont, and the two flags are
					// matched as a pair, so bold without italic picks XFontStyle.Bold. Underline
					// and colour do not affect the measured width.
					var xFont = new XFont( font.Name, (double)font.Size,
						CSharp.SwitchValue<XFontStyle>.On( new bool[] { font.Bold, font.Italic }, ( boolarray1, boolarray2 ) => boolarray1.SequenceEqual( boolarray2 ) )
							.Case( new bool[] { false, false }, () => XFontStyle.Regular )
							.Case( new bool[] { true, false }, () => XFontStyle.Bold )
							.Case( new bool[] { false, true }, () => XFontStyle.Italic )
							.Case( new bool[] { true, true }, () => XFontStyle.BoldItalic )
							.Default() );
					// A one-by-one point measuring context serves only for MeasureString and is
					// disposed afterwards; the width comes back in points. The Table case adds two
					// border widths and both paddings, negatives taken as zero, around a column's
					// widest cell: borders of 1 and paddings of 5 around 40 give a 52-point
					// column.
					using(var measureContext = XGraphics.CreateMeasureContext( new XSize( 1, 1 ), XGraphicsUnit.Point, XPageDirection.Downwards ))
						return measureContext.MeasureString( text.Content, xFont ).Width;
				} )
				// The stand-in text is measured in the character's own font.
				.Case<Character>( character => new FormattedText { Font = character.AppliedFont().Clone() }.AddText( string.Concat( Enumerable.Repeat( CSharp.SwitchValue<string>.On( character.Char, null )
					.Case( '\0', () => CSharp.SwitchValue<string>.On( character.SymbolName, null )
						.Case( SymbolName.Blank, () => " " )
						.Case( SymbolName.Em, () => "m" )
						.Case( SymbolName.EmQuarter, () => "m" )
						.Case( SymbolName.En, () => "n" )
						.Case( SymbolName.Tab, () => throw new NotSupportedException() )
						.Case( SymbolName.LineBreak, () => "" )
						.Case( SymbolName.ParaBreak, () => throw new NotSupportedException() )
						.Case( SymbolName.Euro, () => "€" )
						.Case( SymbolName.Copyright, () => "©" )
						.Case( SymbolName.Trademark, () => "™" )
						.Case( SymbolName.RegisteredTrademark, () => "®" )
						.Case( SymbolName.Bullet, () => "•" )
						.Case( SymbolName.Not, () => "¬" )
						.Case( SymbolName.EmDash, () => "—" )
						.Case( SymbolName.EnDash, () => "–" )
						.Case( SymbolName.NonBreakableBlank, () => throw new NotSupportedException() )
						.Default() )
					.Default( () => character.Char.ToString() ), character.Count ) ) ).WidthAuto() )
				.Default();

		/// <summary>
		/// Sets the paragraph's style by name and returns the paragraph for chaining.
		/// </summary>
		public static Paragraph Style( this Paragraph thisParagraph, string style ) {
			thisParagraph.Style = style;
			return thisParagraph;
		}
		/// <summary>
		/// Sets a direct font size on the paragraph format, which overrides the size its style
		/// gives.
		/// </summary>
		public static Paragraph FontSize( this Paragraph thisParagraph, Unit fontSize ) {
			thisParagraph.Format.Font.Size = fontSize;
			return thisParagraph;
		}
		/// <summary>
		/// Scales the paragraph's own font size, or the Normal style's size when none is set
		/// directly; a style set through Style is not consulted. With no direct size, a 10-point
		/// Normal and a multiplier of 1.5 give 15 points.
		/// </summary>
		public static Paragraph FontSizeMult( this Paragraph thisParagraph, double fontSizeMult ) {
			thisParagraph.Format.Font.Size = fontSizeMult * (double)(thisParagraph.Format.Font.Size == Unit.Empty ? GlobalStyles.Styles[StyleNames.Normal].Font.Size : thisParagraph.Format.Font.Size);
			return thisParagraph;
		}
		public static Paragraph Alignment( this Paragraph thisParagraph, ParagraphAlignment alignment ) {
			// Makes sure there is a FormattedText, so the other setters have something to act on.
			if(!thisParagraph.Elements.OfType<FormattedText>().Any()) thisParagraph.AddFormattedText();
			// Alignment is set on the paragraph format, so it holds for the whole paragraph and
			// not only for the FormattedText.
			thisParagraph.Format.Alignment = alignment;
			return thisParagraph;
		}
		public static Paragraph Italic( this Paragraph thisParagraph, bool italic = true ) {
			// The paragraph's first FormattedText is changed; only a paragraph without one gets a
			// new one, added at the end.
			FormattedText formattedText = thisParagraph.Elements.OfType<FormattedText>().FirstOrDefault();
			if(formattedText == null) formattedText = thisParagraph.AddFormattedText();
			formattedText.Italic = italic;
			return thisParagraph;
		}
		/// <summary>
		/// Follows the same first-FormattedText rule as Italic, so text elements outside that
		/// FormattedText are not made bold.
		/// </summary>
		public static Paragraph Bold( this Paragraph thisParagraph, bool bold = true ) {
			FormattedText formattedText = thisParagraph.Elements.OfType<FormattedText>().FirstOrDefault();
			if(formattedText == null) formattedText = thisParagraph.AddFormattedText();
			formattedText.Bold = bold;
			return thisParagraph;
		}
		/// <summary>
		/// Takes a MigraDoc Underline value rather than a flag, so a kind such as Single or None is
		/// chosen directly.
		/// </summary>
		public static Paragraph Underline( this Paragraph thisParagraph, Underline underline ) {
			FormattedText formattedText = thisParagraph.Elements.OfType<FormattedText>().FirstOrDefault();
			if(formattedText == null) formattedText = thisParagraph.AddFormattedText();
			formattedText.Underline = underline;
			return thisParagraph;
		}
		/// <summary>
		/// Sets the colour on the first FormattedText only, so plain text elsewhere in the
		/// paragraph keeps its colour.
		/// </summary>
		public static Paragraph Color( this Paragraph thisParagraph, global::MigraDocCore.DocumentObjectModel.Color color ) {
			FormattedText formattedText = thisParagraph.Elements.OfType<FormattedText>().FirstOrDefault();
			if(formattedText == null) formattedText = thisParagraph.AddFormattedText();
			formattedText.Color = color;
			return thisParagraph;
		}
		/// <summary>
		/// Replaces only the content of the first FormattedText. For a paragraph of plain text A
		/// followed by formatted B, Text("C") leaves A and turns B into C.
		/// </summary>
		public static Paragraph Text( this Paragraph thisParagraph, string text ) {
			FormattedText formattedText = thisParagraph.Elements.OfType<FormattedText>().FirstOrDefault();
			if(formattedText == null) formattedText = thisParagraph.AddFormattedText();
			formattedText.Elements.Clear();
			formattedText.Elements.AddText( text );
			return thisParagraph;
		}
	}
}
