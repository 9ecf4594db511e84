/*
 * Tree node for genres: a numeric id, a name that notifies on change, and a child collection that
 * starts empty and notifies when replaced.
 */
using System.Collections.ObjectModel;

namespace PelriMex.data
{
	public class GenreData : NotifyData
	{
		protected string mName;
		protected ObservableCollection<GenreData> mChildren = new ObservableCollection<GenreData>();

		public long id { get; set; }
		public string name
		{
			get
			{
				return mName;
			}
			set
			{
				if (mName != value)
				{
					mName = value;
					OnPropertyChanged("name");
				}
			}
		}
		public ObservableCollection<GenreData> children
		{
			get
			{
				return mChildren;
			}
			set
			{
				mChildren = value;
				OnPropertyChanged("children");
			}
		}

		/// <summary>
		/// A null children collection counts as zero; nothing is raised under this name, so bound
		/// views are not told when the count changes.
		/// </summary>
		public int childrenCount
		{
			get
			{
				if (children == null)
				{
					return 0;
				}
				return children.Count;
			}
		}
	}
}
