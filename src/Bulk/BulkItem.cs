using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Bulk
{
	/// <summary>
	/// An item of the bulk format: a named section of child items or a named data value. A
	/// section is the list of its children.
	/// </summary>
	public abstract class BulkItem : IsDirtyItem, IList<BulkItem>
	{
		public const string RegexStringName = "[A-Za-z0-9_]+";
		public const string RegexStringValueQuoted = "[^\"]*";
		public const string RegexStringValueUnquoted = "[^\"]*";
		public const string RegexStringDynamicLabel = "IDLABEL";
		public const string RegexStringDynamicText = "IDTEXT";
		public const string RegexStringDynamicNumber = "[0-9]+";
		public const string FormatStringDynamicText = "IDTEXT";

		private string name;

		protected BulkItem(string name)
		{
			this.name = name;
			this.On("Name", "Value", "Quoted", "ItemList");
		}

		/// <summary>
		/// Throws when the value cannot be written with the given quoting: neither form holds a
		/// double quote. Display values (with spaces, units, line breaks) pass.
		/// </summary>
		protected static void CheckValue(string value, bool quoted)
		{
			if (value == null || !Regex.IsMatch(value, "^(" + (quoted ? RegexStringValueQuoted : RegexStringValueUnquoted) + ")$"))
			{
				throw new ArgumentException("Invalid " + (quoted ? "quoted" : "unquoted") + " value \"" + value + "\"", "value");
			}
		}

		public string Name
		{
			get { return this.name; }
			set { this.FieldSet(value); }
		}

		/// <summary>
		/// The names from the top item down to this one, joined by dots.
		/// </summary>
		public string NameFull
		{
			get { return Parent == null ? Name : Parent.NameFull + "." + Name; }
		}

		public BulkItem Parent { get; internal set; }

		/// <summary>
		/// The position among the siblings of the same name.
		/// </summary>
		public int Index
		{
			get { return Parent == null ? 0 : Parent.All(Name).IndexOf(this); }
		}

		public abstract string Value { get; set; }

		public abstract bool Quoted { get; set; }

		public abstract IList<BulkItem> ItemList { get; }

		/// <summary>
		/// The first child of that name; throws when there is none.
		/// </summary>
		public BulkItem this[string name]
		{
			get { return this[name, 0]; }
		}

		public BulkItem this[string name, int index]
		{
			get
			{
				var items = All(name);
				if (index < 0 || index >= items.Count)
				{
					throw new BulkInvalidException(this, name + (index == 0 ? "" : ":" + index));
				}
				return items[index];
			}
		}

		public bool Exists(string name)
		{
			return Exists(name, 0);
		}

		public bool Exists(string name, int index)
		{
			return index >= 0 && index < All(name).Count;
		}

		/// <summary>
		/// The children of that name, or all children when no name is given.
		/// </summary>
		public List<BulkItem> All(string name = null)
		{
			return ItemList.Where(item => name == null || item.Name == name).ToList();
		}

		/// <summary>
		/// The nearest item of that name above this one, or null.
		/// </summary>
		public BulkItem Ancestor(string name)
		{
			var item = Parent;
			while (item != null && item.Name != name)
			{
				item = item.Parent;
			}
			return item;
		}

		/// <summary>
		/// The value converted in invariant culture, e.g. Get&lt;double&gt;() of "1.5".
		/// </summary>
		public T Get<T>()
		{
			return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
		}

		public static implicit operator string(BulkItem item) { return item.Value; }

		public static implicit operator double(BulkItem item) { return item.Get<double>(); }

		public static bool operator ==(BulkItem item1, BulkItem item2) { return ReferenceEquals(item1, item2); }

		public static bool operator !=(BulkItem item1, BulkItem item2) { return !ReferenceEquals(item1, item2); }

		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }

		public override int GetHashCode() { return base.GetHashCode(); }

		#region IList<BulkItem>
		public BulkItem this[int index]
		{
			get { return ItemList[index]; }
			set { ItemList[index] = value; }
		}

		public int Count { get { return ItemList.Count; } }

		public bool IsReadOnly { get { return ItemList.IsReadOnly; } }

		public void Add(BulkItem item) { ItemList.Add(item); }

		public void Insert(int index, BulkItem item) { ItemList.Insert(index, item); }

		public bool Remove(BulkItem item) { return ItemList.Remove(item); }

		public void RemoveAt(int index) { ItemList.RemoveAt(index); }

		public void Clear() { ItemList.Clear(); }

		public bool Contains(BulkItem item) { return ItemList.Contains(item); }

		public int IndexOf(BulkItem item) { return ItemList.IndexOf(item); }

		public void CopyTo(BulkItem[] array, int arrayIndex) { ItemList.CopyTo(array, arrayIndex); }

		public IEnumerator<BulkItem> GetEnumerator() { return ItemList.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		#endregion
	}
}
