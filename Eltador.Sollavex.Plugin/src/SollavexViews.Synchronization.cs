using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Async;
using ViewEntry = Eltador.Sollavex.Plugin.Models.ViewEntry;

namespace Eltador.Sollavex.Plugin;

public partial class SollavexViews
{
    /// <summary>
    /// Brings the document's wrapped views in line with the host's list: removed, renamed and
    /// added views, raised in that order.
    /// </summary>
    private void SynchronizeViews(ISollavexDocument document, ViewEntry[] newViews)
    {
        if (!_views.TryGetValue(document, out var views))
        {
            return;
        }

        var (addedIds, removedIds, changedCandidateIds) = DiffIds(
            newViews.Select(v => v.Id).ToArray(), views.Select(v => v.ViewEntry.Id).ToArray());

        var events = new List<EventArgs>();
        events.AddRange(RemoveViews(removedIds, document));
        events.AddRange(UpdateViews(changedCandidateIds, newViews, document));
        events.AddRange(AddViews(addedIds, newViews, document));

        if (events.Count > 0)
        {
            RaiseEventsAsync(events).FireAndForget(e => _logger.LogException(e));
        }
    }
}
