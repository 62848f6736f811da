// Stand-in for Unity Gaming Services core and analytics (Unity.Services.Core, Unity.Services.Analytics): initialization completes at once; the analytics service is not available here, so events are neither recorded nor sent.
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized = 0,
        Initializing = 1,
        Initialized = 2
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    public abstract class Event
    {
        protected readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        protected Event(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>An analytics event with free parameters (filled with a collection initializer).</summary>
    public class CustomEvent : Event, IEnumerable
    {
        public CustomEvent(string name) : base(name)
        {
        }

        public object this[string key]
        {
            get { return parameters[key]; }
            set { parameters[key] = value; }
        }

        public void Add(string key, object value) => parameters[key] = value;

        public IEnumerator GetEnumerator() => parameters.GetEnumerator();
    }

    public interface IAnalyticsService
    {
        void StartDataCollection();
        void StopDataCollection();
        void RecordEvent(Event e);
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new UnavailableAnalyticsService();

        /// <summary>No analytics backend exists here: collection stays off and nothing leaves the game.</summary>
        private sealed class UnavailableAnalyticsService : IAnalyticsService
        {
            public void StartDataCollection()
            {
            }

            public void StopDataCollection()
            {
            }

            public void RecordEvent(Event e)
            {
            }
        }
    }
}
