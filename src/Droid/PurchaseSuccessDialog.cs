/*
 * Shows a title and message in a custom dialog as soon as it is constructed. The done button
 * dismisses it, and any way of dismissing runs the optional callback. Create keeps the built
 * dialog so the button handler can dismiss it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Garrino.Mobile.Droid {
	public class PurchaseSuccessDialog : AlertDialog.Builder, IDialogInterfaceOnDismissListener {
		readonly System.Action dismissCallback;
		AlertDialog alertDialog;

		public PurchaseSuccessDialog(Context context, string titulo, string mensaje, System.Action dismissCallback = null) : base(context) {
			View view = LayoutInflater.From(context).Inflate(Resource.Layout.activity_purchase_success, null);
			SetView(view);
			View doneButton = view.FindViewById(Resource.Id.doneButton);
			TextView messageText = view.FindViewById<TextView>(Resource.Id.messageText);
			TextView titleText = view.FindViewById<TextView>(Resource.Id.titleText);
			this.dismissCallback = dismissCallback;

			messageText.Text = mensaje;
			titleText.Text = titulo;

			doneButton.Click += DoneButton_Click;
			SetOnDismissListener(this);
			// Show goes through the overridden Create, which stores alertDialog before the done
			// button can be tapped.
			Show();
		}

		void IDialogInterfaceOnDismissListener.OnDismiss(IDialogInterface dialog) {
			// Runs on every dismissal, whether from the done button or otherwise; nothing happens
			// without a callback.
			dismissCallback?.Invoke();
		}

		public override AlertDialog Create() {
			alertDialog = base.Create();
			return alertDialog;
		}

		void DoneButton_Click(object sender, EventArgs e) {
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
				{"sender", "DoneButton"}
			});

			alertDialog.Dismiss();
		}
	}
}
