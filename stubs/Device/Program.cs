// Stand-in for an Android device's launcher: starts the stand-in approvals service on a loopback
// port, points the app's APPROVAL_SERVICE_URL setting at it and runs the app on the text device,
// which takes commands from standard input.
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Hosting;

var service = ApprovalService.ApprovalServiceHost.Create(Path.Combine(AppContext.BaseDirectory, "seed.json"), "http://127.0.0.1:0");
service.Start();
Environment.SetEnvironmentVariable("APPROVAL_SERVICE_URL", service.Urls.First() + "/");
Console.WriteLine("approvals service on " + service.Urls.First() + "; type help for the commands");
Android.App.Device.Main(typeof(ApprovalAppNS.Resource).Assembly, Console.In, Console.Out);
service.StopAsync().Wait();
