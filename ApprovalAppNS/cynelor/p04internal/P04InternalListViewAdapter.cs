/*
 * Feeds P04Internal rows to a ListView and keeps a checked flag for each row position. Callers
 * flip a flag with toggleClick and read the checked items back through CheckedItems. The
 * constructor sets a false flag for each position of the list it receives, and GetView redraws the
 * checkbox image from the flag on every bind.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Media;
using MobileDataAccess.JSON;
using System.Collections.Generic;
using System.Linq;

namespace ApprovalAppNS.cynelor.p04internal
{
    /// <summary>
    /// Adapter for the internal-request list that also tracks a checked flag per position.
    /// </summary>
    class P04InternalListViewAdapter : BaseAdapter<MobileDataAccess.JSON.P04Internal>
    {
        private List<MobileDataAccess.JSON.P04Internal> mItems;
        private Context mContext;
        /// <summary>
        /// Keyed by position, not by item. The constructor fills it once for positions 0 to Count −
        /// 1.
        /// </summary>
        Dictionary<int, bool> checkedItems = new Dictionary<int, bool>();

        public List<MobileDataAccess.JSON.P04Internal> CheckedItems
        {
            // Builds a new list on each read by mapping every true flag back to the item at that
            // position. With nothing checked, the list is empty.
            get
            {
                List<MobileDataAccess.JSON.P04Internal> tmpItems = new List<MobileDataAccess.JSON.P04Internal>();
                foreach (KeyValuePair<int, bool> kvp in checkedItems)
                {
                    if (kvp.Value)
                    {
                        tmpItems.Add(mItems.ElementAt(kvp.Key));
                    }
                }

                return tmpItems;
            }
        }

        public P04InternalListViewAdapter(Context context, List<MobileDataAccess.JSON.P04Internal> items)
        {
            mItems = items;
            mContext = context;

            for (int i = 0; i < items.Count; i++)
            {
                checkedItems.Add(i, false);
            }
        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            return position;
        }

        public override MobileDataAccess.JSON.P04Internal this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // A recycled row is only rebound, so every field below, including the checkbox image,
            // has to be set on each call.
            if (view == null)
            {
                view = LayoutInflater.From(mContext).Inflate(Resource.Layout.ItemsP04InternalRow, null, false);
            }

            ImageView ivCheck = view.FindViewById<ImageView>(Resource.Id.ivCheck);
            if (checkedItems[position])
            {
                ivCheck.SetImageResource(Resource.Drawable.checkbox_blue);
            }
            else
            {
                
                ivCheck.SetImageResource(Resource.Drawable.checkbox_blue_reversed);
                
            }

            ImageView ivPhoto = view.FindViewById<ImageView>(Resource.Id.ivPhoto);

            view.FindViewById<TextView>(Resource.Id.ProPlanNoTextView).Text = mItems[position].AgreeNum;
            view.FindViewById<TextView>(Resource.Id.ProPlanKSMDescTextView).Text = mItems[position].Name;
            view.FindViewById<TextView>(Resource.Id.ProPlanKSMSubjectTextView).Text = mItems[position].Subject;
            view.FindViewById<TextView>(Resource.Id.ProPlanKopNoTextView).Text = mItems[position].DocNum;
            view.FindViewById<TextView>(Resource.Id.ProPlanKSMTextView).Text = mItems[position].ParKSM;
            view.FindViewById<TextView>(Resource.Id.ProPlanKSMCostCenterTypeTextView).Text = mItems[position].COCislo;
            double amount = 0;
            // An unparsable or zero Amount shows no digits, because "#,#" prints nothing for 0.
            double.TryParse(mItems[position].Amount, out amount); 
            view.FindViewById<TextView>(Resource.Id.ProPlanInfoCenterAmountTextView).Text = string.Format("{0:#,#} {1}", amount, mItems[position].Currency);

            return view;
        }


        public void toggleClick(int position)
        {
            if (checkedItems.ContainsKey(position))
            {
                // Positions the constructor did not create are ignored. NotifyDataSetChanged makes
                // the list call GetView again so the new checkbox image appears.
                checkedItems[position] = !checkedItems[position];
                NotifyDataSetChanged();
            }
        }

        public override int Count
        {
            // A null item list counts as empty.
            get { return mItems == null ? 0 : mItems.Count; }
        }

        #endregion
    }
}
