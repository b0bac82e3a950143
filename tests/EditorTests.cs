using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Dalleno.Adapters;
using Dalleno.Adapters.S9aReport.WindowsForms;
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.S9aReport;
using Xunit;
using TreeView = Dalleno.Adapters.S9aReport.WindowsForms.S9aReportRootControl.S9aReportRootTreeView;

namespace ZalriRia.Tests
{
    /// <summary>
    /// The report editor of an opened file: a root built from the parsed file (behind the licence
    /// check) and shown by the main window, as ProcessOpen does after the check.
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// Runs before every test, since xUnit makes a new instance for each one.
        /// </summary>
        public EditorTests() { ProgramSetup.Init(); }

        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Makes a copy of MainTest with another ID and NAME. It depends on the exact text "    ID
        /// = 1", four spaces included, and on the name "I&gt; two shots".
        /// </summary>
        static string Test(string id, string name)
        {
            return TestData.MainTest.Replace("    ID = 1", "    ID = " + id).Replace("I> two shots", name);
        }

        static S9aReportRoot NewRoot()
        {
            // One file with three tests, A, B and C (IDs 1 to 3), all in the single default group
            // "All tests".
            return new S9aReportRoot(TestData.Opened(Test("1", "A"), Test("2", "B"), Test("3", "C")));
        }

        /// <summary>NewRoot with C moved into a second group.</summary>
        static S9aReportRoot NewRootWithSecondGroup()
        {
            var root = NewRoot();
            root.GroupList.Add(new S9aReportGroup("Second", true, true));
            var test = root.GroupList[0].TestList[2];
            root.GroupList[0].TestList.Remove(test);
            root.GroupList[1].TestList.Add(test);
            return root;
        }

