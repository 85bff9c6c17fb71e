/*
 * Lists units of measure, each member pairing a fixed number with a display label held in a
 * Description attribute. Members are grouped by the quantity measured, usually as metric and
 * imperial variants side by side, and many quantities get their own members even where the unit
 * and label match another quantity's. The labels have no effect on their own: code must read
 * DescriptionAttribute from the member's field through reflection or TypeDescriptor to show them,
 * which is why System.ComponentModel is imported.
 */
using System.ComponentModel;

namespace Eltador.Cad.Bim;

/// <summary>
/// Every member has an explicit value, running from 0 to 247 with no gaps, so a member keeps its
/// number if members are reordered; a new member needs an unused value, the next free one being
/// 248. Casting an integer outside that range still gives a BimInfoUnit, but one with no member
/// name and no Description to read.
/// </summary>
public enum BimInfoUnit
{
    /// <summary>
    /// NONE is 0, which is also default(BimInfoUnit), so an unassigned field or a fresh array
    /// element reads as NONE and shows the label Generic Value rather than failing.
    /// </summary>
    [Description("Generic Value")]
    NONE = 0,

    /// <summary>
    /// Lengths take values 1 to 9. Labels are not unique across the enum: LENGTH_MILLIMETERS,
    /// REINFORCEMENT_LENGTH_MILLIMETERS and DUCT_SIZE_MILLIMETERS all read Millimeters, so mapping
    /// a label back to a member can match several.
    /// </summary>
    [Description("Millimeters")]
    LENGTH_MILLIMETERS = 1,

    [Description("Feet")]
    LENGTH_FEET_AND_FRACTIONAL_INCHES = 2,

    [Description("Meters")]
    LENGTH_METERS = 3,

    [Description("Decimal Feet")]
    LENGTH_DECIMAL_FEET = 4,

    [Description("Decimal Inches")]
    LENGTH_DECIMAL_INCHES = 5,

    [Description("Fractional Inches")]
    LENGTH_FRACTIONAL_INCHES = 6,

    [Description("Decimeters")]
    LENGTH_DECIMETERS = 7,

    [Description("Centimeters")]
    LENGTH_CENTIMETERS = 8,

    [Description("Meters Centimeters")]
    LENGTH_METERS_AND_CENTIMETERS = 9,

    /// <summary>
    /// Areas take values 10 to 16; the square-metric units come before the land units acres and
    /// hectares.
    /// </summary>
    [Description("Square Meters")]
    AREA_SQUARE_METERS = 10,

    [Description("Square Feet")]
    AREA_SQUARE_FEET = 11,

    [Description("Square Inch")]
    AREA_SQUARE_INCHES = 12,

    [Description("Square Centimeters")]
    AREA_SQUARE_CENTIMETERS = 13,

    [Description("Square Millimeters")]
    AREA_SQUARE_MILLIMETERS = 14,

    [Description("Acres")]
    AREA_ACRES = 15,

    [Description("Hectares")]
    AREA_HECTARES = 16,

    /// <summary>
    /// Volumes take values 17 to 24 and mix geometric units with the liquid units liters and US
    /// gallons.
    /// </summary>
    [Description("Cubic Meters")]
    VOLUME_CUBIC_METERS = 17,

    [Description("Cubic Feet")]
    VOLUME_CUBIC_FEET = 18,

    [Description("Cubic Yards")]
    VOLUME_CUBIC_YARDS = 19,

    [Description("Cubic Inches")]
    VOLUME_CUBIC_INCHES = 20,

    [Description("Cubic Centimeters")]
    VOLUME_CUBIC_CENTIMETERS = 21,

    [Description("Cubic Millimeters")]
    VOLUME_CUBIC_MILLIMETERS = 22,

    [Description("Liters")]
    VOLUME_LITERS = 23,

    [Description("US Gallons")]
    VOLUME_US_GALLONS = 24,

    /// <summary>
    /// Angles take values 25 to 28, and the rotation unit ROTATION_RADIANS, at 77, has the same
    /// Radians label as ANGLE_RADIANS.
    /// </summary>
    [Description("Decimal Degrees")]
    ANGLE_DECIMAL_DEGREES = 25,

    [Description("Degrees Minutes Seconds")]
    ANGLE_DEGREES_MINUTES_SECONDS = 26,

    [Description("Radians")]
    ANGLE_RADIANS = 27,

    [Description("Grads")]
    ANGLE_GRADS = 28,

    /// <summary>
    /// One quantity is not always one contiguous block: slope sits at 29 and again at 186 and 187,
    /// velocity at 81, 82 and 147, so code that classifies a unit by numeric range has to list
    /// these values separately.
    /// </summary>
    [Description("Degrees")]
    SLOPE_DECIMAL_DEGREES = 29,

