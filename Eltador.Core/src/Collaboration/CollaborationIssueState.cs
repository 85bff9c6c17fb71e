/*
 * Models an issue state as an integer Id with a display name and a color. Equality, hashing and
 * ordering use only Id, so two instances with the same Id are equal even if their names or colors
 * differ. The predefined states share a private constructor that stores a localization lookup, so
 * their Name is read again on each access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Eltador.Localization;

namespace Eltador.Collaboration
{
    [DebuggerDisplay("Issue state: {Name}")]
    public class CollaborationIssueState : IEquatable<CollaborationIssueState>, IComparable<CollaborationIssueState>, IComparable
    {
        /// <summary>
        /// Set only by the private constructor. The public constructor leaves it null, which makes
        /// Name return _name.
        /// </summary>
        private readonly Func<string> _nameSource;
        private readonly string _name;

        public int Id { get; }
        /// <summary>
        /// Calling the source on every read means a change to the localized resource shows up
        /// without rebuilding the state.
        /// </summary>
        public string Name => _nameSource == null ? _name : _nameSource();
        public System.Windows.Media.Color Color { get; }

        public CollaborationIssueState(int id, string name, System.Windows.Media.Color color)
        {
            Id = id;
            Color = color;
            _name = name ?? throw new ArgumentNullException(nameof(name));
        }

        private CollaborationIssueState(int id, Func<string> nameSource, System.Windows.Media.Color color)
        {
            Id = id;
            Color = color;
            _nameSource = nameSource;
        }

        public override bool Equals(object obj)
        {
            if (obj is CollaborationIssueState state)
            {
                return Equals(state);
            }
                
            // Falls back to reference equality, which is false for null or any object that is not
            // a state.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which compares only Id.
            return Id;
        }

        public bool Equals(CollaborationIssueState other)
        {
            return other != null && Id == other.Id;
        }

        public int CompareTo(CollaborationIssueState other)
        {
            // A null other sorts first. For example, Unknown (-1) sorts before New (0).
            return other != null ? Id.CompareTo(other.Id) : 1;
        }

        int IComparable.CompareTo(object obj)
        {
            // Null or a non-state argument throws instead of being ordered like null.
            return CompareTo(obj as CollaborationIssueState ??
                             throw new ArgumentException("Object is not a CollaborationIssueState."));
        }

        private static System.Windows.Media.Color GetColor(string c)
        {
            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(c);
        }
        
        public static CollaborationIssueState New { get; } = new CollaborationIssueState(
            id: 0, nameSource: () => Localization.Collaboration.Issue_StateNew_Name, color: GetColor("#FF7800"));

        public static CollaborationIssueState Open { get; } = new CollaborationIssueState(
            id: 1, nameSource: () => Localization.Collaboration.Issue_StateOpen_Name, color: GetColor("#DBD657"));

        public static CollaborationIssueState Done { get; } = new CollaborationIssueState(
            id: 2, nameSource: () => Localization.Collaboration.Issue_StateDone_Name, color: GetColor("#27A764"));

        public static CollaborationIssueState Removed { get; } = new CollaborationIssueState(
            id: 3, nameSource: () => Localization.Collaboration.Issue_StateRemoved_Name, color: GetColor("#EF3604"));

        public static CollaborationIssueState Unknown { get; } = new CollaborationIssueState(
            id: -1, nameSource: () => Localization.Collaboration.Issue_StateUnknown_Name, color: GetColor("#969696"));

        /// <summary>
        /// Lists only the four regular states, so Unknown is left out.
        /// </summary>
        public static IReadOnlyList<CollaborationIssueState> EltadorStates { get; } =
            new[] { New, Open, Done, Removed };
    }
}
