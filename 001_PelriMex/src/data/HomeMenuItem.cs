/*
 * Menu entry that is itself an observable collection of its currently visible child entries. The
 * full child list lives in Children, and setting IsExpanded copies all of Children into the
 * collection when true or empties it when false, so a bound list shows or hides sub-items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PelriMex.data
{
	public class HomeMenuItem : ObservableCollection<HomeMenuItem>
	{
		public MenuItemType Id { get; set; }
		public string Title { get; set; }
		public Type ClassType { get; set; }
		public object[] Args { get; set; }

		[IgnoreDataMember]
		private bool mIsExpanded;
		protected bool mIsSelected;

		public bool IsExpanded
		{
			get
			{
				return mIsExpanded;
			}
			set
			{
				mIsExpanded = value;
				// An entry without children only stores the flag and raises no change.
				if (Children.Count > 0)
				{
					if (mIsExpanded)
					{
						// Clearing first keeps repeated expands from adding the same children
						// twice.
						Clear();
						Children.ForEach(item => Add(item));
					}
					else
					{
						Clear();
					}
					OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return mIsSelected;
			}
			set
			{
				mIsSelected = value;
				OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public bool IsVisibleExpanded
		{
			get
			{
				return (Children != null && Children.Count > 0);
			}
		}

		public List<HomeMenuItem> Children { get; set; } = new List<HomeMenuItem>();

		public HomeMenuItem() : base() { }

		public HomeMenuItem(List<HomeMenuItem> list) : base(list) { }
	}
}
