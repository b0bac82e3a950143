/*
 * Builds a MigraDoc document for a test report in one pass over the root. It places a title and a
 * meta-info table, then appends each included group to a single section, then adds page headers,
 * footers and page numbers. The meta-info table comes from explicit labels or, when there are
 * none, from named items in the HEAD bulk. Header and footer heights are summed as rows are added
 * and fed back into the page margins and into a spacer row in the page header. Loops over
 * document.Sections see only the body section, since the optional pagination section is appended
 * last.
 */
using MigraDocCore.DocumentObjectModel;
using PdfSharpCore.Drawing;
using System.Collections.Generic;
using System.Linq;
using Dalleno.S9aReport;
using Dalleno.Bulk;
using System.Text.RegularExpressions;
using Dalleno.Helpers.MigraDoc;
using System.IO;
using MigraDocCore.DocumentObjectModel.Tables;
using System;
using Dalleno.Helpers.S9a;
using MigraDocCore.DocumentObjectModel.Shapes;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace Dalleno.Adapters.S9aReport.MigraDoc
{
    public static class S9aReportRootDocument
    {
        public static Document Create(S9aReportRoot root, IList<string> hintList)
        {
            var document = new Document();

            // The document gets its own clone of the shared styles, so style changes here stay
            // local. Both margins are base values; header and footer heights are added to them
            // below.
            document.Styles = GlobalStyles.Styles.Clone();
            document.DefaultPageSetup.BottomMargin = "2cm";
            document.DefaultPageSetup.TopMargin = "1.75cm";

            var paragraphTitle = new Paragraph();
            paragraphTitle.Alignment(ParagraphAlignment.Center);
            paragraphTitle.FontSize(16);
            paragraphTitle.Format.Font.Bold = true;
            paragraphTitle.Format.Font.Underline = Underline.Single;
            paragraphTitle.AddText(S9aPrettify.Prettify("Test_Report"));
            // Level1 places the title above the group headings, which use Level2.
            paragraphTitle.Format.OutlineLevel = OutlineLevel.Level1;

            // A one-column table with one empty 1 cm row, used only as vertical space around the
            // meta-info table in the body.
            var spacerTable = new global::MigraDocCore.DocumentObjectModel.Tables.Table();
            spacerTable.AddColumn();
            var tr = spacerTable.AddRow();
            tr.Height = Unit.FromCentimeter(1);

            var tableMetaInfo = new global::MigraDocCore.DocumentObjectModel.Tables.Table();
            tableMetaInfo.Borders.Width = Unit.FromCentimeter(0.020);
            // Columns are 5 cm wide when the table goes into the page header and 4.5 cm when it
            // stays in the body.
            Unit parameterColumnWidth = root.MergeMetaInfoWithHeader ? Unit.FromCentimeter(5) : Unit.FromCentimeter(4.5);

            // Explicit labels take priority. Each branch builds exactly two rows, labels above
            // values, and the margin arithmetic further down relies on that count.
            if (root.ReportMetaDataLabels.Any())
            {
                foreach (var header in root.ReportMetaDataLabels)
                {
                    tableMetaInfo.AddColumn(parameterColumnWidth).Format.Alignment = ParagraphAlignment.Center;
                }

                tableMetaInfo.Rows.Alignment = RowAlignment.Center;

                var rowLabel = tableMetaInfo.AddRow();
                rowLabel.VerticalAlignment = VerticalAlignment.Center;

                for (int i = 0; i < root.ReportMetaDataLabels.Count(); i++)
                {
                    rowLabel.Cells[i].AddParagraph(root.ReportMetaDataLabels[i]);
                }

                var rowValue = tableMetaInfo.AddRow();

                // Values fill cells by position, so the i-th value sits under the i-th label.
                for (int i = 0; i < root.ReportMetaData.Count(); i++)
                {
                    rowValue.Cells[i].AddParagraph(root.ReportMetaData[i]);
                }
            }
            else
            {
                // Label items are HEAD entries whose whole name is the dynamic label pattern
                // followed by the number pattern; parameter items use the text pattern instead.
                var dynamicHeaderLabels = root.Bulk["HEAD"].Where((BulkItem item) => { return new Regex("^" + BulkItem.RegexStringDynamicLabel + BulkItem.RegexStringDynamicNumber + "$").IsMatch(item.Name); });
                var dynamicHeaderParameters = root.Bulk["HEAD"].Where(item => { return new Regex("^" + BulkItem.RegexStringDynamicText + BulkItem.RegexStringDynamicNumber + "$").IsMatch(item.Name); });

                foreach (var header in dynamicHeaderLabels)
                {
                    tableMetaInfo.AddColumn(parameterColumnWidth).Format.Alignment = ParagraphAlignment.Center;
                }

                tableMetaInfo.Rows.Alignment = RowAlignment.Center;

                var rowLabel = tableMetaInfo.AddRow();
                rowLabel.VerticalAlignment = VerticalAlignment.Center;

                // Labels and parameters are paired by their order in HEAD, not by the number in
                // their names. Each ElementAt call re-runs the filter from the start.
                for (int i = 0; i < dynamicHeaderLabels.Count(); i++)
                {
                    rowLabel.Cells[i].AddParagraph(dynamicHeaderLabels.ElementAt(i).Value);
                }

                var rowValue = tableMetaInfo.AddRow();

                for (int i = 0; i < dynamicHeaderParameters.Count(); i++)
                {
                    rowValue.Cells[i].AddParagraph(dynamicHeaderParameters.ElementAt(i).Value);
                }
            }

            bool firstGroup = true;
            Section section = new Section();
            document.Add(section);

            var groupSection = new S9aReportGroupSection();

            // Groups with Include unset are skipped; if none is included, the title and the
            // meta-info table never reach the body.
            foreach (var group in root.GroupList.Where(group => group.Include))
            {
                if (firstGroup)
                {
                    // The section is still empty here and every insert goes to index 0, so the
                    // final order reverses the calls: title, spacer, meta-info table, spacer. With
                    // MergeMetaInfoWithHeader the table goes into the page header instead.
                    if (!root.MergeMetaInfoWithHeader)
                    {
                        section.Elements.InsertObject(0, spacerTable.Clone());
                        section.Elements.InsertObject(0, tableMetaInfo.Clone());
                        section.Elements.InsertObject(0, spacerTable.Clone());
                    }
                    section.Elements.InsertObject(0, paragraphTitle.Clone());
                }

                // Page breaks fall only between groups, never before the first one.
                if (group.PageBreak && !firstGroup)
                {
                    section.AddPageBreak();
                }
                firstGroup = false;

                groupSection.AddS9aReportGroupSection(group, section, hintList);
            }

            BulkItem s9aBulk = root.Bulk["HEAD"];

            var headerTable = new Table();
            headerTable.Borders.Width = Unit.FromCentimeter(0.02);
            // Starting height in centimetres of the spacer row placed in every page header. Header
            // parts subtract from it, and the no-header case adds 0.1.
            var primaryTopMarginOffset = 27.15;

            if (root.ShowHeader)
            {
                // By default the text sits in the left column and the logo in the right;
                // ReverseHeaderLogo swaps them.
                int logoColumn = 1;
                int infoTextColumn = 0;

                if (root.ReverseHeaderLogo)
                {
                    logoColumn = 0;
                    infoTextColumn = 1;
                }

                // === v === HEADER === v ===
                headerTable.AddColumn(Unit.FromCentimeter(10)).Format.Alignment = ParagraphAlignment.Center;
                headerTable.AddColumn(Unit.FromCentimeter(10));
                var headerRow = headerTable.AddRow();
                var headerCell = headerRow.Cells[infoTextColumn];

                headerCell.VerticalAlignment = VerticalAlignment.Center;
                var headerParagraph = headerCell.AddParagraph(root.HeaderText);
                headerParagraph.FontSize(14);
                headerParagraph.Format.Alignment = ParagraphAlignment.Center;

                headerCell = headerRow.Cells[logoColumn];
                var paragraphLogo = new Paragraph();
                paragraphLogo.Alignment(ParagraphAlignment.Center);

                // An empty LogoLocation selects the built-in logo, which is embedded from its bytes.
                if (root.LogoLocation == "")
                {
                    //Lanledex Logo
                    using var image = Dalleno.ZalriRia.Properties.Resources.ZalriRiaLogo;

                    using var ms = new MemoryStream();
                    // The resource image is re-encoded in its own format and its bytes are
                    // captured for the binary source. The GUID gives each call a unique image
                    // name.
                    image.Save(ms, image.RawFormat);
                    byte[] imageBytes = ms.ToArray();

                    var imageSource = ImageSource.FromBinary(Guid.NewGuid() + ".png", () => imageBytes);

                    // Compares the scale each limit would need, 2 cm tall versus 10 cm wide, and
                    // applies the tighter one. A 400×100 image gives 0.02 against 0.025, so the
                    // height is set to 2 cm.
                    if (2.0 / image.Height < 10.0 / image.Width) // Height limit is lower than width limit
                    {
                        paragraphLogo.AddImage(imageSource).Height = Unit.FromCentimeter(2.0);
                        headerCell.Add(paragraphLogo);
                    }
                    else // Width limit is lower than height limit
                    {
                        paragraphLogo.AddImage(imageSource).Width = Unit.FromCentimeter(10);
                        headerCell.Add(paragraphLogo);
                    }

                    headerRow.Height = Unit.FromCentimeter(2.0);
                }
                else
                {
                    Image image = new Image { Source = ImageSource.FromFile(root.LogoLocation) };
                    image.LockAspectRatio = true;

                    double scaleFactor = 1;

                    // XImage is opened only to read the file's size in points; the logo itself is
                    // drawn from the file source set above.
                    using (var xImg = XImage.FromFile(root.LogoLocation))
                    {
                        // Shrinks the logo to 2 cm (about 56.7 pt) tall if it is taller. If the
                        // result is still wider than 10 cm (about 283.5 pt), it rescales from the
                        // original width instead. Smaller images keep factor 1. A 200×100 pt logo
                        // gets factor 0.567 and a width of 113.4 pt; a 600×50 pt logo gets a width
                        // of 283.5 pt.
                        if (xImg.PointHeight > Unit.FromCentimeter(2.0).Point) // Height limit is lower than width limit
                        {
                            scaleFactor = Unit.FromCentimeter(2.0).Point / xImg.PointHeight;
                        }

                        double width = xImg.PointWidth * scaleFactor;
                        if (width > Unit.FromCentimeter(10).Point)
                        {
                            scaleFactor = Unit.FromCentimeter(10).Point / xImg.PointWidth;
                        }

                        // Only the width is set; LockAspectRatio keeps the height in proportion.
                        image.Width = Unit.FromPoint(xImg.PointWidth * scaleFactor);
                        headerRow.Height = Unit.FromCentimeter(2.0);

                        paragraphLogo.Add(image);
                        headerCell.Add(paragraphLogo);
                    }
                }

                headerCell.Format.Alignment = ParagraphAlignment.Center;

                // Rows.Height serves as a running total of the table's height: each row adds its
                // own height plus 0.02 cm for the border line, so the logo row contributes 2.02
                // cm.
                headerTable.Rows.Height += headerRow.Height + Unit.FromCentimeter(0.02);

                headerRow = headerTable.AddRow();
                headerRow.Height = Unit.FromCentimeter(0.5);
                headerCell = headerRow.Cells[0];
                headerCell.Format.Alignment = ParagraphAlignment.Left;
                // Second row: the fixed equipment text on the left, and the creation time on the
                // right when IncludeCreated is set.
                headerCell.AddParagraph(S9aPrettify.Prettify("Test Equipment: ") + "Lanledex 900");

                headerCell = headerRow.Cells[1];
                headerCell.Format.Alignment = ParagraphAlignment.Left;
                if (root.IncludeCreated)
                {
                    try
                    {
                        // CREATED is parsed in the invariant culture and printed in the current
                        // culture's short date and time. If parsing throws, the raw string is
                        // shown instead.
                        DateTime createdDateTime = DateTime.Parse(s9aBulk["CREATED"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        headerCell.AddParagraph(S9aPrettify.Prettify("Test file created: ") + createdDateTime.ToShortDateString() + " " + createdDateTime.ToShortTimeString());
                    }
                    catch (Exception)
                    {
                        headerCell.AddParagraph(S9aPrettify.Prettify("Test file created: ") + s9aBulk["CREATED"].Value);
                    }
                }

                headerTable.Rows.Height += headerRow.Height + Unit.FromCentimeter(0.02);

                //Header texts
                for (int i = 0; i < root.HeaderText1.Count; i++)
                {
                    // One row per HeaderText1 entry, with HeaderText2 at the same index in the
                    // right cell; each row adds 0.52 cm to the total.
                    headerRow = headerTable.AddRow();
                    headerRow.Height = Unit.FromCentimeter(0.5);
                    headerCell = headerRow.Cells[0];
                    headerCell.Format.Alignment = ParagraphAlignment.Left;
                    headerCell.AddParagraph(root.HeaderText1[i]);
                    headerCell.Format.Alignment = ParagraphAlignment.Left;
                    headerCell = headerRow.Cells[1];
                    headerCell.AddParagraph(root.HeaderText2[i]);

                    headerTable.Rows.Height += headerRow.Height + Unit.FromCentimeter(0.02);
                }

                headerTable.Rows.Alignment = RowAlignment.Center;

                // Each section gets separate clones for its primary, even-page and first-page
                // headers, so the header shows whichever kind a page uses.
                if (root.ShowHeaderOnAllPages)
                {
                    //Adding header to pages!
                    foreach (Section sect in document.Sections)
                    {
                        sect.Headers.Primary.Add(headerTable.Clone());
                        sect.Headers.EvenPage.Add(headerTable.Clone());
                        sect.Headers.FirstPage.Add(headerTable.Clone());

                        if (root.MergeMetaInfoWithHeader)
                        {
                            sect.Headers.Primary.Add(tableMetaInfo.Clone());
                            sect.Headers.EvenPage.Add(tableMetaInfo.Clone());
                            sect.Headers.FirstPage.Add(tableMetaInfo.Clone());
                        }
                    }

                    if (root.MergeMetaInfoWithHeader)
                    {
                        // Both meta-info branches build exactly two rows, so the spacer loses 0.88
                        // cm while the top margin gains 1 cm.
                        primaryTopMarginOffset -= Unit.FromCentimeter(tableMetaInfo.Rows.Count * 0.44).Centimeter;
                        document.DefaultPageSetup.TopMargin += Unit.FromCentimeter(tableMetaInfo.Rows.Count * 0.5);
                    }

                    // The spacer shrinks and the top margin grows by the summed header height. The
                    // logo and info rows alone give 2.54 cm, which leaves a 24.61 cm spacer
                    // without merged meta-info.
                    primaryTopMarginOffset -= headerTable.Rows.Height.Centimeter;

                    document.DefaultPageSetup.TopMargin += headerTable.Rows.Height;
                }
                else
                {
                    // Without repeating, only the first page gets the header, but the top margin
                    // still grows on every page. The first-page header is used only when the
                    // section asks for a different first page.
                    document.Sections[0].Headers.FirstPage.Add(headerTable);
                    document.Sections[0].PageSetup.DifferentFirstPageHeaderFooter = true;
                    document.DefaultPageSetup.TopMargin += headerTable.Rows.Height;
                }

                // In the single-header case the table itself was added to the header, so this
                // border change shows there. The all-pages clones were taken earlier and keep
                // their bottom border.
                headerTable.Borders.Bottom.Width = 0;
                // === ^ === HEADER === ^ === 
            }
            else
            {
                primaryTopMarginOffset += 0.1;
            }

            // A single 20 cm column whose one row takes the height left in primaryTopMarginOffset.
            var primaryHeaderTable = new global::MigraDocCore.DocumentObjectModel.Tables.Table();
            primaryHeaderTable.Borders.Width = Unit.FromCentimeter(0.020);

            primaryHeaderTable.AddColumn(Unit.FromCentimeter(20));
            var row = primaryHeaderTable.AddRow();
            row.Height = Unit.FromCentimeter(primaryTopMarginOffset);
            primaryHeaderTable.Rows.Alignment = RowAlignment.Center;

            foreach (Section sect in document.Sections)
            {
                // Added after the header clones so that it is the last element of each header. The
                // first-page adjustment below reads LastObject and depends on this order.
                sect.Headers.Primary.Add(primaryHeaderTable.Clone());
                sect.Headers.EvenPage.Add(primaryHeaderTable.Clone());
                sect.Headers.FirstPage.Add(primaryHeaderTable.Clone());
                // A header shown once stands above the spacer on the first page only, so there the
                // spacer is shorter by the header's height.
                if (root.ShowHeader && !root.ShowHeaderOnAllPages) ((Table)sect.Headers.FirstPage.Elements.LastObject).Rows[0].Height -= headerTable.Rows.Height;
            }

            //Creating Footers
            Table footerTable = new global::MigraDocCore.DocumentObjectModel.Tables.Table();
            footerTable.Rows.Alignment = RowAlignment.Center;
            // Footer rows pair FooterText1 and FooterText2 by index. Each row is 1 cm tall and
            // adds 1.02 cm to the total in Rows.Height, so two rows give 2.04 cm.
            if (root.ShowFooter)
            {
                footerTable.Borders.Width = Unit.FromCentimeter(0.020);
                footerTable.AddColumn(Unit.FromCentimeter(10)).Format.Alignment = ParagraphAlignment.Center;
                footerTable.AddColumn(Unit.FromCentimeter(10));

                for (int i = 0; i < root.FooterText1.Count(); i++)
                {
                    Row footerRow = footerTable.AddRow();
                    var footerCell = footerRow.Cells[0];
                    footerCell.Format.Alignment = ParagraphAlignment.Left;
                    footerCell.AddParagraph(root.FooterText1[i]);

                    footerCell = footerRow.Cells[1];
                    footerCell.Format.Alignment = ParagraphAlignment.Left;
                    footerCell.AddParagraph(root.FooterText2[i]);

                    footerRow.Height = Unit.FromCentimeter(1);
                    footerTable.Rows.Height += footerRow.Height + Unit.FromCentimeter(0.02);
                }

                if (root.ShowFooterOnAllPages)
                {
                    //Add footer table to pages!
                    foreach (Section sect in document.Sections)
                    {
                        sect.Footers.Primary.Add(footerTable.Clone());
                        sect.Footers.EvenPage.Add(footerTable.Clone());
                        sect.Footers.FirstPage.Add(footerTable.Clone());
                    }

                    // The bottom margin grows by the footer total only in this branch; two rows
                    // raise it from 2 cm to 4.04 cm.
                    document.DefaultPageSetup.BottomMargin += footerTable.Rows.Height;
                }
            }

            //Creating paragraph with page number
            //Can be used both when ShowFooter is on or off
            Paragraph paragraphPageCount = new Paragraph();
            // Renders as the current page followed by the total page count in parentheses, e.g. "3
            // (10)". It is added to every footer kind after any footer table, so it sits below
            // that table.
            paragraphPageCount.Alignment(ParagraphAlignment.Right);

            paragraphPageCount.AddPageField();
            paragraphPageCount.AddText(" (");
            paragraphPageCount.AddNumPagesField();
            paragraphPageCount.AddText(")");

            foreach (Section sect in document.Sections)
            {
                sect.Footers.Primary.Add(paragraphPageCount.Clone());
                sect.Footers.EvenPage.Add(paragraphPageCount.Clone());
                sect.Footers.FirstPage.Add(paragraphPageCount.Clone());
            }

            // Without repeating, the footer goes on the first page of a new section appended after
            // all group content. That section gets neither the page-number paragraph nor the
            // header spacer, since those loops ran before it was added, and the bottom margin is
            // not raised for it.
            if (root.ShowFooter && !root.ShowFooterOnAllPages)
            {
                Section paginationSection = new Section();
                paginationSection.PageSetup.DifferentFirstPageHeaderFooter = true;
                paginationSection.Footers.FirstPage.Add(footerTable);
                document.Sections.Add(paginationSection);
            }

            return document;
        }
    }
}
