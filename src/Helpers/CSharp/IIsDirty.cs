/*
 * Declares a settable dirty flag on an object that can also suspend property-change notifications.
 */
namespace Dalleno.Helpers.CSharp
{
    public interface IIsDirty : INotifyPropertyChangedSuspendable
    {
        bool IsDirty { get; set; }
    }
}
