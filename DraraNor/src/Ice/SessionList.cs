/*
 * Keeps sessions under one shared lock in three views: a map keyed by remote endpoint, a map keyed
 * by local username fragment, and an insertion-ordered list. Adding writes all three, and removing
 * a session clears every map key that points at it. The list drives ForEach and a round-robin pick
 * of RUNNING sessions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DraraNor.Ice
{
    public class SessionList
    {
        private object threadLock = new object();
        private Dictionary<IPEndPoint, Session> sessionByEndPoint = new Dictionary<IPEndPoint, Session>();
        private Dictionary<string, Session> sessionByUsername = new Dictionary<string, Session>();
        private List<Session> sessions = new List<Session>();
        /// <summary>
        /// Round-robin cursor into sessions; removals can leave it past the end, so it is wrapped
        /// to 0 before use.
        /// </summary>
        private int lastSessionIndex = 0;

        public Session GetSessionByEndPoint(IPEndPoint endPoint)
        {
            Session s = null;
            lock (threadLock)
                sessionByEndPoint.TryGetValue(endPoint, out s);
            return s;
        }

        public Session GetSessionByUsername(string localUsernameFragment)
        {
            Session s = null;
            lock (threadLock)
                sessionByUsername.TryGetValue(localUsernameFragment, out s);
            return s;
        }

        public void AddSession(Session s, IPEndPoint remoteEndPoint)
        {
            lock (threadLock)
            {
                // Existing keys are overwritten, so a later session with the same endpoint or
                // fragment replaces the earlier one in lookups.
                sessionByEndPoint[remoteEndPoint] = s;
                sessionByUsername[s.localUsernameFragment] = s;
                sessions.Add(s);
            }
        }

        public void RemoveSession(IPEndPoint sessionEndPoint)
        {
            Session s;
            // The indexer throws KeyNotFoundException for an unknown endpoint, and the lock is
            // released before the removal takes it again.
            lock (threadLock)
                s = sessionByEndPoint[sessionEndPoint];
            RemoveSession(s);
        }

        public void RemoveSession(Session s)
        {
            lock (threadLock)
            {
                // Copied with ToArray because entries can't be removed while the dictionary is
                // being enumerated.
                var linkedEndPoints = sessionByEndPoint.Where(kv => kv.Value == s).ToArray();
                foreach (var kv in linkedEndPoints)
                    sessionByEndPoint.Remove(kv.Key);

                var linkedUsernames = sessionByUsername.Where(kv => kv.Value == s).ToArray();
                foreach (var kv in linkedUsernames)
                    sessionByUsername.Remove(kv.Key);
                sessions.Remove(s);
            }
        }

        public void ForEach(System.Action<Session> callback)
        {
            // The callback runs while the lock is held, so calls from other threads wait until it
            // returns.
            lock (threadLock)
            {
                for (int i = 0; i < sessions.Count; i++)
                {
                    callback(sessions[i]);
                }
            }
        }

        public Session GetNextActiveSession()
        {
            lock (threadLock)
            {
                // With no sessions the loop below never runs and null is returned.
                if (lastSessionIndex >= sessions.Count)
                    lastSessionIndex = 0;
                for (int i = 0; i < sessions.Count; i++) //Start after last used, and reset if we get to the end
                {
                    // Example: three sessions, cursor 2, session 2 stopped, session 0 RUNNING;
                    // this checks 2, wraps to 0, returns session 0 and leaves the cursor at 1.
                    var s = sessions[lastSessionIndex];
                    ++lastSessionIndex;
                    if (lastSessionIndex >= sessions.Count)
                        lastSessionIndex = 0;
                    if (s != null && s.state == Session.State.RUNNING)
                    {
                        return s;
                    }
                }
                return null;
            }
        }
    }
}