    /// <summary>
    /// CURRENCY names no particular currency in its name or its label, so which currency is meant
    /// is not recorded by this enum.
    /// </summary>
    [Description("Currency")]
    CURRENCY = 30,

    /// <summary>
    /// Density appears twice, at 31 and 32 with labels prefixed Density and at 135 and 136 without,
    /// and 53 also reads Pounds / Cubic Foot like 136.
    /// </summary>
    [Description("Density (Kilograms/Cubic Meter)")]
    MASS_DENSITY_KILOGRAMS_PER_CUBIC_METER = 31,

    [Description("Density (Pounds / Cubic Foot)")]
    MASS_DENSITY_POUNDS_PER_CUBIC_FOOT = 32,

    /// <summary>
    /// Times take values 33 to 36, and PERIOD_SECONDS at 78 uses the same Seconds label as
    /// TIME_SECONDS.
    /// </summary>
    [Description("Seconds")]
    TIME_SECONDS = 33,

    [Description("Milliseconds")]
    TIME_MILLISECONDS = 34,

    [Description("Minutes")]
    TIME_MINUTES = 35,

    [Description("Hours")]
    TIME_HOURS = 36,

    /// <summary>
    /// SPEED_METERS_PER_SECOND and VELOCITY_METERS_PER_SECOND, at 39 and 81, are the same unit with
    /// the labels Meters Per Second and Meters / Second.
    /// </summary>
    [Description("Kilometers Per Hour")]
    SPEED_KILOMETERS_PER_HOUR = 37,

    [Description("Miles Per Hour")]
    SPEED_MILES_PER_HOUR = 38,

    [Description("Meters Per Second")]
    SPEED_METERS_PER_SECOND = 39,

    /// <summary>
    /// Values 40 to 73 cover structural quantities such as forces, moments, stresses and spring
    /// coefficients, each as a kilonewton-based member followed by its kip-based counterpart.
    /// </summary>
    [Description("Kilonewtons")]
    FORCE_KILONEWTONS = 40,

    [Description("Kips")]
    FORCE_KIPS = 41,

    [Description("Kilonewtons / Meter")]
    LINEAR_FORCE_KILONEWTONS_PER_METER = 42,

    [Description("Kips / Foot")]
    LINEAR_FORCE_KIPS_PER_FOOT = 43,

    [Description("Kilonewtons / Square Meter")]
    AREA_FORCE_KILONEWTONS_PER_SQUARE_METER = 44,

    [Description("Kips / Square Foot")]
    AREA_FORCE_KIPS_PER_SQUARE_FOOT = 45,

    [Description("Kilonewton Meters")]
    MOMENT_KILONEWTON_METERS = 46,

    [Description("Kip Feet")]
    MOMENT_KIP_FEET = 47,

    [Description("Kilonewton Meters / Meter")]
    LINEAR_MOMENT_KILONEWTON_METERS_PER_METER = 48,

    [Description("Kip Feet / Foot")]
    LINEAR_MOMENT_KIP_FEET_PER_FOOT = 49,

    [Description("Megapascals")]
    STRESS_MEGAPASCALS = 50,

    [Description("Kips / Square Inch")]
    STRESS_KIPS_PER_SQUARE_INCH = 51,

    [Description("Kilonewtons / Cubic Meter")]
    UNIT_WEIGHT_KILONEWTONS_PER_CUBIC_METER = 52,

    [Description("Pounds / Cubic Foot")]
    UNIT_WEIGHT_POUNDS_PER_CUBIC_FOOT = 53,

    /// <summary>
    /// WEIGHT_POUNDS and MASS_POUNDS, at 55 and 57, both read Pounds, and WEIGHT_KILONEWTONS reads
    /// Kilonewtons like FORCE_KILONEWTONS at 40.
    /// </summary>
    [Description("Kilonewtons")]
    WEIGHT_KILONEWTONS = 54,

    [Description("Pounds")]
    WEIGHT_POUNDS = 55,

    [Description("Kilograms")]
    MASS_KILOGRAMS = 56,

    [Description("Pounds")]
    MASS_POUNDS = 57,

    [Description("Tonnes")]
    MASS_TONNES = 58,

    [Description("US Tonnes")]
    MASS_US_TONNES = 59,

    [Description("Kilograms / Square Meter")]
    MASS_PER_UNIT_AREA_KILOGRAMS_PER_SQUARE_METER = 60,

    [Description("Pounds / Square Foot")]
    MASS_PER_UNIT_AREA_POUNDS_PER_SQUARE_FOOT = 61,

