/*
 * Base class for bindable data that raises PropertyChanged either by a property name string or by
 * a lambda that reads the property.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace PelriMex.data
{
	public class NotifyData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The body must be a plain member access such as () =&gt; name; any other expression makes
		/// the cast throw InvalidCastException.
		/// </summary>
		public virtual void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			// The event names the property that the accessor reads.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
		}
	}
}
