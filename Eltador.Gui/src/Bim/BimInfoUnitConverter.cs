/*
 * Maps each BimInfoUnit value to the short symbol or abbreviation shown beside a quantity in the
 * GUI, using one stateless switch that converts no numbers and needs no setup or call order. The
 * mapping is many-to-one: many members share a symbol, so the text cannot be used to recover which
 * unit produced it. A value that matches no case falls through to null rather than throwing. Only
 * the suffix comes from here; formatting the number itself is left to whoever calls it.
 */
using Eltador.Cad.Bim;

namespace Eltador.Gui.Bim
{
    /// <summary>
    /// Has no fields and keeps no cache, so calls never affect one another and each call simply
    /// evaluates the switch again.
    /// </summary>
    public static class BimInfoUnitConverter
    {
        /// <summary>
        /// Returns the display suffix for unit, or null for any value with no case, such as an
        /// integer cast to the enum outside the listed members. In C# a null string concatenates as
        /// empty, so value + " " + ConvertToDisplayUnit(u) with an unlisted u yields the number
        /// followed by a bare trailing space.
        /// </summary>
        public static string ConvertToDisplayUnit(BimInfoUnit unit)
        {
            // Case order carries no meaning: C# rejects a repeated case label, so each member can
            // appear only once, and regrouping or reordering the cases leaves every result
            // unchanged.
            switch (unit)
            {
                case BimInfoUnit.LENGTH_MILLIMETERS:
                    return "mm";
                // Both feet-based length members get only the foot mark ′ (prime, U+2032), not a
                // feet-and-inches pattern, so a value such as five feet six inches needs its own
                // formatting. Text comparisons against a plain apostrophe will not match this
                // character.
                case BimInfoUnit.LENGTH_FEET_AND_FRACTIONAL_INCHES:
                case BimInfoUnit.LENGTH_DECIMAL_FEET:
                    return "′";
                case BimInfoUnit.LENGTH_METERS:
                case BimInfoUnit.LENGTH_METERS_AND_CENTIMETERS:
                    return "m";
                // Inch members use the double prime ″ (U+2033) rather than a straight quotation
                // mark. The $ prefix has no placeholders, so this string is identical to the plain
                // "″" literal used by other inch cases below.
                case BimInfoUnit.LENGTH_DECIMAL_INCHES:
                case BimInfoUnit.LENGTH_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.LENGTH_DECIMETERS:
                    return "dm";
                case BimInfoUnit.LENGTH_CENTIMETERS:
                    return "cm";
                // Square metres use a superscript ², while square feet below return the trade
                // abbreviation SF instead of ft², so imperial area suffixes follow no single
                // pattern and text matching must allow for both forms.
                case BimInfoUnit.AREA_SQUARE_METERS:
                    return "m²";
                case BimInfoUnit.AREA_SQUARE_FEET:
                    return "SF";
                case BimInfoUnit.AREA_SQUARE_INCHES:
                    return "in²";
                case BimInfoUnit.AREA_SQUARE_CENTIMETERS:
                    return "cm²";
                case BimInfoUnit.AREA_SQUARE_MILLIMETERS:
                    return "mm²";
                // Acres and hectares are returned as whole words rather than symbols. Because the
                // suffix never depends on the value, the plural form appears for every amount.
                case BimInfoUnit.AREA_ACRES:
                    return "acres";
                case BimInfoUnit.AREA_HECTARES:
                    return "hectares";
                case BimInfoUnit.VOLUME_CUBIC_METERS:
                    return "m³";
                // Cubic feet and cubic yards use the trade abbreviations CF and CY, while cubic
                // inches, centimetres and millimetres use superscript ³ symbols.
                case BimInfoUnit.VOLUME_CUBIC_FEET:
                    return "CF";
                case BimInfoUnit.VOLUME_CUBIC_YARDS:
                    return "CY";
                case BimInfoUnit.VOLUME_CUBIC_INCHES:
                    return "in³";
                case BimInfoUnit.VOLUME_CUBIC_CENTIMETERS:
                    return "cm³";
                case BimInfoUnit.VOLUME_CUBIC_MILLIMETERS:
                    return "mm³";
                case BimInfoUnit.VOLUME_LITERS:
                    return "L";
                case BimInfoUnit.VOLUME_US_GALLONS:
                    return "gal";
                // Two angle formats and a slope in degrees share the degree sign.
                // Degrees-minutes-seconds gets only °, so any ′ and ″ for minutes and seconds must
                // come from the number formatting, and here those same characters also mark feet
                // and inches.
                case BimInfoUnit.ANGLE_DECIMAL_DEGREES:
                case BimInfoUnit.ANGLE_DEGREES_MINUTES_SECONDS:
                case BimInfoUnit.SLOPE_DECIMAL_DEGREES:
                    return "°";
                case BimInfoUnit.ANGLE_RADIANS:
                    return "rad";
                case BimInfoUnit.ANGLE_GRADS:
                    return "grad";
                // Currency gets the generic currency sign ¤, which names no particular currency,
                // so showing a specific one needs its own symbol.
                case BimInfoUnit.CURRENCY:
                    return "¤";
                // This lb/ft³ suffix is also returned for UNIT_WEIGHT_POUNDS_PER_CUBIC_FOOT and
                // DENSITY_POUNDS_PER_CUBIC_FOOT, so the three members cannot be told apart by
                // their text.
                case BimInfoUnit.MASS_DENSITY_KILOGRAMS_PER_CUBIC_METER:
                    return "kg/m³";
                case BimInfoUnit.MASS_DENSITY_POUNDS_PER_CUBIC_FOOT:
                    return "lb/ft³";
                case BimInfoUnit.TIME_SECONDS:
                    return "s";
                case BimInfoUnit.TIME_MILLISECONDS:
                    return "ms";
                case BimInfoUnit.TIME_MINUTES:
                    return "min";
                case BimInfoUnit.TIME_HOURS:
                    return "h";
                case BimInfoUnit.SPEED_KILOMETERS_PER_HOUR:
                    return "km/h";
                case BimInfoUnit.SPEED_MILES_PER_HOUR:
                    return "mph";
                case BimInfoUnit.SPEED_METERS_PER_SECOND:
                    return "m/s";
                // kN is shared with WEIGHT_KILONEWTONS further down, and kN/m below is shared with
                // the point spring coefficient, so force-related suffixes repeat across quantity
                // groups.
                case BimInfoUnit.FORCE_KILONEWTONS:
                    return "kN";
                case BimInfoUnit.FORCE_KIPS:
                    return "kip";
                case BimInfoUnit.LINEAR_FORCE_KILONEWTONS_PER_METER:
                    return "kN/m";
                case BimInfoUnit.LINEAR_FORCE_KIPS_PER_FOOT:
                    return "kip/ft";
                case BimInfoUnit.AREA_FORCE_KILONEWTONS_PER_SQUARE_METER:
                    return "kN/m²";
                case BimInfoUnit.AREA_FORCE_KIPS_PER_SQUARE_FOOT:
                    return "ksf";
                // Moment units join factors with a hyphen, as in kN-m and kip-ft, while the
                // thermal and air-flow units further down use the middle dot ·, so the two styles
                // coexist in this table.
                case BimInfoUnit.MOMENT_KILONEWTON_METERS:
                    return "kN-m";
                case BimInfoUnit.MOMENT_KIP_FEET:
                    return "kip-ft";
                case BimInfoUnit.LINEAR_MOMENT_KILONEWTON_METERS_PER_METER:
                    return "kN-m/m";
                case BimInfoUnit.LINEAR_MOMENT_KIP_FEET_PER_FOOT:
                    return "kip-ft/ft";
                case BimInfoUnit.STRESS_MEGAPASCALS:
                    return "MPa";
                case BimInfoUnit.STRESS_KIPS_PER_SQUARE_INCH:
                    return "ksi";
                case BimInfoUnit.UNIT_WEIGHT_KILONEWTONS_PER_CUBIC_METER:
                    return "kN/m³";
                case BimInfoUnit.UNIT_WEIGHT_POUNDS_PER_CUBIC_FOOT:
                    return "lb/ft³";
                // Weight in pounds returns lbf and mass in pounds returns lbm, so the suffix
                // separates pound-force from pound-mass. The density and per-length members
                // elsewhere use plain lb instead.
                case BimInfoUnit.WEIGHT_KILONEWTONS:
                    return "kN";
                case BimInfoUnit.WEIGHT_POUNDS:
                    return "lbf";
                case BimInfoUnit.MASS_KILOGRAMS:
                    return "kg";
                case BimInfoUnit.MASS_POUNDS:
                    return "lbm";
                // Metric tonnes get a lowercase t and US tons the capitalised word Tons, so the
                // two mass units differ in both case and form.
                case BimInfoUnit.MASS_TONNES:
                    return "t";
                case BimInfoUnit.MASS_US_TONNES:
                    return "Tons";
                case BimInfoUnit.MASS_PER_UNIT_AREA_KILOGRAMS_PER_SQUARE_METER:
                    return "kg/m²";
                case BimInfoUnit.MASS_PER_UNIT_AREA_POUNDS_PER_SQUARE_FOOT:
                    return "lb/ft²";
                // Thermal expansion coefficients are written as a reciprocal, 1/°C or 1/°F, rather
                // than with a negative exponent.
                case BimInfoUnit.THERMAL_EXPANSION_COEFFICIENT_INVERSE_DEGREES_CELSIUS:
                    return "1/°C";
                case BimInfoUnit.THERMAL_EXPANSION_COEFFICIENT_INVERSE_DEGREES_FAHRENHEIT:
                    return "1/°F";
                case BimInfoUnit.POINT_SPRING_COEFFICIENT_KILONEWTONS_PER_METER:
                    return "kN/m";
                case BimInfoUnit.POINT_SPRING_COEFFICIENT_KIPS_PER_INCH:
                    return "kip/in";
                case BimInfoUnit.LINE_SPRING_COEFFICIENT_KILONEWTONS_PER_SQUARE_METER:
                    return "kN/m²";
                case BimInfoUnit.LINE_SPRING_COEFFICIENT_KIPS_PER_SQUARE_FOOT:
                    return "kip/ft²";
                case BimInfoUnit.AREA_SPRING_COEFFICIENT_KILONEWTONS_PER_CUBIC_METER:
                    return "kN/m³";
                case BimInfoUnit.AREA_SPRING_COEFFICIENT_KIPS_PER_CUBIC_FOOT:
                    return "kip/ft³";
                // Rotational spring coefficients put the degree sign in the denominator. The line
                // versions add a second length divisor, giving kN-m/°/m and kip-ft/°/ft.
                case BimInfoUnit.ROTATIONAL_POINT_SPRING_COEFFICIENT_KILONEWTON_METERS_PER_DEGREE:
                    return "kN-m/°";
                case BimInfoUnit.ROTATIONAL_POINT_SPRING_COEFFICIENT_KIP_FEET_PER_DEGREE:
                    return "kip-ft/°";
                case BimInfoUnit.ROTATIONAL_LINE_SPRING_COEFFICIENT_KILONEWTON_METERS_PER_DEGREE_PER_METER:
                    return "kN-m/°/m";
                case BimInfoUnit.ROTATIONAL_LINE_SPRING_COEFFICIENT_KIP_FEET_PER_DEGREE_PER_FOOT:
                    return "kip-ft/°/ft";
                // Displacement members reuse the same cm, ″ and m text as plain lengths; the
                // quantity group never appears in the suffix.
                case BimInfoUnit.DISPLACEMENT_DEFLECTION_CENTIMETERS:
                    return "cm";
                case BimInfoUnit.DISPLACEMENT_DEFLECTION_INCHES:
                    return $"″";
                case BimInfoUnit.DISPLACEMENT_DEFLECTION_METERS:
                    return "m";
                case BimInfoUnit.ROTATION_RADIANS:
                    return "rad";
                case BimInfoUnit.PERIOD_SECONDS:
                    return "s";
                case BimInfoUnit.FREQUENCY_HERTZ:
                    return "Hz";
                case BimInfoUnit.PULSATION_RADIANS_PER_SECOND:
                    return "rad/s";
                case BimInfoUnit.VELOCITY_METERS_PER_SECOND:
                    return "m/s";
                case BimInfoUnit.VELOCITY_FEET_PER_SECOND:
                    return "ft/s";
                case BimInfoUnit.ACCELERATION_METERS_PER_SECOND_SQUARED:
                    return "m/s²";
                case BimInfoUnit.ACCELERATION_FEET_PER_SECOND_SQUARED:
                    return "ft/s²";
                // Imperial energy here is lb-ft. The later ENERGY_BRITISH_THERMAL_UNITS returns
                // Btu, and thermal units further down spell BTU in capitals, so case-sensitive
                // comparisons treat those as different.
                case BimInfoUnit.ENERGY_KILOJOULES:
                    return "kJ";
                case BimInfoUnit.ENERGY_POUND_FEET:
                    return "lb-ft";
                // Each reinforcement quantity has a centimetre or millimetre member, an imperial
                // member and a metre member. The suffix depends only on the unit, so these results
                // repeat those of the general length, area and volume members.
                case BimInfoUnit.REINFORCEMENT_VOLUME_CUBIC_CENTIMETERS:
                    return "cm³";
                case BimInfoUnit.REINFORCEMENT_VOLUME_CUBIC_INCHES:
                    return "in³";
                case BimInfoUnit.REINFORCEMENT_VOLUME_CUBIC_METERS:
                    return "m³";
                case BimInfoUnit.REINFORCEMENT_LENGTH_MILLIMETERS:
                    return "mm";
                // As with plain lengths, feet-and-fractional-inches reinforcement members get only
                // the foot mark, here and for spacing and cover below.
                case BimInfoUnit.REINFORCEMENT_LENGTH_FEET_AND_FRACTIONAL_INCHES:
                    return "′";
                case BimInfoUnit.REINFORCEMENT_LENGTH_METERS:
                    return "m";
                case BimInfoUnit.REINFORCEMENT_AREA_SQUARE_CENTIMETERS:
                    return "cm²";
                case BimInfoUnit.REINFORCEMENT_AREA_SQUARE_INCHES:
                    return "in²";
                case BimInfoUnit.REINFORCEMENT_AREA_SQUARE_METERS:
                    return "m²";
                // Reinforcement area per length is written as area over length, cm²/m, in²/ft and
                // m²/m; the metre form shares its text with the surface-area-per-length member
                // below.
                case BimInfoUnit.REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_CENTIMETERS_PER_METER:
                    return "cm²/m";
                case BimInfoUnit.REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_INCHES_PER_FOOT:
                    return "in²/ft";
                case BimInfoUnit.REINFORCEMENT_AREA_PER_UNIT_LENGTH_SQUARE_METERS_PER_METER:
                    return "m²/m";
                case BimInfoUnit.REINFORCEMENT_SPACING_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.REINFORCEMENT_SPACING_FEET_AND_FRACTIONAL_INCHES:
                    return "′";
                case BimInfoUnit.REINFORCEMENT_SPACING_METERS:
                    return "m";
                case BimInfoUnit.REINFORCEMENT_COVER_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.REINFORCEMENT_COVER_FEET_AND_FRACTIONAL_INCHES:
                    return "′";
                case BimInfoUnit.REINFORCEMENT_COVER_METERS:
                    return "m";
                // Bar diameters in decimal inches use the plain "″" literal; it is the same string
                // as the $"″" form used elsewhere.
                case BimInfoUnit.BAR_DIAMETER_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.BAR_DIAMETER_DECIMAL_INCHES:
                    return "″";
                case BimInfoUnit.BAR_DIAMETER_METERS:
                    return "m";
                case BimInfoUnit.CRACK_WIDTH_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.CRACK_WIDTH_DECIMAL_INCHES:
                    return "″";
                case BimInfoUnit.CRACK_WIDTH_METERS:
                    return "m";
                // Section dimensions and section properties both map to cm, ″ and m, the same
                // suffixes as lengths; only the member name separates them.
                case BimInfoUnit.SECTION_DIMENSION_CENTIMETERS:
                    return "cm";
                case BimInfoUnit.SECTION_DIMENSION_FEET_AND_FRACTIONAL_INCHES:
                    return "′";
                case BimInfoUnit.SECTION_DIMENSION_METERS:
                    return "m";
                case BimInfoUnit.SECTION_PROPERTY_CENTIMETERS:
                    return "cm";
                case BimInfoUnit.SECTION_PROPERTY_DECIMAL_INCHES:
                    return "″";
                case BimInfoUnit.SECTION_PROPERTY_METERS:
                    return "m";
                case BimInfoUnit.SECTION_AREA_SQUARE_CENTIMETERS:
                    return "cm²";
                case BimInfoUnit.SECTION_AREA_SQUARE_INCHES:
                    return "in²";
                case BimInfoUnit.SECTION_AREA_SQUARE_METERS:
                    return "m²";
                case BimInfoUnit.SECTION_MODULUS_CUBIC_CENTIMETERS:
                    return "cm³";
                case BimInfoUnit.SECTION_MODULUS_CUBIC_INCHES:
                    return "in³";
                case BimInfoUnit.SECTION_MODULUS_CUBIC_METERS:
                    return "m³";
                // Moments of inertia and warping constants use the superscript characters ⁴ and ⁶,
                // so a display font must include those glyphs or they render as placeholders.
                case BimInfoUnit.MOMENT_OF_INERTIA_CENTIMETERS_TO_THE_FOURTH_POWER:
                    return "cm⁴";
                case BimInfoUnit.MOMENT_OF_INERTIA_INCHES_TO_THE_FOURTH_POWER:
                    return "in⁴";
                case BimInfoUnit.MOMENT_OF_INERTIA_METERS_TO_THE_FOURTH_POWER:
                    return "m⁴";
                case BimInfoUnit.WARPING_CONSTANT_CENTIMETERS_TO_THE_SIXTH_POWER:
                    return "cm⁶";
                case BimInfoUnit.WARPING_CONSTANT_INCHES_TO_THE_SIXTH_POWER:
                    return "in⁶";
                case BimInfoUnit.WARPING_CONSTANT_METERS_TO_THE_SIXTH_POWER:
                    return "m⁶";
                case BimInfoUnit.MASS_PER_UNIT_LENGTH_KILOGRAMS_PER_METER:
                    return "kg/m";
                case BimInfoUnit.MASS_PER_UNIT_LENGTH_POUNDS_PER_FOOT:
                    return "lb/ft";
                // Weight per length in metric is given in kilograms-force, kgf/m, while the
                // mass-per-length member above uses kg/m, so the suffix separates force from mass.
                case BimInfoUnit.WEIGHT_PER_UNIT_LENGTH_KILOGRAMS_FORCE_PER_METER:
                    return "kgf/m";
                case BimInfoUnit.WEIGHT_PER_UNIT_LENGTH_POUNDS_PER_FOOT:
                    return "lbf/ft";
                case BimInfoUnit.SURFACE_AREA_PER_UNIT_LENGTH_SQUARE_METERS_PER_METER:
                    return "m²/m";
                case BimInfoUnit.SURFACE_AREA_PER_UNIT_LENGTH_SQUARE_FEET_PER_METER:
                    return "ft²/ft";
                case BimInfoUnit.DENSITY_KILOGRAMS_PER_CUBIC_METER:
                    return "kg/m³";
                case BimInfoUnit.DENSITY_POUNDS_PER_CUBIC_FOOT:
                    return "lb/ft³";
                // The FRICITION members are referenced with the enum's own spelling; renaming them
                // in BimInfoUnit means updating these labels too.
                case BimInfoUnit.FRICITION_PASCALS_PER_METER:
                    return "Pa/m";
                // Imperial duct friction is inches of water gauge per hundred feet, written as one
                // compact token, in-wg/100ft, with no spaces.
                case BimInfoUnit.FRICITION_INCHES_OF_WATER_WITH_60_DEGREES_FAHRENHEIT_PER_100_FEET:
                    return "in-wg/100ft";
                case BimInfoUnit.POWER_WATTS:
                    return "W";
                case BimInfoUnit.POWER_BRITISH_THERMAL_UNITS_PER_HOUR:
                    return "Btu/h";
                case BimInfoUnit.POWER_DENSITY_WATTS_PER_SQUARE_METER:
                    return "W/m²";
                case BimInfoUnit.POWER_DENSITY_WATTS_PER_SQUARE_FOOT:
                    return "W/ft²";
                // Pressure in Pa is distinct from the Pa/m friction suffix above only by the
                // per-metre divisor.
                case BimInfoUnit.PRESSURE_PASCALS:
                    return "Pa";
                case BimInfoUnit.PRESSURE_INCHES_OF_WATER_WITH_60_DEGREES_FAHRENHEIT:
                    return "in-wg";
                case BimInfoUnit.TEMPERATURE_DEGREES_CELSIUS:
                    return "°C";
                case BimInfoUnit.TEMPERATURE_DEGREES_FAHRENHEIT:
                    return "°F";
                // Feet per minute uses the uppercase trade abbreviation FPM, while the
                // feet-per-second velocity above uses ft/s.
                case BimInfoUnit.VELOCITY_FEET_PER_MINUTE:
                    return "FPM";
                case BimInfoUnit.AIR_FLOW_LITERS_PER_SECOND:
                    return "L/s";
                case BimInfoUnit.AIR_FLOW_CUBIC_FEET_PER_MINUTE:
                    return "CFM";
                case BimInfoUnit.AIR_FLOW_CUBIC_METERS_PER_SECOND:
                    return "m³/s";
                case BimInfoUnit.DUCT_SIZE_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.DUCT_SIZE_FRACTIONAL_INCHES:
                    return "″";
                case BimInfoUnit.DUCT_SIZE_METERS:
                    return "m";
                case BimInfoUnit.CROSS_SECTION_SQUARE_MILLIMETERS:
                    return "mm²";
                case BimInfoUnit.CROSS_SECTION_SQUARE_INCHES:
                    return "in²";
                case BimInfoUnit.CROSS_SECTION_SQUARE_METERS:
                    return "m²";
                case BimInfoUnit.HEAT_GAIN_WATTS:
                    return "W";
                case BimInfoUnit.HEAT_GAIN_BRITISH_THERMAL_UNITS_PER_HOUR:
                    return "Btu/h";
                case BimInfoUnit.ROUGHNESS_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.ROUGHNESS_DECIMAL_FEET:
                    return "′";
                case BimInfoUnit.ROUGHNESS_METERS:
                    return "m";
                case BimInfoUnit.DYNAMIC_VISCOSITY_PASCAL_SECONDS:
                    return "Pa-s";
                case BimInfoUnit.DYNAMIC_VISCOSITY_CENTIPOISES:
                    return "cP";
                // Compound denominators are bracketed and joined with the middle dot · (U+00B7),
                // so L/(s·m²) reads as litres per second per square metre.
                case BimInfoUnit.AIR_FLOW_DENSITY_LITERS_PER_SECOND_SQUARE_METER:
                    return "L/(s·m²)";
                case BimInfoUnit.AIR_FLOW_DENSITY_CUBIC_FEET_PER_MINUTE_SQUARE_FOOT:
                    return "CFM/SF";
                // Cooling and heating loads, in both metric and imperial, share W and Btu/h with
                // the power and heat-gain members, so four quantity groups produce the same two
                // strings.
                case BimInfoUnit.COOLING_LOAD_WATTS:
                    return "W";
                case BimInfoUnit.COOLING_LOAD_BRITISH_THERMAL_UNITS_PER_HOUR:
                    return "Btu/h";
                case BimInfoUnit.HEATING_LOAD_WATTS:
                    return "W";
                case BimInfoUnit.HEATING_LOAD_BRITISH_THERMAL_UNITS_PER_HOUR:
                    return "Btu/h";
                case BimInfoUnit.COOLING_LOAD_DIVIDED_BY_AREA_WATTS_PER_SQUARE_METER:
                    return "W/m²";
                case BimInfoUnit.COOLING_LOAD_DIVIDED_BY_AREA_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT:
                    return "Btu/(h·ft²)";
                case BimInfoUnit.HEATING_LOAD_DIVIDED_BY_AREA_WATTS_PER_SQUARE_METER:
                    return "W/m²";
                case BimInfoUnit.HEATING_LOAD_DIVIDED_BY_AREA_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT:
                    return "Btu/(h·ft²)";
                // The cooling and heating per-volume pairs return identical strings for matching
                // units, so the suffix alone does not show which load is meant.
                case BimInfoUnit.COOLING_LOAD_DIVIDED_BY_VOLUME_WATTS_PER_CUBIC_METER:
                    return "W/m³";
                case BimInfoUnit.COOLING_LOAD_DIVIDED_BY_VOLUME_BRITISH_THERMAL_UNITS_PER_HOUR_CUBIC_FOOT:
                    return "Btu(h·ft³)";
                case BimInfoUnit.HEATING_LOAD_DIVIDED_BY_VOLUME_WATTS_PER_CUBIC_METER:
                    return "W/m³";
                case BimInfoUnit.HEATING_LOAD_DIVIDED_BY_VOLUME_BRITISH_THERMAL_UNITS_PER_HOUR_CUBIC_FOOT:
                    return "Btu(h·ft³)";
                case BimInfoUnit.AIR_FLOW_DIVIDED_BY_VOLUME_LITERS_PER_SECOND_CUBIC_METER:
                    return "L/(s·m³)";
                case BimInfoUnit.AIR_FLOW_DIVIDED_BY_VOLUME_CUBIC_FEET_PER_MINUTE_CUBIC_FOOT:
                    return "CFM/CF";
                case BimInfoUnit.AIR_FLOW_DIVIDED_BY_COOLING_LOAD_LITERS_PER_SECOND_KILOWATTS:
                    return "L/(s·kW)";
                // Imperial air flow per cooling load is expressed per ton of refrigeration,
                // written CFM/ton.
                case BimInfoUnit.AIR_FLOW_DIVIDED_BY_COOLING_LOAD_CUBIC_FEET_PER_MINUTE_TONS_OF_REFRIGERATION:
                    return "CFM/ton";
                case BimInfoUnit.AREA_DIVIDED_BY_COOLING_LOAD_SQUARE_METERS_PER_KILOWATTS:
                    return "m²/kW";
                case BimInfoUnit.AREA_DIVIDED_BY_COOLING_LOAD_SQUARE_FEET_PER_TONS_OF_REFRIGERATION:
                    return "SF/ton";
                case BimInfoUnit.AREA_DIVIDED_BY_HEATING_LOAD_SQUARE_METERS_PER_KILOWATTS:
                    return "m²/kW";
                // Area per heating load uses MBh, thousand Btu per hour, giving SF/MBh; the
                // cooling counterpart above is per ton.
                case BimInfoUnit.AREA_DIVIDED_BY_HEATING_LOAD_SQUARE_FEET_PER_THOUSAND_BRITISH_THERMAL_UNITS_PER_HOUR:
                    return "SF/MBh";
                // The percent sign is returned for this slope member, FACTOR_PERCENTAGE and
                // DEMAND_FACTOR_PERCENTAGE alike.
                case BimInfoUnit.SLOPE_PERCENTAGE:
                    return "%";
                case BimInfoUnit.SLOPE_RISE_PER_TWELVE_INCHES:
                    // This is the only suffix that contains a number and spaces. A rise of 3 with
                    // the suffix appended directly shows as 3″ / 12″, so the value must be just
                    // the rise per twelve inches.
                    return "″ / 12″";
                case BimInfoUnit.FACTOR_PERCENTAGE:
                    return "%";
                case BimInfoUnit.DUCT_INSULATION_THICKNESS_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.DUCT_INSULATION_THICKNESS_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.DUCT_INSULATION_THICKNESS_METERS:
                    return "m";
                case BimInfoUnit.DUCT_LINING_THICKNESS_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.DUCT_LINING_THICKNESS_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.DUCT_LINING_THICKNESS_METERS:
                    return "m";
                // Electrical units use single SI letters such as A and V; apparent power below is
                // VA and kept apart from watts.
                case BimInfoUnit.CURRENT_AMPERES:
                    return "A";
                case BimInfoUnit.ELECTRICAL_POTENTIAL_VOLTS:
                    return "V";
                case BimInfoUnit.ILLUMINANANCE_LUX:
                    return "lx";
                case BimInfoUnit.LUMINANCE_CANDELAS_PER_SQUARE_METER:
                    return "cd/m²";
                case BimInfoUnit.LUMINOUS_FLUX_LUMENS:
                    return "lm";
                case BimInfoUnit.LUMINOUS_INTENSITY_CANDELAS:
                    return "cd";
                case BimInfoUnit.EFFICACY_LUMENS_PER_WATT:
                    return "lm/W";
                case BimInfoUnit.WATTAGE_WATTS:
                    return "W";
                case BimInfoUnit.COLOR_TEMPERATURE_KELVIN:
                    return "K";
                case BimInfoUnit.APPARENT_POWER_VOLT_AMPERES:
                    return "VA";
                // Resistivity spells out ohm and joins it to m with a middle dot instead of using
                // the Ω sign.
                case BimInfoUnit.ELECTRICAL_RESISTIVITY_OHM_METERS:
                    return "ohm·m";
                case BimInfoUnit.WIRE_DIAMETER_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.WIRE_DIAMETER_DECIMAL_INCHES:
                    return $"″";
                case BimInfoUnit.WIRE_DIAMETER_METERS:
                    return "m";
                case BimInfoUnit.CABLE_TRAY_SIZE_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.CABLE_TRAY_SIZE_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.CABLE_TRAY_SIZE_METERS:
                    return "m";
                case BimInfoUnit.CONDUIT_SIZE_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.CONDUIT_SIZE_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.CONDUIT_SIZE_METERS:
                    return "m";
                case BimInfoUnit.DEMAND_FACTOR_PERCENTAGE:
                    return "%";
                case BimInfoUnit.FLOW_LITERS_PER_SECOND:
                    return "L/s";
                case BimInfoUnit.FLOW_US_GALLONS_PER_MINUTE:
                    return "GPM";
                case BimInfoUnit.FLOW_CUBIC_METERS_PER_SECOND:
                    return "m³/s";
                // Hydronic friction is written FT/100ft, mixing an uppercase and a lowercase foot
                // abbreviation in one token.
                case BimInfoUnit.FRICITION_FEET_OF_WATER_WITH_39_DOT_2_DEGREES_FAHRENHEIT_PER_100_FEET:
                    return "FT/100ft";
                case BimInfoUnit.PRESSURE_POUNDS_PER_SQUARE_INCH:
                    return "psi";
                // The DYNAMIC_VELOCITY pair returns the same Pa-s and cP text as the
                // DYNAMIC_VISCOSITY pair above.
                case BimInfoUnit.DYNAMIC_VELOCITY_PASCAL_SECONDS:
                    return "Pa-s";
                case BimInfoUnit.DYNAMIC_VELOCITY_CENTIPOISES:
                    return "cP";
                // Pipe size, insulation thickness and dimension members all follow the mm, ″ and m
                // pattern used for ducts, cable trays and conduits.
                case BimInfoUnit.PIPE_SIZE_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.PIPE_SIZE_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.PIPE_SIZE_METERS:
                    return "m";
                case BimInfoUnit.PIPE_INSULATION_THICKNESS_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.PIPE_INSULATION_THICKNESS_FRACTIONAL_INCHES:
                    return $"″";
                case BimInfoUnit.PIPE_INSULATION_THICKNESS_METERS:
                    return "m";
                case BimInfoUnit.PIPE_DIMENSION_MILLIMETERS:
                    return "mm";
                case BimInfoUnit.PIPE_DIMENSION_DECIMAL_INCHES:
                    return $"″";
                case BimInfoUnit.PIPE_DIMENSION_METERS:
                    return "m";
                case BimInfoUnit.ENERGY_JOULES:
                    return "J";
                case BimInfoUnit.ENERGY_BRITISH_THERMAL_UNITS:
                    return "Btu";
                // The imperial thermal members from here down spell BTU in capitals and use middle
                // dots, as in BTU/(h·ft²·°F).
                case BimInfoUnit.COEFFICIENT_OF_HEAT_TRANSFER_WATTS_PER_SQUARE_METER_KELVIN:
                    return "W/(m²·K)";
                case BimInfoUnit.COEFFICIENT_OF_HEAT_TRANSFER_BRITISH_THERMAL_UNITS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT:
                    return "BTU/(h·ft²·°F)";
                case BimInfoUnit.THERMAL_RESISTANCE_SQUARE_METER_KELVIN_PER_WATT:
                    return "(m²·K)/W";
                case BimInfoUnit.THERMAL_RESISTANCE_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT_PER_BRITISH_THERMAL_UNIT:
                    return "(h·ft²·°F)/BTU";
                case BimInfoUnit.THERMAL_MASS_KILOJOULES_PER_KELVIN:
                    return "kJ/K";
                case BimInfoUnit.THERMAL_MASS_BRITISH_THERMAL_UNITS_PER_DEGREE_FAHRENHEIT:
                    return "BTU/°F";
                case BimInfoUnit.THERMAL_CONDUCTIVITY_WATTS_PER_METER_KELVIN:
                    return "W/(m·K)";
                case BimInfoUnit.THERMAL_CONDUCTIVITY_BRITISH_THERMAL_UNITS_PER_HOUR_FOOT_DEGREE_FAHRENHEIT:
                    return "BTU/(h·ft·°F)";
                case BimInfoUnit.SPECIFIC_HEAT_JOULES_PER_GRAM_DEGREE_CELSIUS:
                    return "J/(g·°C)";
                case BimInfoUnit.SPECIFIC_HEAT_BRITISH_THERMAL_UNITS_PER_POUND_DEGREE_FAHRENHEIT:
                    return "BTU/(lb·°F)";
                case BimInfoUnit.SPECIFIC_HEAT_OF_VAPORIZATION_JOULES_PER_GRAM:
                    return "J/g";
                case BimInfoUnit.SPECIFIC_HEAT_OF_VAPORIZATION_BRITISH_THERMAL_UNITS_PER_POUND:
                    return "BTU/lb";
                // Permeability metric units are nanograms per pascal-second-square-metre; the
                // imperial form uses grains and inches of mercury, gr/(h·ft²·inHg).
                case BimInfoUnit.PERMEABILITY_NANOGRAMS_PER_PASCAL_SECOND_SQUARE_METER:
                    return "ng/(Pa·s·m²)";
                case BimInfoUnit.PERMEABILITY_GRAINS_PER_HOUR_SQUARE_FOOT_INCH_MERCURY:
                    return "gr/(h·ft²·inHg)";
                // Reached for any value not listed above. Null is returned instead of an
                // exception, so a missing case shows up as an empty suffix rather than a crash.
                default:
                    return null;
            }
        }
    }
}
