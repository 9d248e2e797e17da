// Stand-in for the Localytics analytics client (LocalyticsSession), which no package registry
// serves. The analytics service itself is not rebuilt: upload() prints the events tagged since the
// last upload instead of sending them.
using System;
using System.Collections.Generic;
using System.Linq;

public class LocalyticsSession
{
    private readonly string _appKey;
    private readonly List<string> _pending = new List<string>();
    private bool _opened;

    public LocalyticsSession(string appKey)
    {
        _appKey = appKey;
    }

    public void open()
    {
        _opened = true;
    }

    public void close()
    {
    }

    /// <summary>Events are kept only once a session has been opened, so nothing is collected before the user opts in.</summary>
    public void tagEvent(string eventName, Dictionary<string, string> attributes)
    {
        if (!_opened) return;
        var text = attributes == null || attributes.Count == 0
            ? eventName
            : eventName + " {" + string.Join(", ", attributes.Select(a => a.Key + " = " + a.Value)) + "}";
        lock (_pending) _pending.Add(text);
    }

    /// <summary>One upload at a time, so that each returns once what was tagged before it is sent.</summary>
    public void upload()
    {
        lock (_pending)
        {
            foreach (var e in _pending)
            {
                Console.WriteLine("[analytics upload to {0}] {1}", _appKey, e);
            }
            _pending.Clear();
        }
    }
}
