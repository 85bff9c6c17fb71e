/*
 * Lists service kinds in one serializable enum whose members span access ways, track uses, rail
 * traffic classes, vehicle trades and water uses. None is value 0 and the default.
 */
using System;

namespace Eltador.SiteModels.DataTypes {
    [Serializable]
    public enum ServiceType {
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
        WaterPower
    }
}