    /// <summary>
    /// The thermal expansion pair at 62 and 63 gives inverse temperature units, shown as 1 /
    /// Celsius and 1 / Fahrenheit.
    /// </summary>
    [Description("1 / Celsius")]
    THERMAL_EXPANSION_COEFFICIENT_INVERSE_DEGREES_CELSIUS = 62,

    [Description("1 / Fahrenheit")]
    THERMAL_EXPANSION_COEFFICIENT_INVERSE_DEGREES_FAHRENHEIT = 63,

    /// <summary>
    /// Spring coefficient labels repeat force labels: 64 reads Kilonewtons / Meter like 42, and 66
    /// reads Kilonewtons / Square Meter like 44.
    /// </summary>
    [Description("Kilonewtons / Meter")]
    POINT_SPRING_COEFFICIENT_KILONEWTONS_PER_METER = 64,

    [Description("Kips / Inch")]
    POINT_SPRING_COEFFICIENT_KIPS_PER_INCH = 65,

    [Description("Kilonewtons / Square Meter")]
    LINE_SPRING_COEFFICIENT_KILONEWTONS_PER_SQUARE_METER = 66,

    [Description("Kips / Square Foot")]
    LINE_SPRING_COEFFICIENT_KIPS_PER_SQUARE_FOOT = 67,

    [Description("Kilonewtons / Square Meter")]
    AREA_SPRING_COEFFICIENT_KILONEWTONS_PER_CUBIC_METER = 68,

    [Description("Kips / Square Foot")]
    AREA_SPRING_COEFFICIENT_KIPS_PER_CUBIC_FOOT = 69,

    [Description("Kilonewton Meters / Degree")]
    ROTATIONAL_POINT_SPRING_COEFFICIENT_KILONEWTON_METERS_PER_DEGREE = 70,

    [Description("Kip Feet / Degree")]
    ROTATIONAL_POINT_SPRING_COEFFICIENT_KIP_FEET_PER_DEGREE = 71,

    [Description("Kilonewton Meters / Degree / Meter")]
    ROTATIONAL_LINE_SPRING_COEFFICIENT_KILONEWTON_METERS_PER_DEGREE_PER_METER = 72,

    [Description("Kip Feet / Degree / Foot")]
    ROTATIONAL_LINE_SPRING_COEFFICIENT_KIP_FEET_PER_DEGREE_PER_FOOT = 73,

    /// <summary>
    /// Displacement units at 74 to 76 run centimeters, inches, then meters, which differs from the
    /// metric-then-imperial order of most pairs above.
    /// </summary>
    [Description("Centimeters")]
    DISPLACEMENT_DEFLECTION_CENTIMETERS = 74,

    [Description("Inches")]
    DISPLACEMENT_DEFLECTION_INCHES = 75,

    [Description("Meters")]
    DISPLACEMENT_DEFLECTION_METERS = 76,

    [Description("Radians")]
    ROTATION_RADIANS = 77,

    [Description("Seconds")]
    PERIOD_SECONDS = 78,

    /// <summary>
    /// Frequency in hertz at 79 and pulsation in radians per second at 80 are separate members, so
    /// no conversion between them is implied here.
    /// </summary>
    [Description("Hertz")]
    FREQUENCY_HERTZ = 79,

    [Description("Radians / Second")]
    PULSATION_RADIANS_PER_SECOND = 80,

    [Description("Meters / Second")]
    VELOCITY_METERS_PER_SECOND = 81,

    [Description("Feet / Second")]
    VELOCITY_FEET_PER_SECOND = 82,

    [Description("Meters / Second Squared")]
    ACCELERATION_METERS_PER_SECOND_SQUARED = 83,

    [Description("Feet / Second Squared")]
    ACCELERATION_FEET_PER_SECOND_SQUARED = 84,

    /// <summary>
    /// Energy appears at 85 and 86 and again at 232 and 233, with joule-based and imperial units
    /// split across the two places.
    /// </summary>
    [Description("Kilojoules")]
    ENERGY_KILOJOULES = 85,

    [Description("Pound Feet")]
    ENERGY_POUND_FEET = 86,

    /// <summary>
    /// Values 87 to 128 come in fourteen triples, each giving a smaller metric unit, an imperial
    /// unit, then meters, which makes this stretch regular enough to step through in groups of
    /// three.
    /// </summary>
    [Description("Cubic Centimeters / Meter")]
    REINFORCEMENT_VOLUME_CUBIC_CENTIMETERS = 87,

    [Description("Cubic Inches / Foot")]
    REINFORCEMENT_VOLUME_CUBIC_INCHES = 88,

