using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dalleno.Adapters;
using Dalleno.Adapters.S9aReport.WindowsForms;
using Dalleno.ZalriRia;
using Dalleno.ZalriRia.Properties;
using Localization;
using Xunit;

namespace ZalriRia.Tests
{
    public class ProgramTests
    {
        public ProgramTests() { ProgramSetup.Init(); }

        /// <summary>
        /// Runs the action, answering each modal dialog it opens (message boxes too) and
        /// returning the texts they showed.
        /// </summary>
        public static List<string> AnsweringDialogs(Action action, params DialogResult[] answers)
        {
            // Each dialog takes the next answer; the last one answers the rest (OK if none given).
            var answer = DialogResult.OK;
            var next = 0;
            var texts = new List<string>();
            // The timer ticks through the dialog's own message loop, so it runs while the action
            // is blocked.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, args) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    // A message box keeps its text in private fields, so every non-empty private
                    // string field is taken, then the caption.
                    texts.Add(string.Join("\n", form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Where(field => field.FieldType == typeof(string)).Select(field => (string)field.GetValue(form))
                        .Where(text => !string.IsNullOrEmpty(text)).Concat(new[] { form.Text })));
                    if (next < answers.Length) answer = answers[next++];
                    // Setting DialogResult closes a modal form.
                    form.DialogResult = answer;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        public static Localizer EnglishLocalizer(string folder = null)
        {
            folder = folder ?? AppDomain.CurrentDomain.BaseDirectory;
            return new LngLocalizer(folder, folder) { Language = "English" };
        }

        // The idle view of the last window made; a window disposes it with itself.
        static Control Logo;

        public static S9aReportRootForm NewForm(string path, Localizer localizer = null)
        {
            // Kept so tests can check with Assert.Same that the main area shows this idle view.
            Logo = AdapterResolver.Resolve<Control>(Resources.ZalriRiaLogo);
            return new S9aReportRootForm(path, localizer ?? EnglishLocalizer(), "ZalriRia", Resources.zalriria_udk_icon, Logo);
        }

        static string[] ToolStripTexts(Form form)
        {
            return form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Select(item => item.Text).ToArray();
        }

        static Control MainArea(Form form)
        {
            // The main area is the only control besides the tool strip.
            return form.Controls.Cast<Control>().Single(control => !(control is ToolStrip));
        }

        [Fact]
        public void StartShowsTheMainWindowWithItsToolStripAndLogo()
        {
            using (var form = NewForm(null))
            {
                Assert.Equal("ZalriRia", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal(new[] { "Quit", "Open", "Select language", "About" }, ToolStripTexts(form));
                Assert.Same(Logo, MainArea(form));
            }
        }

        [Fact]
        public void OpeningAFileMadeHereShowsTheLicenceMessageAndKeepsTheIdleView()
        {
            var path = Path.Combine(TestData.ConfigFolder, "made-here.s9a");
            File.WriteAllText(path, TestData.File(TestData.MainTest));
            S9aReportRootForm form = null;

            // The constructor opens the path, and the licence message it shows is answered with
            // OK.
            var texts = AnsweringDialogs(() => form = NewForm(path));

            Assert.Contains(texts, text => text.Contains("Invalid license"));
            // The file fails the licence check, so the idle view stays in place.
            Assert.Same(Logo, MainArea(form));
            Assert.Contains("Open", ToolStripTexts(form));
            form.Dispose();
        }

        [Fact]
        public void TheWindowMadeFromAPathAloneOpensItInEnglish()
        {
            var path = Path.Combine(TestData.ConfigFolder, "path-alone.s9a");
            File.WriteAllText(path, TestData.File(TestData.MainTest));
            Form form = null;

            var texts = AnsweringDialogs(() => form = AdapterResolver.Resolve<Form>(path));

            Assert.Contains(texts, text => text.Contains("Invalid license"));
            Assert.Equal(new[] { "Quit", "Open", "Select language", "About" }, ToolStripTexts(form));
            form.Dispose();
        }

        [Theory]
        [InlineData("missing.s9a", null, "File not found.")]
        [InlineData("corrupt.s9a", "TESTFILE BEGIN\n  HEAD\nTESTFILE END\n", "Data corrupt.")]
        public void OpeningAMissingOrCorruptFileShowsItsErrorAndGoesOn(string name, string content, string message)
        {
            var path = Path.Combine(TestData.ConfigFolder, name);
            // With no content no file is written, so the path does not exist.
            if (content != null) File.WriteAllText(path, content);
            S9aReportRootForm form = null;

            var texts = AnsweringDialogs(() => form = NewForm(path));

            // The message names the path as well as the error.
            Assert.Contains(texts, text => text.Contains(path) && text.Contains(message));
            Assert.Same(Logo, MainArea(form));
            form.Dispose();
        }

        [Fact]
        public void DroppingAFileOpensItThroughTheLicenceCheck()
        {
            var path = Path.Combine(TestData.ConfigFolder, "dropped.s9a");
            File.WriteAllText(path, TestData.File(TestData.MainTest));
            using (var form = NewForm(null))
            {
                var data = new DataObject(DataFormats.FileDrop, new[] { path });
                // OnDragDrop is protected, so the drop is raised by reflection with a file-drop
                // DataObject.
                var drop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic);

                // No keys held, at 0,0, with Copy both allowed and chosen.
                var texts = AnsweringDialogs(() => drop.Invoke(form, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) }));

                Assert.Contains(texts, text => text.Contains("Invalid license"));
            }
        }

        [Fact]
        public void LanguageSelectorListsTheLanguagesAndTheChoiceLocalizesTheProgram()
        {
            var folder = Path.Combine(TestData.ConfigFolder, "languages");
            Directory.CreateDirectory(folder);
            var english = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "English.lng");
            File.Copy(english, Path.Combine(folder, "English.lng"), true);
            // Languages are listed from the .lng files in the folder; the copy differs only in the
            // Quit text, so the tool strip shows which file was used.
            File.WriteAllText(Path.Combine(folder, "Svenska.lng"), File.ReadAllText(english).Replace("[QUIT]\t=\t{Quit}", "[QUIT]\t=\t{Avsluta}"));
            var localizer = EnglishLocalizer(folder);

            string chosen = null;
            using (var selector = new LanguageSelector(localizer))
            {
                var list = selector.Controls.OfType<ListBox>().Single();
                Assert.Equal(new[] { "English", "Svenska" }, list.Items.Cast<string>());
                list.SelectedItem = "Svenska";
                // The dialog runs until the timer answers it with OK.
                AnsweringDialogs(() => selector.ShowDialog());
                chosen = selector.ReturnLanguage;
            }
            Assert.Equal("Svenska", chosen);

            // The language is set before the window is made, so its tool strip is built
            // translated.
            localizer.Language = chosen;
            using (var form = NewForm(null, localizer))
                Assert.Equal("Avsluta", ToolStripTexts(form)[0]);
        }

        [Fact]
        public void AboutShowsTheProgramAndQuitClosesTheWindow()
        {
            using (var about = new AboutBox())
            {
                Assert.Contains(about.Controls.OfType<Label>(), label => label.Text.Contains("ZalriRia") && label.Text.Contains("1.0.0"));
                Assert.NotNull(about.Controls.OfType<PictureBox>().Single().Image);
            }

            var form = NewForm(null);
            var closed = false;
            form.FormClosed += (sender, args) => closed = true;
            form.Show();
            // Item 0 is Quit, the first tool strip item.
            form.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();
            Assert.True(closed);
        }
    }
}
