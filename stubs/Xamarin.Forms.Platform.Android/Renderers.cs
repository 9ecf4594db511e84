// Stand-in for Xamarin.Forms.Platform.Android's renderer base classes the head derives from (PageRenderer,
// ViewCellRenderer), driven by the text screen, plus ColorExtensions and AndroidAppLinks.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(View), typeof(Renderer))], registered by Forms.Init.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>The native view of a page: the screen creates it when the page first comes to the front.</summary>
    public class PageRenderer : ViewGroup, IRegisterable
    {
        public PageRenderer(Context context) : base(context) { }
        public Page Element { get; private set; }
        protected virtual void OnElementChanged(ElementChangedEventArgs<Page> e) { }

        internal void SetElement(Page page)
        {
            var old = Element;
            Element = page;
            OnElementChanged(new ElementChangedEventArgs<Page>(old, page));
        }
        internal void SetWindowVisibility(ViewStates visibility) => OnWindowVisibilityChanged(visibility);
    }

    /// <summary>The native row of a list/table cell: GetCell builds it and follows the cell's property changes.</summary>
    public class CellRenderer : IRegisterable
    {
        Cell mCell;
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            if (mCell != item)
            {
                if (mCell != null) mCell.PropertyChanged -= OnCellPropertyChanged;
                mCell = item;
                item.PropertyChanged += OnCellPropertyChanged;
            }
            return GetCellCore(item, convertView, parent, context);
        }
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => convertView ?? new AView(context);
        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args) { }
    }

    public class ViewCellRenderer : CellRenderer
    {
        public ViewCellRenderer() { }
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => convertView ?? new ViewGroup(context);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => self.IsDefault
            ? new AColor(0, 0, 0, 0)
            : new AColor((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    /// <summary>App indexing: links reach the app through its intent filters; nothing is indexed here.</summary>
    public static class AndroidAppLinks
    {
        public static void Init(global::Android.App.Activity activity) { }
    }
}
