/*
 * Tests the requirements list and its detail, opened from the dashboard button after logging in as
 * the default user. The first requirement has items, each shown as a block with code, name,
 * detail, price, unit price and amount. The second has none and shows the empty-result view.
 * Approval and rejection go through confirmation dialogs, and the list is checked after each
 * decision.
 */
using System.Linq;
using ApprovalAppNS;
using Xunit;

namespace ApprovalApp.Tests
{
    public class P04RequirementTests
    {
        static Phone Open()
        {
            return new Phone().Open("loginButton_BtnLekarskaProhlidka");
        }

        [Fact]
        public void TheListShowsEachRequirement()
        {
            using var phone = Open();
            Assert.Contains("row 0: [unCkeck] | [image] | P04-2016-0412 | Tonery a kancelářský papír | Marie Dvořáková | 05.04.2016 09:30 | NS | Oddělení informatiky | 12,500 CZK", phone.Screen);
            Assert.Contains("row 1: [unCkeck] | [image] | P04-2016-0419 |", phone.Screen);
        }

        [Fact]
        public void TheDetailShowsTheRequirementWithItsItemsAndApprovesIt()
        {
            using var phone = Open();
            string screen = phone.Do("row 0");
            Assert.Equal(new[] { "P04-2016-0412", "05.04.2016 09:30", "12,500 CZK", "Marie Dvořáková", "Tonery a kancelářský papír", "Nákup materiálu", "50012", "Oddělení informatiky", "Doplnění zásob na 2. čtvrtletí" },
                new[] { "txtDocNumV", "txtCreatedTimeV", "txtRequirementAmountV", "txtCustomerNameV", "txtNameV", "txtRequirementTypeV", "txtFOVCisloV", "txtFOVNameV", "txtCONoteV" }.Select(phone.Text));
            Assert.Contains("txtKSMCodeItemV: KSMCode: KSM-2210\ntxtNameItemV: Toner HP CF280X\ntxtDetailItemV: Černý toner pro tiskárny LaserJet Pro 400\ntxtPriceItemV: 10,000 CZK\ntxtValueItemV: 2,500 CZK / ks\ntxtAmountItemV: 4 ks", screen.Replace("\r", ""));
            // Because this requirement has items, the empty-result view is absent, unlike on row
            // 1.
            Assert.DoesNotContain("txt_empty_result", screen);

            Assert.Contains("dialog: " + phone.String(Resource.String.warning_approve_confirm), phone.Do("tap ibActionY"));
            screen = phone.Do("yes");
            Assert.Contains("toast: Požadavek REQ3001 byl schválen.", screen);
            Assert.Contains("lvItemList: 1 rows", screen);
        }

        [Fact]
        public void TheDetailWithoutItemsShowsTheEmptyTextAndRejects()
        {
            using var phone = Open();
            Assert.Contains("txt_empty_result", phone.Do("row 1"));

            phone.Do("tap ibActionN");
            // Confirming the rejection with no reason typed shows the need-reason toast and
            // reopens the unapprove dialog.
            string screen = phone.Do("yes");
            Assert.Contains("toast: " + phone.String(Resource.String.warning_act_need_reason), screen);
            Assert.Contains("dialog: " + phone.String(Resource.String.warning_unapprove_confirm), screen);

            screen = phone.Do("type Duplicitní požadavek", "yes");
            Assert.Contains("toast: Požadavek REQ3002 byl zamítnut, důvod: Duplicitní požadavek", screen);
            // After the rejection the requirements activity is still on top.
            Assert.Equal("P04RequirementActivity", phone.Activity);

            // ibBack leaves the detail and returns to the requirements list.
            phone.Do("row 0", "tap ibBack");
            Assert.Equal("P04RequirementActivity", phone.Activity);
        }
    }
}
