using System.ComponentModel;

namespace PelneRix
{
    /// <summary>
    /// Base of the models behind the form's user controls; UserForm.Refresh calls Refresh on each
    /// registered one.
    /// </summary>
    public class BasePropertyChangeModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reloads the model's values and redraws what shows them.
        /// </summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(null);
        }
    }
}
