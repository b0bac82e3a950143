/*
 * A table row that centres its cells' content vertically by default and can also centre paragraph
 * text horizontally.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace Dalleno.Helpers.MigraDoc {
    public class CenteringRow : Row {
        public CenteringRow(bool vertical = true, bool horizontal = false) : base() {
            if (vertical) VerticalAlignment = VerticalAlignment.Center;
            if (horizontal) Format.Alignment = ParagraphAlignment.Center;
        }
    }
}
