/*
 * Renders a shaderball preview of a material by recoloring two pre-loaded shaderball images, one
 * diffuse and one specular, from the bound view model's settings. The control follows its
 * DataContext. When a MaterialPreviewViewModel is attached, the control subscribes to its
 * PropertyChanged event and queues a regeneration on the dispatcher. Each regeneration cancels the
 * previous run. It then computes both images on background tasks and writes them back into the
 * view model's DiffuseTexture and SpecularTexture. _cts holds the token source of the run in
 * progress, shared across overlapping calls.
 */
using Eltador.Materials;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Gui.Materials
{
    public partial class MaterialPreview : UserControl
    {
        /// <summary>
        /// Decoded once in the static constructor and shared read-only by every instance and
        /// background task.
        /// </summary>
        private static readonly BitmapHelper.BitmapData DiffuseBitmap;

        private static readonly BitmapHelper.BitmapData SpecularBitmap;

        private CancellationTokenSource _cts;

        /// <summary>
        /// Side length with a default of 200.0. It is not read by the code-behind.
        /// </summary>
        public static readonly DependencyProperty WidthAndHeightProperty = DependencyProperty.Register("WidthAndHeight", typeof(double), typeof(MaterialPreview), new PropertyMetadata(200.0));

        private MaterialPreviewViewModel ViewModel => (MaterialPreviewViewModel)base.DataContext;

        public double WidthAndHeight
        {
            get
            {
                return (double)GetValue(WidthAndHeightProperty);
            }
            set
            {
                SetValue(WidthAndHeightProperty, value);
            }
        }

        public MaterialPreview()
        {
            base.DataContextChanged += MaterialPreviewEditor_DataContextChanged;
            InitializeComponent();
        }

        static MaterialPreview()
        {
            using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Eltador.Common.Gui;component/Resources/shaderball_screen_1k.png")).Stream)
            {
                SpecularBitmap = BitmapHelper.SetupBitmapData(stream);
            }
            using (Stream diffuseStream = Application.GetResourceStream(new Uri("pack://application:,,,/Eltador.Common.Gui;component/Resources/shaderball_multiply_1k.png")).Stream)
            {
                DiffuseBitmap = BitmapHelper.SetupBitmapData(diffuseStream);
            }
        }

        private void MaterialPreviewEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old view model stops its changes from regenerating a preview
            // it no longer backs.
            if (e.OldValue is MaterialPreviewViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (e.NewValue is MaterialPreviewViewModel newViewModel)
            {
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
                // Queued rather than awaited, so the first preview is produced after the current
                // dispatcher work finishes.
                base.Dispatcher.InvokeAsync(RegeneratePreviewAsync);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Regeneration writes DiffuseTexture and SpecularTexture itself, so reacting to those
            // would start another run after every run. Glossyness is not read by the shading.
            if (!(e.PropertyName == "SpecularTexture") && !(e.PropertyName == "DiffuseTexture") && !(e.PropertyName == "Glossyness"))
            {
                base.Dispatcher.InvokeAsync(RegeneratePreviewAsync);
            }
        }

        private async Task RegeneratePreviewAsync()
        {
            // Cancels the run still in flight so its tasks stop and only the newest inputs reach
            // the view model.
            _cts?.Cancel();
            CancellationTokenSource cts = _cts = new CancellationTokenSource();
            try
            {
                // Inputs are copied into locals on the dispatcher thread, so the background
                // delegates never touch the view model.
                BitmapSource albedoTexture = ViewModel.AlbedoTexture;
                Color albedoColor = ViewModel.AlbedoColor.ActiveValue;
                double metallicness = ViewModel.Metallicness.ActiveValue;
                Task<BitmapSource> task = Task.Run(delegate
                {
                    Color darkRed = Color.FromRgb(77, 44, 22);
                    // With an albedo texture present, white replaces the albedo color as the blend
                    // target.
                    Color multiply = (albedoTexture == null) ? ColorHelper.Blend(darkRed, albedoColor, metallicness) : ColorHelper.Blend(darkRed, Colors.White, metallicness);
                    return BitmapHelper.ShadeDiffuse(DiffuseBitmap, multiply, cts.Token);
                }, cts.Token);
                Task<BitmapSource> specularTask = Task.Run(delegate
                {
                    Color tint = (albedoTexture == null) ? ColorHelper.Blend(albedoColor, Colors.White, metallicness) : Colors.White;
                    return BitmapHelper.TintSpecular(SpecularBitmap, tint, cts.Token);
                }, cts.Token);
                // Awaiting the diffuse task first keeps both assignments on the dispatcher thread.
                // If the run is cancelled, the await throws and neither texture is replaced.
                ViewModel.DiffuseTexture = await task;
                ViewModel.SpecularTexture = await specularTask;
            }
            finally
            {
                // Clears the field only if it still holds this run's source, so a newer run's
                // source is not lost.
                Interlocked.CompareExchange(ref _cts, null, cts);
                cts.Dispose();
            }
        }
    }
}
