/*
 * Base class that gives view models a PropertyChanged event, so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppEvrimex.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = "")
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
