/*
 * Tests the internal-requests list and its detail screen, reached by logging in as the default
 * user and tapping the dashboard button through Open. Rows are read from the screen dump, where
 * each row lists its cells separated by " | ". The detail tests approve or reject a request
 * through a confirmation dialog, then check the toast and the reloaded list.
 */
using System.Linq;
using ApprovalAppNS;
using Xunit;

namespace ApprovalApp.Tests
{
    public class P04InternalTests
    {
        /// <summary>
        /// Every test starts from a fresh Phone and so a freshly seeded service, so both requests
        /// are pending again whatever an earlier test decided.
        /// </summary>
        static Phone Open()
        {
            return new Phone().Open("loginButton_BtnVnitropodnikovka");
        }

        [Fact]
        public void TheListShowsEachInternalRequest()
        {
            using var phone = Open();
            Assert.Contains("row 0: [checkbox_blue_reversed] | [image] | DOH-2016-017 | P04-INT-0231 | Údržba areálu – jarní práce | Sečení trávníků a prořez dřevin v areálu Praha-Chodov | KSM-7710 | 50040 | 18,600 CZK", phone.Screen);
            Assert.Contains("row 1: [checkbox_blue_reversed] | [image] | DOH-2016-021 |", phone.Screen);
        }

        [Fact]
        public void TheDetailShowsTheRequestWithItsItemsAndApprovesIt()
        {
            using var phone = Open();
            string screen = phone.Do("row 0");
            Assert.Equal(new[] { "DOH-2016-017", "P04-INT-0231", "KSM-7710", "Sečení trávníků a prořez dřevin v areálu Praha-Chodov", "50040", "NS", "Dle rámcové dohody o údržbě" },
                new[] { "ProPlanAgreeNumberTextView", "ProPlanKopNumberTextView", "ProPlanKSMTextView", "ProPlanKSMSubjectTextView", "ProPlanKSMCostCenterNoTextView", "ProPlanKSMCostCenterTypeTextView", "ProPlanKSMCostCenterTextView" }.Select(phone.Text));
            Assert.Contains("ProPlanInfoCenterAmountTextView: 18,600 CZK", screen);
            // Carriage returns are stripped so the item block compares with "\n" line ends however
            // the dump separates its lines.
            Assert.Contains("ProPlanInfoDKPTextView: COCislo: 50040, Správa budov, NS\nProPlanKSMDescTextView: Sečení trávníku\nProPlanKSMDetailTextView: Plocha cca 2 400 m²\nProPlanInfoCenterAmountTextView: 7,200 CZK\nProPlanInfoCenterPerPiecePriceTextView: 600 CZK / hod\nProPlanInfoCenterPieceAmountTextView: 12 hod", screen.Replace("\r", ""));

            Assert.Contains("dialog: " + phone.String(Resource.String.alert_dialog_simple_confirm), phone.Do("tap ibActionsButtonsAccept"));
            screen = phone.Do("yes");
            Assert.Contains("toast: Požadavek INT4001 byl schválen.", screen);
            // After approval the list reloads with one row left, the request not yet decided.
            Assert.Contains("roomListView: 1 rows", screen);
        }

        [Fact]
        public void TheDetailWithoutItemsShowsTheEmptyTextAndRejects()
        {
            using var phone = Open();
            Assert.Contains("txtEmptyResult", phone.Do("row 1"));

            // Declining opens a dialog for the reason.
            phone.Do("tap ibActionsButtonsDecline");
            string screen = phone.Do("yes");
            // Confirming with no reason typed gives the prompt toast and shows the decline dialog
            // again, so the reason can still be entered.
            Assert.Contains("toast: " + phone.String(Resource.String.alert_dialog_item_decline_edittext_error_prompt), screen);
            Assert.Contains("dialog: " + phone.String(Resource.String.alert_dialog_item_decline_title), screen);

            screen = phone.Do("type Není rozpočet", "yes");
            Assert.Contains("toast: Požadavek INT4002 byl zamítnut, důvod: Není rozpočet", screen);
            Assert.Equal("P04InternalActivity", phone.Activity);

            // The header's left button closes the detail and leaves the list activity on top.
            phone.Do("row 0", "tap ibHeaderLeft");
            Assert.Equal("P04InternalActivity", phone.Activity);
        }
    }
}
