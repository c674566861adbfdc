/*
 * The base of objects that notify of property changes.
 */
using System.ComponentModel;

namespace Shared.Base
{
    /// <summary>
    /// Базовый класс с реализацией INotifyPropertyChanged
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
