// Replaces System.Windows.Interactivity's Behavior<T> (Blend SDK, not served here): the part the
// program's behaviors derive from.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Adds behaviour to the object it is attached to; derived classes hook and unhook it in
    /// OnAttached and OnDetaching.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject
        where T : DependencyObject
    {
        /// <summary>
        /// The object this behavior is attached to, or null while detached.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches to <paramref name="dependencyObject"/>, which must be a <typeparamref name="T"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }

            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches from the associated object.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
