using System;

namespace Eltador.Auralization
{
    /// <summary>
    /// Auralization state of a host without sound support: never supported, so it can only stay off.
    /// </summary>
    public class NoAuralizationLogic : ObservableObject, IAuralizationLogic
    {
        public bool IsAuralizationSupported => false;

        public bool IsAuralizationEnabled
        {
            get => false;
            set
            {
                if (value)
                {
                    throw new NotSupportedException();
                }
            }
        }
    }
}
