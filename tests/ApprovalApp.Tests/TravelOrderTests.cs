/*
 * Tests the travel-order list and its detail, reached from the dashboard button after logging in
 * as the default user. The first order, with activity V, shows a totals block and two result rows
 * of places and prices. The second, with activity T, hides the totals and shows the no-details
 * text. Rejection needs a typed reason and approval a confirmation, and the list activity stays on
 * top after the detail closes.
 */
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using ApprovalAppNS;
using Xunit;

namespace ApprovalApp.Tests
{
    public class TravelOrderTests
    {
        /// <summary>
        /// Each test gets a fresh Phone, so both orders are pending again at the start.
        /// </summary>
        static Phone Open()
        {
            return new Phone().Open("loginButton_BtnTO");
        }

        [Fact]
        public void TheListShowsEachOrderWithItsActivity()
        {
            using var phone = Open();
            Assert.Contains("row 0: [ic_circle_item] | 11.04.2016 - 12.04.2016 | Brno | Pavel Kučera | Jednání se zákazníkem o prodloužení servisní smlouvy | V |", phone.Screen);
            Assert.Contains("row 1: [ic_circle_item] | 25.04.2016 - 25.04.2016 | Ostrava | Marie Dvořáková | Školení správců podnikového informačního systému | T |", phone.Screen);
        }

        [Fact]
        public void TheDetailOfAnOrderWithActivityVShowsItsTotalsAndRows()
        {
            using var phone = Open();
            string screen = phone.Do("row 0");

            Assert.Equal(new[] { "TO2001", "50020", "Pavel Kučera", "11.04.2016 06:30", "12.04.2016 19:45", "Praha", "Brno", "Praha", "4,558" },
                new[] { "tvID", "tvDepartCis", "tvName", "tvStart", "tvEnd", "tvDepartPlace", "tvDepartType", "tvEndPlace", "tvTotal" }.Select(phone.Text));
            Assert.Equal(ViewStates.Visible, phone.View<LinearLayout>("llTI").Visibility);
            Assert.Equal(ViewStates.Gone, phone.View<TextView>("tvNoDetails").Visibility);
            // llResultsItem holds two child views for this order, against none for the second
            // order.
            Assert.Equal(2, phone.View<LinearLayout>("llResultsItem").ChildCount);
            Assert.Contains("tvPlaceStart: Z: Brno", screen);
            // The prices line splits the costs into travel, overnight and other.
            Assert.Contains("tvPrices: Jízdné: 1,250 / Nocležné: 1,480 / Ostatní: 120", screen);
        }

        [Fact]
        public void TheDetailOfAnotherOrderHidesTheTotalsAndRejectsIt()
        {
            using var phone = Open();
            phone.Do("row 1");
            Assert.Equal(ViewStates.Gone, phone.View<LinearLayout>("llTI").Visibility);
            Assert.Equal(ViewStates.Visible, phone.View<TextView>("tvNoDetails").Visibility);
            Assert.Equal(0, phone.View<LinearLayout>("llResultsItem").ChildCount);

            phone.Do("tap btnDen");
            // Confirming the rejection with no reason typed gives the missing-reason toast and
            // reopens the deny dialog.
            string screen = phone.Do("yes");
            Assert.Contains("toast: " + phone.String(Resource.String.errorMissingReason), screen);
            Assert.Contains("dialog: " + phone.String(Resource.String.dialogDenyBody), screen);

            screen = phone.Do("type Termín se ruší", "yes");
            Assert.Contains("toast: Požadavek TO2002 byl zamítnut, důvod: Termín se ruší", screen);
            Assert.Equal("TravelOrderActivity", phone.Activity);
        }

        [Fact]
        public void TheDetailApprovesAfterConfirmationAndCloses()
        {
            using var phone = Open();
            Assert.Contains("dialog: " + phone.String(Resource.String.dialogApproveBody), phone.Do("row 0", "tap btnApp"));
            string screen = phone.Do("yes");
            Assert.Contains("toast: Požadavek TO2001 byl schválen.", screen);
            // After approval the list reloads with one row left.
            Assert.Contains("schedulerList: 1 rows", screen);

            // ibClose closes the detail and returns to the list activity.
            phone.Do("row 0", "tap ibClose");
            Assert.Equal("TravelOrderActivity", phone.Activity);
        }
    }
}
