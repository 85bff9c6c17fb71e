namespace Eltador.UploadsMigration
{
    /// <summary>
    /// Whether uploads are being moved into the user's account right now; panorama capture waits while they are.
    /// </summary>
    public class UploadsMigrationState : ObservableObject
    {
        private bool _isMigrating;

        public bool IsMigrating
        {
            get => _isMigrating;
            private set => SetProperty(ref _isMigrating, value);
        }

        public void BeginMigration()
        {
            IsMigrating = true;
        }

        public void EndMigration()
        {
            IsMigrating = false;
        }
    }
}
