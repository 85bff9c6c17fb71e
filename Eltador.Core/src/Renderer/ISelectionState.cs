/*
 * Change-notifying selection snapshot. It holds the last event, nullable hovered and selected
 * instances and annotation ints that can each be unset, and general, geometry and annotation
 * selection events.
 */
using System;
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface ISelectionState
        : INotifyPropertyChanged
    {
        SelectionEventArgs LastSelectionEvent { get; }

        RendererInstanceId? HoveredInstance { get; }

        RendererInstanceId? SelectedInstance { get; }

        int? HoveredAnnotation { get; }

        int? SelectedAnnotation { get; }

        event EventHandler<SelectionEventArgs> SelectionChanged;

        event EventHandler<EntitySelectionEventArgs> GeometrySelectionChanged;

        event EventHandler<AnnotationSelectionEventArgs> AnnotationSelectionChanged;
    }
}
