using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

namespace ApprovalApp.Tests
{
    public class MainActivityTests
    {
        [Fact]
        public void LogInShowsTheDashboardWithTheCounters()
        {
            using var phone = new Phone();
            Assert.Contains("contentNonLogged_BtnLogin", phone.Screen ?? phone.Do("show"));

            phone.LogIn();

            Assert.Equal("Jan Novák", phone.Text("contentLogged_TxtUserInfoUser"));
            Assert.Equal("Verze 1.1.0.0", phone.Text("txtAppVersion"));
            Assert.Equal(new[] { "3", "2", "2", "2" }, new[] { "textView_cnt_ozn", "textView_cnt_to", "textView_cnt_In", "textView_cnt_Ex" }.Select(phone.Text));
            Assert.True(phone.View<TextView>("textView_cnt_ozn").Enabled);
        }
    }
}
