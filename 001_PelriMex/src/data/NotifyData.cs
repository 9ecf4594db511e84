using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelriMex.data
{
	public class NotifyData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			// The null-conditional operator means nothing happens when there are no subscribers.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual void OnPropertyChanged<T>(Func<T> property)
		{
			// nameof(property) always yields the string "property", whichever property is passed
			// in.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(property)));
		}
	}
}
