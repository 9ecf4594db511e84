/*
 * Presents one ContactData as an expandable list group. The header strings come straight from the
 * contact, and the object doubles as an observable collection whose only child, while expanded, is
 * that same contact. Setting IsExpanded adds or clears that child and raises IsExpanded so the
 * list can redraw. Dates are parsed from created_at, with placeholder text when parsing fails.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using PelriMex.data;

namespace PelriMex.page.viewModel
{
    public class ContactViewModel : System.Collections.ObjectModel.ObservableCollection<ContactData>, INotifyPropertyChanged
    {
        /// <summary>
        /// 問い合わせデータ
        /// </summary>
        public ContactData contact { get; set; }

        /// <summary>
        /// Backing field for IsExpanded; IgnoreDataMember keeps it out of data-contract
        /// serialization.
        /// </summary>
        [IgnoreDataMember]
        bool mIsExpanded;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_contact">問い合わせデータ</param>
        public ContactViewModel(ContactData _contact)
        {
            contact = _contact;
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public string title
        {
            // A missing or bad created_at falls back to a placeholder, as in StrCreatedAt.
            get { return (DateTime.TryParse(contact.created_at, out var date) ? date.ToString("yyyy年MM月dd日") : "XXXX年XX月XX日") + " " + contact.type; }
        }

        /// <summary>
        /// 種類
        /// </summary>
        public string type
        {
            get { return contact.type; }
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public string message
        {
            get { return contact.message; }
        }

        /// <summary>
        /// 返信メッセージか
        /// </summary>
        public bool IsReply
        {
            get { return contact.is_reply; }
        }

        /// <summary>
        /// 送信者アイコン
        /// </summary>
        public string IconSender
        {
            get
            {
                // The icon choice depends only on whether device_uuid is null, so an empty string
                // still picks the second glyph.
                if (contact.device_uuid == null)
                {
                    return "\uDB83\uDCE3";
                }
                else
                {
                    return "\uDB80\uDC04";// nf-md-account
                }
            }
        }

        /// <summary>
        /// 送信日時
        /// </summary>
        public string StrCreatedAt
        {
            get
            {
                try
                {
                    // DateTime.Parse reads the text with the current culture. A null or unparsable
                    // created_at throws and lands in the catch, which gives the placeholder.
                    System.DateTime date = DateTime.Parse(contact.created_at);
                    return date.ToString("yyyy/MM/dd HH:mm");
                }
                catch
                {
                    return "XXXX/XX/XX XX:XX";
                }
            }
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
                    // Expanding puts the contact itself in as the group's one row, so the row
                    // template binds to ContactData rather than to this view model.
                    this.Add(contact);
                }
                else
                {
                    this.Clear();
                }
                // Raised on every assignment, even when the value is unchanged.
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }



    }
}
