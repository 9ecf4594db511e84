using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;

namespace PelriMex.page
{
	public class APlayPage : ContentPage
	{
		public List<PlayData> Playlist { get; set; } = new List<PlayData>();
		public int CurrentIndex { get; set; }
		protected CancellationTokenSource mToken;
		public long Time { get; set; }
		public long Duration { get; set; }
		public bool IsPlaying { get; set; }

		protected View TargetView { get; set; }
		private double currentScale { get; set; } = 1;
		private double startScale { get; set; } = 1;
		private double xOffset { get; set; }
		private double yOffset { get; set; }
		
		public APlayPage()
		{
		}

		/// <summary>
		/// Switches to landscape fullscreen while shown; leaving the page undoes each step.
		/// </summary>
		protected override void OnAppearing()
		{
			DependencyService.Get<IFullscreen>().Landscape();
			DependencyService.Get<IFullscreen>().SetDecorFitsSystemWindows(false);
			DependencyService.Get<IFullscreen>().Fullscreen(true);
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
			On<iOS>().SetPrefersStatusBarHidden(StatusBarHiddenMode.True);
			
			base.OnAppearing();
		}
		
		protected override void OnDisappearing()
		{
			// Cancels a pending re-hide so it cannot run on this page after it has gone.
			if (mToken != null)
			{
				mToken.Cancel();
				mToken = null;
			}
			
			DependencyService.Get<IFullscreen>().Portrait();

			On<iOS>().SetPrefersStatusBarHidden(StatusBarHiddenMode.False);
			
			DependencyService.Get<IFullscreen>().Fullscreen(false);
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
			DependencyService.Get<IFullscreen>().SetDecorFitsSystemWindows(true);
			
			base.OnDisappearing();
		}

		public virtual void Play(long? time=null)
		{
			
		}

		public virtual void Pause()
		{
			
		}

		public virtual void Stop()
		{
			
		}
		
		public virtual void PreviousTrack()
		{
			
		}
		
		public virtual void NextTrack()
		{
			
		}
		
		public List<string> GetPlaylistStrings()
		{
			List<string> playlist = new List<string>();
			foreach (var pd in Playlist)
			{
				playlist.Add(pd.Filename);
			}

			return playlist;
		}

		public PlayData GetPlayData()
		{
			// Returns null when the index is past the end, including an empty playlist.
			if (Playlist.Count <= CurrentIndex)
			{
				return null;
			}

			return Playlist[CurrentIndex];
		}
		
		protected void OnDisplayTapped(object sender, EventArgs e)
		{
			try
			{
				// Each tap cancels any pending re-hide, so the three seconds always count from the
				// latest tap.
				if (mToken != null)
				{
					mToken.Cancel();
					mToken = null;
				}
				
				SetFullscreen(false);

				// While paused the status bar stays visible; only playback schedules the re-hide.
				if (IsPlaying)
				{
					mToken = new CancellationTokenSource();
					FullscreenOffAndOn(mToken.Token);	
				}
			}
			catch (Exception ex)
			{
				ALog.Warning(ex.Message);
			}
			
		}

		/// <summary>
		/// Async void so tap handlers can start the timer without awaiting it; exceptions are
		/// caught here because nothing else observes them.
		/// </summary>
		protected async void FullscreenOffAndOn(CancellationToken token)
		{
			try
			{
				await FullscreenTask(token);
			}
			catch (Exception ex)
			{
				ALog.Warning(ex.Message);
			}
		}
		
