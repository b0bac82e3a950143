using System.Collections.Generic;
using System.Windows.Forms;

namespace Localization
{
	public class Context
	{
		public string Name { get; private set; }

		private List<Context> SubContext = new List<Context>();
		private List<localizableItem> Item = new List<localizableItem>();

		public Context(string name)
		{
			Name = name;
		}

		public Context CreateSubContext(string name)
		{
			// Names are joined with no separator, so "Main" plus "Options" gives "MainOptions".
			Context result = new Context(Name + name);
			SubContext.Add(result);
			return result;
		}

		public void ReleaseSubContext(Context c)
		{
			SubContext.Remove(c);
		}

		public Element AddText(string key, string fallback)
		{
			Element result = new Element(key, fallback);
			Item.Add(result);
			return result;
		}

		/// <summary>
		/// The item list is passed in so the item can remove itself when the control is disposed.
		/// </summary>
		public void AddControl(string key, Control ctrl)
		{
			FormControl result = new FormControl(ctrl, key, Item);
			Item.Add(result);
		}

		/// <summary>
		/// Context is set before the items so their keys are recorded under this name; sub-contexts
		/// then overwrite it.
		/// </summary>
		public void Localize(Localizer lng)
		{
			lng.Context = Name;
			foreach (localizableItem item in Item)
				item.Localize(lng);
			foreach (Context subContext in SubContext)
				subContext.Localize(lng);
		}
		
		public class Element : localizableItem
		{
			internal Element(string key, string fallback) : base(key, fallback) { }
		}

		private class FormControl : localizableItem
		{
			private Control Ctrl;
			private string tempText;
			private List<localizableItem> Container;

			internal FormControl(Control ctrl, string key, List<localizableItem> container)
				: base(key, ctrl.Text)
			{
				Ctrl = ctrl;
				// The base constructor sets Text before Ctrl is assigned, so the fallback lands in
				// tempText; this copies it back onto the control.
				Ctrl.Text = tempText;
				Container = container;
				Ctrl.Disposed += Ctrl_Disposed;
			}

			private void Ctrl_Disposed(object sender, System.EventArgs e)
			{
				Container.Remove(this);
			}

			public override string Text
			{
				get
				{
					return Ctrl.Text;
				}
				protected set
				{
					// Ctrl is null only while the base constructor runs.
					if (Ctrl != null)
						Ctrl.Text = value;
					else
						tempText = value;
				}
			}
		}

		public abstract class localizableItem
		{
			protected string Key;
			protected string Fallback;
			public virtual string Text { get; protected set; }

			internal localizableItem(string key, string fallback)
			{
				Key = key;
				// Goes through the virtual setter, which a derived class may override.
				Text = Fallback = fallback;
			}

			internal void Localize(Localizer lng)
			{
				Text = lng.GetText(Key, Fallback);
			}
		}
	}
}
