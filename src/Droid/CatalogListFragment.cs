/*
 * Shows a two-column grid of locally stored catalogs and, when one is tapped, hands its URL to the
 * system download manager, asking for storage permission first when it is not yet granted.
 * OnCreateView builds everything through SetView, which wires the adapter, the buttons and a
 * notification-count handler; that handler is kept in a field so OnDestroyView can detach it.
 * OnStart refreshes the cart badge from local cart data each time the fragment becomes visible.
 * When permission is missing, the pending URL is stored in pathDownload and the download resumes
 * in OnRequestPermissionsResult once request code 0 comes back with nothing denied.
 * OnActivityResult writes a downloaded PDF into a document the user created and then opens it in a
 * viewer.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;
using FFImageLoading;
using Android.Graphics;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Widget;
using System.Net;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Android.App;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    public class CatalogListFragment : AndroidX.Fragment.App.Fragment
    {
        private String downloadFilePath;
        /// <summary>
        /// Request code that OnActivityResult matches to recognise the create-document result; any
        /// other code gets only the base handling.
        /// </summary>
        private readonly int createDocumentRequest = 1001;
        private RecyclerView recyclerView;
        private SimpleRecyclerViewAdapter<CatalagoCBController> adapter;
        private SwipeRefreshLayout swipeRefreshLayout;
        private TextView cartTextView;
        private TextView notificacionBadgeTextView;
        private UserSessionController userSession;
        /// <summary>
        /// Holds the exact delegate added to ActualizarNumeroNotificaciones in SetView, so
        /// OnDestroyView can remove that same instance; removing a freshly written lambda would not
        /// match and the subscription would stay.
        /// </summary>
        private EventHandler actualizarNotificaciones;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return SetView(inflater, container);
        }
        public override void OnDestroyView()
        {
            // Unsubscribing before the base call keeps the static event from updating this
            // fragment's badge view after the view is gone.
            NotificationController.ActualizarNumeroNotificaciones -= actualizarNotificaciones;
            base.OnDestroyView();
        }
        public override void OnStart()
        {
            base.OnStart();

            // Carrito
            CartController localData = CartController.GetLocalData();
            // With no local cart data, the badge keeps whatever text and visibility the layout
            // gave it.
            if (localData != null)
            {
                long totalProductos = localData.TotalProducts;
                cartTextView.Text = $"{totalProductos}";
                // SetGone receives true for zero or fewer items, so a total of 0 sets the text "0"
                // but passes true, while a total of 3 shows "3" and passes false.
                cartTextView.SetGone(totalProductos <= 0);
            }
        }
        public override void OnResume()
        {
            base.OnResume();
            AppAnalytics.Instance.LogEvent("screen_view", new Dictionary<object, object>()
            {
                {"screen_class", "CatalogList" },
                {"screen_name", "Catalog list" },
            });
        }
        /// <summary>
        /// Because the method is async void, it returns to Android at the first await, and the
        /// write and viewer launch finish after the callback has returned; errors inside the try
        /// are caught there.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == createDocumentRequest && resultCode == (int)Result.Ok)
            {
                if (resultCode == (int)Result.Ok)
                {
                    try
                    {
                        var uri = data.Data;
                        Console.WriteLine($"[App] Document created: {uri}");

                        // The output stream wraps this descriptor, so the stream is closed before
                        // the descriptor below.
                        var fileDescriptor = this.Activity.ContentResolver.OpenFileDescriptor(uri, "w");
                        var fileOutputStream = new Java.IO.FileOutputStream(fileDescriptor.FileDescriptor);

                        // Downloads the whole file into memory off the UI thread before writing it,
                        // so the size of the PDF sets peak memory.
                        byte[] bytes = await new WebClient().DownloadDataTaskAsync(new System.Uri(downloadFilePath));
                        fileOutputStream.Write(bytes);
                        fileOutputStream.Close();

                        fileDescriptor.Close();
                        // Cleared on both the success and the failure path, so one stored path
                        // serves a single document.
                        downloadFilePath = null;
                        // Grants read access on the URI to this app's own package; the viewer
                        // intent below also carries the read flag so the chosen PDF app can open
                        // it.
                        this.Context.GrantUriPermission(this.Context.PackageName, uri, ActivityFlags.GrantReadUriPermission);

                        Intent target = new Intent(Intent.ActionView);
                        target.SetDataAndType(uri, "application/pdf");
                        target.AddFlags(ActivityFlags.GrantReadUriPermission);
                        StartActivity(target);
                    }
                    catch (Exception ex)
                    {
                        downloadFilePath = null;
                        Console.WriteLine(ex);
                        // Failures from opening the document, downloading or writing all land here
                        // and are shown to the user with the exception message.
                        AppAlertDialog.ShowSimpleAlert(this.Context, RequestStatusEnum.DATA_ERROR, ex.Message, "OK", null);
                    }
                }
                else
                {
                    downloadFilePath = null;
                }
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Starts true, so an empty grantResults array counts as all granted; with request code
            // 0 that calls DownloadFile, which checks the permission again itself.
            bool haveAllPermissions = true;
            foreach (Permission result in grantResults)
            {
                if (result == Permission.Denied)
                {
                    haveAllPermissions = false;
                    AppAlertDialog.ShowSimpleAlert(this.Context, RequestStatusEnum.DATA_ERROR, ParametroController.GetParametroValor("PermisoDenegado"), "OK", null);
                    // Stops at the first denial, so the alert appears once even when several
                    // permissions are denied.
                    break;
                }
            }
            if (haveAllPermissions)
            {
                // Code 0 is the one DownloadFile passes to RequestPermissions, so this retries
                // with the path it stored.
                if (requestCode == 0)
                {
                    DownloadFile(pathDownload);
                    return;
                }
            }
            // Reached when a permission was denied or the request code is not 0.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// URL waiting on the storage permission, set by DownloadFile just before it asks for it.
        /// </summary>
        private string pathDownload;

        private void CartButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>()
            {
                {"sender", "CartButton" },
            });
            OpenCart();
        }

        private void NotificationsButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>()
            {
                {"sender", "NotificationsButton" },
            });
            RegisterFuncionality((int)TipoFuncionalidadEnum.NotificationHistory);
            OpenNotifications();
        }
        /// <summary>
        /// The callback only logs the outcome; the caller opens the notifications screen right away
        /// without waiting for it.
        /// </summary>
        private void RegisterFuncionality(int funcionalityId)
        {
            FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId, (RequestStatusEnum requestStatus, string message) => {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    Console.WriteLine("Register FuncionalityId: {0}. Success message: {1} ", funcionalityId, message);
                }
                else
                {
                    Console.Error.WriteLine("Register Funcionality: {0}.Fail message: {1} ", funcionalityId, message);

                }
            });
            
        }
        private void SwipeRefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>()
            {
                {"sender", "SwipeRefreshLayout" },
            });
            // The gesture logs analytics and ends the spinner at once; catalogs are not reloaded
            // here.
            swipeRefreshLayout.Refreshing = false;

        }

        private void ScrollTopButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>()
            {
                {"sender", "ScrollTopButton" },
            });
            recyclerView.SmoothScrollToPosition(0);

        }

        private void ViewItem_Click(object sender, EventArgs e)
        {
            // The position from the clicked view is used directly as an index into adapter.List.
            int position = (sender as View).GetAdapterPositionInRecyclerView(recyclerView);
            Console.WriteLine("Clicked on view item {0}", position);
            CatalagoCBController catalago = adapter.List[position];

            DownloadFile(catalago.Url);
        }

        private void DownloadFile(string path)
        {

            // The download runs only with WriteExternalStorage granted; otherwise the path is
            // stashed and the flow resumes in OnRequestPermissionsResult.
            if (ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {

                var uri = Android.Net.Uri.Parse(path);
                DownloadManager.Request request = new DownloadManager.Request(Android.Net.Uri.Parse(path));
                // Limited to Wi-Fi and barred from roaming, so the download manager does not run
                // this request over mobile data.
                request.SetAllowedNetworkTypes(DownloadNetwork.Wifi);
                request.SetAllowedOverRoaming(false);
                // The title is the last path segment with every ".pdf" or ".PDF" removed, e.g.
                // "catalogo.pdf" gives "catalogo" and "a.pdf.b.pdf" gives "a.b", while the saved
                // file keeps the full segment.
                request.SetTitle(uri.LastPathSegment.Replace(".pdf", string.Empty).Replace(".PDF", string.Empty));
                request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, uri.LastPathSegment);
                request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                DownloadManager manager = (DownloadManager)this.Activity.GetSystemService(Context.DownloadService);
                manager.Enqueue(request);
                // After enqueuing, opens the system downloads list; it is started from the
                // application context, hence the NewTask flag.
                Intent intent = new Intent();
                intent.SetAction(DownloadManager.ActionViewDownloads);
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            else
            {
                pathDownload = path;
                this.RequestPermissions(new String[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
        }
        private void OpenCart()
        {
            Intent cartIntent = new Intent(this.Context, typeof(CartListActivity));
            StartActivity(cartIntent);
        }
        private void OpenNotifications()
        {
            Intent notificationsIntent = new Intent(this.Context, typeof(NotificationListActivity));
            StartActivity(notificationsIntent);
        }
        private void SetCatalogs()
        {




            // Catalogs come only from local data; the refresh gesture in this fragment does not
            // reload them.
            List<CatalagoCBController> items = CatalagoCBController.GetAllLocalData();




            adapter.List = items;
            // A full data-set notification rebinds every visible cell.
            adapter.NotifyDataSetChanged();


        }

        private void SetNotificacionesBadge()
        {
            // The count is read again inside the UI-thread lambdas, so the text shows the value
            // when they run; if Activity is null nothing is updated.
            if (NotificationController.NotificacionesNoLeidas > 0)
            {
                // The badge event can fire off the UI thread, so both cases are posted to it.
                Activity?.RunOnUiThread(() =>
                {
                    notificacionBadgeTextView.Visibility = ViewStates.Visible;
                    notificacionBadgeTextView.Text = NotificationController.NotificacionesNoLeidas.ToString();
                });
            }
            else
            {
                Activity?.RunOnUiThread(() => notificacionBadgeTextView.Visibility = ViewStates.Gone);
            }
        }

        #region UI
        /// <summary>
        /// Order matters: the adapter exists before the RecyclerView receives it, the view
        /// references are found before handlers and SetNotificacionesBadge use them, and the
        /// subscription is made before the first badge update.
        /// </summary>
        private View SetView(LayoutInflater inflater, ViewGroup container)
        {
            userSession = UserSessionController.GetLocalData();
            adapter = new SimpleRecyclerViewAdapter<CatalagoCBController>(Resource.Layout.layout_grid_item_catalog);
            // Runs each time a cell is bound; an image is loaded only when Media is non-empty,
            // downsampled to 180 dip.
            adapter.OnItem = delegate (CatalagoCBController item, View viewItem, int position)
            {
                ImageView notificationImage = viewItem.FindViewById<ImageView>(Resource.Id.ivNotification);

                if (!string.IsNullOrEmpty(item.Media))
                {
                    FFImageLoading.ImageService.Instance.LoadUrl($"{item.Media}")
                    .DownSampleInDip(180)
                    .Into(notificationImage);
                }
                //Subscribe to event
                viewItem.Click -= ViewItem_Click;
                // Removing before adding keeps exactly one ViewItem_Click on a cell even though
                // recycled cells are bound many times.
                viewItem.Click += ViewItem_Click;

            };
            View view = inflater.Inflate(Resource.Layout.fragment_catalog, container, false);

            View cartButton = view.FindViewById(Resource.Id.btnCartFloating);
            View notificationsButton = view.FindViewById(Resource.Id.btnNotifications);
            View scrollTopButton = view.FindViewById(Resource.Id.btnGoTop);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler);
            swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            cartTextView = view.FindViewById<TextView>(Resource.Id.tilBadge);
            notificacionBadgeTextView = view.FindViewById<TextView>(Resource.Id.tilNotificationBadge);



            recyclerView.SetAdapter(adapter);

            // Two columns per row.
            recyclerView.SetLayoutManager(new GridLayoutManager(this.Context, 2));

            cartButton.Click += CartButton_Click;
            notificationsButton.Click += NotificationsButton_Click;
            scrollTopButton.Click += ScrollTopButton_Click;


            swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;

            // Added each time the view is created and removed in OnDestroyView.
            NotificationController.ActualizarNumeroNotificaciones += actualizarNotificaciones = (s, e) => SetNotificacionesBadge();
            SetNotificacionesBadge();

            SetCatalogs();

            return view;
        }

        #endregion
    
    }
}
