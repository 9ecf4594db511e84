// Stand-in for FFImageLoading.Forms' CachedImage: an image view that loads its source's bytes,
// reads the pixel size from the header and raises Success on the Forms main thread; it draws nothing.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        private static readonly HttpClient sHttp = new HttpClient();
        private int mGeneration;

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => ((CachedImage)b).Load((ImageSource)n));

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(
            nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(
            nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        private static readonly BindablePropertyKey IsLoadingPropertyKey = BindableProperty.CreateReadOnly(
            nameof(IsLoading), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

        /// <summary>Raised on the main thread once the current source has loaded and its size is known.</summary>
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public bool IsLoading => (bool)GetValue(IsLoadingProperty);

        private void Load(ImageSource source)
        {
            // A newer source supersedes a load still running; its result is dropped.
            int gen = Interlocked.Increment(ref mGeneration);
            bool empty = source == null || source.IsEmpty;
            RunOnMain(() => { if (gen == Volatile.Read(ref mGeneration)) SetValue(IsLoadingPropertyKey, !empty); });
            if (!empty) _ = LoadAsync(source, gen);
        }

        private async Task LoadAsync(ImageSource source, int gen)
        {
            ImageInformation info = null;
            try
            {
                byte[] bytes = await ReadAsync(source).ConfigureAwait(false);
                if (ImageHeader.TryReadSize(bytes, out int w, out int h)) info = new ImageInformation(w, h);
            }
            catch (Exception)
            {
                // Unreachable or undecodable sources end the load without Success, as on the phone.
            }
            RunOnMain(() =>
            {
                if (gen != Volatile.Read(ref mGeneration)) return;
                // Success comes first, so IsLoading turning false means the load is over.
                if (info != null) Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(info));
                SetValue(IsLoadingPropertyKey, false);
            });
        }

        private static async Task<byte[]> ReadAsync(ImageSource source)
        {
            switch (source)
            {
                case UriImageSource u:
                    return await sHttp.GetByteArrayAsync(u.Uri).ConfigureAwait(false);
                case FileImageSource f:
                    return File.Exists(f.File) ? await File.ReadAllBytesAsync(f.File).ConfigureAwait(false) : null;
                case StreamImageSource s when s.Stream != null:
                    using (var stream = await s.Stream(CancellationToken.None).ConfigureAwait(false))
                    using (var mem = new MemoryStream())
                    {
                        if (stream == null) return null;
                        await stream.CopyToAsync(mem).ConfigureAwait(false);
                        return mem.ToArray();
                    }
                default:
                    return null;
            }
        }

        private static void RunOnMain(Action action)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }
    }

    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }
    }
}
