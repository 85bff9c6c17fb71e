using System;
using System.Windows;
using System.Windows.Data;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Markup extension used to load a binding from resources.
    /// </summary>
    public class BindingResourceExtension : StaticResourceExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindingResourceExtension"/> class.
        /// </summary>
        /// <param name="resourceKey">The key of the resource to load.</param>
        public BindingResourceExtension(object resourceKey) : base(resourceKey)
        {
        }

        /// <inheritdoc/>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The resource is resolved as a static resource first; anything other than a binding
            // fails here instead of ending up as a literal value.
            if (base.ProvideValue(serviceProvider) is not BindingBase binding)
            { throw new ArgumentException("Resource must be a binding"); }

            // The stored binding then runs its own ProvideValue against the current target, so a
            // single shared resource produces a new binding expression for each use.
            return binding.ProvideValue(serviceProvider);
        }
    }
}
