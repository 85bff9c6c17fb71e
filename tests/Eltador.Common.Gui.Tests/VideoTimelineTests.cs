using Eltador.Gui.VideoRecording;
using Eltador.VideoRecording;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// The video timeline follows the video editor: it shows the path's keyframes after each path change, knows when a
/// preview plays, and adds keyframes at a position or at the end of the path.
/// </summary>
public class VideoTimelineTests
{
    [Fact]
    public void TheTimelineFollowsThePathAndAddsKeyframes()
    {
        var keyframes = new List<VideoPathKeyframe>();
        var insertedAt = new List<int>();
        EventHandler<VideoPathChangedEventArgs> pathChanged = null;
        EventHandler<EventArgs> previewStarted = null;
        EventHandler<PreviewStoppedEventArgs> previewStopped = null;
        var editor = Fake.Of<IVideoEditor>((m, a) =>
        {
            switch (m.Name)
            {
                case "add_PathChanged": pathChanged += (EventHandler<VideoPathChangedEventArgs>)a[0]; break;
                case "add_PreviewStarted": previewStarted += (EventHandler<EventArgs>)a[0]; break;
                case "add_PreviewStopped": previewStopped += (EventHandler<PreviewStoppedEventArgs>)a[0]; break;
                case nameof(IVideoEditor.GetVideoPathKeyframes): return keyframes.ToList();
                case nameof(IVideoEditor.InsertNewKeyframeAt): insertedAt.Add((int)a[1]); break;
            }

            return null;
        });

        var timeline = new VideoEditorViewModel(editor);
        Assert.Empty(timeline.Keyframes);

        keyframes.Add(new VideoPathKeyframe());
        pathChanged(editor, null);
        Assert.Single(timeline.Keyframes);

        previewStarted(editor, EventArgs.Empty);
        Assert.True(timeline.IsPreviewing);
        previewStopped(editor, null);
        Assert.False(timeline.IsPreviewing);

        timeline.InsertKeyframe(0);
        timeline.AppendKeyframe();
        Assert.Equal(new[] { 0, -1 }, insertedAt);
    }
}
