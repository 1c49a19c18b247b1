/*
 * Runs the same list-screen scenarios over each of the four approval lists, as theories fed by
 * Names. Each List record names, for one list, its login-screen button, the view ids it uses, the
 * main-screen counter, the string resources of its prompts, and the drawable names a row shows
 * when unchecked and when checked. It also holds the expected item ids in row order, and Decide,
 * which approves one id directly through MobileAPIService to change the data behind the screen's
 * back. The tests open a Phone as a user with items or as one with none, script it with text
 * commands and read the dump, whose row-count line Rows builds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApprovalAppNS;
using MobileDataAccess.Model;
using MobileDataAccess.Service;
using Xunit;

namespace ApprovalApp.Tests
{
    /// <summary>
    /// The list screens' jobs, run on each of the four lists: each list is its own activity with its
    /// own copy of the code.
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// The entries in Lists fill this record by position, so a new field must go into the same
        /// slot of all four entries.
        /// </summary>
        public record List(string Button, string ListView, string EmptyText, string RefreshItem, string Close, string Counter,
            string Approve, int ApproveMessage, string Decline, int DeclineMessage, int ReasonMissing, string All, int AllMessage, string AllDecided,
            string Unchecked, string Checked, string[] Ids, Func<MobileAPIService, string, Task> Decide);

        static readonly Dictionary<string, List> Lists = new Dictionary<string, List>
        {
            ["Furlough"] = new List("loginButton_BtnOznameniLekare", "listView", "txtEmptyResult", "action_refresh", "toolbarButton", "textView_cnt_ozn",
                "ibApproveButton", Resource.String.txtAreYouSureApprove, "ibDeclineButton", Resource.String.txtAreYouSureDecline, Resource.String.warning,
                "ibHistory", Resource.String.txtAreYouSureTerminate, "schválen", "abc_btn_check_to_on_mtrl_015", "abc_btn_check_to_on_mtrl_000",
                new[] { "LN1001", "LN1002", "LN1003" }, (s, id) => s.CallSetFurlough(new FurloughModel { Ids = { id }, Decision = true })),
            ["TravelOrder"] = new List("loginButton_BtnTO", "schedulerList", "txtEmptyResult", "menu_reload", "ibBack", "textView_cnt_to",
                "ibAccept", Resource.String.alertDialogApproveMessage, "ibDecline", Resource.String.alertDialogReasonForDecline, Resource.String.alertDialogReasonError,
                "ibShowList", Resource.String.alertDialogDeclineAllMessage, "zamítnut", "ic_circle_item", "ic_circle_item_on",
                new[] { "TO2001", "TO2002" }, (s, id) => s.CallSetTravelOrder(new TravelOrderModel { Ids = { id }, Decision = true })),
            ["P04Requirement"] = new List("loginButton_BtnLekarskaProhlidka", "lvItemList", "txt_empty_result", "action_refresh", "ibBack", "textView_cnt_In",
                "ibActionY", Resource.String.warning_approve_confirm, "ibActionN", Resource.String.warning_unapprove_confirm, Resource.String.warning_act_need_reason,
                "ibaTop", Resource.String.warning_approve_all_confirm, "schválen", "unCkeck", "check",
                new[] { "REQ3001", "REQ3002" }, (s, id) => s.CallSetP04Requirement(new P04ReqModel { Ids = { id }, Decision = true })),
            ["P04Internal"] = new List("loginButton_BtnVnitropodnikovka", "roomListView", "txtRequirementsEmptyResult", "actionRequirementsRefresh", "ibTopHeaderBackButton", "textView_cnt_Ex",
                "ibActionsRight", Resource.String.alert_sureToApprove_Notes, "ibActionsLeft", Resource.String.alert_sureToReject_Notes, Resource.String.text_needToFillHint,
                "ibActionsAll", Resource.String.alert_sureToApproveAll_Notes, "schválen", "checkbox_blue_reversed", "checkbox_blue",
                new[] { "INT4001", "INT4002" }, (s, id) => s.CallSetP04Internal(new P04IntModel { Ids = { id }, Decision = true })),
        };

        /// <summary>
        /// Builds a new TheoryData on each read, with one case per key, so each scenario runs once
        /// per list.
        /// </summary>
        public static TheoryData<string> Names => new TheoryData<string>(Lists.Keys);

        /// <summary>
        /// The defaults log in as the user whose lists hold items. AnEmptyListShowsTheEmptyText
        /// passes the other user, whose lists are empty.
        /// </summary>
        static Phone Open(List list, string login = "novak", string password = "heslo123")
        {
            return new Phone().Open(list.Button, login, password);
        }

        /// <summary>
        /// Example: Rows for the Furlough list with 3 gives "listView: 3 rows", the form the screen
        /// dump uses for a list's row count.
        /// </summary>
        static string Rows(List list, int count) { return $"{list.ListView}: {count} rows"; }

        [Theory, MemberData(nameof(Names))]
        public void PullAndTheMenuReloadTheListAndCloseReturns(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            int count = list.Ids.Length;
            Assert.Contains(Rows(list, count), phone.Screen);
            Assert.DoesNotContain(list.EmptyText, phone.Screen);

            // Two items are approved behind the screen's back. The pull refresh must then show
            // count - 1 rows and the menu reload count - 2; for Furlough that is 3, then 2, then
            // 1.
            list.Decide(phone.Service, list.Ids[0]).Wait();
            Assert.Contains(Rows(list, count - 1), phone.Do("refresh"));
            list.Decide(phone.Service, list.Ids[1]).Wait();
            Assert.Contains(Rows(list, count - 2), phone.Do("menu " + list.RefreshItem));

            phone.Do("tap " + list.Close);
            Assert.Equal("MainActivity", phone.Activity);
        }

        [Theory, MemberData(nameof(Names))]
        public void AnEmptyListShowsTheEmptyText(string name)
        {
            var list = Lists[name];
            using var phone = Open(list, "svoboda", "heslo456");
            Assert.Contains(Rows(list, 0), phone.Screen);
            Assert.Contains(list.EmptyText, phone.Screen);
        }

        [Theory, MemberData(nameof(Names))]
        public void ALongPressTogglesTheCheck(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            // A long press checks row 1 alone, leaving row 0 unchecked, and a second long press on
            // row 1 unchecks it again.
            Assert.Contains($"row 1: [{list.Checked}]", phone.Do("hold 1"));
            Assert.Contains($"row 0: [{list.Unchecked}]", phone.Screen);
            Assert.Contains($"row 1: [{list.Unchecked}]", phone.Do("hold 1"));
        }

        [Theory, MemberData(nameof(Names))]
        public void ApproveSendsTheCheckedItems(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            // With nothing checked, approve shows the notChecked toast and opens no dialog.
            Assert.Contains("toast: " + phone.String(Resource.String.notChecked), phone.Do("tap " + list.Approve));
            Assert.DoesNotContain("dialog:", phone.Screen);

            Assert.Contains("dialog: " + phone.String(list.ApproveMessage), phone.Do("hold 1", "tap " + list.Approve));
            string screen = phone.Do("yes");

            // The toast text begins with " | " and gives each result as its index and the
            // service's message, here index 0 for the single checked item.
            Assert.Contains($"toast:  | 0:Požadavek {list.Ids[1]} byl schválen.", screen);
            Assert.Contains(Rows(list, list.Ids.Length - 1), screen);
            phone.Do("tap " + list.Close);
            // Back on the main screen, this list's counter must show the remaining count, for
            // example 2 for Furlough.
            Assert.Equal((list.Ids.Length - 1).ToString(), phone.Text(list.Counter));
        }

        [Theory, MemberData(nameof(Names))]
        public void DeclineAsksForAReasonAndSendsIt(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            string question = "dialog: " + phone.String(list.DeclineMessage);
            Assert.Contains(question, phone.Do("hold 0", "tap " + list.Decline));

            string screen = phone.Do("yes");
            // Confirming with no reason gives the ReasonMissing toast and asks the same question
            // again.
            Assert.Contains("toast: " + phone.String(list.ReasonMissing), screen);
            Assert.Contains(question, screen);

            screen = phone.Do("type Mimo rozpočet", "yes");
            Assert.Contains($"toast:  | 0:Požadavek {list.Ids[0]} byl zamítnut, důvod: Mimo rozpočet", screen);
            Assert.Contains(Rows(list, list.Ids.Length - 1), screen);
        }

        [Theory, MemberData(nameof(Names))]
        public void TheAllButtonDecidesEveryListedItem(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            Assert.Contains("dialog: " + phone.String(list.AllMessage), phone.Do("tap " + list.All));
            string screen = phone.Do("yes");

            // ^1 is the last id, and its result carries index Ids.Length - 1, for example
            // "2:Požadavek LN1003 byl schválen" for Furlough. For TravelOrder the all button
            // rejects, so the word there is zamítnut.
            Assert.Contains($"{list.Ids.Length - 1}:Požadavek {list.Ids[^1]} byl {list.AllDecided}", screen);
            Assert.Contains(Rows(list, 0), screen);
            Assert.Contains(list.EmptyText, screen);
        }

        [Theory, MemberData(nameof(Names))]
        public void RotatingTheListKeepsItsRows(string name)
        {
            var list = Lists[name];
            using var phone = Open(list);
            // After a rotate command the list must still show every row.
            Assert.Contains(Rows(list, list.Ids.Length), phone.Do("rotate"));
        }
    }
}
