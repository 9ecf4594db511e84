/*
 * Hosts the app's flyout shell and swaps its Detail pane between pages chosen from the menu. The
 * first time a page type is requested, it is created by reflection, wrapped in a NavigationPage
 * and cached by type name. Later requests reuse that cached wrapper, so each page's navigation
 * stack and state carry over. Switching pages sets the app-wide reload flag, tells the menu which
 * page is current and closes the flyout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using PelriMex.util;
using PelriMex.page;
using System.Collections.Generic;

using Rg.Plugins.Popup.Contracts;

namespace PelriMex
{
	public partial class MainPage : FlyoutPage
	{
		//ページ再生成防止 ※安定しない
		protected Dictionary<int, NavigationPage> mMenuPages = new Dictionary<int, NavigationPage>();
		/// <summary>
		/// Keyed by page type name; entries are never removed, so each wrapped page lives for the
		/// life of this shell.
		/// </summary>
		protected Dictionary<String, Page> mPages = new Dictionary<string, Page>();
		protected string mCurrentName = "";
		//カレントページID
		protected int mCurrentPage = -1;

        public MainPage ()
		{
			InitializeComponent ();

            // Home starts as current, so choosing Home from the menu while it is shown only closes
            // the flyout.
            mCurrentName = typeof(HomePage).Name;
            Detail = new NavigationPage(new HomePage());
            IsPresented = false;
        }
		
		/**
		 * ホーム画面に戻る
		 */
		public async Task NavigateToHome()
		{
			await NavigateFromMenu(typeof(HomePage), null);
		}
		/**
		 * ページ遷移
		 * 
		 */
		public async Task NavigateFromMenu(Type type, object[] args = null)
		{
			try { 
                //リロード防止
                if (mCurrentName == type.Name)
                {
                    IsPresented = false;
                    return;
                }

                //遷移用ページ取得
                if (!mPages.ContainsKey(type.Name))
				{
					if (args == null)
					{
						// Constructor args apply only on first creation; later calls with
						// different args reuse the cached page.
						mPages.Add(type.Name , new NavigationPage(Activator.CreateInstance(type) as Page));
					} else
					{
						mPages.Add(type.Name, new NavigationPage(Activator.CreateInstance(type, args) as Page));
					}
				}
    
				//ページ取得
				var nextPage = mPages[type.Name];
				if (nextPage != null && Detail != nextPage)
				{
                    //リロードフラグ
                    App.Self.IsReload = true;

					//遷移ページ切り替え
					mCurrentName = type.Name;
					Detail = nextPage;

					mMenuPage.SetCurrentPageName(mCurrentName);
					if (Device.RuntimePlatform == Device.Android)
					{
                        // On Android, waits 100 ms after swapping Detail before closing the
                        // flyout.
                        await Task.Delay(100);
                    }
                    IsPresented = false;

                }
            }
            catch(Exception e)
			{
				// Failures are only logged, so the caller's await completes normally and the
				// current page stays unchanged.
				ALog.Error("Navigation page error::" + e.Message);
			}
		}
        

		/**
		 * ページ遷移
		 * NavigationPage用
		 */
		public async void Push(Page page)
		{
			// ページの重複防止
			foreach (var p in Detail.Navigation.NavigationStack)
			{
				// Matches the exact runtime type, so pushing a type already on the stack is
				// silently ignored.
				if (p.GetType() == page.GetType())
				{
					return;
				}
			}
			await Detail.Navigation.PushAsync(page);
		}


        /// <summary>
        ///  QRコードリーダー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnClickedQrcodeReader(object sender, EventArgs e)
        {
            await NavigateFromMenu(typeof(QrcodeReaderPage));
        }

    }
}
