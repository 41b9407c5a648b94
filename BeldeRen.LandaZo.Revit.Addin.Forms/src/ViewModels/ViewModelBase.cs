using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    /// <summary>
    /// Base class for view models, providing INotifyPropertyChanged and INotifyPropertyChanging support.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// PropertyChanging is raised before the field is set, so handlers of that event still
        /// see the old value; equal values raise no event at all.
        /// </summary>
        protected virtual void SetProperty<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            if (Equals(member, val))
                return;

            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            member = val;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging([CallerMemberName] string propertyName = "")
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
