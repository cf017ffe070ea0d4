/*
 * Shows a modal radio group and returns the checked button's resource id through a callback when
 * OK is pressed. It works like OrderReorderDialog, except that a non-positive starting id leaves
 * every button unchecked. The Create override keeps the AlertDialog so Cancel and OK can dismiss
 * it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile;

namespace Garrino.Mobile.Droid
{
    public class ProductReorderDialog : AlertDialog.Builder
    {
        private readonly Action<int> successCallback;
        private int selectedResourceId;
        private AlertDialog alertDialog;

        public ProductReorderDialog(Context context, int selectedResourceId, Action<int> successCallback = null) : base(context)
        {
            View layoutView = LayoutInflater.From(context).Inflate(Resource.Layout.product_reorder, null);
            SetView(layoutView);

            View cancelButton = layoutView.FindViewById(Resource.Id.cancelImageView);
            View okButton = layoutView.FindViewById(Resource.Id.okImageView);
            RadioGroup reorderRadioGroup = layoutView.FindViewById<RadioGroup>(Resource.Id.reorderRadioGroup);

            this.successCallback = successCallback;
            this.selectedResourceId = selectedResourceId;

            // Only a positive id is checked, so passing 0 opens the dialog with no button
            // selected.
            if (this.selectedResourceId > 0)
            {
                reorderRadioGroup.Check(selectedResourceId);
            }

            cancelButton.Click += CancelButton_Click;
            // This handler is attached after the preset check, so only user changes log a press
            // and update selectedResourceId.
            reorderRadioGroup.CheckedChange += ReorderRadioGroup_CheckedChange;
            okButton.Click += SaveButton_Click;
            Show();
        }

        public override AlertDialog Create()
        {
            alertDialog = base.Create();
            return alertDialog;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "CancelButton" },
            });

            // Cancel closes the dialog without invoking the callback.
            alertDialog.Dismiss();
        }

        private void ReorderRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "ReorderRadioGroup" },
            });

            selectedResourceId = e.CheckedId;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "SaveButton" },
            });

            // If the selection never changes, this returns the constructor value, for example 0
            // when nothing was preset and nothing was picked.
            successCallback?.Invoke(selectedResourceId);
            alertDialog.Dismiss();
        }
    }
}
