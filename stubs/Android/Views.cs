// Stand-in for Android's view, widget, graphics, media, net, util and runtime types the head calls:
// plain objects (a TextView measures wrapped text; MediaPlayer plays an asset for its length; Toast prints).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }
    [Flags] public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 0x100, LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400, Immersive = 0x800, ImmersiveSticky = 0x1000,
    }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800, Secure = 0x2000 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public virtual Resources Resources => Context?.Resources ?? Phone.Sys.Resources;
        public virtual Drawable Background { get; set; }
        public virtual StatusBarVisibility SystemUiVisibility { get; set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public virtual void SetBackground(Drawable background) => Background = background;
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// Takes the spec's size in every mode, whereas Android's default gives the suggested
        /// minimum size when the mode is Unspecified.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int width, int height) { MeasuredWidth = width; MeasuredHeight = height; }
        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int spec) => spec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & unchecked((int)0xC0000000));
        }
    }

    public class ViewGroup : View { public ViewGroup(Context context) : base(context) { } }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Outline outline);
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>The activity's window: flag changes that a user would notice are printed.</summary>
    public class Window : Java.Lang.Object
    {
        WindowManagerLayoutParams mAttrs = new WindowManagerLayoutParams();
        WindowManagerFlags mShown;
        public virtual View DecorView { get; } = new View(null);
        public virtual WindowManagerLayoutParams Attributes { get => mAttrs; set { mAttrs = value; Apply(); } }
        public virtual void AddFlags(WindowManagerFlags flags) { mAttrs.Flags |= flags; Apply(); }
        public virtual void ClearFlags(WindowManagerFlags flags) { mAttrs.Flags &= ~flags; Apply(); }
        /// <summary>
        /// Ignored here; on Android it decides whether the content is laid out behind the system
        /// bars.
        /// </summary>
        public virtual void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) { }
        void Apply()
        {
            var shown = mAttrs.Flags & (WindowManagerFlags.Fullscreen | WindowManagerFlags.KeepScreenOn | WindowManagerFlags.Secure);
            if (shown == mShown) return;
            mShown = shown;
            Phone.Print("window: " + (shown == 0 ? "normal" : shown.ToString().Replace(", ", " + ")));
        }
    }
}

namespace Android.Widget
{
    using Android.Util;
    using Android.Views;

    public class TextView : View
    {
        string mText = "";
        float mSize = 14 * 3f;
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public TextView(Context context) : base(context) { }
        public virtual Typeface Typeface { get; set; } = Typeface.Default;
        public void SetText(string text, BufferType type) => mText = text ?? "";
        /// <summary>
        /// Dip and Sp are both scaled by a fixed 3, so neither DisplayMetrics nor the user's font
        /// scale changes the size, unlike Android where Sp follows the font scale.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size) => mSize = unit == ComplexUnitType.Px ? size : size * 3f;

        /// <summary>Wraps the text at the width (CJK glyphs one em, others about half) and stacks 1.17 em lines.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // An estimate, not font metrics as on Android: at the default 42 px, "ab" is 2 × 23.1
            // = 46.2, so 47 wide, and one line is 42 × 1.17 = 49.14, so 50 high.
            int max = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? int.MaxValue : MeasureSpec.GetSize(widthMeasureSpec);
            double line = 0, widest = 0;
            int lines = 1;
            foreach (char c in mText)
            {
                if (c == '\n') { lines++; line = 0; continue; }
                double w = (c >= 0x2E80 ? 1.0 : c == ' ' ? 0.28 : 0.55) * mSize;
                // Breaks before any glyph that would overflow, not at word boundaries as Android's
                // TextView does.
                if (line + w > max && line > 0) { lines++; line = 0; }
                line += w;
                widest = Math.Max(widest, line);
            }
            SetMeasuredDimension((int)Math.Ceiling(Math.Min(widest, max)), (int)Math.Ceiling(lines * mSize * 1.17));
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string mText;
        Toast(string text) { mText = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public virtual void Show() => Phone.Print("toast: " + mText);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left, Top, Right, Bottom;
    }

    public class Outline : Java.Lang.Object
    {
        public Rect Bounds { get; private set; }
        public float Radius { get; private set; }
        public void SetRoundRect(Rect rect, float radius) { Bounds = rect; Radius = radius; }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
        public string Family { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values, where Android fills these from the real display.
        /// </summary>
        public float Density { get; set; } = 3f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
    }

    public static class Log
    {
        /// <summary>
        /// Prints to the device console and returns 0, while Android's Log.d writes to the log
        /// buffer and returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { Phone.Print("D/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Media
{
    /// <summary>Plays an asset for as long as it lasts (WAV from its header, MP3 from its first frame's bit rate).</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string mPath;
        long mLength;
        int mRun;
        readonly OS.Looper mLooper = OS.Looper.MyLooper() ?? OS.Looper.MainLooper;
        public event EventHandler Prepared;
        public event EventHandler Completion;

        /// <summary>
        /// The offset is dropped and Duration reads the whole file, whereas Android plays only the
        /// given byte range.
        /// </summary>
        public virtual void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) { mPath = fd.FilePath; mLength = length; }
        public virtual void Prepare()
        {
            if (mPath == null) throw new InvalidOperationException("prepare called in state Idle");
            mLooper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }
        public virtual void Start()
        {
            int run = ++mRun;
            double seconds = Duration();
            Phone.Print($"audio: playing {System.IO.Path.GetFileName(mPath)} ({seconds:0.0} s)");
            mLooper.Post(() => { if (run == mRun) Completion?.Invoke(this, EventArgs.Empty); }, (long)(seconds * 1000));
        }
        public virtual void Stop() { mRun++; Phone.Print($"audio: stopped {System.IO.Path.GetFileName(mPath)}"); }
        /// <summary>A released player plays no more and raises no events.</summary>
        public virtual void Release() { mRun++; }

        double Duration()
        {
            try
            {
                var b = File.ReadAllBytes(mPath);
                if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[8] == 'W')
                    return (b.Length - 44) / (double)BitConverter.ToInt32(b, 28);
                int i = 0;
                if (b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3') i = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]);
                for (; i + 2 < b.Length; i++)
                    if (b[i] == 0xFF && (b[i + 1] & 0xE0) == 0xE0)
                    {
                        int kbps = new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 }[b[i + 2] >> 4];
                        if (kbps > 0) return (b.Length - i) * 8.0 / (kbps * 1000);
                    }
            }
            catch (IOException) { }
            // Files that are not recognised, or cannot be read, play for one second.
            return 1;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string mText;
        Uri(string text) { mText = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        System.Uri Sys => System.Uri.TryCreate(mText, UriKind.Absolute, out var u) ? u : null;
        public string Scheme => Sys?.Scheme;
        public string Host => Sys?.Host;
        public string Path => Sys?.AbsolutePath;
        public override string ToString() => mText;
    }
}

namespace Android.Provider
{
    public class Settings { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
