/*
 * Enumerates the units the converter can name, each tagged with CsvLookUpStrings spellings that
 * are matched against header text ignoring case and outer spaces. The first spelling of each
 * member also serves as its display name. Name lookup returns the first matching member in
 * reflection order, so a spelling shared by two members would resolve to one of them.
 */
using Brirelin.Utils;

namespace Brirelin.Core
{
	public enum UnitsEnum
	{
		/// <summary>
		/// First member, so default(UnitsEnum) is unknown; its empty spelling makes blank header
		/// text resolve here.
		/// </summary>
		[CsvLookUpStrings("")]
		unknown,
		/// <summary>
		/// No lookup attribute: name lookup never yields db, and its display name is the enum name
		/// itself.
		/// </summary>
		db,

		/// <summary>
		/// The list includes the member's own name, so "meter__sec2" written back out resolves
		/// again.
		/// </summary>
		[CsvLookUpStrings("meter/second^2",
                "m/s²", "m/s^2", "meter/s^2", "meter/sec^2", 
                "meter/second²", "m/(sec^2)", "m/sec^2", 
                "m/(s^2)", "meter__sec2")]
	        meter__sec2,

		[CsvLookUpStrings("g0", "Gravitational acceleration")]
		g0,

		[CsvLookUpStrings("millig0", "mg0")]
		mg0,

		[CsvLookUpStrings("microg0")]
		microg0,

		[CsvLookUpStrings("meter/second", "m/s", "m/sec", "meter/s", "meter/sec")]
		meter__sec,

		[CsvLookUpStrings("kilometer/hour",
                "km/hour", "km/h", "kmh")]
		km__hour,

		[CsvLookUpStrings("mile/hour", "mph")]
		mile__hour,


		[CsvLookUpStrings("mile")]
		mile,

		[CsvLookUpStrings("kilometer", "km")]
		km,

		/// <summary>
		/// A bare "m" resolves here; "mm" and "cm" still reach their own members, because matching
		/// compares whole strings.
		/// </summary>
		[CsvLookUpStrings("meter", "m")]
		meter,
		
		[CsvLookUpStrings("centimeter", "cm")]
		cm,

		[CsvLookUpStrings("millimeter", "mm")]
		mm,

		/// <summary>
		/// Recognised by name, but no conversion case handles it, so converting to or from nm
		/// throws.
		/// </summary>
		[CsvLookUpStrings("nanometer", "nm")]
        nm,

		[CsvLookUpStrings("hour")]
		hour,

		[CsvLookUpStrings("second", "seconds", "sec")]
		second,

		[CsvLookUpStrings("millisecond", "ms", "mSecs", "milliseconds")]
		millisecond,

		[CsvLookUpStrings("tenmicrosecond")]
		tenmicrosecond,

		[CsvLookUpStrings("microsecond")]
		microsecond,

        [CsvLookUpStrings("ticks")]
        ticks,

		[CsvLookUpStrings("radians", "rad")]
		radian,

		[CsvLookUpStrings("degree", "deg")]
		degree,

		[CsvLookUpStrings("centiDegree")]
		centiDegree,

        [CsvLookUpStrings("radian/second", "radian/sec", "rad/sec", "rad/s", "rad__sec")]
        rad__sec,

        [CsvLookUpStrings("degree/second", "degree/sec", "degree/s", "deg/sec", "deg/s")]
        deg__sec,

        [CsvLookUpStrings("millidegree/second", "millideg/sec")]
        mdeg__sec,

        [CsvLookUpStrings("centiMilliDegree/second", "centi_mdeg/sec")]
        centi_mdeg_sec,

        [CsvLookUpStrings("tesla")]
        tesla,

        [CsvLookUpStrings("microTesla", "μT")]
        microTesla,

        [CsvLookUpStrings("milliGauss", "Milli-gauss", "mGauss")]
        milliGauss,

        [CsvLookUpStrings("gauss")]
            gauss,

        [CsvLookUpStrings("microGauss")]
            microGauss,

        /// <summary>
        /// With case-insensitive matching, the one-letter aliases mean that a bare "C", "F" or "K"
        /// header resolves to these temperatures.
        /// </summary>
        [CsvLookUpStrings("celsius", "c", "°C")]
            celsius,

        [CsvLookUpStrings("fahrenheit", "f", "°F")]
            fahrenheit,

        [CsvLookUpStrings("kelvin", "k", "°k")]
            kelvin,
    
        [CsvLookUpStrings("kiloPascal", "kPa")]
            kPascal,

        [CsvLookUpStrings("hectoPascal", "hPa")]
            hPascal,

        [CsvLookUpStrings("Pascal", "Pa")]
            Pascal,

        [CsvLookUpStrings("bar")]
            Bar,

        [CsvLookUpStrings("milliBar", "mb", "mbar")]
            mBar,

        [CsvLookUpStrings("Standard Atmosphere", "atm")]
            Standard_atmosphere,

        [CsvLookUpStrings("Technical Atmosphere", "at")]
            Technical_atmosphere,

        [CsvLookUpStrings("Torr")]
            Torr,

        [CsvLookUpStrings("Pounds per square inch", "psi")]
            PSI,

        [CsvLookUpStrings("lux")]
            lux,
                
        [CsvLookUpStrings("millilux")]
			millilux,
        /// <summary>
        /// uvi, kcal and cal have no conversion cases; their spellings only identify the unit.
        /// </summary>
        [CsvLookUpStrings("uv index")]
			uvi,
        [CsvLookUpStrings("Kcal")]
            kcal,
        [CsvLookUpStrings("Cal")]
            cal,
        [CsvLookUpStrings("Kcal/min/Kg")]
            kcal_min_kg,
        [CsvLookUpStrings("Cal/min/Kg")]
            cal_min_kg,
        /// <summary>
        /// With arbitrary or unknown involved, UnitConverter skips conversion and passes values
        /// through.
        /// </summary>
        [CsvLookUpStrings("arbitrary")]
		arbitrary,
        [CsvLookUpStrings("yes/no")]
		yesNo,
        [CsvLookUpStrings("text")]
		text,

		[CsvLookUpStrings("DeviceContextState")]
		DeviceContextState,

		[CsvLookUpStrings("DeviceMovementState")]
		DeviceMovementState,

        [CsvLookUpStrings("Percentage")]
			Percentage

	}


}
