using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Eltador.Gui.Settings.Account
{
	/// <summary>This markup extension needs to be used in instead of a <see cref="Binding"/> when binding is to be established to
	/// a  property on an object of type <see cref="LicenseViewModel"/> that is not exposed by the the <see cref="LicenseManager.LicenseProperty"/>.</summary>
	/// <remarks>
	/// <para>This is a workaround because WPF does not allow multiple <see cref="Binding.Path"/>s per <see cref="DependencyProperty"/>.</para>
	/// </remarks>
	public class LicenseBinding : MarkupExtension
	{
		public PropertyPath Path { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }
		public string StringFormat { get; set; }
		public BindingMode Mode { get; set; } = BindingMode.Default;

		public LicenseBinding()
		{ }

		public LicenseBinding(string path)
		{
			this.Path = new PropertyPath(path);
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var binding = new Binding();
			// With no Path the binding targets the inherited license itself; otherwise "(0)"
			// stands for LicenseProperty, so Path "Name" becomes the attached license's Name,
			// resolved on the element itself.
			binding.Path = this.Path == null
				? new PropertyPath(LicenseManager.LicenseProperty)
				: new PropertyPath("(0)." + this.Path.Path, LicenseManager.LicenseProperty);
			// Self is required because LicenseProperty inherits down the tree, so every element
			// carries its own value.
			binding.RelativeSource = RelativeSource.Self;
			binding.Converter = this.Converter;
			binding.ConverterParameter = this.ConverterParameter;
			binding.StringFormat = this.StringFormat;
			binding.Mode = this.Mode;

			// Returning the binding's own ProvideValue lets WPF treat this exactly like a written
			// Binding, including inside templates.
			return binding.ProvideValue(serviceProvider);
		}
	}
}
