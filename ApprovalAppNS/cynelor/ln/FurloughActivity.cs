/*
 * Shows a list of furlough requests fetched from a mobile API, lets the user mark rows by
 * long-press, and sends approve, decline or terminate decisions for them. Fetching and sending
 * each run on a new Java thread that awaits the API service. Each thread then hops back with
 * RunOnUiThread to rebuild the adapter, so the view changes shown here happen on the UI thread.
 * The activity and its adapter share the mItems list; a reload replaces it and builds a fresh
 * adapter, which also clears every mark. The list survives recreation as JSON in the saved-state
 * bundle under "mItemsSaved".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Newtonsoft.Json;
using Android.Graphics;

using MobileDataAccess.Service;
using Android.Support.V4.Widget;

using MobileDataAccess;
using MobileDataAccess.JSON;
using MobileDataAccess.Model;
using ApprovalAppNS.cynelor.Helpers;
using Android.Support.V7.Widget;

namespace ApprovalAppNS.cynelor.ln
{
	[Activity (Label = "ProPlanListView", Theme = "@style/MyTheme" )]
	public class FurloughActivity : ActionBarActivity
	{
		private Android.Support.V7.Widget.Toolbar mToolbarLogged;

		/// <summary>
		/// Shared with the current adapter; a fetch swaps in a new list rather than editing this
		/// one, so the adapter has to be rebuilt to see it.
		/// </summary>
		List<Furlough> mItems;
		ListView mListView;
		FurloughListViewAdapter adapter;
		ProgressBar mProgressBar;
		TextView mTxtEmptyResult;

		MobileAPIService mobileAPIService;
		User user;
		SwipeRefreshLayout swipeContainer;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// On recreation the rows come back from the JSON written by OnSaveInstanceState, so
			// they show before any network call; on a fresh start the list begins empty.
			if (bundle != null) {
				mItems = JsonConvert.DeserializeObject<List<Furlough>> (bundle.GetString ("mItemsSaved"));
			} else {
				mItems = new List<Furlough> ();
			}


			// The Application object is cast to User, so the app's application class has to be
			// User or this cast throws InvalidCastException.
			user = (User)this.Application;
			mobileAPIService = new MobileAPIService (user);

			SetContentView (Resource.Layout.FurloughActivity);

			// A Toolbar to display
			mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(mToolbarLogged);
			// Set toolbar title
			SupportActionBar.Title = "ProPlan";

			mToolbarLogged.MenuItemClick += mToolbarLogged_MenuItemClick;

			// Custom Action bar text view
			TextView myTitle = FindViewById<TextView> (Resource.Id.toolbarTitle);
			myTitle.SetText (Resource.String.furloughActivityName);

			swipeContainer = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeContainer);
			swipeContainer.Refresh += SwipeContainer_Refresh;
			mTxtEmptyResult = FindViewById<TextView> (Resource.Id.txtEmptyResult);

			ImageButton btnBack = FindViewById<ImageButton> (Resource.Id.toolbarButton);
			btnBack.Click += (object sender, EventArgs e) => {
				this.Finish();	
			};

			mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
			mListView = FindViewById<ListView>(Resource.Id.listView);
			mListView.ChoiceMode = ChoiceMode.Multiple;

			// Marks live in the adapter's own dictionary, toggled by long-press, not in the
			// ListView's checked positions.
			adapter = new FurloughListViewAdapter(this, mItems);
			mListView.Adapter = adapter;

			// With an empty list the placeholder text stays visible until a fetch hides it.
			if (mItems.Count == 0) {
				mTxtEmptyResult.Visibility = ViewStates.Visible;
			}

			mListView.ItemClick += mListView_ItemClick;
			mListView.ItemLongClick += mListView_ItemLongClick;

			ImageButton ibHistory = FindViewById<ImageButton>(Resource.Id.ibHistory);
			ImageButton ibApprove = FindViewById<ImageButton>(Resource.Id.ibApproveButton);
			ImageButton ibDecline = FindViewById<ImageButton>(Resource.Id.ibDeclineButton);

			ibHistory.Click += ibActionsButtons_click;
			ibApprove.Click += ibActionsButtons_click;
			ibDecline.Click += ibActionsButtons_click;

			// Only a fresh start fetches here, and Post queues the call on the UI thread after
			// setup finishes. OnResume also runs after OnCreate and starts its own fetch.
			if (bundle == null) {
				swipeContainer.Post (() => callNewThread_wsLNGetListOfFurlough());
			}
		}


		void SwipeContainer_Refresh (object sender, EventArgs e)
		{
			callNewThread_wsLNGetListOfFurlough();
		}

		/// <summary>
		/// Reloads each time the activity comes to the foreground, including the first start and
		/// every return from FurloughDetailActivity.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();

			callNewThread_wsLNGetListOfFurlough ();
		}

		int save = 0;
		protected override void OnSaveInstanceState (Bundle outState)
		{
			save++;

			// OnCreate and OnRestoreInstanceState both read this key back.
			outState.PutString ("mItemsSaved", JsonConvert.SerializeObject (mItems));

			base.OnSaveInstanceState (outState);
		}

		protected override void OnRestoreInstanceState (Bundle savedInstanceState)
		{
			mItems = JsonConvert.DeserializeObject<List<Furlough>> (savedInstanceState.GetString ("mItemsSaved"));

			base.OnRestoreInstanceState (savedInstanceState);
		}

		void mToolbarLogged_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
			// Only the refresh action is handled; any other menu id falls through and does
			// nothing.
			case Resource.Id.action_refresh:
				swipeContainer.Post(() => callNewThread_wsLNGetListOfFurlough());
				return;
			}
		}


		void ibActionsButtons_click(object sender, EventArgs e)
		{
			ImageButton btn = (ImageButton)sender;
			string outErrorMessage = "";

			// Built from the adapter's marks at the moment of the click; for example, marks on
			// rows 0 and 2 give those two Furlough objects.
			List<Furlough> validaceChecked = adapter.CheckedItems;

			// History from all
			if (btn.Id == Resource.Id.ibHistory)
			{
				// History acts on every loaded row regardless of marks, so it reports NOT_CHECKED
				// only when the whole list is empty.
				validaceChecked = mItems;
			}

			if (validaceChecked.Count == 0) {
				outErrorMessage = ToastHelper.NOT_CHECKED;
			} else {
				switch (btn.Id)
				{
				// Decline asks for a reason first and sends decision false; approve and history
				// confirm with a plain dialog and send decision true with an empty reason.
				case Resource.Id.ibDeclineButton:
					ShowAlertDialogWithReasonForOneItem (validaceChecked, Resource.String.txtAreYouSureDecline);
					break;

				case Resource.Id.ibApproveButton:
					AlertDialog.Builder alert1 = new AlertDialog.Builder (this);
					alert1.SetMessage (Resource.String.txtAreYouSureApprove);

					// The send runs only when the user confirms. The dialog does not block, so the
					// code after this switch has already run by then.
					alert1.SetPositiveButton(Resource.String.ok, (senderAlert, args) => {
						try {
							callNewThread_wsLNSetFurlough(
								true, validaceChecked, "", out outErrorMessage
							);
						} catch (ConnectionIntranetException) {
							ToastHelper.ShowNoInternetConnection(this);
						}
					});
					alert1.SetNegativeButton (Resource.String.cancel, (senderAlert, args) => { });
					alert1.Create().Show();
					break;

				case Resource.Id.ibHistory:
					AlertDialog.Builder alert2 = new AlertDialog.Builder (this);
					alert2.SetMessage (Resource.String.txtAreYouSureTerminate);

					alert2.SetPositiveButton(Resource.String.ok, (senderAlert, args) => {
						try {
							callNewThread_wsLNSetFurlough(
								true, validaceChecked, "", out outErrorMessage
							);
						} catch (ConnectionIntranetException) {
							ToastHelper.ShowNoInternetConnection(this);
						}
					});
					alert2.SetNegativeButton (Resource.String.cancel, (senderAlert, args) => { });
					alert2.Create().Show();
					break;

				default: break;
				}
			}

			// Dialogs return at once, so here the status is either NOT_CHECKED or empty, and an
			// empty status shows no toast.
			ToastHelper.ShowOutputMessage(this, outErrorMessage);
		}

		// Thread for DocApprove & DocDecline
		bool callNewThread_wsLNSetFurlough(bool decision, List<Furlough> validItems, string reason, out string errorMessage) {
			// Sends every id of validItems in one FurloughModel and returns at once. The worker
			// thread awaits the API, then on the UI thread rebuilds the adapter, hides the
			// progress bar, and either shows the no-connection toast or shows the server messages
			// and reloads the list.
			errorMessage = "";
			bool isErrorMain = false;

			try
			{
				new Java.Lang.Thread(async delegate
				{
					bool isError = false;
					bool isDataOK = false;
					string result = "";

					try
					{
						FurloughModel model = new FurloughModel () {
							Decision = decision,
							Reason = reason
						};
						// Only ids go to the server, in the order of validItems.
						foreach (Furlough item in validItems) {
							model.Ids.Add (item.ID);
						}

						var task = mobileAPIService.CallSetFurlough (model);
						JSONReturnSetCollections jsInput = await task;
						if (task.IsCompleted)
						{
							// Each returned status adds its index and message to the toast text;
							// for example, two items answering "A" and "B" give "\n0:A\n1:B".
							foreach (JSONReturnSetStatus stats in jsInput.Items) {
								if (stats.Status) {
									isDataOK = true;
								}
								result += "\n" + jsInput.Items.IndexOf(stats) + ":" + stats.Message;
							}
						}
					} catch (Java.Lang.Exception) {
						// Any failure of the call, Java or .NET, is reported as a connection
						// problem on the UI thread below.
						isError = true;
					} catch (Exception) {
						isError = true;
					}

					RunOnUiThread(() =>
					{
						if(mItems != null && mItems.Count == 0){
							mTxtEmptyResult.Visibility = ViewStates.Visible;
						}

						// adapter update
						adapter = new FurloughListViewAdapter(this, mItems);
						mListView.Adapter = adapter;

						mProgressBar.Visibility = ViewStates.Invisible;
						if(isError)
						{
							ToastHelper.ShowNoInternetConnection (this);
							isErrorMain = true;
						}
						else
						{
							Toast.MakeText (this, result, ToastLength.Long).Show ();
							// After a successful send the list is fetched again, so the shown rows
							// follow the server's current state.
							callNewThread_wsLNGetListOfFurlough ();
						}
					});
				}).Start();

				// These run on the calling UI thread right after Start. The worker's RunOnUiThread
				// callback is queued behind the current handler, so it cannot hide the progress
				// bar before it is shown here.
				mTxtEmptyResult.Visibility = ViewStates.Invisible;
				mProgressBar.Visibility = ViewStates.Visible;
			} catch (Exception)
			{
				ToastHelper.ShowNoInternetConnection (this);
			}

			return !isErrorMain;
		}


		// Thread for DocMain (Here we get items)
		void callNewThread_wsLNGetListOfFurlough ()
		{
			// Loads the whole list on a worker thread. The refresh spinner is turned on below and
			// turned off in the final UI callback, whether or not the call failed.
			new Java.Lang.Thread(async delegate
			{
				bool isError = false;
				bool isDataOK = false;

				try
				{
						var task = mobileAPIService.CallGetFurlough();
						FurloughCollections jsInput = await task;
						if (task.IsCompleted)
						{
							isDataOK = true;
							if (jsInput.Items != null) {
								// The "as" cast gives null if Items is not a List, and the Count
								// check below then throws. The list is swapped on the UI thread, ahead
								// of the callback below, so a tap never reads rows the adapter lacks.
								RunOnUiThread(() => mItems = jsInput.Items as List<Furlough>);
							}
						}
				} catch (Java.Lang.Exception) {
					isError = true;
				} catch (Exception) {
					isError = true;
				}

				RunOnUiThread(() =>
				{
					// If the fetch failed, mItems keeps its previous rows, so the old list is
					// rebuilt and shown along with the error toast.
					if (mItems.Count == 0) {
						mTxtEmptyResult.Visibility = ViewStates.Visible;
					}

					// Rebuilding is needed because mItems may now be a different list object from
					// the one the old adapter holds.
					adapter = new FurloughListViewAdapter(this, mItems);
					mListView.Adapter = adapter;

					swipeContainer.Refreshing = false;

					if(isError) {
						ToastHelper.ShowNoInternetConnection (this);
					}
				});
			}).Start();

			// Set on the UI thread before the worker's callback can run, so the placeholder is
			// hidden and the spinner shows for the whole load.
			mTxtEmptyResult.Visibility = ViewStates.Invisible;
			swipeContainer.Refreshing = true;
		}

		void mListView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			Intent intent = new Intent (this, typeof(FurloughDetailActivity));

			// The tapped row is passed whole as JSON under "item". Positions match mItems because
			// the adapter is built from the same list.
			intent.PutExtra ("item", JsonConvert.SerializeObject (mItems [e.Position]));

			StartActivity (intent);
		}


		void mListView_ItemLongClick (object sender, AdapterView.ItemLongClickEventArgs e)
		{
			e.View.Selected = true;

			mListView.SetItemChecked (e.Position, mListView.IsItemChecked (e.Position));

			// Long-press flips this row's mark in the adapter, while a short tap opens the detail
			// screen instead.
			adapter.toggleClick (e.Position);
			adapter.NotifyDataSetChanged ();
		}
			

		/// <summary>
		/// Asks for a decline reason in a text field. An empty reason shows a warning toast and
		/// reopens the same dialog, so the send happens only with non-empty text; fromDialog is
		/// only passed on to the reopened dialog.
		/// </summary>
		public void ShowAlertDialogWithReasonForOneItem (List<Furlough> items, int resId, bool fromDialog = false) {
			string outErrorMessage = "";

			AlertDialog.Builder alert = new AlertDialog.Builder (this);
			alert.SetMessage (resId);

			var param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.MatchParent);
			// SetMargins takes pixels, not dp.
			param.SetMargins (10, 0, 10, 0);

			EditText input = new EditText (this);
			input.SetHint (Resource.String.reason);
			input.LayoutParameters = param;

			alert.SetView (input);

			alert.SetPositiveButton(Resource.String.ok, (senderAlert, args) => {
				try {
					string reason = input.Text.ToString();

					if (string.IsNullOrEmpty (reason)) {
						Toast.MakeText (this, Resource.String.warning, ToastLength.Short).Show();
						ShowAlertDialogWithReasonForOneItem(items, resId, fromDialog);
 					} else {
						callNewThread_wsLNSetFurlough(
							false, items, reason, out outErrorMessage
						);
					}
				} catch (ConnectionIntranetException) {
					ToastHelper.ShowNoInternetConnection(this);
				}
			});
			alert.SetNegativeButton (Resource.String.cancel, (senderAlert, args) => { });
			alert.Create().Show();
		}

		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.toolbarActions, menu);
			return base.OnCreateOptionsMenu (menu);
		}
	}


	/// <summary>
	/// Wraps a list of Furlough rows and keeps a mark per position that starts false. It does not
	/// watch the list for changes, so callers make a new adapter whenever the list is replaced.
	/// </summary>
	class FurloughListViewAdapter : BaseAdapter<Furlough>
	{
		List<Furlough> mItems;
		/// <summary>
		/// Keys are positions 0 to Count-1, set once at construction.
		/// </summary>
		Dictionary<int, bool> checkedItems = new Dictionary<int, bool>();
		Context mContext;

		/// <summary>
		/// Built fresh on each read by walking the map and looking up each marked position in
		/// mItems, in the dictionary's enumeration order.
		/// </summary>
		public List<Furlough> CheckedItems {
			get {
				List<Furlough> items = new List<Furlough> ();
				foreach (var item in checkedItems)
					if (item.Value == true)
						items.Add (mItems.ElementAt (item.Key));
				
				return items;
			}
		}

		public FurloughListViewAdapter (Context context, List<Furlough> items)
		{
			mItems = items;
			mContext = context;
			for (int i = 0; i < items.Count; i++) {
				checkedItems.Add (i, false);
			}
		}

		public override long GetItemId (int position)
		{
			// The position is used as the id, so ids change when the list is reloaded in a
			// different order.
			return position;
		}

		public override Furlough this [int position] {
			get { return mItems [position]; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent) {
			View row = convertView;

			// Reuses the recycled row when the ListView offers one. Every field below is set on
			// each call so no text or mark is left over from another position.
			if (row == null) {
				row = LayoutInflater.From (mContext).Inflate (Resource.Layout.FurloughAdapter, null, false);
			}

			ImageView check = row.FindViewById<ImageView> (Resource.Id.ivCheckVacationItem);

			if (checkedItems [position])
			{
				check.SetImageResource (Resource.Drawable.abc_btn_check_to_on_mtrl_000);
			} else {
				check.SetImageResource (Resource.Drawable.abc_btn_check_to_on_mtrl_015);
			}

			ImageView status = row.FindViewById<ImageView> (Resource.Id.ivStatusVacationItem);

			// Name - Date Range
			TextView title = row.FindViewById<TextView> (Resource.Id.txtRange);
			title.Text = mItems[position].Start + " - " + mItems[position].End;

			// SubActivity - Name
			TextView subtitle = row.FindViewById<TextView> (Resource.Id.txtHoliday);
			subtitle.Text = mItems[position].Place;

			TextView subtitle3 = row.FindViewById<TextView> (Resource.Id.txtEmployee);
			subtitle3.Text = mItems[position].Name;

			// And DATE
			TextView submissionDate = row.FindViewById<TextView> (Resource.Id.txtTime);

			// When Days round-trips through its string as an int, a suffix is picked by count: 1
			// gives "1 den", 3 gives "3 dny", 0 or 7 give "dnů". A value that fails to parse, or
			// parses to a different number, gets " dne".
			int resultParseInt = 0;
			int.TryParse (mItems [position].Days.ToString(), out resultParseInt);
			if (resultParseInt == mItems[position].Days)
			{
				submissionDate.Text = mItems[position].Days.ToString();
				switch (resultParseInt)
				{
				case 1:
					submissionDate.Text += (" den");
					break;

				case 2:
				case 3:
				case 4:
					submissionDate.Text += (" dny");
					break;

				default:
					submissionDate.Text += (" dnů");
					break;
				}
			}
			else
			{
				submissionDate.Text = mItems[position].Days.ToString () + " dne";
			}

			return row;
		}
		/// <summary>
		/// Positions outside the initial map are ignored; a valid one flips its mark and redraws
		/// the list.
		/// </summary>
		public void toggleClick (int position) {
			if (checkedItems.ContainsKey(position)) {
				checkedItems[position] = !checkedItems[position];
				NotifyDataSetChanged ();
			}
		}

		public override int Count {
			get {
				// Returns 0 for a null list instead of throwing.
				return mItems == null ? 0 : mItems.Count;
			}
		}

	}

}
