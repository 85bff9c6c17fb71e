using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary>
    /// Values for the "service" tag. Is a refinement of "highway"=service, and is only used when that value is set.
    /// </summary>
    /// <see href="https://wiki.openstreetmap.org/wiki/Key:service">Key:service</see>
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum ServiceType
    {
        /// <summary>
        /// None is zero. This list is not alphabetical; append new values at the end so existing
        /// numbers, and the matching C++ list, stay aligned.
        /// </summary>
        None,
        ParkingAisle,
        Driveway,
        Alley,
        EmergencyAccess,
        DriveThrough,
        Slipway,
        Yard,
        Siding,
        Spur,
        Crossover,
        Tourism,
        Night,
        CarShuttle,
        Car,
        Commuter,
        Regional,
        LongDistance,
        HighSpeed,
        Dealer,
        Repair,
        Tyres,
        Fuel,
        Parts,
        Oil,
        Irrigation,
        WaterPower,
    }
}
