#pragma warning disable CS0105 // Using directive appeared previously in this namespace
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Eltador;
#pragma warning restore CS0105 // Using directive appeared previously in this namespace

namespace Eltador.Gui.SiteModels {
	/// <summary>
	/// Interaction logic for SiteModelPromptWindow.xaml
	/// </summary>
	public partial class SiteModelPromptWindow : DialogWindow {
		public SiteModelPromptWindow ( ) {
			// Builds the controls declared in the XAML; they are null until this runs.
			InitializeComponent ();
		}
	}
}
