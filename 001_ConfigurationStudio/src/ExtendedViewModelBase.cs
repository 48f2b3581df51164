using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;

namespace ConfigurationStudio
{
    public class ExtendedViewModelBase : ViewModelBase, INotifyPropertyChanging
    {
        private PropertyChangingEventHandler eh;
        protected PropertyChangingEventHandler PropertyChangingHandler { get { return eh; } }
        /// <summary>
        /// Hides the base event with `new`, so subscribers holding a ViewModelBase reference attach
        /// to the base event instead of this one.
        /// </summary>
        public new event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                PropertyChangingEventHandler obj = eh;
                // Lock-free update. If another thread changed eh between the read and the swap,
                // the loop retries with the newer value, so no subscription is lost.
                while (true)
                {
                    PropertyChangingEventHandler eh2 = obj;
                    PropertyChangingEventHandler eh3 = (PropertyChangingEventHandler)Delegate.Combine(eh2, value);
                    obj = System.Threading.Interlocked.CompareExchange(ref eh, eh3, eh2);
                    if ((object)obj == eh2) break;
                }
            }
            remove
            {
                PropertyChangingEventHandler obj = eh;
                while (true)
                {
                    PropertyChangingEventHandler eh2 = obj;
                    PropertyChangingEventHandler eh3 = (PropertyChangingEventHandler)Delegate.Remove(eh2, value);
                    obj = System.Threading.Interlocked.CompareExchange(ref eh, eh3, eh2);
                    if ((object)obj == eh2) break;
                }
            }
        }

        public ExtendedViewModelBase() : base() { }
        public ExtendedViewModelBase(IMessenger messenger) : base(messenger) { }

        protected virtual new void RaisePropertyChanging(string propertyName)
        {
            // The handler is copied first so that a concurrent removal cannot null it between the
            // check and the call.
            PropertyChangingEventHandler handler = eh;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

    }
}
