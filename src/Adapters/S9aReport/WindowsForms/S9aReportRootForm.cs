/*
 * Shows one report document at a time in a window: it opens a data file together with the
 * same-named .s9r2 report file beside it, displays an adapter control for the loaded report, and
 * saves or exports it. Menu commands, dropped files and closing the window call Try methods. These
 * ask for file names, and for open, quit and drop they first close the current report, offering to
 * save when the report or its bulk is dirty. The Process methods then do the file work. The shared
 * root field decides which control and which toolbar menu UpdateMainArea shows, so every change to
 * root is followed by that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Dalleno.Bulk;
using Dalleno.Formatters.Bulk.Bulk;
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using Dalleno.ZalriRia;
using Dalleno.ZalriRia.Properties;
using Localization;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    [DesignerCategory("Code")]
    public class S9aReportRootForm : Form
    {
        /// <summary>
        /// The open report, or null when nothing is open. UpdateMainArea and TryClose branch on it,
        /// and the save and export methods need it set, which holds because the toolbar offers them
        /// only in its open menu.
        /// </summary>
        private S9aReportRoot root;

        private string applicationName;
        private Icon applicationIcon;
        /// <summary>
        /// Optional control shown while no report is open. UpdateMainArea removes it but never
        /// disposes it, so the same instance can be shown again after each close.
        /// </summary>
        private Control applicationIdleControl;

        private S9aReportRootFormToolStrip toolStrip;
        /// <summary>
        /// Control currently filling the area under the toolbar: the adapter control for root, the
        /// idle control, or null.
        /// </summary>
        private Control mainAreaControl;
        /// <summary>
        /// Kept for the language dialog; the toolbar receives the same localizer through its
        /// constructor.
        /// </summary>
        private Localizer lngLocalizer;

        public S9aReportRootForm(
            string path,
            Localizer lng = null,
            string applicationName = null, 
            Icon applicationIcon = null, 
            Control applicationIdleControl = null)
        {
            this.applicationName = applicationName;
            this.applicationIcon = applicationIcon;
            this.applicationIdleControl = applicationIdleControl;

            Text = this.applicationName ?? "";
            Icon = this.applicationIcon;

            ClientSize = new Size(1100, 700);

            // Passing true tells ProcessQuit the window is already closing, so it does not call
            // Close again. A cancelled save prompt cancels the close.
            Closing += (sender, args) => { if (!TryQuit(true)) { args.Cancel = true; } };

            AllowDrop = true;

            DragEnter += (sender, args) => { if (args.Data.GetDataPresent(DataFormats.FileDrop)) { args.Effect = DragDropEffects.Copy; } };
            // Only the last of several dropped files is opened, and only after the current report
            // has been closed, which may ask to save first.
            DragDrop += (sender, args) => { if (!TryClose()) { return; } ProcessOpen(((string[])args.Data.GetData(DataFormats.FileDrop)).Last()); };

            // root is still null here, so the toolbar starts with its closed menu; the call at the
            // end of the constructor rebuilds the menu either way.
            toolStrip = new S9aReportRootFormToolStrip(
                () => { About(); },
                () => { TryQuit(false); },
                () => { TryOpen(); },
                () => { TryClose(); },
                () => { TrySaveAs(); },
                () => { TryReportSaveAs(); },
                () => { TrySelectLanguage(); },
                lng,
                root != null).SizeHeight(40).DockTop();
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            Controls.Add(toolStrip);

            lngLocalizer = lng;

            // Both branches end in UpdateMainArea, so the first layout already matches whether or
            // not a file was opened.
            if (path != null) { ProcessOpen(path); } else { ProcessClose(); }
        }

        /// <summary>
        /// Replaces the main control to match root and switches the toolbar menu. The old adapter
        /// control is disposed because a fresh one is resolved on every call, while the idle
        /// control is only detached so it can be reused.
        /// </summary>
        private void UpdateMainArea()
        {
            if (mainAreaControl != null)
            {
                if (mainAreaControl != applicationIdleControl) { mainAreaControl.Dispose(); }
                Controls.Remove(mainAreaControl);
            }
            mainAreaControl = null;
            if (root != null)
            {
                toolStrip.Opened();

                mainAreaControl = AdapterResolver.Resolve<Control>(root).SizeFill();
                Controls.Add(mainAreaControl);
            }
            else
            {
                toolStrip.Closed();

                if (applicationIdleControl != null)
                {
                    mainAreaControl = applicationIdleControl.SizeFill();
                    Controls.Add(mainAreaControl);
                }
            }
            // A docked control at the front of the z-order is laid out last, so the fill control
            // takes only the space left under the top-docked toolbar.
            if (mainAreaControl != null) { mainAreaControl.BringToFront(); }
        }

        private bool ProcessQuit(bool isClosing)
        {
            // When the user picked Quit, Close raises Closing, which runs TryQuit(true) again. The
            // report is already closed by then, so that second pass does not prompt.
            if (!isClosing) { Close(); }
            return true;
        }

        /// <summary>
        /// Loads a data file and its report, leaving root null on any failure. The report path
        /// comes from the data path: work\plant.dat gives name plant and work\plant.s9r2.
        /// relevantPath is moved forward before each stage so the error handler names the file
        /// being read when the exception occurred.
        /// </summary>
        private bool ProcessOpen(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            var parentPath = Path.GetDirectoryName(path);
            var bulkPath = path;
            var s9aReportPath = Path.Combine(parentPath, name + ".s9r2");

            string relevantPath = null;

            BulkItem bulk = null;

            // Cleared first so that a failure at any stage shows the closed state when finally
            // refreshes the view.
            root = null;

            try
            {
                // Bulk
                relevantPath = bulkPath;
                var bulkFormatter = new BulkBulkFormatter();
                using (var stream = new FileStream(bulkPath, FileMode.Open, FileAccess.Read))
                {
                    bulk = (BulkItem)bulkFormatter.Deserialize(stream);
                }

                if (!bulk.CheckLicensing())
                {
                    // When the licence message is acknowledged with OK, the open stops here;
                    // finally still runs and shows the closed state.
                    if (MessageBox.Show(S9aPrettify.Prettify("INVALID_LICENSE")) == DialogResult.OK)
                    {
                        return false;
                    }
                }

                bulk.AddIDTexts();
                bulk.Clean();

                if (!bulk.IsSupported())
                {
                    // Caught by the outer handler below with relevantPath still pointing at the
                    // data file.
                    throw new NotSupportedException();
                }

                // S9aReport
                relevantPath = s9aReportPath;
                // The loaded bulk travels as the streaming context's additional state, so the
                // report formatter can reach it while deserializing.
                var s9aReportFormatter = new S9aReportJsonFormatter()
                {
                    Context = new StreamingContext(StreamingContextStates.All, bulk)
                };

                try
                {
                    using (var stream = new FileStream(s9aReportPath, FileMode.Open, FileAccess.Read))
                    {
                        root = (S9aReportRoot)s9aReportFormatter.Deserialize(stream);
                    }
                    // FilePath holds the bare name without folder or extension; ProcessSaveAs
                    // resets it to the name of the new save target.
                    root.FilePath = name;
                }
                catch (FileNotFoundException)
                {
                    // Not found in directory, use template else default
                    try
                    {
                        root = (S9aReportRoot)s9aReportFormatter.Deserialize();
                        root.FilePath = name;
                    }
                    catch (FileNotFoundException)
                    {
                        // A report built directly from the bulk is the last fallback. Only a
                        // missing file leads here; any other error from either read reaches the
                        // outer catch.
                        root = new S9aReportRoot(bulk);
                        root.FilePath = name;
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                // The handler decides whether it reports this exception to the user. When it
                // returns false, the exception is rethrown with its stack intact.
                if (!WindowsFormsExceptionHandlers.CreateFileExceptionHandler($"opening", relevantPath)(x)) { throw; }
                return false;
            }
            finally
            {
                // Runs on success, on the early licence return and after a handled failure, so the
                // view always follows whatever root ended up as.
                Cursor = Cursors.WaitCursor;
                UpdateMainArea();
                Cursor = Cursors.Default;
            }
        }

        private bool ProcessClose()
        {
            root = null;
            UpdateMainArea();
            return true;
        }

        /// <summary>
        /// Writes the bulk to the chosen path, the report to the .s9r2 file beside it, then the
        /// report as the template. Each dirty flag is cleared only after its own file is written.
        /// If the report write fails, the bulk is clean but the report stays dirty, and a later
        /// close still prompts.
        /// </summary>
        private bool ProcessSaveAs(string bulkPath)
        {
            var name = Path.GetFileNameWithoutExtension(bulkPath);
            var s9aReportPath = Path.Combine(Path.GetDirectoryName(bulkPath), name + ".s9r2");

            string relevantPath = null;

            try
            {
                // Bulk
                relevantPath = bulkPath;
                root.FilePath = name;
                var bulkFormatter = new BulkBulkFormatter();
                using (var stream = new FileStream(bulkPath, FileMode.Create, FileAccess.Write))
                {
                    bulkFormatter.Serialize(stream, root.Bulk);
                }
                root.Bulk.IsDirty = false;

                // S9aReport
                relevantPath = s9aReportPath;
                var s9aReportFormatter = new S9aReportJsonFormatter()
                {
                    Context = new StreamingContext(StreamingContextStates.All, root.Bulk)
                };

                {
                    using (var stream = new FileStream(s9aReportPath, FileMode.Create, FileAccess.Write))
                    {
                        s9aReportFormatter.Serialize(stream, root);
                    }
                    root.IsDirty = false;

                    // Template
                    {
                        // The template formatter gets no bulk context and writes to a fixed file
                        // in the user's application data folder, overwriting it on every save.
                        var formatter = new S9aReportJsonFormatter();
                        using (var stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZalriRia\\template.s9t", FileMode.Create, FileAccess.Write))
                        {
                            formatter.SerializeTemplate(stream, root);
                        }
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                if (!WindowsFormsExceptionHandlers.CreateFileExceptionHandler($"saving", relevantPath)(x)) { throw; }
                return false;
            }
        }

        /// <summary>
        /// Exports the open report by resolving a Stream for root with the names Pdf and Export,
        /// then copying that stream into the chosen file.
        /// </summary>
        private bool ProcessReportSaveAs(string reportPath)
        {
            string relevantPath = null;

            try
            {
                // Report
                relevantPath = reportPath;
                try
                {
                    using (var stream = new FileStream(reportPath, FileMode.Create, FileAccess.Write))
                    using (var report = AdapterResolver.Resolve<Stream>(root, new[] { "Pdf", "Export" }))
                    {
                        report.CopyTo(stream);
                    }
                }
                catch (Exception x)
                {
                    // Both exception types become NotSupportedException for the outer handler; any
                    // other exception passes through unchanged.
                    if (x is BulkInvalidException || x is NotImplementedException) { throw new NotSupportedException(); }
                    else { throw; }
                }

                return true;
            }
            catch (Exception x)
            {
                if (!WindowsFormsExceptionHandlers.CreateFileExceptionHandler($"saving", relevantPath)(x)) { throw; }
                return false;
            }
        }

        /// <summary>
        /// Quitting is refused when closing the report is refused; in the Closing handler, that
        /// false cancels the window close.
        /// </summary>
        private bool TryQuit(bool isClosing)
        {
            if (!TryClose()) { return false; }
            return ProcessQuit(isClosing);
        }

        private bool TryOpen()
        {
            // The current report is closed before the dialog appears, so cancelling the dialog
            // still leaves nothing open.
            if (!TryClose()) { return false; }
            var dialog = new OpenFileDialog() { Filter = S9aMeta.S9aFileDialogFilter + "|" + FileMeta.AllFileDialogFilter };
            if (dialog.ShowDialog() == DialogResult.Cancel) { return false; }
            return ProcessOpen(dialog.FileName);
        }

        /// <summary>
        /// Returns false only when the user cancels the prompt, or answers Yes and the save does
        /// not complete. Answering No drops the changes, and ProcessClose always returns true.
        /// </summary>
        private bool TryClose()
        {
            if (root != null)
            {
                if (root.IsDirty || root.Bulk.IsDirty)
                {
                    var answer = MessageBox.Show(S9aPrettify.Prettify("Save changes?"), applicationName ?? "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                    if (answer == DialogResult.Cancel) { return false; }
                    if (answer == DialogResult.Yes && !TrySaveAs()) { return false; }
                }
            }
            return ProcessClose();
        }

        /// <summary>
        /// The chosen path is the data file; ProcessSaveAs derives the report path from it.
        /// </summary>
        private bool TrySaveAs()
        {
            var dialog = new SaveFileDialog() { Filter = S9aMeta.S9aSaveFileDialogFilter };
            if (dialog.ShowDialog() == DialogResult.Cancel) { return false; }
            return ProcessSaveAs(dialog.FileName);
        }

        private bool TryReportSaveAs()
        {
            var dialog = new SaveFileDialog() { Filter = FileMeta.PdfFileDialogFilter };
            if (dialog.ShowDialog() == DialogResult.Cancel) { return false; }
            return ProcessReportSaveAs(dialog.FileName);
        }

        private bool TrySelectLanguage()
        {
            // A form made without a localizer has no languages to choose from.
            if (lngLocalizer == null) { return false; }
            var dialog = new LanguageSelector(lngLocalizer);
            // Only a confirmed, different language is stored. It is saved before
            // Application.Restart so the setting outlasts the restart.
            if (dialog.ShowDialog() == DialogResult.OK && Settings.Default.Language != dialog.ReturnLanguage)
            {
                Settings.Default.Language = dialog.ReturnLanguage;
                Settings.Default.Save();

                Application.Restart();
            }
            // True means the dialog was shown, whether or not the language changed.
            return true;
        }

        private void About()
        {
            using (var dialog = new AboutBox())
                dialog.ShowDialog();
        }

        /// <summary>
        /// Toolbar whose items are rebuilt by the Opened and Closed actions; the form calls these
        /// from UpdateMainArea to switch menus.
        /// </summary>
        [DesignerCategory("Code")]
        private class S9aReportRootFormToolStrip : ToolStrip
        {
            public Action Opened { get; private set; }
            public Action Closed { get; private set; }

            /// <summary>
            /// Fields rather than constants because Localize overwrites them by reference. The menu
            /// lambdas read them each time they run.
            /// </summary>
            private string OPEN = "Open";
            private string QUIT = "Quit";
            private string CLOSE = "Close";
            private string SAVE_AS = "Save As...";
            private string SAVE_REPORT_AS = "Save Report As...";
            private string SELECT_LANGUAGE = "Select language";
            private string ABOUT = "About";

            public S9aReportRootFormToolStrip(
                Action aboutCallback,
                Action quitCallback,
                Action openCallback,
                Action closeCallback,
                Action saveAsCallback,
                Action reportSaveAsCallback,
                Action changeLanguageCallback,
                Localizer lng,
                bool opened = false)
            {
                // Localize runs before the actions are built and first invoked, so the first menu
                // already shows translated labels.
                Localize(lng);

                // Menu for the closed state, rebuilt from scratch after ClearDispose on each call.
                // Ctrl+Q is bound here to Quit and in the open menu to Close, so the same shortcut
                // backs out one level at a time.
                Closed = () =>
                {
                    Items.ClearDispose();
                    Items.Add(new ShortcutToolStripMenuItem(
                        QUIT,
                        quitCallback,
                        Keys.Q,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        OPEN,
                        openCallback,
                        Keys.O,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        SELECT_LANGUAGE,
                        changeLanguageCallback,
                        Keys.L,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        ABOUT,
                        aboutCallback,
                        Keys.A,
                        Keys.Control,
                        30));
                };

                // Menu for the open state, the only one offering the save and export commands that
                // need root.
                Opened = () =>
                {
                    Items.ClearDispose();
                    Items.Add(new ShortcutToolStripMenuItem(
                        CLOSE,
                        closeCallback,
                        Keys.Q,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        SAVE_AS,
                        saveAsCallback,
                        Keys.S,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        SAVE_REPORT_AS,
                        reportSaveAsCallback,
                        Keys.R,
                        Keys.Control,
                        30));
                    Items.Add(new ShortcutToolStripMenuItem(
                        ABOUT,
                        aboutCallback,
                        Keys.A,
                        Keys.Control,
                        30));
                };

                (opened ? Opened : Closed)();
            }

            public void Localize(Localizer lng)
            {
                // Each field keeps its English default until the localizer sets it for the key; a
                // form made without a localizer keeps them all.
                if (lng == null) return;
                lng.SetText("OPEN", ref OPEN);
                lng.SetText("QUIT", ref QUIT);
                lng.SetText("CLOSE", ref CLOSE);
                lng.SetText("SAVE_AS", ref SAVE_AS);
                lng.SetText("SAVE_REPORT_AS", ref SAVE_REPORT_AS);
                lng.SetText("SELECT_LANGUAGE", ref SELECT_LANGUAGE);
                lng.SetText("ABOUT", ref ABOUT);
            }
        }
    }
}
