// Stand-in for the approvals web service: command-line entry point.
// Usage: dotnet run -- <seed.json path> <address, e.g. http://127.0.0.1:5080>
using System;
using Microsoft.Extensions.Hosting;

namespace ApprovalService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ApprovalService <seed.json> <url, e.g. http://127.0.0.1:5080>");
                return 2;
            }
            var app = ApprovalServiceHost.Create(args[0], args[1]);
            app.Start();
            Console.WriteLine("ApprovalService listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
            return 0;
        }
    }
}
