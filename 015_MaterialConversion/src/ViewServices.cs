/*
 * Builds three CommentCache stores from a Unity container, one per FileFormat, and exposes each as
 * an ICommentStore; the container supplies the other constructor arguments.
 */
namespace MaterialConversion
{
    using Unity;
    using Unity.Resolution;

    public class ViewServices : EmbeddedResources
    {
        private readonly ICommentStore _eltadorViews;
        private readonly ICommentStore _visualSettingPresets;
        private readonly ICommentStore _collaborationIssues;

        public ViewServices(IUnityContainer container)
        {
            // DependencyOverride fills only the FileFormat parameter: Tertiary backs EltadorViews,
            // Secondary VisualSettingPresets and Primary CollaborationIssues, each store
            // subscribing to view events separately.
            this._eltadorViews = container.Resolve<CommentCache>(
                new DependencyOverride<FileFormat>(FileFormat.Tertiary));
            this._visualSettingPresets = container.Resolve<CommentCache>(
                new DependencyOverride<FileFormat>(FileFormat.Secondary));
            this._collaborationIssues = container.Resolve<CommentCache>(
                new DependencyOverride<FileFormat>(FileFormat.Primary));
        }

        public ICommentStore EltadorViews => this._eltadorViews;

        public ICommentStore VisualSettingPresets => this._visualSettingPresets;

        public ICommentStore CollaborationIssues => this._collaborationIssues;
    }
}
