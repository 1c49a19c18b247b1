/*
 * Shows one furlough record in a dialog with no title and lets the user accept or reject it. The
 * record travels as JSON in the fragment arguments. The constructor writes it, and OnCreateView
 * reads it back into mItem, fills the text views and wires two image buttons. Either button raises
 * mOnDialogValidaceComplete with a type of 1 or -1 and the record, then dismisses the dialog.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileDataAccess.JSON;
using Newtonsoft.Json;
using System;

namespace ApprovalAppNS.cynelor.ln
{

    class dialog_FurloughInfo : DialogFragment
    {
        /// <summary>
        /// OnCreateView replaces this with a new object decoded from the arguments, so listeners
        /// get that copy rather than the instance given to the constructor.
        /// </summary>
        private Furlough mItem;

        /// <summary>
        /// Listeners get this dialog as sender, with Type 1 from ib_Correct or -1 from
        /// ib_NotCorrect.
        /// </summary>
        public event EventHandler<OnDialogFurloughEventArgs> mOnDialogValidaceComplete;

        /// <summary>
        /// The framework recreates the fragment, after a rotation or a process restore, through
        /// this constructor and hands the saved arguments back to it.
        /// </summary>
        public dialog_FurloughInfo() { }

        /// <summary>
        /// The item is also kept as JSON in the fragment arguments, so a recreated fragment
        /// reads it back in OnCreateView.
        /// </summary>
        public dialog_FurloughInfo(Furlough item) {
            mItem = item;
            Arguments = new Bundle();
            Arguments.PutString("item", JsonConvert.SerializeObject(item));

        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
           
           
            base.OnCreateView(inflater, container, savedInstanceState);
            // Reading from Arguments, not from the constructor's field, lets a fragment built by
            // the empty constructor show the same record.
            mItem = JsonConvert.DeserializeObject<Furlough>(Arguments.GetString("item"));

            // attachToRoot is false because the DialogFragment places the returned view in its
            // dialog itself.
            View view = inflater.Inflate(Resource.Layout.dialog_FurloughInfo_layout, container, false);

            TextView tv_FurloughID = view.FindViewById<TextView>(Resource.Id.tv_FurloughID);
            TextView tv_FurloughDate = view.FindViewById<TextView>(Resource.Id.tv_FurloughDate);
            TextView tv_FurloughDepart = view.FindViewById<TextView>(Resource.Id.tv_FurloughDepart);
            TextView tv_FurloughFullName = view.FindViewById<TextView>(Resource.Id.tv_FurloughFullName);
            TextView tv_FurloughStart = view.FindViewById<TextView>(Resource.Id.tv_FurloughStart);
            TextView tv_FurloughEnd = view.FindViewById<TextView>(Resource.Id.tv_FurloughEnd);
            TextView tv_FurloughDays = view.FindViewById<TextView>(Resource.Id.tv_FurloughDays);
            TextView tv_FurloughPlace = view.FindViewById<TextView>(Resource.Id.tv_FurloughPlace);
            TextView tv_FurloughAddition = view.FindViewById<TextView>(Resource.Id.tv_FurloughAddition);

            tv_FurloughID.Text = mItem.ID;
            tv_FurloughDate.Text = mItem.Date;
            tv_FurloughDepart.Text = mItem.DepartCis;
            tv_FurloughFullName.Text = mItem.Name;
            tv_FurloughStart.Text = mItem.Start;
            tv_FurloughEnd.Text = mItem.End;
            tv_FurloughDays.Text = mItem.Days.ToString();
            tv_FurloughPlace.Text = mItem.Place;

            ImageButton ib_validate = view.FindViewById<ImageButton>(Resource.Id.ib_Correct);
            ImageButton ib_invalidate = view.FindViewById<ImageButton>(Resource.Id.ib_NotCorrect);

            ib_validate.Click += delegate
            {
                // A listener must be attached before a tap, since raising an event with no
                // subscribers throws. It runs while the dialog is still showing, because Dismiss
                // comes after it.
                mOnDialogValidaceComplete(this, new OnDialogFurloughEventArgs(1, mItem));
                this.Dismiss();
            };

            ib_invalidate.Click += delegate
            {
                mOnDialogValidaceComplete(this, new OnDialogFurloughEventArgs(-1, mItem));
                this.Dismiss();
            };
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The feature must be requested before base.OnActivityCreated, which sets the dialog's
            // content view; requesting it afterwards throws.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
        }

    }

    /// <summary>
    /// Carries the user's choice: Type is 1 to accept or -1 to reject, along with the record that
    /// was shown.
    /// </summary>
    class OnDialogFurloughEventArgs : EventArgs
    {
        private int mType;
        private Furlough mItem;

        public int Type { get { return mType; } set { mType = value; } }
        public Furlough Furlough { get { return mItem; } set { mItem = value; } }
        public OnDialogFurloughEventArgs(int type, Furlough item) {
            mType = type;
            mItem = item;
        }
    }
}
