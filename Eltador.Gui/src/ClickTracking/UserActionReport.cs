/*
 * Holds one batch of actions with a fingerprint and session id for JSON upload; the constructor
 * copies both sequences, and Timestamp reads the current time on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.ClickTracking;

namespace Eltador.Gui.ClickTracking
{
    public class UserActionReport
    {
        public DateTimeOffset Timestamp => DateTimeOffset.Now;
        public IReadOnlyList<byte> Fingerprint { get; }
        public long SessionId { get; }
        public IReadOnlyList<UserAction> Actions { get; }

        public UserActionReport(IEnumerable<byte> fingerprint, long sessionId, IEnumerable<UserAction> actions)
        {
            Fingerprint = fingerprint.ToArray();
            SessionId = sessionId;
            Actions = actions.ToArray();
        }
    }
}
