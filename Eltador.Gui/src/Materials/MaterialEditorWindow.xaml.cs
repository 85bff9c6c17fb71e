using System;
using System.Windows;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The material editor: the material's type and one group of settings per panel, of which
    /// the type enables some; a texture button lets the user pick that slot's file.
    /// </summary>
    public partial class MaterialEditorWindow
    {
        private readonly ITextureSlotInteractionService _textureSlotInteractionService;

        public MaterialEditorWindow(MaterialEditorViewModel viewModel, ITextureSlotInteractionService textureSlotInteractionService)
        {
            DataContext = ViewModel = viewModel;
            _textureSlotInteractionService = textureSlotInteractionService;
            InitializeComponent();
            TypeSelector.ItemsSource = Enum.GetValues(typeof(EltadorMaterialType));
            Closed += (sender, e) => ViewModel.Dispose();
        }

        public MaterialEditorViewModel ViewModel { get; }

        private void SelectTexture_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).Tag is TextureSlotBase textureSlot)
            {
                _textureSlotInteractionService.PromptTextureSourceSelection(textureSlot);
            }
        }
    }
}
