// Stand-in for Rg.Plugins.Popup's PopupNavigation: keeps the popup stack on the Forms main thread,
// parents each popup to Application.Current and drives its Appearing/Disappearing and animation hooks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> sInstance = new Lazy<IPopupNavigation>(() => new Navigation());

        public static IPopupNavigation Instance => sInstance.Value;

        private sealed class Navigation : IPopupNavigation
        {
            // Changed on the main thread only; readers on other threads get a snapshot.
            private readonly List<PopupPage> mStack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (mStack) return mStack.ToArray(); }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                return OnMain(async () =>
                {
                    lock (mStack)
                    {
                        if (mStack.Contains(page)) throw new InvalidOperationException("The popup has been pushed already.");
                        mStack.Add(page);
                    }
                    page.Parent = Application.Current;
                    page.SendAppearing();
                    page.SendAppearingAnimationBegin();
                    if (animate && page.Animation != null) await Task.Delay((int)page.Animation.DurationIn);
                    // A popup popped while still coming in never finishes coming in.
                    if (Contains(page)) page.SendAppearingAnimationEnd();
                });
            }

            public Task PopAsync(bool animate = true)
            {
                return OnMain(async () =>
                {
                    PopupPage page;
                    // Taken off the stack at once, so a second pop right behind this one gets the next popup.
                    lock (mStack)
                    {
                        if (mStack.Count == 0) throw new InvalidOperationException("There is no popup to pop.");
                        page = mStack[mStack.Count - 1];
                        mStack.RemoveAt(mStack.Count - 1);
                    }
                    if (animate && page.Animation != null) await Task.Delay((int)page.Animation.DurationOut);
                    page.SendDisappearing();
                    page.Parent = null;
                });
            }

            private bool Contains(PopupPage page)
            {
                lock (mStack) return mStack.Contains(page);
            }

            private static Task OnMain(Func<Task> work)
            {
                if (!Device.IsInvokeRequired) return work();
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try { await work(); done.SetResult(true); }
                    catch (Exception e) { done.SetException(e); }
                });
                return done.Task;
            }
        }
    }
}
