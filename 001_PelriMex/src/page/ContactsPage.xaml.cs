/*
 * Shows the list of inquiries and lets the user open a form for a new inquiry or a reply.
 * OnRefresh fills the list view: offline it reads locally saved data; online it calls the API,
 * saves an "OK" response, and otherwise shows a toast and falls back to the saved data. Each
 * ContactData is wrapped in a view model. The list is reloaded on appearing when App.Self.IsReload
 * is set, on theme change, on pull-to-refresh and from the update button.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.util;
using PelriMex.data;

namespace PelriMex.page
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactsPage : AContentPage
  {
    /// <summary>
    /// Last item passed to OnExpandItem, kept so it can be collapsed when another item is expanded;
    /// after a refresh it may still point at an item from the old list.
    /// </summary>
    private page.viewModel.ContactViewModel?  mPrevContactData;

    public ContactsPage()
    {
      InitializeComponent();

      // Reloads the list whenever the app's requested theme changes.
      Xamarin.Forms.Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
    }

    /// <summary>
    /// 画面が表示される直前に実行されます。
    /// </summary>
    protected async override void OnAppearing()
    {
      base.OnAppearing();

      // OnRefresh clears IsReload at its end, so later appearances skip the reload until the flag
      // is set again.
      if (App.Self.IsReload) {
        // お問い合わせ一覧の再読込
        await OnRefresh();
      }
    }

    private async void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
      await OnRefresh();
    }

    /// <summary>
    /// 画面が表示が終了する直前に実行されます。
    /// </summary>
    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    /// <summary>
    /// リフレッシュのコマンド
    /// </summary>
    public Command RefreshItems
    {
      // A new Command is created on every read of this property.
      get => new Command(async () => {
        await OnRefresh();
      });
    }

    /// <summary>
    /// グループを展開するコマンド
    /// </summary>
    public Command<page.viewModel.ContactViewModel> ExpandItem
    {
      get => new Command<page.viewModel.ContactViewModel>((contact) => {
        OnExpandItem(contact);
      });
    }

    /// <summary>
    /// リフレッシュ
    /// </summary>
    private async Task OnRefresh()
    {
      mListView.IsRefreshing = true;
      // Empties the list first, so old items are not shown while loading.
      mListView.ItemsSource = new ObservableCollection<ContactData>();

      AContactsResponse? response = null;

      if (App.Self.IsOffline) {
        response = AContactsResponse.Load();
      } else {
        response = await util.AApi.Self.Contacts();
        // Only a status of "OK" is saved; any other status falls back to the last saved response.
        if(response.status == "OK") {
         response.Save();
        } else {
          util.AUtil.Toast("お問い合わせ一覧を取得できませんでした。オフラインデータを使用します。"+response.message,false);
          response = AContactsResponse.Load();
        }
      }

      if(response != null) {
        mListView.ItemsSource = CreateViewModel(response!.data?.contacts);
        // The label shows when data is null, contacts is null or the list has zero items.
        mLabelNoItems.IsVisible = (response.data == null || response.data.contacts == null || response.data.contacts!.Count == 0) ;
      } else {
        mLabelNoItems.IsVisible = true;
      }

      //お問い合わせ一覧を非更新
      mListView.IsRefreshing = false;
      App.Self.IsReload = false;
    }

    /// <summary>
    /// Model to ViewModel
    /// </summary>
    protected ObservableCollection<page.viewModel.ContactViewModel>CreateViewModel(ObservableCollection<ContactData>? contacts) {

      ObservableCollection<page.viewModel.ContactViewModel> cvs = new ObservableCollection<page.viewModel.ContactViewModel>();
      if(contacts != null) {
        foreach(ContactData c in contacts!) {
          cvs.Add(new page.viewModel.ContactViewModel(c));
        }
      }
      return cvs;
    }


    /// <summary>
    /// お問い合わせの展開・折りたたみ
    /// </summary>
    private void OnExpandItem(page.viewModel.ContactViewModel contact)
    {
      // Example: tapping A expands it, tapping A again collapses it, and tapping B then collapses
      // A and expands B.
      if(this.mPrevContactData == contact) {
        contact.IsExpanded = !contact.IsExpanded;
      } else {
        if(this.mPrevContactData != null) {
          this.mPrevContactData.IsExpanded = false;
        }
        contact.IsExpanded = true;
      }
      this.mPrevContactData = contact;
    }


    /// <summary>
    /// 一覧を更新する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnUpdateClicked(object sender, EventArgs e)
    {
      await OnRefresh();
    }


    /// <summary>
    /// お問い合わせフォームへ移動する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnClickContact(object sender, EventArgs e)
    {
      App.Self.CurrentMainPage.Push(new ContactPage(null));
    }

    /// <summary>
    /// 返信フォームへ移動する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnClickReply(object sender, EventArgs e)
    {
      // If the binding context is not a ContactData, null is passed, the same argument
      // OnClickContact uses.
      ContactData? contact =( sender as Button)!.BindingContext as ContactData;
      App.Self.CurrentMainPage.Push(new ContactPage(contact));
    }

  }
}
