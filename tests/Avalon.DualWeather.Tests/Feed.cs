/*
 * Starts a FeedServer on a free loopback port and points Constants.WeatherServiceUrl at it, so the
 * app's requests during a test reach it; Dispose closes its listener. FreePort also serves alone
 * to get a port where nothing listens.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Avalon.DualWeather.Infrastructure;
using WeatherFeed;

namespace Avalon.DualWeather.Tests
{
    /// <summary>The weather feed replacement on a free 127.0.0.1 port, with the app's setting pointing at it.</summary>
    public sealed class Feed : IDisposable
    {
        private readonly FeedServer _server;

        public Feed()
        {
            var port = FreePort();
            _server = new FeedServer(port);
            Constants.WeatherServiceUrl = $"http://127.0.0.1:{port}/feed/weather.ashx";
        }

        public static int FreePort()
        {
            // Port 0 asks the operating system for an unused port, which is read from the bound
            // endpoint and released by Stop.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _server.Dispose();
    }
}
