/*
 * Wraps an item with a selection flag that raises PropertyChanged, so bound views can follow
 * selection, and has a settable command slot.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;


namespace AppCore.Data.Entities
{
    public class SelectableObject<T> : INotifyPropertyChanged
    {

        private bool _selected; 
        public SelectableObject(T item)
        {
            Object = item;
        }

        /// <summary>
        /// The wrapped item is set only in the constructor.
        /// </summary>
        public T Object { get; private set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // The event fires on every set, even when the value is unchanged, and
                // CallerMemberName supplies "Selected" as the name.
                _selected = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand ParentCommand { get; set; }
    }
}