    [Description("Cubic Meters / Meter")]
    REINFORCEMENT_VOLUME_CUBIC_METERS = 89,

    [Description("Millimeters")]
    REINFORCEMENT_LENGTH_MILLIMETERS = 90,

    [Description("Feet")]
    REINFORCEMENT_LENGTH_FEET_AND_FRACTIONAL_INCHES = 91,

    [Description("Meters")]
    REINFORCEMENT_LENGTH_METERS = 92,

    [Description("Square Centimeters")]
    REINFORCEMENT_AREA_SQUARE_CENTIMETERS = 93,

    [Description("Square Inches")]
    REINFORCEMENT_AREA_SQUARE_INCHES = 94,

    [Description("Square Meters")]
    REINFORCEMENT_AREA_SQUARE_METERS = 95,

    [Description("Square Centimeters / Meter")]
    REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_CENTIMETERS_PER_METER = 96,

    [Description("Square Inches / Foot")]
    REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_INCHES_PER_FOOT = 97,

    [Description("Square Meters / Meter")]
    REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_METERS_PER_METER = 98,

    [Description("Millimeters")]
    REINFORCEMENT_SPACING_MILLIMETERS = 99,

    [Description("Feet")]
    REINFORCEMENT_SPACING_FEET_AND_FRACTIONAL_INCHES = 100,

    [Description("Meters")]
    REINFORCEMENT_SPACING_METERS = 101,

    [Description("Millimeters")]
    REINFORCEMENT_COVER_MILLIMETERS = 102,

    [Description("Feet")]
    REINFORCEMENT_COVER_FEET_AND_FRACTIONAL_INCHES = 103,

    [Description("Meters")]
    REINFORCEMENT_COVER_METERS = 104,

    /// <summary>
    /// Bar diameter at 105 to 107 and crack width at 108 to 110 share the labels Millimeters,
    /// Decimal Inches and Meters, so only the member name tells them apart.
    /// </summary>
    [Description("Millimeters")]
    BAR_DIAMETER_MILLIMETERS = 105,

    [Description("Decimal Inches")]
    BAR_DIAMETER_DECIMAL_INCHES = 106,

    [Description("Meters")]
    BAR_DIAMETER_METERS = 107,

    [Description("Millimeters")]
    CRACK_WIDTH_MILLIMETERS = 108,

    [Description("Decimal Inches")]
    CRACK_WIDTH_DECIMAL_INCHES = 109,

    [Description("Meters")]
    CRACK_WIDTH_METERS = 110,

    [Description("Centimeters")]
    SECTION_DIMENSION_CENTIMETERS = 111,

    [Description("Feet")]
    SECTION_DIMENSION_FEET_AND_FRACTIONAL_INCHES = 112,

    [Description("Meters")]
    SECTION_DIMENSION_METERS = 113,

    [Description("Centimeters")]
    SECTION_PROPERTY_CENTIMETERS = 114,

    [Description("Decimal Inches")]
    SECTION_PROPERTY_DECIMAL_INCHES = 115,

    [Description("Meters")]
    SECTION_PROPERTY_METERS = 116,

    [Description("Square Centimeters")]
    SECTION_AREA_SQUARE_CENTIMETERS = 117,

    [Description("Square Inches")]
    SECTION_AREA_SQUARE_INCHES = 118,

    [Description("Square Meters")]
    SECTION_AREA_SQUARE_METERS = 119,

    [Description("Cubic Centimeters")]
    SECTION_MODULUS_CUBIC_CENTIMETERS = 120,

    [Description("Cubic Inches")]
    SECTION_MODULUS_CUBIC_INCHES = 121,

    [Description("Cubic Meters")]
    SECTION_MODULUS_CUBIC_METERS = 122,

    /// <summary>
    /// Moment of inertia at 123 to 125 and the warping constant at 126 to 128 spell out their
    /// powers in words in the labels, not as exponents.
    /// </summary>
    [Description("Centimeters to the fourth power")]
    MOMENT_OF_INERTIA_CENTIMETERS_TO_THE_FOURTH_POWER = 123,

    [Description("Inches to the fourth power")]
    MOMENT_OF_INERTIA_INCHES_TO_THE_FOURTH_POWER = 124,

    [Description("Meters to the fourth power")]
    MOMENT_OF_INERTIA_METERS_TO_THE_FOURTH_POWER = 125,

    [Description("Centimeters to the sixth power")]
    WARPING_CONSTANT_CENTIMETERS_TO_THE_SIXTH_POWER = 126,

    [Description("Inches to the sixth power")]
    WARPING_CONSTANT_INCHES_TO_THE_SIXTH_POWER = 127,

