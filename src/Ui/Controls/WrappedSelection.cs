using System.ComponentModel;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// List row wrapping an item with its own selection flag, bound by the row templates.
    /// </summary>
    public class WrappedSelection<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public T Item { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
