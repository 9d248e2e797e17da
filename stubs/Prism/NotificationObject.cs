// Stand-in for Prism 4's NotificationObject (Microsoft.Practices.Prism.ViewModel), which no
// package registry serves: only the members this project calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged with the name of the property the expression reads, as in () => Title.</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var name = ((MemberExpression)propertyExpression.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
