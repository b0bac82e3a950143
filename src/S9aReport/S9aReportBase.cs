using System;
using System.ComponentModel;
using Dalleno.Helpers.CSharp;

namespace Dalleno.S9aReport
{
	/// <summary>
	/// Base of the report model: change notification and the dirty flag.
	/// </summary>
	public abstract class S9aReportItem : IIsDirty
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}

		public bool IsDirty
		{
			get { return IIsDirtyImpl.IsDirtyGet(this); }
			set { IIsDirtyImpl.IsDirtySet(this, value); }
		}

		public void PropertyChangedSuspend(string propertyName, Action action)
		{
			INotifyPropertyChangedSuspendableImpl.PropertyChangedSuspend(this, propertyName, action);
		}
	}
}
