/*
 * A view-model base that adds INotifyPropertyChanging to the MVVM Light ViewModelBase. It keeps
 * its own PropertyChanging delegate, updated without locks, and RaisePropertyChanging invokes it
 * with the property name.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;

namespace ConfigurationStudio
{
    public class ExtendedViewModelBase : ViewModelBase, INotifyPropertyChanging
    {
        private PropertyChangingEventHandler _propertyChanging;
        /// <summary>
        /// Gives derived classes the current delegate list, which is null when there are no
        /// subscribers.
        /// </summary>
        protected PropertyChangingEventHandler PropertyChangingHandler { get { return _propertyChanging; } }
        /// <summary>
        /// Hides the base event. Handlers added here are invoked only through this class's
        /// RaisePropertyChanging, not by base-class code that raises the hidden event.
        /// </summary>
        public new event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                PropertyChangingEventHandler current = _propertyChanging;
                // Lock-free update. If another thread changed the handler between the read and the swap,
                // the loop retries with the newer value, so no subscription is lost.
                while (true)
                {
                    PropertyChangingEventHandler expected = current;
                    PropertyChangingEventHandler updated = (PropertyChangingEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _propertyChanging, updated, expected);
                    if ((object)current == expected) break;
                }
            }
            remove
            {
                PropertyChangingEventHandler current = _propertyChanging;
                while (true)
                {
                    PropertyChangingEventHandler expected = current;
                    // Uses the same retry loop as add; removing a handler that was never added
                    // leaves the list unchanged.
                    PropertyChangingEventHandler updated = (PropertyChangingEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _propertyChanging, updated, expected);
                    if ((object)current == expected) break;
                }
            }
        }

        public ExtendedViewModelBase() : base() { }
        public ExtendedViewModelBase(IMessenger messenger) : base(messenger) { }

        /// <summary>
        /// Reads the field once into a local, so a handler removed on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual new void RaisePropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = _propertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

    }
}
