// Small replacement of the System.Windows.Interactivity library, written from its callers in the
// editor: only the members they use.
namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : DependencyObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter) => Invoke(parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
