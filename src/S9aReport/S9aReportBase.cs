using Dalleno.Helpers.CSharp;

namespace Dalleno.S9aReport
{
	/// <summary>
	/// Base of the report model: change notification and the dirty flag.
	/// </summary>
	public abstract class S9aReportItem : IsDirtyItem
	{
	}
}
