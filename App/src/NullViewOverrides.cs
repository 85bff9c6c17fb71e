/*
 * Supplies a view-override object that never overrides anything: both overridden values always
 * read null, and any attempt to set one throws InvalidOperationException.
 */
namespace App
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Eltador.Common;

    /// <summary>
    /// A view override implementation which never overrides any value.
    /// </summary>
    public class NullViewOverrides : IViewOverrides, IEventBroker, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscriptions are discarded because neither value can ever change, so there is
            // nothing to raise.
            add
            {
            }

            remove
            {
            }
        }

        /// <inheritdoc />
        public double? OverwrittenFieldOfView
        {
            get
            {
                return null;
            }

            set
            {
                // A null getter means no override, and throwing here keeps that read result the
                // same for every caller.
                throw new InvalidOperationException();
            }
        }

        /// <inheritdoc />
        public bool? OverwrittenTwoPointPerspective
        {
            get
            {
                return null;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