        /// <summary>
        /// Puts the root in place and lays out the main area through reflection, skipping the file
        /// dialog and the licence check. Renaming the private field or method breaks this only at
        /// run time.
        /// </summary>
        static S9aReportRootForm Opened(S9aReportRoot root)
        {
            var form = ProgramTests.NewForm(null);
            typeof(S9aReportRootForm).GetField("root", Private).SetValue(form, root);
            typeof(S9aReportRootForm).GetMethod("UpdateMainArea", Private).Invoke(form, null);
            form.Show();
            return form;
        }

        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (var grandChild in Descendants(child)) yield return grandChild;
            }
        }

        static T Find<T>(Control control) where T : Control
        {
            return Descendants(control).OfType<T>().First();
        }

        static string[][] Model(S9aReportRoot root)
        {
            return root.GroupList.Select(group => new[] { group.Name }.Concat(group.TestList.Select(test => test.Name)).ToArray()).ToArray();
        }

        /// <summary>
        /// A press and release 2 pixels inside the node's bounds select it the way a user's click
        /// does. OnMouseDown and OnMouseUp are protected, hence the reflection.
        /// </summary>
        static void Click(TreeView tree, TreeNode node)
        {
            typeof(Control).GetMethod("OnMouseDown", Private).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0) });
            typeof(Control).GetMethod("OnMouseUp", Private).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0) });
        }

        [Fact]
        public void TreeMovesTestsAndGroupsInTheReport()
        {
            var root = NewRoot();
            using (var form = Opened(root))
            {
                var tree = Find<TreeView>(form);
                var group = tree.Nodes[0].Nodes[0];
                Assert.Equal(new[] { "A", "B", "C" }, group.Nodes.Cast<TreeNode>().Select(node => node.Text));

                Click(tree, group.Nodes[2]);
                // Moving C up once swaps it with B: A, C, B.
                tree.MoveUp();
                Assert.Equal(new[] { new[] { "All tests", "A", "C", "B" } }, Model(root));

                tree.GroupAdd();
                // The group is renamed in the model, and the tree must show the new name.
                root.GroupList[1].Name = "Second";
                Click(tree, group.Nodes[0]);
                // A moves down past C, then B. The third move carries it out of the last place of
                // its group into the next group.
                tree.MoveDown();
                tree.MoveDown();
                tree.MoveDown();
                Assert.Equal(new[] { new[] { "All tests", "C", "B" }, new[] { "Second", "A" } }, Model(root));
                Assert.Equal("Second", tree.Nodes[0].Nodes[1].Text);

                Click(tree, tree.Nodes[0].Nodes[1]);
                // Removing a group moves its tests to the end of the first group: C, B, then A.
                tree.GroupRemove();
                Assert.Equal(new[] { new[] { "All tests", "C", "B", "A" } }, Model(root));
                Assert.Equal(3, tree.Nodes[0].Nodes[0].Nodes.Count);
                Assert.True(root.IsDirty);
            }
        }

        [Fact]
        public void AnEditedNodeLabelIsTheNodeTextWhenTextChangedIsRaisedAndACancelledOneRaisesNothing()
        {
            using (var form = Opened(NewRoot()))
            {
                var tree = Find<TreeView>(form);
                var node = (Dalleno.Helpers.WindowsForms.NotificationTreeNode)tree.Nodes[0].Nodes[0];
                var seen = new List<string>();
                node.TextChanged += (sender, args) => seen.Add(node.Text);
                var afterLabelEdit = typeof(System.Windows.Forms.TreeView).GetMethod("OnAfterLabelEdit", Private);

                afterLabelEdit.Invoke(tree, new object[] { new NodeLabelEditEventArgs(node, "Feeder") });
                // A label of null is a cancelled edit, which must not raise TextChanged.
                afterLabelEdit.Invoke(tree, new object[] { new NodeLabelEditEventArgs(node) });

                Assert.Equal(new[] { "Feeder" }, seen);
            }
        }

        [Fact]
        public void CheckingAGroupSetsItsTestsAndSelectingShowsTheirPanels()
        {
            var root = NewRoot();
            using (var form = Opened(root))
            {
                var tree = Find<TreeView>(form);
                var group = tree.Nodes[0].Nodes[0];

                // Unchecking a group clears Include on all its tests. Checking one test afterwards
                // sets only that test.
                group.Checked = false;
                Assert.All(root.GroupList[0].TestList, test => Assert.False(test.Include));
                group.Nodes[1].Checked = true;
                Assert.True(root.GroupList[0].TestList[1].Include);

                Click(tree, group);
                Assert.Contains(Descendants(form), control => control is S9aReportGroupPanel);
                Click(tree, group.Nodes[1]);
                Assert.Contains(Descendants(form), control => control is S9aReportTestPanel);
            }
        }

        [Fact]
        public void PreviewShowsTheReportAndInspectSelectsTheBookmarkedTest()
        {
            // The bookmarked test is in the second group: the search goes past the first.
            using (var form = Opened(NewRootWithSecondGroup()))
            {
                var buttons = Descendants(form).OfType<Button>().ToList();
                buttons.Single(button => button.Text == "Preview").PerformClick();

                var viewer = Find<PdfiumViewer.PdfViewer>(form);
                // The bookmark tree is a private type of the viewer, so it is found by its type
                // name.
                var bookmarks = Descendants(viewer).OfType<System.Windows.Forms.TreeView>().Single(view => view.GetType().Name == "NativeTreeView");
                // The first root bookmark, then its second child (group "Second"), then that
                // group's first test, C.
                var testBookmark = bookmarks.Nodes[0].Nodes[1].Nodes[0];
                Assert.Equal("C", testBookmark.Text);
                bookmarks.SelectedNode = testBookmark;

                buttons.Single(button => button.Text == "Inspect / Edit").PerformClick();
                Assert.Equal("C", Find<TreeView>(form).SelectedNode.Text);
                Assert.Contains(Descendants(form), control => control is S9aReportTestPanel);
            }
        }

        [Fact]
        public void SaveAsWritesTheFileTheSettingsAndTheTemplateAndTheyReloadTheReport()
        {
            var root = NewRootWithSecondGroup();
            root.GroupList[1].TestList[0].Include = false;
            var folder = Path.Combine(TestData.ConfigFolder, "saved");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "report.s9r1");

            // Opening a file makes the template's folder (the report formatter creates it).
            Directory.CreateDirectory(Path.Combine(TestData.ConfigFolder, "ZalriRia"));
            // The save answers no dialog; AnsweringDialogs returns the texts of any dialog shown,
            // and the empty list proves none appeared.
            var saved = false;
            using (var form = Opened(root))
                Assert.Empty(ProgramTests.AnsweringDialogs(() => saved = (bool)typeof(S9aReportRootForm).GetMethod("ProcessSaveAs", Private).Invoke(form, new object[] { path })));
            Assert.True(saved);

            Assert.False(root.IsDirty || root.Bulk.IsDirty);
            // The file is saved as report.s9r1, and the report settings go beside it as
            // report.s9r2, read below.
            Assert.Equal(TestData.Write(root.Bulk), TestData.Write(TestData.Parse(File.ReadAllText(path))));
            Assert.True(File.Exists(Path.Combine(TestData.ConfigFolder, "ZalriRia", "template.s9t")));
            var bulk = TestData.Parse(File.ReadAllText(path));
            var formatter = new S9aReportJsonFormatter { Context = new StreamingContext(StreamingContextStates.All, bulk) };
            S9aReportRoot read;
            using (var stream = File.OpenRead(Path.Combine(folder, "report.s9r2")))
                read = (S9aReportRoot)formatter.Deserialize(stream);
            Assert.Equal(Model(root), Model(read));
            Assert.False(read.GroupList[1].TestList[0].Include);
            // PageBreak comes from the third constructor argument used in NewRootWithSecondGroup.
            Assert.True(read.GroupList[1].PageBreak);
        }

        [Theory]
        [InlineData(DialogResult.Cancel, false)]
        [InlineData(DialogResult.No, true)]
        [InlineData(DialogResult.Yes, false)]
        public void ClosingWithUnsavedChangesAsksAndDoesWhatTheAnswerSays(DialogResult answer, bool closed)
        {
            var root = NewRoot();
            using (var form = Opened(root))
            {
                root.GroupList[0].TestList[0].Include = false;
                // TryClose returns whether the form closed, and a closed form has its root field
                // set to null.
                var close = typeof(S9aReportRootForm).GetMethod("TryClose", Private);
                bool result = true;

                // Yes asks where to save; that dialog is cancelled, and so is the close.
                var texts = ProgramTests.AnsweringDialogs(() => result = (bool)close.Invoke(form, null), answer, DialogResult.Cancel);

                // Only a change made after opening should prompt this question.
                Assert.Contains(texts, text => text.Contains("Save changes?"));
                Assert.Equal(closed, result);
                Assert.Equal(closed, typeof(S9aReportRootForm).GetField("root", Private).GetValue(form) == null);
            }
        }

        [Fact]
        public void ClosingAnUnchangedReportAsksNothing()
        {
            // A reloaded report has its four meta labels and values; without them the root panel
            // takes them from the file's HEAD, which is a change.
            var root = NewRoot();
            // Four labels and four values, matching what the root panel would otherwise fill in.
            root.ReportMetaDataLabels.AddRange(new[] { "a", "b", "c", "d" });
            root.ReportMetaData.AddRange(new[] { "1", "2", "3", "4" });
            using (var form = Opened(root))
            {
                bool result = false;
                var texts = ProgramTests.AnsweringDialogs(() => result = (bool)typeof(S9aReportRootForm).GetMethod("TryClose", Private).Invoke(form, null));

                Assert.Empty(texts);
                Assert.True(result);
            }
        }
    }
}
