// Stand-in for Unity Gaming Services' Unity.Services.Core and Unity.Services.Analytics (Unity Gaming Services;
// not rebuilt here): initializing completes at once; analytics events are printed
// (`Analytics event: <name> {key=value, ...}`, parameters in the order set) once data collection has started,
// and dropped before that, as the service does without the player's consent.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public static partial class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Analytics
{
    public abstract partial class Event
    {
        internal readonly string Name;
        internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        protected Event(string name) { Name = name; }

        protected void SetParameter(string name, int value) => Parameters[name] = value;
        protected void SetParameter(string name, bool value) => Parameters[name] = value;
        protected void SetParameter(string name, float value) => Parameters[name] = value;
    }

    public partial interface IAnalyticsService
    {
        void StartDataCollection();
        void RecordEvent(Event e);
    }

    public static partial class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new Service();

        private class Service : IAnalyticsService
        {
            private bool _collecting;

            public void StartDataCollection() => _collecting = true;

            public void RecordEvent(Event e)
            {
                if (!_collecting) return;
                var pairs = e.Parameters.Select(p => $"{p.Key}={(p.Value is bool b ? (b ? "true" : "false") : System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))}");
                Debug.Log($"Analytics event: {e.Name} {{{string.Join(", ", pairs)}}}");
            }
        }
    }
}
