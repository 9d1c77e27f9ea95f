// Stand-in for DevExpress.Mvvm's ViewModelBase, made only so the project's KitchenDashboard page
// compiles and its code paths can be followed (WPF cannot run on this Linux machine).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DevExpress.Mvvm
{
    /// <summary>INotifyPropertyChanged base that stores property values by name, the name being
    /// taken from a lambda such as () => Name.</summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The stored value, or default(T) if the property was never set.</summary>
        protected T GetProperty<T>(Expression<Func<T>> expression)
        {
            return values.TryGetValue(GetPropertyName(expression), out object value) ? (T)value : default(T);
        }

        /// <summary>Stores the value and raises PropertyChanged; returns false and raises nothing
        /// when the value equals the one already stored.</summary>
        protected bool SetProperty<T>(Expression<Func<T>> expression, T value)
        {
            if (EqualityComparer<T>.Default.Equals(GetProperty(expression), value))
                return false;
            string name = GetPropertyName(expression);
            values[name] = value;
            RaisePropertyChanged(name);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            if (expression?.Body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("Expected a property access such as () => Name.", nameof(expression));
        }
    }
}
