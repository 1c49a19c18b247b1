/*
 * Checks how MobileAPIService turns HTTP answers into results or exceptions. Login and
 * unauthorized cases run against the seeded service from Phone. Server errors and unparsable
 * bodies use a local server that answers every request with one fixed status and body. Each helper
 * sets APPROVAL_SERVICE_URL before the client is created, so the client talks to that test's own
 * server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MobileDataAccess.Exceptions;
using MobileDataAccess.Interface;
using MobileDataAccess.JSON;
using MobileDataAccess.Model;
using MobileDataAccess.Service;
using Newtonsoft.Json;
using Xunit;

namespace ApprovalApp.Tests
{
    public class ServiceClientTests
    {
        /// <summary>
        /// Claims to be logged in but carries a token that the seeded service answers as
        /// unauthorized.
        /// </summary>
        class UnknownUser : IUser
        {
            public string FirstName => "";
            public string LastName => "";
            public string UID => "";
            public int SapId => 0;
            public bool Logged => true;
            public string Token => "neznamy";
        }

        /// <summary>A web server that gives every request the same status and body.</summary>
        static WebApplication Answering(int status, string body)
        {
            var app = WebApplication.Create();
            app.Urls.Add("http://127.0.0.1:0");
            // Every path and method gets the same status and body.
            app.Run(context => { context.Response.StatusCode = status; return context.Response.WriteAsync(body); });
            app.StartAsync().Wait();
            // This overwrites any URL set by an earlier Phone; tests run one at a time because
            // Phone's assembly attribute disables parallelization.
            Environment.SetEnvironmentVariable("APPROVAL_SERVICE_URL", app.Urls.First() + "/");
            return app;
        }

        [Fact]
        public void CallLoginReturnsTheServicesAnswerToALoginWithoutCredentials()
        {
            using var phone = new Phone();
            // CallLogin without credentials still returns a body that parses, with Status false
            // and a message that mentions the password.
            var answer = JsonConvert.DeserializeObject<AuthorizationJSON>(new MobileAPIService().CallLogin());
            Assert.False(answer.Status);
            Assert.Contains("heslo", answer.Message);
        }

        [Fact]
        public async Task AnUnauthorizedAnswerThrowsWithItsBodyExceptFromSetTravelOrder()
        {
            using var phone = new Phone();
            var login = await Assert.ThrowsAsync<ExceptionUnauthorize>(() => new MobileAPIService().Login("novak", "spatne", new Version(1, 1, 0, 0)));
            Assert.Equal("Neplatné přihlašovací jméno nebo heslo.", login.Message);

            var client = new MobileAPIService(new UnknownUser());
            var get = await Assert.ThrowsAsync<ExceptionUnauthorize>(() => client.CallGetAll());
            Assert.StartsWith("Neplatný", get.Message);
            await Assert.ThrowsAsync<ExceptionUnauthorize>(() => client.CallSetP04Requirement(new P04ReqModel { Ids = { "REQ3001" } }));
            // CallSetTravelOrder returns null on the same unauthorized answer instead of throwing.
            Assert.Null(await client.CallSetTravelOrder(new TravelOrderModel { Ids = { "TO2001" } }));
        }

        [Fact]
        public async Task AnotherFailedStatusGivesNullButFailsALogin()
        {
            await using var server = Answering(500, "chyba serveru");
            var client = new MobileAPIService(new UnknownUser());
            // A 500 makes the data calls return null.
            Assert.Null(await client.CallGetFurlough());
            Assert.Null(await client.CallSetFurlough(new FurloughModel()));

            // On the same 500, Login throws ExceptionUnauthorize with a fixed unavailable-service
            // message instead of the body.
            var login = await Assert.ThrowsAsync<ExceptionUnauthorize>(() => new MobileAPIService().Login("novak", "heslo123", new Version(1, 1)));
            Assert.Equal("Služba není dostupná", login.Message);
        }

        [Fact]
        public async Task ASuccessWhoseBodyDoesNotParseGivesNull()
        {
            await using var server = Answering(200, "<html>není JSON</html>");
            var client = new MobileAPIService(new UnknownUser());
            Assert.Null(await client.CallGetP04Internal());
            Assert.Null(await client.CallGetVersion());
            Assert.Null(await client.CallSetTravelOrder(new TravelOrderModel()));
            // A 200 whose body is not JSON gives null from each call, Login included.
            Assert.Null(await new MobileAPIService().Login("novak", "heslo123", new Version(1, 1, 0, 0)));
        }
    }
}