    [Description("Meters to the sixth power")]
    WARPING_CONSTANT_METERS_TO_THE_SIXTH_POWER = 128,

    /// <summary>
    /// Values 129 to 136 return to metric and imperial pairs; 130 and 132 both read Pounds / Foot
    /// although one is a mass member and the other a weight member.
    /// </summary>
    [Description("Kilogram / Meter")]
    MASS_PER_UNIT_LENGTH_KILOGRAMS_PER_METER = 129,

    [Description("Pounds / Foot")]
    MASS_PER_UNIT_LENGTH_POUNDS_PER_FOOT = 130,

    [Description("Kilogram Force / Meter")]
    WEIGHT_PER_UNIT_LENGTH_KILOGRAMS_FORCE_PER_METER = 131,

    [Description("Pounds / Foot")]
    WEIGHT_PER_UNIT_LENGTH_POUNDS_PER_FOOT = 132,

    [Description("Square Meters / Meter")]
    SURFACE_AREA_PER_UNIT_LENGTH_SQUARE_METERS_PER_METER = 133,

    [Description("Square Feet / Meter")]
    SURFACE_AREA_PER_UNIT_LENGTH_SQUARE_FEET_PER_METER = 134,

    [Description("Kilograms / Cubic Meter")]
    DENSITY_KILOGRAMS_PER_CUBIC_METER = 135,

    [Description("Pounds / Cubic Foot")]
    DENSITY_POUNDS_PER_CUBIC_FOOT = 136,

    /// <summary>
    /// Values 137 to 194 cover building services quantities such as friction, power, pressure, air
    /// flow, duct sizes and heating and cooling loads.
    /// </summary>
    [Description("Pascals / Meter")]
    FRICITION_PASCALS_PER_METER = 137,

    [Description("Inches of Water)")]
    FRICITION_INCHES_OF_WATER_WITH_60_DEGREES_FAHRENHEIT_PER_100_FEET = 138,

    [Description("Watts")]
    POWER_WATTS = 139,

    [Description("British Thermal Units / Hour")]
    POWER_BRITISH_THERMAL_UNITS_PER_HOUR = 140,

    [Description("Watts / Square Meter")]
    POWER_DENSITY_WATTS_PER_SQUARE_METER = 141,

    [Description("Watts / Square Foot")]
    POWER_DENSITY_WATTS_PER_SQUARE_FOOT = 142,

    /// <summary>
    /// Pressure in pascals at 143 is paired with an inches-of-water member here, while the
    /// pounds-per-square-inch pressure member sits apart at 220.
    /// </summary>
    [Description("Pascals")]
    PRESSURE_PASCALS = 143,

    [Description("Inches of Water)")]
    PRESSURE_INCHES_OF_WATER_WITH_60_DEGREES_FAHRENHEIT = 144,

    [Description("Degrees Celsius")]
    TEMPERATURE_DEGREES_CELSIUS = 145,

    [Description("Degrees Fahrenheit")]
    TEMPERATURE_DEGREES_FAHRENHEIT = 146,

    [Description("Feet / Minute")]
    VELOCITY_FEET_PER_MINUTE = 147,

    /// <summary>
    /// Air flow at 148 to 150 uses the same labels as FLOW at 216 to 218 except for the imperial
    /// one, so the member, not the label, decides which kind of flow a value is.
    /// </summary>
    [Description("Liters Per Second")]
    AIR_FLOW_LITERS_PER_SECOND = 148,

    [Description("Cubic Feet Per Minute")]
    AIR_FLOW_CUBIC_FEET_PER_MINUTE = 149,

    [Description("Cubic Meters Per Second")]
    AIR_FLOW_CUBIC_METERS_PER_SECOND = 150,

    /// <summary>
    /// Duct size at 151 to 153 and cross section at 154 to 156 return to the three-member pattern
    /// of smaller metric unit, imperial unit, then meters.
    /// </summary>
    [Description("Millimeters")]
    DUCT_SIZE_MILLIMETERS = 151,

    [Description("Fractional Inches")]
    DUCT_SIZE_FRACTIONAL_INCHES = 152,

    [Description("Meters")]
    DUCT_SIZE_METERS = 153,

    [Description("Square Millimeters")]
    CROSS_SECTION_SQUARE_MILLIMETERS = 154,

    [Description("Square Inches")]
    CROSS_SECTION_SQUARE_INCHES = 155,

    [Description("Square Meters")]
    CROSS_SECTION_SQUARE_METERS = 156,

    [Description("Watts")]
    HEAT_GAIN_WATTS = 157,

    [Description("British Thermal Units / Hour")]
    HEAT_GAIN_BRITISH_THERMAL_UNITS_PER_HOUR = 158,

