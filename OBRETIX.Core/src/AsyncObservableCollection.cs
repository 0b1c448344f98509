namespace OBRETIX.Core.TO {
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading;
    
    /// <summary>
    /// This collection is used to be able to do operations that will automatically refresh the UI.
    /// <para></para>
    /// The change notifications are raised on the synchronization context that was current
    /// when the collection was created, so it must be created on the thread that owns the UI.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T> {
        /// <summary>
        /// Captured when the collection is created. Change notifications are sent back to the
        /// creator's context.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        
        public AsyncObservableCollection() {
        }
        
        public AsyncObservableCollection(IEnumerable<T> list) : 
                base(list) {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            // Same context means the caller already runs where the handlers expect, so the event
            // is raised inline.
            if ((SynchronizationContext.Current == _synchronizationContext)) {
                // Execute the CollectionChanged event on the current thread
                RaiseCollectionChanged(e);
            }
            else {
                // Raises the CollectionChanged event on the creator thread
                _synchronizationContext.Send(RaiseCollectionChanged, e);
            }
        }
        
        private void RaiseCollectionChanged(object param) {
            // We are in the creator thread, call the base implementation directly
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
            if ((SynchronizationContext.Current == _synchronizationContext)) {
                // Execute the PropertyChanged event on the current thread
                RaisePropertyChanged(e);
            }
            else {
                // Raises the PropertyChanged event on the creator thread
                _synchronizationContext.Send(RaisePropertyChanged, e);
            }
        }
        
        private void RaisePropertyChanged(object param) {
            // We are in the creator thread, call the base implementation directly
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }
    }
}
