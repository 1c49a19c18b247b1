/*
 * Adapts a list of P04Requirement records to ListView rows and tracks which rows are checked. The
 * check state is a dictionary keyed by row position. The constructor fills it with false for each
 * row, toggleClick flips entries, GetView reads it to pick the check image, and CheckedItems reads
 * it to collect the selected records. Because the state is tied to positions, a different item
 * list needs a new adapter.
 */
namespace ApprovalAppNS.cynelor.p04requirement
{
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using MobileDataAccess.JSON;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class P04RequirementListViewAdapter : BaseAdapter<P04Requirement>
    {
        
        List<P04Requirement> mItems;
        Context mContext;
        /// <summary>
        /// Builds a new list on every read. If three rows exist and only key 1 is true, it returns
        /// a list holding just mItems[1].
        /// </summary>
        public List<P04Requirement> CheckedItems
        {
            get {
                List<P04Requirement> selectedItems = new List<P04Requirement>();
                foreach (KeyValuePair<int, bool> item in checkedItems)
                {
                    if(item.Value)
                    {
                        selectedItems.Add(mItems.ElementAt<P04Requirement>(item.Key));
                    }
                }
                return selectedItems;
            }
        }

        /// <summary>
        /// One entry per row position, all set up in the constructor. Positions outside 0 to
        /// Count-1 have no entry.
        /// </summary>
        private Dictionary<int, bool> checkedItems = new Dictionary<int, bool>();

        public P04RequirementListViewAdapter(Context context, List<P04Requirement> items)
        {
            mItems = items;
            mContext = context;
            // Every row starts unchecked, so building a new adapter clears any previous selection.
            for (int i = 0; i < items.Count;i++)
            {
                checkedItems.Add(i, false);
            }
        }

        /// <summary>
        /// Row IDs are just positions, so they change whenever the list changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override P04Requirement this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Recycled rows are reused, but every field below is set again, including the check
            // image, so a reused row shows nothing left over from its previous position.
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.ProPlanRequirementsListViewItem, null, false);
            }

            ImageView mCheckImageView = row.FindViewById<ImageView>(Resource.Id.imgRowCheck);
            if (checkedItems[position])
            {
                mCheckImageView.SetImageResource(Resource.Drawable.check);
            }
            else
            {
                mCheckImageView.SetImageResource(Resource.Drawable.unCkeck);
            }

            ImageView mCarLeaseImageView = row.FindViewById<ImageView>(Resource.Id.imgCarLease);

            DateTime dateCrea = DateTime.MinValue;
            // If CreatedTime fails to parse, TryParse leaves dateCrea at DateTime.MinValue, and
            // the row shows 01.01.0001 00:00.
            DateTime.TryParse(mItems[position].CreatedTime, out dateCrea);

            row.FindViewById<TextView>(Resource.Id.txtRowTitle).Text = mItems[position].DocNum;
            row.FindViewById<TextView>(Resource.Id.txtRowDesc).Text = mItems[position].Name;
            row.FindViewById<TextView>(Resource.Id.txtRowClient).Text = mItems[position].nameConsumer;

            row.FindViewById<TextView>(Resource.Id.txtRowDateTime).Text = String.Format("{0:dd.MM.yyyy HH:mm}", dateCrea);
            row.FindViewById<TextView>(Resource.Id.txtRowCOType).Text = mItems[position].COType;
            row.FindViewById<TextView>(Resource.Id.txtRowCOName).Text = mItems[position].COName;

            double requirementAmount = 0;
            double.TryParse(mItems[position].RequirementAmount, out requirementAmount);
            // The "#,#" format groups thousands with the current culture's separator: 12345.6
            // prints as 12,346 followed by the currency. A zero or unparsable amount prints no
            // digits at all, only the currency.
            row.FindViewById<TextView>(Resource.Id.txtRowPriceWONDPH).Text = String.Format("{0:#,#} {1}", requirementAmount, mItems[position].RequirementCurrency);

            return row;
        }

        public void toggleClick(int position)
        {
            // Positions with no entry are ignored. The activity calls NotifyDataSetChanged again
            // after this, so the list redraws twice.
            if (checkedItems.ContainsKey(position))
            {
                checkedItems[position] = !checkedItems[position];
                NotifyDataSetChanged();
            }
        }

        public override int Count
        {
            get
            {
                // A null list reports zero rows rather than throwing.
                if (mItems == null)
                    return 0;
                else
                    return mItems.Count;
            }
        }
    }
}
