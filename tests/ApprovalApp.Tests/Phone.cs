using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Views;
using Microsoft.AspNetCore.Builder;
using MobileDataAccess.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApprovalApp.Tests
{
    /// <summary>
    /// The app started on the stand-in device against a fresh stand-in approvals service with the
    /// seed data (changed by the test where it says so).
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly WebApplication service;

        public Phone(Action<JsonNode> changeSeed = null)
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (changeSeed != null)
            {
                var data = JsonNode.Parse(File.ReadAllText(seed));
                changeSeed(data);
                seed = Path.GetTempFileName();
                File.WriteAllText(seed, data.ToJsonString());
            }
            service = ApprovalService.ApprovalServiceHost.Create(seed, "http://127.0.0.1:0");
            service.StartAsync().Wait();
            Url = service.Urls.First() + "/";
            Environment.SetEnvironmentVariable("APPROVAL_SERVICE_URL", Url);
            Device.Start(typeof(ApprovalAppNS.Resource).Assembly);
        }

        public string Url { get; }
        public string Screen { get; private set; }

        /// <summary>Runs typed commands; the app must not crash on any of them.</summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = Device.Execute(command);
                Assert.Empty(Device.Crashes);
            }
            return Screen;
        }

        public Phone LogIn(string login = "novak", string password = "heslo123")
        {
            Do("type contentNonLogged_TxtLogin " + login, "type contentNonLogged_TxtPass " + password, "tap contentNonLogged_BtnLogin");
            return this;
        }

        /// <summary>Logs in and taps the dashboard button that opens a list.</summary>
        public Phone Open(string button, string login = "novak", string password = "heslo123")
        {
            LogIn(login, password);
            Do("tap " + button);
            return this;
        }

        /// <summary>Decides pending items straight through the service client, as another device would.</summary>
        public MobileAPIService Service { get { return new MobileAPIService((ApprovalAppNS.User)Device.Application); } }

        public string String(int resId) { return Device.Application.GetString(resId); }

        public T View<T>(string id) where T : View { return Device.Find<T>(id); }

        public string Text(string id) { return View<Android.Widget.TextView>(id).Text; }

        public string Activity { get { return Device.Top?.GetType().Name; } }

        /// <summary>Takes the service off the network, as a lost connection would.</summary>
        public void StopService() { service.StopAsync().Wait(); }

        public void Dispose()
        {
            StopService();
            service.DisposeAsync().AsTask().Wait();
        }
    }
}
