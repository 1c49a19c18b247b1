/*
 * Shows one travel order in a dialog with no title and lets the user accept or reject it. The
 * order is kept as JSON in the fragment arguments; OnCreateView decodes it into mItem, writes its
 * fields into the layout's text views and wires two image buttons. Either button raises
 * mOnDialogValidaceComplete with a type of 1 or -1 and the order, then closes the dialog. The flow
 * matches the furlough dialog; only the record type, layout and fields differ.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileDataAccess.JSON;
using Newtonsoft.Json;
using System;


namespace ApprovalAppNS.cynelor.to
{

    class dialog_TravelOrderInfo : DialogFragment
    {
        /// <summary>
        /// OnCreateView overwrites this with the copy decoded from the arguments, which is the
        /// object the event hands out.
        /// </summary>
        private TravelOrder mItem;


        /// <summary>
        /// Listeners receive Type 1 from ib_Correct or -1 from ib_NotCorrect, along with the order.
        /// </summary>
        public event EventHandler<OnDialogTravelOrderEventArgs> mOnDialogValidaceComplete;

        /// <summary>
        /// The framework recreates the fragment, after a rotation or a process restore, through
        /// this constructor and hands the saved arguments back to it.
        /// </summary>
        public dialog_TravelOrderInfo() { }

        /// <summary>
        /// The order is also kept as JSON in the fragment arguments, so a recreated fragment
        /// reads it back in OnCreateView.
        /// </summary>
        public dialog_TravelOrderInfo(TravelOrder item) {
            mItem = item;
            Arguments = new Bundle();
            Arguments.PutString("item", JsonConvert.SerializeObject(item));

        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {


            base.OnCreateView(inflater, container, savedInstanceState);
            // The arguments, not the constructor field, are the source here, so a recreated
            // fragment still has its order.
            mItem = JsonConvert.DeserializeObject<TravelOrder>(Arguments.GetString("item"));

            View view = inflater.Inflate(Resource.Layout.dialog_TravelOrderInfo_layout, container, false);

            // This layout reuses view ids named after the furlough layout, so the names describe
            // ids rather than furlough data.
            TextView tv_FurloughID = view.FindViewById<TextView>(Resource.Id.tv_FurloughID);
            TextView tv_FurloughDate = view.FindViewById<TextView>(Resource.Id.tv_FurloughDate);
            TextView tv_FurloughDepart = view.FindViewById<TextView>(Resource.Id.tv_FurloughDepart);
            TextView tv_FurloughFullName = view.FindViewById<TextView>(Resource.Id.tv_FurloughFullName);
            TextView tv_TravelWorkplace = view.FindViewById<TextView>(Resource.Id.tv_TravelWorkplace);
            TextView tv_TravelDate = view.FindViewById<TextView>(Resource.Id.tv_TravelDate);
            TextView tv_FurloughStart = view.FindViewById<TextView>(Resource.Id.tv_FurloughStart);
            TextView tv_FurloughEnd = view.FindViewById<TextView>(Resource.Id.tv_FurloughEnd);
            TextView tv_TravelFrom = view.FindViewById<TextView>(Resource.Id.tv_TravelFrom);
            // The destination goes into the view with the tv_FurloughPlace id, which is the slot
            // the layout gives it.
            TextView tv_TravelTo = view.FindViewById<TextView>(Resource.Id.tv_FurloughPlace);
            TextView tv_TravelEndTo = view.FindViewById<TextView>(Resource.Id.tv_TravelEndTo);

            tv_FurloughID.Text = mItem.Id;
            tv_FurloughDepart.Text = mItem.DepartCis;
            tv_FurloughFullName.Text = mItem.Name;
            tv_TravelWorkplace.Text = mItem.Residence;
            // Date and time are joined by one space: Start "A" and StartTime "B" give "A B". A
            // null argument formats as empty, leaving "A ".
            tv_FurloughStart.Text = String.Format("{0} {1}",mItem.Start, mItem.StartTime);
            tv_FurloughEnd.Text = String.Format("{0} {1}", mItem.End, mItem.EndTime);
            tv_TravelFrom.Text = mItem.From;
            tv_TravelTo.Text = mItem.To;
            tv_TravelEndTo.Text = mItem.EndTo;

            ImageButton ib_validate = view.FindViewById<ImageButton>(Resource.Id.ib_Correct);
            ImageButton ib_invalidate = view.FindViewById<ImageButton>(Resource.Id.ib_NotCorrect);

            ib_validate.Click += delegate
            {
                // A listener must be attached before a tap, because raising an event with no
                // subscribers throws. The dialog closes only after the listener returns.
                mOnDialogValidaceComplete(this, new OnDialogTravelOrderEventArgs(1, mItem));
                this.Dismiss();
            };

            ib_invalidate.Click += delegate
            {
                mOnDialogValidaceComplete(this, new OnDialogTravelOrderEventArgs(-1, mItem));
                this.Dismiss();
            };
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // This must precede base.OnActivityCreated, where the dialog receives its content
            // view; requesting it after that throws.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
        }

    }

    /// <summary>
    /// Holds the choice (1 to accept, -1 to reject) and the travel order it applies to.
    /// </summary>
    class OnDialogTravelOrderEventArgs : EventArgs
    {
        private int mType;
        private TravelOrder mItem;

        public int Type { get { return mType; } set { mType = value; } }
        public TravelOrder TravelOrder { get { return mItem; } set { mItem = value; } }
        public OnDialogTravelOrderEventArgs(int type, TravelOrder item) {
            mType = type;
            mItem = item;
        }
    }
}
