/*
 * Adapts a list to rows of one layout for list and spinner views. It reuses recycled views and
 * hands each row and its item to OnItem for binding. Drop-down rows use the same layout and the
 * same binding.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// List or spinner adapter whose rows (and drop-down rows) are the given layout, bound by OnItem.
    /// </summary>
    public class SimpleArrayAdapter<T> : ArrayAdapter<T>
    {
        /// <summary>
        /// Kept here because inflating in GetView needs the layout id again.
        /// </summary>
        private readonly int layoutId;

        public SimpleArrayAdapter(Context context, int layoutId, List<T> items) : base(context, layoutId, items)
        {
            this.layoutId = layoutId;
        }

        public Action<T, View, int> OnItem { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view still holds the previous row's data, so OnItem must set every field
            // it uses.
            View view = convertView ?? LayoutInflater.From(Context).Inflate(layoutId, parent, false);
            // With no OnItem set, rows are inflated but left unbound.
            OnItem?.Invoke(GetItem(position), view, position);
            return view;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    }
}
