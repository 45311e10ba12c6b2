// A stand-in for the Microsoft.Xaml.Behaviors package (not served here): only the part the client uses,
// Behavior<T> with its AssociatedObject and OnAttached.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behavior attached to one object of type T.
    /// </summary>
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; }

        protected virtual void OnAttached()
        {
        }
    }
}
