using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Helpers.S9a;
using Localization;

namespace Dalleno.ZalriRia
{
    /// <summary>
    /// Lists the languages the localizer finds and returns the chosen one; languages can be
    /// imported from a file, removed (imported ones only) and exported with their texts.
    /// </summary>
    [DesignerCategory("Code")]
    public class LanguageSelector : Form
    {
        private readonly Localizer localizer;
        private readonly ListBox languageList = new ListBox { Dock = DockStyle.Fill };

        public string ReturnLanguage { get; private set; }

        public LanguageSelector(Localizer localizer)
        {
            this.localizer = localizer;
            // This starts at the current language, so cancelling returns it unchanged.
            ReturnLanguage = localizer.Language;
            Text = S9aPrettify.Prettify("Select_language");
            ClientSize = new System.Drawing.Size(320, 260);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            var ok = new Button { Text = S9aPrettify.Prettify("OK"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = S9aPrettify.Prettify("Cancel"), DialogResult = DialogResult.Cancel };
            var import = new Button { Text = S9aPrettify.Prettify("Import...") };
            var remove = new Button { Text = S9aPrettify.Prettify("Remove") };
            var export = new Button { Text = S9aPrettify.Prettify("Export...") };
            // In right-to-left flow the first control added sits rightmost: cancel, then ok,
            // export, remove and import.
            buttons.Controls.AddRange(new Control[] { cancel, ok, export, remove, import });
            // The list is added before the docked-bottom panel, so it fills the space left above
            // the panel.
            Controls.Add(languageList);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // Setting DialogResult on a modal form closes it. A double click with nothing selected
            // does nothing.
            languageList.DoubleClick += (sender, args) => { if (languageList.SelectedItem != null) { DialogResult = DialogResult.OK; } };
            FormClosing += (sender, args) =>
            {
                // The selection is taken on closing, so the OK button and a double click behave
                // the same. No selection keeps the previous language.
                if (DialogResult == DialogResult.OK && languageList.SelectedItem != null) { ReturnLanguage = (string)languageList.SelectedItem; }
            };
            // Only imported languages can be removed. Fill's selection change runs this handler
            // too.
            languageList.SelectedIndexChanged += (sender, args) => remove.Enabled = localizer.Imports.Contains(languageList.SelectedItem as string);
            import.Click += (sender, args) =>
            {
                // FilterFormat takes the display name as its single placeholder.
                var dialog = new OpenFileDialog { Filter = string.Format(localizer.FilterFormat, S9aPrettify.Prettify("Language")) };
                if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
                localizer.Import(dialog.FileName);
                // This selects the language named after the file. If no listed language has that
                // name, Fill falls back to the first.
                Fill(Path.GetFileNameWithoutExtension(dialog.FileName));
            };
            remove.Click += (sender, args) =>
            {
                localizer.Remove((string)languageList.SelectedItem);
                // After a removal the selection returns to the current language.
                Fill(localizer.Language);
            };
            export.Click += (sender, args) =>
            {
                var dialog = new SaveFileDialog { Filter = string.Format(localizer.FilterFormat, S9aPrettify.Prettify("Language")), DefaultExt = localizer.Extension };
                if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
                localizer.Export(dialog.FileName);
            };

            // This runs after the handlers are attached, so the initial selection sets the remove
            // button's state.
            Fill(localizer.Language);
        }

        private void Fill(string selected)
        {
            languageList.Items.Clear();
            languageList.Items.AddRange(localizer.All.OrderBy(name => name).Cast<object>().ToArray());
            // A value that is not listed, or null, leaves SelectedIndex at -1.
            languageList.SelectedItem = selected;
            // If the list is empty, nothing is selected.
            if (languageList.SelectedIndex < 0 && languageList.Items.Count > 0) { languageList.SelectedIndex = 0; }
        }
    }
}
