/*
 * Appends one report group to a shared MigraDoc section. It adds a bold 14-point heading at
 * outline level 2, a blank paragraph and a centred four-column table of the group's data. It then
 * adds a document object for every test whose Include flag is set. The section and the hint list
 * come from the caller and are passed on unchanged.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using Dalleno.Helpers.S9a;
using System.Collections.Generic;
using System.Linq;
using Dalleno.Helpers.MigraDoc;

namespace Dalleno.Adapters.S9aReport.MigraDoc
{
    public class S9aReportGroupSection
    {
        public void AddS9aReportGroupSection(Dalleno.S9aReport.S9aReportGroup group, Section section, IList<string> hintList)
        {
            Paragraph paragraph = new Paragraph().Text(group.Name);
            paragraph.Bold(true);
            paragraph.FontSize(14);
            paragraph.Format.OutlineLevel = OutlineLevel.Level2;
            section.Elements.Add(paragraph);

            section.Elements.Add(new Paragraph());

            Table tableBase = section.AddTable();
            tableBase.Rows.Alignment = RowAlignment.Center;

            tableBase.Borders.Width = Unit.FromCentimeter(0.020);
            tableBase.AddColumn(Unit.FromCentimeter(4.5));
            tableBase.AddColumn(Unit.FromCentimeter(4.5));
            tableBase.AddColumn(Unit.FromCentimeter(4.5));
            tableBase.AddColumn(Unit.FromCentimeter(4.5));
            // Each pass fills one row with four consecutive GroupData entries, advancing i three
            // extra times inside the body; eight entries give two rows.
            for (int i = 0; i < group.GroupData.Count; i++)
            {
                Row row = tableBase.AddRow();

                row.Cells[0].AddParagraph(group.GroupData[i]);
                i++; row.Cells[1].AddParagraph(group.GroupData[i]);
                i++; row.Cells[2].AddParagraph(group.GroupData[i]);
                i++; row.Cells[3].AddParagraph(group.GroupData[i]);
            }

            int counter = 0;
            // Both ToList calls force the lazy query, so an S9aReportTestDocumentObject is built
            // for each included test with the shared section and hints.
            group.TestList.Where(test => test.Include).ToList().Select(
                test => new S9aReportTestDocumentObject(test, hintList, section)
            ).ToList().ForEach(sec =>
            {
                counter++;
            });
        }
    }
}
