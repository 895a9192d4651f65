/*
 * Attachable behavior for any UIElement whose attach and detach overrides only call the base
 * Behavior, adding nothing of their own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace SignalStudio.Framework
{
	public class AdornerBehavior : Behavior<UIElement>
	{
        protected override void OnAttached()
        {
		    base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
    }
}
