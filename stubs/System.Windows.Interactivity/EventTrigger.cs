// Small replacement of the System.Windows.Interactivity library, written from its callers in the
// editor: a trigger that invokes its actions when the element it is attached to raises the named
// event, and the collection of an element's triggers.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public class EventTrigger : DependencyObject
    {
        public string EventName { get; set; }

        public Collection<TriggerAction> Actions { get; } = new Collection<TriggerAction>();

        internal void Attach(DependencyObject obj)
        {
            foreach (TriggerAction action in Actions)
            {
                action.Attach(obj);
            }
            EventInfo info = obj.GetType().GetEvent(EventName);
            MethodInfo handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            info.AddEventHandler(obj, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs args)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(args);
            }
        }
    }

    public sealed class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject _owner;

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }
}
