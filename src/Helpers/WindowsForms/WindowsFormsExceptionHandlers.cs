/*
 * Builds exception-handler delegates for Windows Forms code and supplies a TreeView and TreeNode
 * pair that turn label edits and check toggles into per-node events. Each handler shows a message
 * box and returns true for exception types it recognises, and returns false for anything else. The
 * tree view subscribes to its own AfterLabelEdit and AfterCheck events and calls the node's public
 * On methods. Those methods raise the node's TextChanged and CheckedChanged events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Helpers.WindowsForms
{
    public static class WindowsFormsExceptionHandlers
    {
        private const string ErrorString = "Error";
        /// <summary>
        /// Returns a handler that maps the exception's type to a short reason and shows it under
        /// the Error caption with the operation and quoted path, then returns true. For example,
        /// operation "loading", path a.txt and a FileNotFoundException give: Error loading "a.txt":
        /// followed by two newlines and then File not found. FileNotFoundException is listed ahead
        /// of IOException, its base type.
        /// </summary>
        public static Func<Exception, bool> CreateFileExceptionHandler(string operation, string filePath)
        {
            return e =>
            {
                var text = SwitchType<string>.On(e)
                .Case<FileNotFoundException>(() => "File not found.")
                .Case<IOException>(() => "File not accessible.")
                .Case<SerializationException>(() => "Data corrupt.")
                .Case<NotSupportedException>(() => "Data not supported.")
                .Default(() => null);
                // No case produced text, so nothing is shown and false reports the exception as
                // not handled.
                if (text == null) return false;
                MessageBox.Show("Error " + operation + " \"" + filePath + "\": " +
                    string.Concat(Enumerable.Repeat("\n", 2)) + text, ErrorString);
                return true;
            };
        }
        /// <summary>
        /// Treats any ArgumentException, including derived types, as bad-format input and reports
        /// it; every other exception returns false with no message.
        /// </summary>
        public static Func<Exception, bool> CreateBindExceptionHandler()
        {
            return e =>
            {
                if (e is ArgumentException)
                {
                    MessageBox.Show("Invalid format.", ErrorString);
                    return true;
                }
                return false;
            };
        }
    }
    [DesignerCategory("Code")]
    public class NotificationTreeView
        : TreeView
    {
        public NotificationTreeView()
            : base()
        {
            // AfterLabelEdit fires after the edit ends but before the node takes the new text, so
            // the text is set first; if the user cancels, args.Label is null, nothing changed and
            // TextChanged is not raised.
            AfterLabelEdit += (sender, args) =>
            {
                if (args.Label == null) return;
                args.Node.Text = args.Label;
                (args.Node as NotificationTreeNode)?.OnTextChanged(EventArgs.Empty);
            };
            // Plain TreeNode instances fail the cast and are skipped, so only NotificationTreeNode
            // items raise CheckedChanged from here.
            AfterCheck += (sender, args) =>
            {
                (args.Node as NotificationTreeNode)?.OnCheckedChanged(EventArgs.Empty);
            };
        }
    }
    [DesignerCategory("Code")]
    public class NotificationTreeNode
        : TreeNode
    {
        /// <summary>
        /// Each event starts with an empty handler, so OnTextChanged and OnCheckedChanged can
        /// invoke it without a null check even when nothing else has subscribed.
        /// </summary>
        public event EventHandler TextChanged = (c, e) => { return; };
        public event EventHandler CheckedChanged = (c, e) => { return; };

        public NotificationTreeNode()
            : base()
        { return; }
        /// <summary>
        /// Deserialization constructor that passes its arguments to TreeNode's, so serialized nodes
        /// can be rebuilt as this type.
        /// </summary>
        public NotificationTreeNode(SerializationInfo serializationInfo, StreamingContext context)
            : base(serializationInfo, context)
        { return; }
        public NotificationTreeNode(string text)
            : base(text)
        { return; }
        public NotificationTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        { return; }
        public NotificationTreeNode(string text, int imageIndex, int selectedImageIndex,
            TreeNode[] children)
            : base(text, imageIndex, selectedImageIndex, children)
        { return; }
        public NotificationTreeNode(string text, TreeNode[] children)
            : base(text, children)
        { return; }

        public virtual void OnTextChanged(EventArgs args) { TextChanged(this, args); }
        public virtual void OnCheckedChanged(EventArgs args) { CheckedChanged(this, args); }
    }
}