		protected Task FullscreenTask(CancellationToken token)
		{
			// Passing the token to Task.Run only skips the delegate if cancellation comes before
			// it starts; once it is running, the check after the delay does the stopping.
			var task = Task.Run( async () =>
			{
				try
				{
					// Waits three seconds after the last tap, then re-hides the status bar unless
					// a newer tap or leaving the page cancelled this token first.
					await Task.Delay(3000);
					if (token.IsCancellationRequested)
					{
						ALog.Info("cancel requested!!!");

						return;
					}
				
					// The delay runs on a pool thread, so the page change has to go back to the
					// main thread.
					MainThread.BeginInvokeOnMainThread(new Action(() =>
					{
						SetFullscreen(true);
					}));
				
					// Clearing the field lets the next tap start a fresh timer without cancelling
					// a finished one; a newer tap's token stays.
					if (mToken?.Token == token) mToken = null;
				}
				catch (Exception ex)
				{
					ALog.Warning(ex.Message);
				}
				
			}, token);

			return task;
		}

		protected virtual void SetFullscreen(bool isFullscreen)
		{
			(Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.FlyoutPage).Detail.On<iOS>().SetPrefersStatusBarHidden(isFullscreen ? StatusBarHiddenMode.True : StatusBarHiddenMode.False).SetPreferredStatusBarUpdateAnimation(UIStatusBarAnimation.Fade);
		}
		
		protected void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			if (e.Status == GestureStatus.Started)
			{
				// Store the current scale factor applied to the wrapped user interface element,
				// and zero the components for the center point of the translate transform.
				startScale = TargetView.Scale;
				// A top-left anchor keeps scale and translation in the same coordinates the clamps
				// assume.
				TargetView.AnchorX = 0;
				TargetView.AnchorY = 0;
			}
			if (e.Status == GestureStatus.Running)
			{
				// Calculate the scale factor to be applied.
				currentScale += (e.Scale - 1) * startScale;
				// Zoom never goes below the unscaled size, so pinching out past 1 stops at 1.
				currentScale = Math.Max(1, currentScale);

				// The ScaleOrigin is in relative coordinates to the wrapped user interface element,
				// so get the X pixel coordinate.
				double renderedX = TargetView.X + xOffset;
				double deltaX = renderedX / Width;
				double deltaWidth = Width / (TargetView.Width * startScale);
				double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

				// The ScaleOrigin is in relative coordinates to the wrapped user interface element,
				// so get the Y pixel coordinate.
				double renderedY = TargetView.Y + yOffset;
				double deltaY = renderedY / Height;
				double deltaHeight = Height / (TargetView.Height * startScale);
				double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

				// Calculate the transformed element pixel coordinates.
				double targetX = xOffset - (originX * TargetView.Width) * (currentScale - startScale);
				double targetY = yOffset - (originY * TargetView.Height) * (currentScale - startScale);

				// Apply translation based on the change in origin.
				TargetView.TranslationX = targetX.Clamp(-TargetView.Width * (currentScale - 1), 0);
				TargetView.TranslationY = targetY.Clamp(-TargetView.Height * (currentScale - 1), 0);

				// Apply scale factor
				TargetView.Scale = currentScale;
			}
			if (e.Status == GestureStatus.Completed)
			{
				// Store the translation delta's of the wrapped user interface element.
				xOffset = TargetView.TranslationX;
				yOffset = TargetView.TranslationY;
			}
		}
		
		protected void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // Translate and ensure we don't pan beyond the wrapped user interface element bounds.
                    double x = Math.Max(Math.Min(0, xOffset + e.TotalX), -Math.Abs((TargetView.Width * currentScale) - App.Self.ScreenWidth));
                    double y = Math.Max(Math.Min(0, yOffset + e.TotalY), -Math.Abs((TargetView.Height * currentScale) - App.Self.ScreenHeight));
                    TargetView.TranslationX = x.Clamp(-TargetView.Width * (currentScale - 1), 0);
                    TargetView.TranslationY = y.Clamp(-TargetView.Height * (currentScale - 1), 0);
                    break;
                case GestureStatus.Completed:
                    // Store the translation applied during the pan
                    xOffset = TargetView.TranslationX;
                    yOffset = TargetView.TranslationY;
                    break;
            }
		}
	}
}
