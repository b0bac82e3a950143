/*
 * Builds a label-and-value row in a TableLayoutPanel: the optional label shows text read from one
 * property, and the value control's Text is bound to another property. Editable sides use a
 * TextBox, fixed sides use a Label. The constructor makes the panel itself two columns wide and
 * fills one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;

namespace Dalleno.Helpers.WindowsForms
{
    [DesignerCategory("Code")]
    public class LabeledValueControl : SlimLayoutPanel
    {
        /// <summary>
        /// Returns the created controls in order: label first if present, then value.
        /// </summary>
        public static IList<Control> Fill(TableLayoutPanel layoutPanel, object labelObj, string labelPropertyName, object valueObj, string valuePropertyName, bool valueMutable = false, bool labelMutable = false)
        {
            var controls = new List<Control>();

            if (labelObj != null)
            {
                // The label text is read through labelPropertyName, gets a trailing colon unless
                // it is editable, and passes through S9aPrettify.Prettify before being wrapped for
                // binding.
                var labelObjRef = new Ref<string>(S9aPrettify.Prettify((string)new Ref<string>(labelObj, labelPropertyName, value => value + (labelMutable ? "" : ":"))), (Func<string, string>)null);
                Control label = (!labelMutable) ? (Control)new Label() : new TextBox();
                label = label.SizeAuto().CenterVert();
                label.MinimumSize = new Size(100, label.Size.Height);

                layoutPanel.Controls.Add(label);
                controls.Add(label);

                Binder.Bind<string>(labelObjRef, "Value", label, "Text", labelMutable, WindowsFormsExceptionHandlers.CreateBindExceptionHandler());
            }

            Control value = !valueMutable ? (Control)new Label() : new TextBox();
            value = value.SizeAuto().CenterVert();
            value.MinimumSize = new Size(100, value.Size.Height);

            layoutPanel.Controls.Add(value);
            controls.Add(value);

            // Spans 1 + (2 − count) columns: with a label the count is 2 and the value takes one
            // column; without one it takes both.
            layoutPanel.SetColumnSpan(value, 1 + (2 - controls.Count()));

            Binder.Bind<string>(valueObj, valuePropertyName, value, "Text", valueMutable, WindowsFormsExceptionHandlers.CreateBindExceptionHandler());

            return controls;
        }

        public LabeledValueControl(object labelObj, string labelPropertyName, object valueObj, string valuePropertyName, bool valueMutable = false, bool labelMutable = false)
        {
            // Two columns with AddRows growth put label and value on one row.
            this.ColumnCount(2);

            Fill(this, labelObj, labelPropertyName, valueObj, valuePropertyName, valueMutable, labelMutable);
        }
    }
}
