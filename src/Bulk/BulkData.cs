/*
 * Models a tree of named bulk items. BulkData holds a string value with a quoted flag, and
 * BulkSection holds child items; each throws BulkInvalidException from the other kind's members. A
 * section sets each added child's Parent to itself and clears it on removal. The exception keeps
 * the item and the misused member through serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Bulk
{

	public class BulkData: BulkItem
	{
		private string value;

		/// <summary>
		/// CheckValue runs on the pair before any field is stored, so a rejected combination leaves
		/// no half-built item; the two-argument constructor below skips the check and stores quoted
		/// as false.
		/// </summary>
		public BulkData(string name, string value, bool quoted): base(name)
		{
			CheckValue(value, quoted);
			this.quoted = quoted;
			this.value = value;
		}
		public BulkData(string name, string value): base(name)
		{
			this.quoted = false;
			this.value = value;
		}

		public override string Value {
			get {
				return this.value;
			}
			// Here value is the setter parameter, not the field; it is checked against the current
			// Quoted flag, while the Quoted setter checks the current Value against the new flag,
			// so the pair is checked whichever side changes.
			set {
				CheckValue(value, this.Quoted);
				this.FieldSet(value);
			}
		}

		private bool quoted;

		public override bool Quoted {
			get {
				return this.quoted;
			}
			set {
				CheckValue(this.Value, value);
				this.FieldSet(value);
			}
		}

		public override IList<BulkItem> ItemList {
			// CallerMemberName supplies "ItemList", so the message names the misused property.
			get { throw new BulkInvalidException(this); }
		}
	}

	[Serializable]
	public class BulkInvalidException: InvalidOperationException
	{
		public BulkItem BulkItem { get; private set; }

		public string PropertyName { get; private set; }

		/// <summary>
		/// The message is built in the base call, so item must not be null; reading Value on a
		/// BulkSection yields a message ending in ": Value".
		/// </summary>
		public BulkInvalidException(BulkItem item,
			[System.Runtime.CompilerServices.CallerMemberName] string propertyName = null,
			Exception innerException = null)
			: base("Invalid access on " + item.GetType().Name
			+ " \"" + item.NameFull + "\": "
			+ propertyName, innerException)
		{
			this.BulkItem = item;
			this.PropertyName = propertyName;
		}

		#region Serializable
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		protected BulkInvalidException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			BulkItem = (BulkItem)info.GetValue("BulkItem", typeof(BulkItem));
			PropertyName = (string)info.GetValue("PropertyName", typeof(string));
		}

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("BulkItem", this.BulkItem, typeof(BulkItem));
			info.AddValue("PropertyName", this.PropertyName, typeof(string));
			base.GetObjectData(info, context);
		}

		#endregion
	}

	public class BulkSection: BulkItem
	{
		readonly BindingList<BulkItem> items = new ItemBindingList();

		/// <summary>
		/// Clears the Parent of a removed item, which ListChanged can no longer reach.
		/// </summary>
		private class ItemBindingList : BindingList<BulkItem>
		{
			protected override void RemoveItem(int index)
			{
				this[index].Parent = null;
				base.RemoveItem(index);
			}
		}

		public BulkSection(string name, IEnumerable<BulkItem> items = null): base(name)
		{
			if (items == null)
			{
				items = new BulkItem[0];
			}
			
			// Registered before the initial items are added, so each of them also gets this
			// section as Parent.
			this.items.ListChanged += (sender, args) =>
			{
				SwitchValue.On(args.ListChangedType)
					.Case(ListChangedType.ItemAdded, () => this.items[args.NewIndex].Parent = this);
			};

			foreach (var item in items)
			{
				this.items.Add(item);
			}
			
			// Subscribed only after the loop, so filling the list here raises no ItemList
			// notification.
			this.items.ListChanged += (sender, args) =>
			{
				this.Raise("ItemList");
			};
		}

		public override string Value {
			get { throw new BulkInvalidException(this); }
			set { throw new BulkInvalidException(this); }
		}

		public override bool Quoted {
			get { throw new BulkInvalidException(this); }
			set { throw new BulkInvalidException(this); }
		}

		public override IList<BulkItem> ItemList {
			get {
				return items;
			}
		}
	}
}
