/*
 * Holds an auralization on/off flag whose support is fixed from the sound at construction. Turning
 * it on when unsupported throws, while turning it off is always allowed.
 */
using Eltador.Auralization;
using Eltador.Cad.Sounds;
using JetBrains.Annotations;
using System;

namespace Eltador.Proxy.Plugin
{
    public class ProxyAuralizationLogic : ObservableObject, IAuralizationLogic
    {
        public bool IsAuralizationEnabled
        {
            get => _isAuralizationEnabled;
            set
            {
                if (value && !IsAuralizationSupported)
                {
                    throw new NotSupportedException();
                }

                // Reached only when the value is false or auralization is supported, so the stored
                // flag is never true without support.
                SetProperty(ref _isAuralizationEnabled, value);
            }
        }

        private bool _isAuralizationEnabled;

        public bool IsAuralizationSupported { get; }

        public ProxyAuralizationLogic([NotNull]ICadSound sound)
        {
                IsAuralizationSupported = sound.IsAuralizationSupported;
        }
    }
}
