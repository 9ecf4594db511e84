/*
 * Presents one NotificationData as an expandable list group whose single row, while expanded, is
 * the notification itself. Setting IsExpanded adds that row or clears it, then raises IsExpanded
 * for the list.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using PelriMex.data;

namespace PelriMex.page.viewModel
{
    public class NotificationViewModel : System.Collections.ObjectModel.ObservableCollection<NotificationData>, INotifyPropertyChanged
    {
        /// <summary>
        /// お知らせデータ
        /// </summary>
        public NotificationData notification { get; set; }

        [IgnoreDataMember]
        bool mIsExpanded;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_notification">お知らせデータ</param>
        public NotificationViewModel(NotificationData _notification)
        {
            notification = _notification;
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public string title
        {
            // send_at must parse as a date for this header to be produced; the result is the date
            // as year, month and day, then a space and type.
            get { return DateTime.Parse(notification.send_at).ToString("yyyy年MM月dd日") + " " + notification.type; }
        }

        /// <summary>
        /// 展開しているかどうか
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.mIsExpanded;
            }
            set
            {
                this.mIsExpanded = value;
                if (this.mIsExpanded)
                {
                    // The notification itself becomes the row, so the row template binds to
                    // NotificationData.
                    this.Add(notification);
                }
                else
                {
                    this.Clear();
                }
                // Raised on each assignment, changed or not.
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }



    }
}
