/*
 * On iOS, recomputes the cell's height from its content whenever the added child layout changes
 * size, then makes the cell resize. OnChildAdded keeps one subscribed child and detaches the
 * previous one first, so old layouts stop driving the height. getSize is a separate recursive
 * measurement: vertical StackLayouts sum their children, horizontal ones take the tallest, and
 * other layouts and views report their own Height.
 */
using System;
using PelriMex.util;
using Xamarin.Forms;

namespace PelriMex.page.view
{
    /// <summary>
    /// iOSで子レイアウトのサイズ変更に合わせてセルの高さを更新する機能を持つ
    /// </summary>
    public class GroupHeaderCell : Xamarin.Forms.ViewCell
    {
        protected Layout mChild = null;

        public GroupHeaderCell()
        {
        }

        protected override void OnChildAdded( Element child )
        {
            base.OnChildAdded( child );

            if ( Device.RuntimePlatform == Device.iOS )
            {
                //layout
                if ( mChild != null )
                {
                    mChild.SizeChanged -= OnSizeChangedChild;
                    mChild = null;
                }
                mChild = child as Layout;
                mChild.SizeChanged += OnSizeChangedChild;
            }
        }

        private void OnSizeChangedChild( object sender, EventArgs e )
        {
            // Sums direct children only, and Layout children also add their top and bottom
            // margins. For example, children of height 20 and 30, the second a Layout with margins
            // 5 and 5, inside mChild with margins 2 and 3, give 20 + 30 + 10 + 5 = 65.
            double childHeight = 0;
            foreach( Element element in mChild.Children )
            {
                var visualElement = element as VisualElement;
                childHeight += visualElement.Height;
                var layout = element as Layout;
                if ( layout != null )
                {
                    childHeight += layout.Margin.Top + layout.Margin.Bottom;
                }
            }
            Height = childHeight + mChild.Margin.Top + mChild.Margin.Bottom;

            // Setting Height alone does not resize a cell already on screen; ForceUpdateSize asks
            // the containing list to lay it out again.
            ForceUpdateSize();
        }

        protected double getSize( Element element )
        {
            var layout = element as Layout;
            if ( layout != null )
            {
                if ( layout is StackLayout )
                {
                    double childHeight = 0;
                    var stackLayout = layout as StackLayout;
                    if ( stackLayout.Orientation == StackOrientation.Vertical )
                    {
                        foreach ( View v in stackLayout.Children )
                        {
                            childHeight += getSize( v );
                        }
                    }
                    else
                    {
                        foreach ( View v in stackLayout.Children )
                        {
                            var height = getSize( v );
                            childHeight = childHeight > height ? childHeight : height;
                        }
                    }
                    return childHeight;
                }
                return layout.Height;
            }

            var visualElement = element as VisualElement;
            if ( visualElement != null )
            {
                return visualElement.Height;
            }
            // Elements that are not VisualElements contribute 0 and are logged.
            ALog.Debug("unknown element " + element.GetType());
            return 0;
        }
    }
}
