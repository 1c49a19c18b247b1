/*
 * Drives the leave-request list and its detail screen through a Phone scripted with text commands
 * (row, tap, hold, type, yes, refresh), reading back the screen dump, the current activity, view
 * texts and toasts. Approving or rejecting from the detail goes to the service and must close back
 * to a list one row shorter than the three seeded ones. With the service stopped, a refresh or an
 * approval must keep all three rows and show the no-connection toast. The last test calls the list
 * adapter directly to check the Czech word after each day count.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using ApprovalAppNS;
using ApprovalAppNS.cynelor.ln;
using MobileDataAccess.JSON;
using Xunit;

namespace ApprovalApp.Tests
{
    public class FurloughTests
    {
        static Phone Open()
        {
            return new Phone().Open("loginButton_BtnOznameniLekare");
        }

        [Fact]
        public void TheListShowsEachLeaveRequest()
        {
            using var phone = Open();
            Assert.Contains("row 0: [abc_btn_check_to_on_mtrl_015] | [image] | 18.04.2016 - 18.04.2016 | Praha | Marie Dvořáková | 1 den", phone.Screen);
            Assert.Contains("row 1: [abc_btn_check_to_on_mtrl_015] | [image] | 21.04.2016 - 22.04.2016 | Praha | Tomáš Procházka | 1.5 dne", phone.Screen);
            // The third request is checked only by its day count, where 5 takes the word dnů.
            Assert.Contains("| 5 dnů", phone.Screen);
            Assert.DoesNotContain("txtEmptyResult", phone.Screen);
        }

        [Fact]
        public void TheDetailShowsTheRequestAndApprovesIt()
        {
            using var phone = Open();
            phone.Do("row 1");
            Assert.Equal("FurloughDetailActivity", phone.Activity);
            Assert.Equal(new[] { "LN1002", "Tomáš Procházka", "21.04.2016", "22.04.2016", "1.5", "Praha" },
                new[] { "IDTextView", "NameTextView", "StartTextView", "EndTextView", "DaysTextView", "PlaceTextView" }.Select(phone.Text));
            Assert.Equal("Tomáš Procházka", phone.Text("tvHeaderTitle"));

            Assert.Contains("dialog: " + phone.String(Resource.String.alert_dialog_simple_confirm), phone.Do("tap ibActionsButtonsAccept"));
            string screen = phone.Do("yes");

            Assert.Contains("toast: Požadavek LN1002 byl schválen.", screen);
            Assert.Equal("FurloughActivity", phone.Activity);
            Assert.Contains("listView: 2 rows", screen);
        }

        [Fact]
        public void TheDetailRejectsWithAReasonAndCloses()
        {
            using var phone = Open();
            phone.Do("row 0", "tap ibActionsButtonsDecline");
            // Confirming with no reason typed is refused with a toast and the reason dialog comes
            // back. After a reason is typed, the service's reply carries it.
            string screen = phone.Do("yes");
            Assert.Contains("toast: " + phone.String(Resource.String.alert_dialog_item_decline_edittext_error_prompt), screen);
            Assert.Contains("dialog: " + phone.String(Resource.String.alert_dialog_item_decline_title), screen);

            screen = phone.Do("type Nedostatek lidí", "yes");
            Assert.Contains("toast: Požadavek LN1001 byl zamítnut, důvod: Nedostatek lidí", screen);
            Assert.Contains("listView: 2 rows", screen);

            // ibHeaderLeft closes the detail without any decision.
            phone.Do("row 0", "tap ibHeaderLeft");
            Assert.Equal("FurloughActivity", phone.Activity);
        }

        [Fact]
        public void ALostConnectionKeepsTheRowsAndSaysSo()
        {
            using var phone = Open();
            phone.StopService();
            string noConnection = "toast: " + phone.String(Resource.String.noInternetConnection);

            Assert.Contains(noConnection, phone.Do("refresh"));
            Assert.Contains("listView: 3 rows", phone.Screen);
            // hold 0 checks the first row, so the approve button has an item to send before the
            // call fails.
            Assert.Contains(noConnection, phone.Do("hold 0", "tap ibApproveButton", "yes"));
            Assert.Contains("listView: 3 rows", phone.Screen);
        }

        [Fact]
        public void TheDaysTakeTheirCzechWord()
        {
            using var phone = new Phone();
            var items = new List<Furlough> { new Furlough { Days = 0 }, new Furlough { Days = 2 }, new Furlough { Days = 4 }, new Furlough { Days = 7 } };
            var adapter = new FurloughListViewAdapter(Device.Top, items);

            var words = Enumerable.Range(0, items.Count).Select(i => adapter.GetView(i, null, null).FindViewById<TextView>(Resource.Id.txtTime).Text);

            // 0 and 7 take dnů, while 2 and 4 take dny. The row checks in the first test cover 1
            // (den) and 1.5 (dne).
            Assert.Equal(new[] { "0 dnů", "2 dny", "4 dny", "7 dnů" }, words);
        }
    }
}
