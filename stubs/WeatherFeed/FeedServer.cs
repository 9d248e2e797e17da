// Stand-in for the online weather feed (its v1 XML API), which no machine here reaches: a small
// server on 127.0.0.1 that answers from the places in places.txt, computing each answer from the
// request and the time of day.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WeatherFeed
{
    public sealed class FeedServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Place[] _places;

        public FeedServer(int port)
        {
            _places = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "places.txt"))
                .Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => new Place(l.Split('|'))).ToArray();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var answer = Answer(context.Request.QueryString["q"], context.Request.QueryString["key"], context.Request.QueryString["num_of_days"]);
                var body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>The feed's answer: a known place's current weather and days, else an error message.</summary>
        public XElement Answer(string query, string key, string numberOfDays)
        {
            var term = (query ?? "").Replace('+', ' ').Trim();
            var place = _places.FirstOrDefault(p => term.Length > 0 && (string.Equals(p.Name, term, StringComparison.OrdinalIgnoreCase) || string.Equals(p.PostalCode, term, StringComparison.OrdinalIgnoreCase)));
            Console.WriteLine("q={0}: {1}", query, key == null ? "no key" : place == null ? "unknown place" : place.Query);
            // Any key value is accepted in this stub and only a missing key gives an error,
            // whereas the online feed also rejects a key it does not know.
            if (key == null) return Error("Parameter key is missing from the request URL");
            if (place == null) return Error("Unable to find any matching weather location to the query submitted!");
            int.TryParse(numberOfDays, out var days);
            return place.Weather(DateTime.UtcNow, Math.Min(Math.Max(days, 1), 5));
        }

        private static XElement Error(string message) => new XElement("data", new XElement("error", new XElement("msg", message)));

        private sealed class Place
        {
            private readonly string _country, _wind;
            private readonly int _offset, _typical, _humidity;
            private readonly string[] _conditions;

            public Place(string[] fields)
            {
                Name = fields[0];
                _country = fields[1];
                PostalCode = fields[2];
                _offset = int.Parse(fields[3]);
                _typical = int.Parse(fields[4]);
                _humidity = int.Parse(fields[5]);
                _wind = fields[6];
                _conditions = fields[7].Split(',');
            }

            public string Name { get; }
            public string PostalCode { get; }
            public string Query => Name + ", " + _country;

            // A day's swing of -2..+2 degrees, so that days differ but the same day always reads the same.
            private int High(DateTime day) => _typical + 3 + day.DayOfYear * 7 % 5 - 2;
            private int Low(DateTime day) => _typical - 4 + day.DayOfYear * 7 % 5 - 2;
            private string Condition(DateTime day) => _conditions[day.DayOfYear % _conditions.Length];
            private static int Fahrenheit(int celsius) => (int)Math.Round(celsius * 9 / 5.0 + 32);

            public XElement Weather(DateTime utcNow, int days)
            {
                var local = utcNow.AddHours(_offset);
                var today = local.Date;
                // Warmest at two in the afternoon, coolest at two in the morning.
                var fromWarmest = Math.Abs(local.TimeOfDay.TotalHours - 14);
                var current = (int)Math.Round(Low(today) + (High(today) - Low(today)) * (1 - Math.Min(fromWarmest, 24 - fromWarmest) / 12));
                var data = new XElement("data",
                    new XElement("request", new XElement("type", "City"), new XElement("query", Query)),
                    new XElement("current_condition",
                        new XElement("observation_time", utcNow.ToString("hh:mm tt", CultureInfo.InvariantCulture)),
                        new XElement("localObsDateTime", local.ToString("yyyy-MM-dd hh:mm tt", CultureInfo.InvariantCulture)),
                        new XElement("temp_C", current),
                        new XElement("temp_F", Fahrenheit(current)),
                        new XElement("weatherDesc", new XCData(Condition(today) + " ")),
                        new XElement("humidity", _humidity),
                        new XElement("winddir16Point", _wind)));
                for (var i = 0; i < days; i++)
                {
                    var day = today.AddDays(i);
                    data.Add(new XElement("weather",
                        new XElement("date", day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                        new XElement("tempMaxC", High(day)),
                        new XElement("tempMaxF", Fahrenheit(High(day))),
                        new XElement("tempMinC", Low(day)),
                        new XElement("tempMinF", Fahrenheit(Low(day))),
                        new XElement("weatherDesc", new XCData(Condition(day) + " "))));
                }
                return data;
            }
        }
    }
}
