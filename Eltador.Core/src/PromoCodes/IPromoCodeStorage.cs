/*
 * Loads and stores PromoCodeData, with a PromoCodesChanged event.
 */
using System;

namespace Eltador.PromoCodes
{
    public interface IPromoCodeStorage
    {
        event EventHandler PromoCodesChanged;

        PromoCodeData LoadPromoCodes();

        void StorePromoCodes(PromoCodeData promoCodeData);
    }
}
