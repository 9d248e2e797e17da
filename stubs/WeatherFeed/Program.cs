// Entry point of the weather feed replacement (see FeedServer.cs): serves on 127.0.0.1 at the
// port given on the command line until Ctrl+C.
using System;
using System.Threading;
using WeatherFeed;

if (args.Length != 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/WeatherFeed -- <port>");
    return 2;
}
using (new FeedServer(port))
{
    Console.WriteLine("Weather feed replacement on http://127.0.0.1:{0}/feed/weather.ashx (Ctrl+C ends it)", port);
    var stop = new ManualResetEventSlim();
    Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
    stop.Wait();
}
return 0;
