// Stand-in for Couchbase Lite's replicator: the Sync Gateway can't be reached here, so a
// replicator accepts its configuration and calls, and stays Stopped without replicating.
using System;
using System.Collections.Generic;

namespace Couchbase.Lite.Sync
{
    public enum ReplicatorType { Push, Pull, PushAndPull }

    public enum ReplicatorActivityLevel { Stopped, Offline, Connecting, Idle, Busy }

    public interface IEndpoint { }

    public sealed class URLEndpoint : IEndpoint
    {
        public URLEndpoint(Uri url) { }
    }

    public abstract class Authenticator { }

    public sealed class BasicAuthenticator : Authenticator
    {
        public BasicAuthenticator(string username, string password) { }
    }

    public sealed class ReplicatorConfiguration
    {
        public ReplicatorConfiguration(Database database, IEndpoint target) { }

        public ReplicatorType ReplicatorType { get; set; } = ReplicatorType.PushAndPull;
        public bool Continuous { get; set; }
        public Authenticator Authenticator { get; set; }
        public IList<string> Channels { get; set; }
    }

    public struct ReplicatorProgress
    {
        public ulong Completed { get; internal set; }
        public ulong Total { get; internal set; }
    }

    public struct ReplicatorStatus
    {
        public ReplicatorActivityLevel Activity { get; internal set; }
        public ReplicatorProgress Progress { get; internal set; }
    }

    public sealed class ReplicatorStatusChangedEventArgs : EventArgs
    {
        public ReplicatorStatus Status { get; internal set; }
    }

    public sealed class Replicator : IDisposable
    {
        public Replicator(ReplicatorConfiguration config) { }

        public ReplicatorStatus Status { get; } = new ReplicatorStatus { Activity = ReplicatorActivityLevel.Stopped };

        public ListenerToken AddChangeListener(EventHandler<ReplicatorStatusChangedEventArgs> handler) => new ListenerToken();
        public void RemoveChangeListener(ListenerToken token) { }
        /// <summary>
        /// Start, Stop and Dispose do nothing here, so no replication runs, Status stays Stopped
        /// and change listeners are never called, unlike Couchbase Lite, where Start begins
        /// replicating and reports status changes to the listeners.
        /// </summary>
        public void Start() { }
        public void Stop() { }
        public void Dispose() { }
    }
}

// The app imports this namespace without using anything from it.
namespace Couchbase.Lite.Logging
{
    internal static class Unused { }
}
