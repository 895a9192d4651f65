// Replaces Caliburn.Micro's WPF platform package (not served here; only Caliburn.Micro.Core is):
// the Message.Attach attached property and the action messages it and the name conventions run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>
    /// <c>Message.Attach="[Event E] = [Action M]"</c> runs the view model's method M when the
    /// element raises event E. Several messages are separated by ';'; M may take parameters,
    /// of which <c>$eventArgs</c> passes the event's arguments, e.g. <c>[Action Drop($eventArgs)]</c>.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty HandlersProperty = DependencyProperty.RegisterAttached(
            "Handlers", typeof(List<KeyValuePair<EventInfo, Delegate>>), typeof(Message), new PropertyMetadata(null));

        /// <summary>
        /// Both brackets are required here, and a message that does not match throws
        /// FormatException; the public Caliburn.Micro parser also accepts a message without [Event
        /// E], using the element's default event, and a short form such as M().
        /// </summary>
        private static readonly Regex MessageSyntax = new Regex(
            @"^\s*\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>\w+)\s*(\((?<parameters>[^)]*)\))?\s*\]\s*$",
            RegexOptions.IgnoreCase);

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var old = (List<KeyValuePair<EventInfo, Delegate>>)d.GetValue(HandlersProperty);
            if (old != null)
            {
                old.ForEach(x => x.Key.RemoveEventHandler(d, x.Value));
            }

            var handlers = new List<KeyValuePair<EventInfo, Delegate>>();
            var text = (string)e.NewValue ?? string.Empty;
            foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Trim().Length > 0))
            {
                var match = MessageSyntax.Match(part);
                if (!match.Success)
                {
                    throw new FormatException(string.Format("'{0}' is not of the form [Event E] = [Action M].", part.Trim()));
                }

                var eventInfo = d.GetType().GetEvent(match.Groups["event"].Value);
                if (eventInfo == null)
                {
                    throw new ArgumentException(string.Format("{0} has no event {1}.", d.GetType().Name, match.Groups["event"].Value));
                }

                var parameters = match.Groups["parameters"].Value
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .ToArray();
                var message = new ActionMessage(match.Groups["action"].Value, parameters);
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, new Trigger(d, message), Trigger.HandleMethod);
                eventInfo.AddEventHandler(d, handler);
                handlers.Add(new KeyValuePair<EventInfo, Delegate>(eventInfo, handler));
            }
            d.SetValue(HandlersProperty, handlers);
        }

        /// <summary>
        /// Receives one event of one element; its method fits any (object, EventArgs) handler type.
        /// </summary>
        private class Trigger
        {
            public static readonly MethodInfo HandleMethod = typeof(Trigger).GetMethod("Handle");

            private readonly DependencyObject source;
            private readonly ActionMessage message;

            public Trigger(DependencyObject source, ActionMessage message)
            {
                this.source = source;
                this.message = message;
            }

            public void Handle(object sender, EventArgs e)
            {
                message.Invoke(source, e);
            }
        }
    }

    /// <summary>
    /// Calls a named method on the view model of an element: the nearest DataContext, from the
    /// element upwards, that has the method with that many parameters. A method that returns
    /// results (IResult or IEnumerable&lt;IResult&gt;) has them run as a coroutine.
    /// </summary>
    internal class ActionMessage
    {
        private readonly string methodName;
        private readonly string[] parameters;

        public ActionMessage(string methodName, string[] parameters)
        {
            // Only $eventArgs is accepted here, and anything else throws NotSupportedException;
            // public Caliburn.Micro also accepts special values such as $dataContext and $source,
            // as well as literals and bindings.
            var unsupported = parameters.FirstOrDefault(x => !x.Equals("$eventArgs", StringComparison.OrdinalIgnoreCase));
            if (unsupported != null)
            {
                throw new NotSupportedException(string.Format("Action parameter '{0}' is not supported; only $eventArgs is.", unsupported));
            }
            this.methodName = methodName;
            this.parameters = parameters;
        }

        /// <summary>
        /// No Can-prefixed guard property is consulted, so the element is never disabled and a
        /// found method always runs, unlike Caliburn.Micro, which checks a guard such as CanSave
        /// before invoking.
        /// </summary>
        public void Invoke(DependencyObject source, EventArgs eventArgs)
        {
            object target = null;
            MethodInfo method = null;
            for (var current = source; current != null && method == null; current = Parent(current))
            {
                var element = current as FrameworkElement;
                target = element == null ? null : element.DataContext;
                method = target == null ? null : target.GetType()
                    .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == parameters.Length);
            }
            if (method == null)
            {
                throw new MissingMethodException(string.Format("No view model of this element has a method {0} with {1} parameter(s).", methodName, parameters.Length));
            }

            object result = null;
            try
            {
                result = method.Invoke(target, parameters.Select(x => (object)eventArgs).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            var results = result as IEnumerable<IResult> ?? (result is IResult ? new[] { (IResult)result } : null);
            if (results != null)
            {
                var context = new CoroutineExecutionContext { Source = source, Target = target };
                Coroutine.BeginExecute(results.GetEnumerator(), context);
            }
        }

        private static DependencyObject Parent(DependencyObject current)
        {
            return LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
        }
    }
}