    [Description("Millimeters")]
    ROUGHNESS_MILLIMETERS = 159,

    [Description("Decimal Feet")]
    ROUGHNESS_DECIMAL_FEET = 160,

    [Description("Meters")]
    ROUGHNESS_METERS = 161,

    /// <summary>
    /// DYNAMIC_VISCOSITY at 162 and 163 and DYNAMIC_VELOCITY at 221 and 222 carry identical labels,
    /// Pascal Seconds and Centipoises.
    /// </summary>
    [Description("Pascal Seconds")]
    DYNAMIC_VISCOSITY_PASCAL_SECONDS = 162,

    [Description("Centipoises")]
    DYNAMIC_VISCOSITY_CENTIPOISES = 163,

    [Description("Liters Per Second / Square Meter")]
    AIR_FLOW_DENSITY_LITERS_PER_SECOND_SQUARE_METER = 164,

    [Description("Cubic Feet Per Minute / Square Foot")]
    AIR_FLOW_DENSITY_CUBIC_FEET_PER_MINUTE_SQUARE_FOOT = 165,

    /// <summary>
    /// Values 166 to 177 pair each cooling member with a heating member of the same unit and label,
    /// so COOLING_LOAD_WATTS and HEATING_LOAD_WATTS both display Watts.
    /// </summary>
    [Description("Watts")]
    COOLING_LOAD_WATTS = 166,

    [Description("British Thermal Unit Per Houri")]
    COOLING_LOAD_BRITISH_THERMAL_UNITS_PER_HOUR = 167,

    [Description("Watts")]
    HEATING_LOAD_WATTS = 168,

    [Description("British Thermal Unit Per Houri")]
    HEATING_LOAD_BRITISH_THERMAL_UNITS_PER_HOUR = 169,

    [Description("Watts / Square Meter")]
    COOLING_LOAD_DIVIDED_BY_AREA_WATTS_PER_SQUARE_METER = 170,

    [Description("British Thermal Units / Hour Square Foot")]
    COOLING_LOAD_DIVIDED_BY_AREA_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT = 171,

    [Description("Watts / Square Meter")]
    HEATING_LOAD_DIVIDED_BY_AREA_WATTS_PER_SQUARE_METER = 172,

    [Description("British Thermal Units / Hour Square Foot")]
    HEATING_LOAD_DIVIDED_BY_AREA_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT = 173,

    [Description("Watts / Cubic Meter")]
    COOLING_LOAD_DIVIDED_BY_VOLUME_WATTS_PER_CUBIC_METER = 174,

    [Description("British Thermal Units / Hour Cubic Foot")]
    COOLING_LOAD_DIVIDED_BY_VOLUME_BRITISH_THERMAL_UNITS_PER_HOUR_CUBIC_FOOT = 175,

    [Description("Watts / Cubic Meter")]
    HEATING_LOAD_DIVIDED_BY_VOLUME_WATTS_PER_CUBIC_METER = 176,

    [Description("British Thermal Units / Hour Cubic Foot")]
    HEATING_LOAD_DIVIDED_BY_VOLUME_BRITISH_THERMAL_UNITS_PER_HOUR_CUBIC_FOOT = 177,

    [Description("Liters Per Second Cubic Meter")]
    AIR_FLOW_DIVIDED_BY_VOLUME_LITERS_PER_SECOND_CUBIC_METER = 178,

    [Description("Cubic Feet Per Minute / Cubic Foot")]
    AIR_FLOW_DIVIDED_BY_VOLUME_CUBIC_FEET_PER_MINUTE_CUBIC_FOOT = 179,

    /// <summary>
    /// Values 180 to 185 are ratios of air flow or area to a load; only the last pair uses
    /// thousands of BTU per hour for the imperial side.
    /// </summary>
    [Description("Liters Per Second / Kilowatts")]
    AIR_FLOW_DIVIDED_BY_COOLING_LOAD_LITERS_PER_SECOND_KILOWATTS = 180,

    [Description("Cubic Feet Per Minute / Tons of Refrigeration")]
    AIR_FLOW_DIVIDED_BY_COOLING_LOAD_CUBIC_FEET_PER_MINUTE_TONS_OF_REFRIGERATION = 181,

    [Description("Square Meters / Kilowatts")]
    AREA_DIVIDED_BY_COOLING_LOAD_SQUARE_METERS_PER_KILOWATTS = 182,

    [Description("Square Feet / Tons of Refrigeration")]
    AREA_DIVIDED_BY_COOLING_LOAD_SQUARE_FEET_PER_TONS_OF_REFRIGERATION = 183,

