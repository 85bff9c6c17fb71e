using System.Windows.Controls;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	/// <summary>
	/// Interaction logic for ExternalDocumentEditControl.xaml
	/// </summary>
	public partial class ExternalDocumentEditControl : UserControl
	{
		/// <summary>
		/// Edit panel for a linked external model file.
		/// </summary>
		public ExternalDocumentEditControl()
		{
			InitializeComponent();
		}
	}
}
