/*
 * Shows a modal radio group, preset to the given button id, and returns the checked button's
 * resource id through a callback when OK is pressed. The constructor checks the preset, wires the
 * handlers and shows itself. The Create override keeps the built AlertDialog so Cancel and OK can
 * dismiss it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Garrino.Mobile.Droid
{
    public class OrderReorderDialog : AlertDialog.Builder
    {
        private readonly Action<int> successCallback;
        /// <summary>
        /// Resource id of the checked radio button; it starts as the constructor argument and is
        /// replaced on each selection change.
        /// </summary>
        private int selectedResourceId;
        private AlertDialog alertDialog;

        public OrderReorderDialog(Context context, int selectedResourceId, Action<int> successCallback = null) : base(context)
        {
            View layoutView = LayoutInflater.From(context).Inflate(Resource.Layout.cart_reorder, null);
            SetView(layoutView);

            View cancelButton = layoutView.FindViewById(Resource.Id.cancelImageView);
            View okButton = layoutView.FindViewById(Resource.Id.okImageView);
            RadioGroup reorderRadioGroup = layoutView.FindViewById<RadioGroup>(Resource.Id.reorderRadioGroup);

            this.successCallback = successCallback;
            this.selectedResourceId = selectedResourceId;

            // The preset is checked before CheckedChange is subscribed, so it does not fire the
            // handler or log a press.
            reorderRadioGroup.Check(selectedResourceId);

            cancelButton.Click += CancelButton_Click;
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

            // If the user never changes the selection, the preset id passed to the constructor is
            // returned.
            successCallback?.Invoke(selectedResourceId);
            alertDialog.Dismiss();
        }
    }
}