    [Description("Square Meters / Kilowatts")]
    AREA_DIVIDED_BY_HEATING_LOAD_SQUARE_METERS_PER_KILOWATTS = 184,

    [Description("Square Feet / Thousand British Thermal Units / Hour")]
    AREA_DIVIDED_BY_HEATING_LOAD_SQUARE_FEET_PER_THOUSAND_BRITISH_THERMAL_UNITS_PER_HOUR = 185,

    /// <summary>
    /// SLOPE_PERCENTAGE, FACTOR_PERCENTAGE and DEMAND_FACTOR_PERCENTAGE, at 186, 188 and 215, all
    /// display Percentage.
    /// </summary>
    [Description("Percentage")]
    SLOPE_PERCENTAGE = 186,

    [Description("Rise/Run")]
    SLOPE_RISE_PER_TWELVE_INCHES = 187,

    [Description("Percentage")]
    FACTOR_PERCENTAGE = 188,

    /// <summary>
    /// Duct insulation at 189 to 191 and duct lining at 192 to 194 use the same three labels,
    /// Millimeters, Fractional Inches and Meters.
    /// </summary>
    [Description("Millimeters")]
    DUCT_INSULATION_THICKNESS_MILLIMETERS = 189,

    [Description("Fractional Inches")]
    DUCT_INSULATION_THICKNESS_FRACTIONAL_INCHES = 190,

    [Description("Meters")]
    DUCT_INSULATION_THICKNESS_METERS = 191,

    [Description("Millimeters")]
    DUCT_LINING_THICKNESS_MILLIMETERS = 192,

    [Description("Fractional Inches")]
    DUCT_LINING_THICKNESS_FRACTIONAL_INCHES = 193,

    [Description("Meters")]
    DUCT_LINING_THICKNESS_METERS = 194,

    /// <summary>
    /// Values 195 to 215 cover electrical and lighting quantities, mostly one unit per quantity
    /// rather than metric and imperial pairs.
    /// </summary>
    [Description("Amperes")]
    CURRENT_AMPERES = 195,

    [Description("Volts")]
    ELECTRICAL_POTENTIAL_VOLTS = 196,

    [Description("Lux")]
    ILLUMINANANCE_LUX = 197,

    [Description("Candelas / Square Meter")]
    LUMINANCE_CANDELAS_PER_SQUARE_METER = 198,

    [Description("Lumens")]
    LUMINOUS_FLUX_LUMENS = 199,

    [Description("Candelas")]
    LUMINOUS_INTENSITY_CANDELAS = 200,

    [Description("Lumens / Watt")]
    EFFICACY_LUMENS_PER_WATT = 201,

    /// <summary>
    /// WATTAGE_WATTS at 202 reads Watts, the same as POWER_WATTS, HEAT_GAIN_WATTS and both load
    /// members in watts.
    /// </summary>
    [Description("Watts")]
    WATTAGE_WATTS = 202,

    [Description("Kelvin")]
    COLOR_TEMPERATURE_KELVIN = 203,

    [Description("Volt Amperes")]
    APPARENT_POWER_VOLT_AMPERES = 204,

    [Description("Ohm Meters")]
    ELECTRICAL_RESISTIVITY_OHM_METERS = 205,

    /// <summary>
    /// Wire diameter, cable tray size and conduit size at 206 to 214 form three more three-member
    /// groups ending in meters.
    /// </summary>
    [Description("Millimeters")]
    WIRE_DIAMETER_MILLIMETERS = 206,

    [Description("Decimal Inches")]
    WIRE_DIAMETER_DECIMAL_INCHES = 207,

    [Description("Meters")]
    WIRE_DIAMETER_METERS = 208,

    [Description("Millimeters")]
    CABLE_TRAY_SIZE_MILLIMETERS = 209,

    [Description("Fractional Inches")]
    CABLE_TRAY_SIZE_FRACTIONAL_INCHES = 210,

    [Description("Meters")]
    CABLE_TRAY_SIZE_METERS = 211,

    [Description("Millimeters")]
    CONDUIT_SIZE_MILLIMETERS = 212,

    [Description("Fractional Inches")]
    CONDUIT_SIZE_FRACTIONAL_INCHES = 213,

    [Description("Meters")]
    CONDUIT_SIZE_METERS = 214,

    [Description("Percentage")]
    DEMAND_FACTOR_PERCENTAGE = 215,

    /// <summary>
    /// Values 216 to 231 cover piping: flow, friction, pressure, viscosity, then pipe size,
    /// insulation and dimension triples.
    /// </summary>
    [Description("Liters Per Second")]
    FLOW_LITERS_PER_SECOND = 216,

