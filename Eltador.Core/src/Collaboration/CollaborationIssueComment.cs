/*
 * Immutable serializable value for one issue comment, holding its guid, author, text and creation
 * time, all set only through the constructor.
 */
using System;

namespace Eltador.Collaboration
{
    [Serializable]
    public struct CollaborationIssueComment
    {
        public Guid Guid {
            get;
        }

        public string Author {
            get;
        }

        public string Text {
            get;
        }

        public DateTimeOffset CreationDate {
            get;
        }

        /// <summary>
        /// Argument order puts creationDate before text, unlike the property order.
        /// </summary>
        public CollaborationIssueComment(Guid guid, string author, DateTimeOffset creationDate, string text)
        {
            Guid = guid;
            Author = author;
            CreationDate = creationDate;
            Text = text;
        }
    }
}
