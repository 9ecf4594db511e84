/*
 * A popup page base class whose callers await the user's answer. Show pushes the page and waits
 * until a subclass calls SetResult, which pops the popup and completes the pending task. The OK
 * and Cancel handlers disable the page while the subclass overrides run.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;

namespace PelriMex.util
{
	public class PopupTask: PopupPage
	{
		private TaskCompletionSource<bool> mTaskCompSrc;

		public PopupTask()
		{
			this.CloseWhenBackgroundIsClicked = false;
		}

		/// <summary>
		/// Runs on the main thread and pops whichever popup is on top of the stack. TrySetResult
		/// means only the first result per Show counts.
		/// </summary>
		protected async void SetResult(bool result, bool isClose = true)
		{
			MainThread.BeginInvokeOnMainThread(async () => {
				if (isClose && PopupNavigation.Instance.PopupStack.Count > 0) {
					await PopupNavigation.Instance.PopAsync(true);
				}
				mTaskCompSrc.TrySetResult(result);
			});
		}

		public async Task<bool> Show()
		{
			this.mTaskCompSrc = new TaskCompletionSource<bool>();
			await PopupNavigation.Instance.PushAsync(this, true);
			var ret = await this.mTaskCompSrc.Task;
			return ret;
		}

		/// <summary>
		/// Task.Result blocks until SetResult has run.
		/// </summary>
		public bool GetResult()
		{
			return this.mTaskCompSrc.Task.Result;
		}

		protected async void OnClickOk(object sender, EventArgs e)
		{
			this.IsEnabled = false;
			ALog.Debug("disabled");
			await this._onClickOk();
			this.IsEnabled = true;
			ALog.Debug("enabled");
		}

		public virtual Task _onClickOk()
		{
			return Task.CompletedTask;
		}

		protected async void OnClickCancel(object sender, EventArgs e)
		{
			this.IsEnabled = false;
			// The cancel override runs on a thread-pool thread, so any UI work in it has to go
			// through the main thread, as SetResult does.
			await Task.Run(_onClickCancel);
			this.IsEnabled = true;
		}

		public virtual Task _onClickCancel()
		{
			return Task.CompletedTask;
		}
	}
}