    [Description("US Gallons Per Minute")]
    FLOW_US_GALLONS_PER_MINUTE = 217,

    [Description("Cubic Meters Per Second")]
    FLOW_CUBIC_METERS_PER_SECOND = 218,

    [Description("Feet of Water")]
    FRICITION_FEET_OF_WATER_WITH_39_DOT_2_DEGREES_FAHRENHEIT_PER_100_FEET = 219,

    [Description("Pounds Per Squre Inch")]
    PRESSURE_POUNDS_PER_SQUARE_INCH = 220,

    [Description("Pascal Seconds")]
    DYNAMIC_VELOCITY_PASCAL_SECONDS = 221,

    [Description("Centipoises")]
    DYNAMIC_VELOCITY_CENTIPOISES = 222,

    [Description("Millimeters")]
    PIPE_SIZE_MILLIMETERS = 223,

    [Description("Fractional Inches")]
    PIPE_SIZE_FRACTIONAL_INCHES = 224,

    [Description("Meters")]
    PIPE_SIZE_METERS = 225,

    [Description("Millimeters")]
    PIPE_INSULATION_THICKNESS_MILLIMETERS = 226,

    [Description("Fractional Inches")]
    PIPE_INSULATION_THICKNESS_FRACTIONAL_INCHES = 227,

    [Description("Meters")]
    PIPE_INSULATION_THICKNESS_METERS = 228,

    [Description("Millimeters")]
    PIPE_DIMENSION_MILLIMETERS = 229,

    [Description("Decimal Inches")]
    PIPE_DIMENSION_DECIMAL_INCHES = 230,

    [Description("Meters")]
    PIPE_DIMENSION_METERS = 231,

    /// <summary>
    /// Values 232 to 247 are thermal and moisture properties, each as an SI member followed by its
    /// imperial counterpart.
    /// </summary>
    [Description("Joules")]
    ENERGY_JOULES = 232,

    [Description("British Thermal Units Per")]
    ENERGY_BRITISH_THERMAL_UNITS = 233,

    [Description("Watts / Square Meter Kelvin")]
    COEFFICIENT_OF_HEAT_TRANSFER_WATTS_PER_SQUARE_METER_KELVIN = 234,

    [Description("British Thermal Units/Hour Square Foot Degree Fahrenheit")]
    COEFFICIENT_OF_HEAT_TRANSFER_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT = 235,

    [Description("Square Meter Kelvin/Watt")]
    THERMAL_RESISTANCE_SQUARE_METER_KELVIN_PER_WATT = 236,

    [Description("Hour Square Foot Degrees Fahrenheit / British Thermal Unit")]
    THERMAL_RESISTANCE_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT_PER_BRITISH_THERMAL_UNIT = 237,

    [Description("Kilojoules per Kelvin")]
    THERMAL_MASS_KILOJOULES_PER_KELVIN = 238,

    [Description("British Thermal Units / Degree Fahrenheit")]
    THERMAL_MASS_BRITISH_THERMAL_UNITS_PER_DEGREE_FAHRENHEIT = 239,

    [Description("Watts / Meter Kelvin")]
    THERMAL_CONDUCTIVITY_WATTS_PER_METER_KELVIN = 240,

    [Description("British Thermal Units per Hour Foot Degree Fahrenheit")]
    THERMAL_CONDUCTIVITY_BRITISH_THERMAL_UNITS_PER_HOUR_FOOT_DEGREE_FAHRENHEIT = 241,

    [Description("Joules / Gram Degree Celsius")]
    SPECIFIC_HEAT_JOULES_PER_GRAM_DEGREE_CELSIUS = 242,

    [Description("British Thermal Units / Pound Degree Fahrenheit")]
    SPECIFIC_HEAT_BRITISH_THERMAL_UNITS_PER_POUND_DEGREE_FAHRENHEIT = 243,

    [Description("Joules / Gram")]
    SPECIFIC_HEAT_OF_VAPORIZATION_JOULES_PER_GRAM = 244,

    [Description("British Thermal Units / Pound")]
    SPECIFIC_HEAT_OF_VAPORIZATION_BRITISH_THERMAL_UNITS_PER_POUND = 245,

    /// <summary>
    /// Permeability at 246 and 247 is the last pair, so 247 is the highest defined value.
    /// </summary>
    [Description("Nanograms / (Pascal Second Square Meter)")]
    PERMEABILITY_NANOGRAMS_PER_PASCAL_SECOND_SQUARE_METER = 246,

    [Description("Grains / (Hour Square Foot Inch Mercury)")]
    PERMEABILITY_GRAINS_PER_HOUR_SQUARE_FOOT_INCH_MERCURY = 247,
}
