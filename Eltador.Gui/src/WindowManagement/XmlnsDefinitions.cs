using System.Windows.Markup;

// The XAML namespace under which other assemblies' markup names the window classes (InteropWindow, DialogWindow).
[assembly: XmlnsDefinition("http://schemas.eltador3d.com/xaml/windowing", "Eltador.Gui")]
