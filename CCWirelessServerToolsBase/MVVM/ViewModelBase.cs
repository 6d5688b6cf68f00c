using System.ComponentModel;

namespace CCWirelessServerToolsBase.MVVM
{
    /// <summary>
    /// Base class of the view models; tells the bindings when a property has changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
