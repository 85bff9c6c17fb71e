/*
 * Holds Revit's ParameterType and ForgeTypeId values in two small structs that convert implicitly
 * in both directions. Callers can pass a ParameterSpecification or UnitSpecification, and it turns
 * into the API type that the called overload expects. ParameterSpecification also provides
 * ready-made YesNo, Text and Length values. The only way to read the wrapped value back out is
 * through the implicit conversion.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin
{
    // We do this to avoid having to use separate code for the naming of the different classes used in the Revit API 
    // between the different Revit versions.
    
    public readonly struct ParameterSpecification
    {
        /// <summary>
        /// Private, so the wrapped ParameterType is reachable only through the implicit conversion
        /// to ParameterType.
        /// </summary>
        private ParameterType ParameterType { get; }
        
        public ParameterSpecification(ParameterType parameterType) =>
            ParameterType = parameterType;

        public static implicit operator ParameterType(ParameterSpecification parameterSpecification) =>
            parameterSpecification.ParameterType;

        /// <summary>
        /// Lets a raw ParameterType be passed wherever a ParameterSpecification is expected, such
        /// as RevitMultiVersion.AddParameter.
        /// </summary>
        public static implicit operator ParameterSpecification(ParameterType parameterType) =>
            new ParameterSpecification(parameterType);

        /// <summary>
        /// These static instances are created once and shared; being readonly structs, they are
        /// copied on use.
        /// </summary>
        public static ParameterSpecification YesNo { get; } = new ParameterSpecification(ParameterType.YesNo);
        
        public static ParameterSpecification Text { get; } = new ParameterSpecification(ParameterType.Text);
        
        public static ParameterSpecification Length { get; } = new ParameterSpecification(ParameterType.Length);
    }

    /// <summary>
    /// The constructor is private, so values come only from the implicit conversion from
    /// ForgeTypeId.
    /// </summary>
    public readonly struct UnitSpecification
    {
        /// <summary>
        /// Returns a ForgeTypeId rather than a UnitSpecification. It converts implicitly if a
        /// UnitSpecification is needed.
        /// </summary>
        public static ForgeTypeId Feet => UnitTypeId.Feet;
    
        private ForgeTypeId ForgeTypeIdId { get; }

        private UnitSpecification(ForgeTypeId forgeTypeId) =>
            ForgeTypeIdId = forgeTypeId;

        /// <summary>
        /// Hands back the wrapped ForgeTypeId unchanged.
        /// </summary>
        public static implicit operator ForgeTypeId(UnitSpecification unitSpecification) =>
            unitSpecification.ForgeTypeIdId;

        public static implicit operator UnitSpecification(ForgeTypeId forgeTypeId) =>
            new UnitSpecification(forgeTypeId);
    }
}
