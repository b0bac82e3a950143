/*
 * Extension methods fill a layout panel with text boxes bound to a list of strings, placed row by
 * row across a given number of columns. Only entries past the current count of controls get a new
 * box, so calling again after the list grows adds boxes just for the new entries. Every edit
 * copies all box texts back into the list. The edit then either marks the report root dirty or
 * raises a named change on a group. LastXAreEmpty checks the tail of a string list for empty
 * entries.
 */
namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms
{
    using global::Dalleno.Helpers.CSharp;
    using global::Dalleno.Helpers.WindowsForms;
    using global::Dalleno.S9aReport;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public static class AddInputTables
    {
        public static void AddTextInputTable(this SlimLayoutSpacingPanel panel, List<string> dataSource, int columns, List<TextBox> controls, int widthMultiplier, S9aReportRoot root)
        {
            if (dataSource.Count() > controls.Count())
            {
                for (int t = controls.Count(); t < dataSource.Count(); t++)
                {
                    TextBox tb = new TextBox();
                    // Scales the box's default width, so a multiplier of 1 keeps it.
                    tb.Width = tb.Width * widthMultiplier;
                    tb.Text = dataSource[t];
                    controls.Add(tb);
                    tb.TextChanged += (sender, args) =>
                    {
                        for (int p = 0; p < controls.Count(); p++)
                        {
                            // Copies by index, so controls[p] must stay paired with dataSource[p].
                            dataSource[p] = controls[p].Text;
                        }
                        root.IsDirty = true;
                    };

                    // Grid position of the newest box: with 3 columns the fifth box gives r =
                    // floor(4 / 3) = 1 and c = 4 - 3 = 1.
                    int r = (int)Math.Floor((double)(controls.Count() - 1) / columns);
                    int c = controls.Count() - 1 - columns * r;
                    panel.Controls.Add(tb, c, r);
                }
            }
        }

        public static void AddTextInputTable(this SlimLayoutSpacingPanel panel, List<string> dataSource, int columns, List<TextBox> controls, int widthMultiplier, S9aReportGroup group, string ChangeElementName, int spacerwidth = 0)
        {
            if (spacerwidth > 0)
            {
                // Spacer labels go in only while the panel holds exactly one control, so the row
                // is added once.
                if (panel.Controls.Count == 1)
                {
                    for (int t = 0; t < columns; t++)
                    {
                        panel.Controls.Add(new Label() { Width = spacerwidth, Height = 1 }, t, 0);
                    }
                }
            }

            if (dataSource.Count() > controls.Count())
            {
                // Shifts boxes down one row whenever spacerwidth is positive, whether or not the
                // spacer labels were added on this call.
                int extraRows = spacerwidth > 0 ? 1 : 0;
                for (int t = controls.Count(); t < dataSource.Count(); t++)
                {
                    TextBox tb = new TextBox();
                    tb.Width = tb.Width * widthMultiplier;
                    tb.Text = dataSource[t];
                    controls.Add(tb);
                    tb.TextChanged += (sender, args) =>
                    {
                        // The group is raised after dataSource is updated, so its handlers see the
                        // new values.
                        for (int p = 0; p < controls.Count(); p++)
                        {
                            dataSource[p] = controls[p].Text;
                        }
                        group.Raise(ChangeElementName);
                    };

                    int r = (int)Math.Floor((controls.Count() - 1) / (double)columns);
                    int c = controls.Count() - 1 - columns * r;
                    panel.Controls.Add(tb, c, r + extraRows);
                }
            }
        }

        public static bool LastXAreEmpty(int x, List<string> source)
        {
            // Tests the last x entries against the empty string; x of 0 or less returns true, and
            // x above the count throws an out-of-range exception.
            for (int t = 1; t < x + 1; t++)
            {
                if (source[source.Count - t] != "")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
