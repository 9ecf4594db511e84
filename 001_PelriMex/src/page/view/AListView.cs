/*
 * ListView with a DataChanged event that fires only when OnDataChanged is called; without
 * subscribers nothing happens.
 */
using System;
using Xamarin.Forms;

namespace PelriMex.page.view
{
    public class AListView : ListView 
    {
        public event EventHandler<EventArgs> DataChanged;
        public void OnDataChanged()
        {
            var handler = DataChanged;
            if ( handler != null )
            {
                handler( this, EventArgs.Empty);
            }
        }
    }
}
