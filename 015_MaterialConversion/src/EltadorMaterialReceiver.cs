/*
 * Managed receiver for a material and its images, used by the TryGetEltadorMaterial lookups.
 */
namespace MaterialConversion {
    public delegate void EltadorMaterialReceiver(EltadorMaterial material, AttachedImages images);
}
