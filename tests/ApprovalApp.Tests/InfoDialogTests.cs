/*
 * Checks the two info dialogs, one for a leave request and one for a travel order, as they behave
 * after being recreated from their saved arguments. Recreated makes a fresh instance through the
 * parameterless constructor and copies only Arguments, so every field shown must come from those
 * arguments rather than from the instance first built with the item. Each test shows the dialog,
 * builds its view through OnCreateView and compares each field's text by resource id. It then
 * clicks the approve or reject button and expects the reported Type (1 or -1) and a closed dialog.
 */
using System;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using ApprovalAppNS;
using ApprovalAppNS.cynelor.ln;
using ApprovalAppNS.cynelor.to;
using MobileDataAccess.JSON;
using Xunit;

namespace ApprovalApp.Tests
{
    public class InfoDialogTests
    {
        static string Text(View view, int id) { return view.FindViewById<TextView>(id).Text; }

        /// <summary>The dialog as the framework recreates it after a rotation: a new instance made
        /// through the parameterless constructor, given the saved arguments.</summary>
        static T Recreated<T>(T dialog) where T : DialogFragment
        {
            // Activator.CreateInstance needs a public parameterless constructor on T, just as the
            // framework does when it recreates a fragment.
            var again = (T)Activator.CreateInstance(typeof(T));
            again.Arguments = dialog.Arguments;
            return again;
        }

        [Fact]
        public void TheLeaveDialogShowsTheRequestAndReportsApproval()
        {
            using var phone = new Phone();
            var item = new Furlough { ID = "LN1002", Date = "04.04.2016", DepartCis = "50012", Name = "Tomáš Procházka", Start = "21.04.2016", End = "22.04.2016", Days = 1.5, Place = "Praha" };
            var dialog = Recreated(new dialog_FurloughInfo(item));
            int type = 0;
            dialog.mOnDialogValidaceComplete += (sender, e) => type = e.Type;
            // The dialog is shown before its view is built, so the final IsShowing check proves
            // that the button click closed it.
            dialog.Dialog.Show();

            var view = dialog.OnCreateView(LayoutInflater.From(Device.Application), null, null);
            // Only the leave dialog gets OnActivityCreated. The travel-order test reads its fields
            // straight after OnCreateView.
            dialog.OnActivityCreated(null);

            Assert.Equal(new[] { "LN1002", "04.04.2016", "50012", "Tomáš Procházka", "21.04.2016", "22.04.2016", "1.5", "Praha" },
                new[] { Resource.Id.tv_FurloughID, Resource.Id.tv_FurloughDate, Resource.Id.tv_FurloughDepart, Resource.Id.tv_FurloughFullName, Resource.Id.tv_FurloughStart, Resource.Id.tv_FurloughEnd, Resource.Id.tv_FurloughDays, Resource.Id.tv_FurloughPlace }.Select(id => Text(view, id)));
            view.FindViewById<ImageButton>(Resource.Id.ib_Correct).PerformClick();
            Assert.Equal(1, type);
            Assert.False(dialog.Dialog.IsShowing);
        }

        [Fact]
        public void TheTravelOrderDialogShowsTheOrderAndReportsRejection()
        {
            using var phone = new Phone();
            var item = new TravelOrder { Id = "TO2001", DepartCis = "50020", Name = "Pavel Kučera", Residence = "Praha 4", Start = "11.04.2016", StartTime = "06:30", End = "12.04.2016", EndTime = "19:45", From = "Praha", To = "Brno", EndTo = "Praha" };
            var dialog = Recreated(new dialog_TravelOrderInfo(item));
            int type = 0;
            dialog.mOnDialogValidaceComplete += (sender, e) => type = e.Type;
            dialog.Dialog.Show();

            var view = dialog.OnCreateView(LayoutInflater.From(Device.Application), null, null);

            // Start and end join date and time with a space, and the travel order reuses the leave
            // layout's ids for the fields the two share.
            Assert.Equal(new[] { "TO2001", "50020", "Pavel Kučera", "Praha 4", "11.04.2016 06:30", "12.04.2016 19:45", "Praha", "Brno", "Praha" },
                new[] { Resource.Id.tv_FurloughID, Resource.Id.tv_FurloughDepart, Resource.Id.tv_FurloughFullName, Resource.Id.tv_TravelWorkplace, Resource.Id.tv_FurloughStart, Resource.Id.tv_FurloughEnd, Resource.Id.tv_TravelFrom, Resource.Id.tv_FurloughPlace, Resource.Id.tv_TravelEndTo }.Select(id => Text(view, id)));
            view.FindViewById<ImageButton>(Resource.Id.ib_NotCorrect).PerformClick();
            Assert.Equal(-1, type);
            Assert.False(dialog.Dialog.IsShowing);
        }
    }
}
