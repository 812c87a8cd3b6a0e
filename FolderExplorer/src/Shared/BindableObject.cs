/*
 * Base for the bindable models. Once saved, a consumer can clear IsDirty, and the flag comes back
 * on the next notified change.
 */
using System;
using System.ComponentModel;

namespace Shared
{
    /// <summary>
    /// Base of the models: raises PropertyChanged and marks the object dirty on any other change.
    /// </summary>
    [Serializable]
    public class BindableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized keeps subscribers out of serialized data. After deserialization the event
        /// is null, which the ?. call tolerates.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _IsDirty;
        [Browsable(false)]
        public bool IsDirty
        {
            get { return _IsDirty; }
            set
            {
                if (_IsDirty != value)
                {
                    _IsDirty = value;
                    RaisePropertyChanged(nameof(IsDirty));
                }
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Without this check, clearing IsDirty would call back here and set it to true again.
            // On a first change, listeners get IsDirty before the named property.
            if (propertyName != nameof(IsDirty))
            {
                IsDirty = true;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
