using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// RecyclerView adapter over a list: the view type (GetItemViewTypeFor, 0 by default) picks the
    /// layout by index, and OnItem binds each row. Rows past the list up to TotalItems get a null item.
    /// </summary>
    public class SimpleRecyclerViewAdapter<T> : RecyclerView.Adapter
    {
        private readonly int[] layoutIds;

        public SimpleRecyclerViewAdapter(params int[] layoutIds)
        {
            this.layoutIds = layoutIds;
        }

        public List<T> List { get; set; } = new List<T>();

        public int? TotalItems { get; set; }

        public Func<T, int, int> GetItemViewTypeFor { get; set; }

        public Action<T, View, int> OnItem { get; set; }

        public override int ItemCount => Math.Max(List?.Count ?? 0, TotalItems ?? 0);

        private T ItemAt(int position) => List != null && position < List.Count ? List[position] : default(T);

        public override int GetItemViewType(int position) => GetItemViewTypeFor?.Invoke(ItemAt(position), position) ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new Holder(LayoutInflater.From(parent.Context).Inflate(layoutIds[viewType], parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            OnItem?.Invoke(ItemAt(position), holder.ItemView, position);
        }

        private class Holder : RecyclerView.ViewHolder
        {
            public Holder(View itemView) : base(itemView) { }
        }
    }
}
