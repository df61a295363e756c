using System;
using System.ComponentModel;

namespace TELREVIO.Manager.Entities
{
    /// <summary>
    /// Base of the model objects: raises PropertyChanged and lets a subclass hook the change
    /// events of the objects it holds.
    /// </summary>
    [Serializable]
    public abstract class BaseObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void HookChanges()
        {
        }
    }
}
