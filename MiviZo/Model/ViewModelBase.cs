/*
 * Raises PropertyChanged with a given property name, so listeners such as bindings on derived view
 * models learn of the change.
 */
using System.ComponentModel;

namespace MiviZo.Model
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // A local copy stays non-null even if the last handler unsubscribes after the check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
