/*
 * Static helpers that log a message at a matching level and then show a modal alert or action
 * sheet on App.Self.MainPage. Alerts run on the main thread and are awaited until dismissed.
 * WarningAlert and OkCancelAlert check MainPage first and return false without showing anything
 * when it is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PelriMex.util
{
	public class PopupControl
	{
		public static async Task<bool> InfoAlert(string title, string message)
		{
			ALog.Info(title + "::" + message);
			await MainThread.InvokeOnMainThreadAsync(async () => {
				await App.Self.MainPage.DisplayAlert(title, message, "OK");
			});
			return true;
		}

		public static async Task<bool> WarningAlert(string title, string message)
		{
			ALog.Warning(title + "::" + message);
			if(App.Self.MainPage != null) {
				await MainThread.InvokeOnMainThreadAsync(async () => {
					await App.Self.MainPage.DisplayAlert(title, message, "OK");
				});
				return true;
			}
			ALog.Error("not found mainpage.");
			return false;
		}

		public static async Task<bool> ErrorAlert(string title, string message) 
		{
			ALog.Error(title + "::" + message);
			await MainThread.InvokeOnMainThreadAsync(async () => {
				await App.Self.MainPage.DisplayAlert(title, message, "OK");
			});
			return true;
		}

		/// <summary>
		/// Returns true for the ok button, and false for cancel or when no page is available.
		/// </summary>
		public static async Task<bool> OkCancelAlert(string title, string message, string ok = "OK", string cancel = "キャンセル" )
		{
			ALog.Info(title + "::" + message);
			if (App.Self.MainPage != null) {
				return await MainThread.InvokeOnMainThreadAsync(async () => {
					return await App.Self.MainPage.DisplayAlert(title, message, ok, cancel);
				});
			}
			ALog.Error("not found mainpage");
			return false;
		}

		/// <summary>
		/// Each button label is read by reflection from the named property of the item; a value
		/// that is not a string gives a null label. The tapped label maps back to the first item
		/// with that label, and cancel or any unmatched result returns default(T).
		/// </summary>
		public static async Task<T> ChoiceAlert<T>(string message, string property, IList<T> list)
		{
			ALog.Info(message);
			var buttons = new List<string>();
			foreach (var item in list) {
				var type = item.GetType();
				var pi = type.GetProperty(property);
				var value = pi.GetValue(item, null) as string;
				buttons.Add(value);
			}
			var res = await App.Self.MainPage.DisplayActionSheet(message, "キャンセル", null, buttons.ToArray());
			var index = Array.IndexOf(buttons.ToArray(), res);
			if (0 <= index && index < list.Count) {
				return list[index];
			}
			return default(T);
		}
	}
}
