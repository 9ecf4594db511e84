/*
 * Product record combining server fields such as code, points and date strings with a store
 * product from Plugin.InAppBilling. name, description and price are read from the attached Product
 * and are null until one is set.
 */
using Plugin.InAppBilling;

namespace PelriMex.data
{
	public class ProductData : NotifyData
	{
		protected InAppBillingProduct mProduct;
		protected string mStartAt = "";
		protected string mEndAt = "";

		public string code { get; set; }
		public string name
		{
			get
			{
				return mProduct?.Name;
			}
		}
		public string description
		{
			get
			{
				return mProduct?.Description;
			}
		}
		public string price
		{
			get
			{
				return mProduct?.LocalizedPrice;
			}
		}
		public int points { get; set; }
		public bool is_enabled { get; set; }

		public string start_at
		{
			get
			{
				return mStartAt;
			}
			set
			{
				mStartAt = value;
				OnPropertyChanged("start_at");
				OnPropertyChanged("start_at_label");
			}
		}

		/// <summary>
		/// 公開開始日
		/// </summary>
		public string start_at_label
		{
			get
			{
				if (mStartAt != null && mStartAt.Length > 0)
				{
					// Unlike the other data classes, the date is shown as raw text without
					// parsing; null or empty gives the unlimited text.
					return mStartAt;
				}
				else
				{
					return "無制限";
				}
			}
		}

		/// <summary>
		/// グーグルIAP
		/// </summary>
		public InAppBillingProduct Product
		{
			get
			{
				return mProduct;
			}
			set
			{
				mProduct = value;
				// Only Product is raised, so bindings on name, description or price are not told
				// to re-read.
				OnPropertyChanged("Product");
			}
		}

		public string end_at
		{
			get
			{
				return mEndAt;
			}
			set
			{
				mEndAt = value;
				OnPropertyChanged("end_at");
				OnPropertyChanged("end_at_label");
			}
		}

		/// <summary>
		/// 公開終了日
		/// </summary>
		public string end_at_label
		{
			get
			{
				if (mEndAt != null && mEndAt.Length > 0)
				{
					return mEndAt;
				}
				else
				{
					return "無制限";
				}
			}
		}

	}
}
