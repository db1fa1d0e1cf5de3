// Stand-in for System.Windows.Interactivity (Behavior<T> and Interaction.Behaviors), which NuGet does not serve here.
using System;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Freezable
    {
        internal abstract void Attach(DependencyObject dependencyObject);

        internal abstract void Detach();

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// Adds behaviour to an object of type T: OnAttached hooks it, OnDetaching unhooks it.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Casts without checking, so a wrong owner type gives an InvalidCastException and a second
        /// Attach quietly moves the behaviour; System.Windows.Interactivity throws
        /// InvalidOperationException in both cases.
        /// </summary>
        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }
    }

    /// <summary>
    /// The Interaction.Behaviors attached collection: a behaviour added to it is attached to the owner.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(FreezableCollection<Behavior>), typeof(Interaction));

        public static FreezableCollection<Behavior> GetBehaviors(DependencyObject dependencyObject)
        {
            var behaviors = (FreezableCollection<Behavior>)dependencyObject.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new FreezableCollection<Behavior>();
                ((INotifyCollectionChanged)behaviors).CollectionChanged += (sender, args) =>
                {
                    if (args.OldItems != null)
                        foreach (Behavior behavior in args.OldItems)
                            behavior.Detach();
                    if (args.NewItems != null)
                        foreach (Behavior behavior in args.NewItems)
                            behavior.Attach(dependencyObject);
                };
                dependencyObject.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
