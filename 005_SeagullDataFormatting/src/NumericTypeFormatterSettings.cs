using System;
using System.IO;
using System.Globalization;

using Seagull.Framework.Utility;

namespace Seagull.Data.Formatting
{
	#region NumericTypeFormatterSettings
	/// <summary>
	/// Culture defaults to the current culture until Culture or CultureID is assigned.
	/// </summary>
	public class NumericTypeFormatterSettings
	{
		/// <exclude/>
		public NumericTypeFormatterSettings()
		{
			Type = NumericType.Number;
			LeadingZero = true;
			GroupSeparator = true;
			Precision = NumericPrecisionType.FixedAt;
			DecimalPlaces = 2;
			HexLength = 8;
			FractionPrecision = FractionPrecisionType.OneDigit;
			ImproperFractionType = ImproperFractionType.Mixed;
		}

		/// <exclude/>
		public void InitializeType(NumericType type)
		{
			Type = type;

			switch (type)
			{
				case NumericType.Number:
					{
						LeadingZero = CultureSupport.ShowLeadingZero(CultureInfo.CurrentCulture.LCID);
						DecimalPlaces = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
						NegativePattern = CultureInfo.CurrentCulture.NumberFormat.NumberNegativePattern;
						// Native digits are enabled for any substitution mode other than None.
						NativeDigits = (CultureInfo.CurrentCulture.NumberFormat.DigitSubstitution != DigitShapes.None);
					}
					break;

				case NumericType.Currency:
					{
						LeadingZero = CultureSupport.ShowLeadingZero(CultureInfo.CurrentCulture.LCID);
						DecimalPlaces = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
						NegativePattern = CultureInfo.CurrentCulture.NumberFormat.CurrencyNegativePattern;
						PositivePattern = CultureInfo.CurrentCulture.NumberFormat.CurrencyPositivePattern;
						NativeDigits = (CultureInfo.CurrentCulture.NumberFormat.DigitSubstitution != DigitShapes.None);
					}
					break;

				case NumericType.Percentage:
					{
						LeadingZero = CultureSupport.ShowLeadingZero(CultureInfo.CurrentCulture.LCID);
						DecimalPlaces = CultureInfo.CurrentCulture.NumberFormat.PercentDecimalDigits;
						NegativePattern = CultureInfo.CurrentCulture.NumberFormat.PercentNegativePattern;
						PositivePattern = CultureInfo.CurrentCulture.NumberFormat.PercentPositivePattern;
						NativeDigits = (CultureInfo.CurrentCulture.NumberFormat.DigitSubstitution != DigitShapes.None);
					}
					break;

				case NumericType.Fraction:
					{
						NativeDigits = (CultureInfo.CurrentCulture.NumberFormat.DigitSubstitution != DigitShapes.None);
					}
					break;
			}
		}

		private CultureInfo _culture;
		/// <summary>
		/// Assigning Culture will also recalculate CultureID; thus, the 
		/// last action completed for either CultureID or Culture is what
		/// is recorded.
		/// </summary>
		public CultureInfo Culture
		{
			get
			{
				// The fallback is read on every access, so it follows whatever the thread's
				// current culture is at that moment.
				if (_culture == null)
				{
					return CultureInfo.CurrentCulture;
				}
				else
				{
					return _culture;
				}
			}
			set
			{
				_culture = value;

				// A null culture records an ID of 0, which the CultureID setter also maps back to
				// null.
				_cultureID = (value != null) ? _culture.LCID : 0;
			}
		}

		private int _cultureID;
		/// <summary>
		/// Assigning CultureID will also recalculate Culture; thus, the 
		/// last action completed for either CultureID or Culture is what
		/// is recorded.
		/// </summary>
		public int CultureID
		{
			get
			{
				return _cultureID;
			}
			set
			{
				// GetCultureInfo throws for an unknown ID before _cultureID is assigned, so a
				// failed set changes neither field. Zero and negative IDs, such as the
				// CustomCultureID values, clear _culture so Culture reports the current culture
				// while CultureID keeps the value.
				if (value > 0)
				{
					_culture = CultureInfo.GetCultureInfo(value);
				}
				else
				{
					_culture = null;
				}

				_cultureID = value;
			}
		}

		/// <summary>
		/// Combines culture-generic data (from Culture/CultureID) with culture-specific
		/// formatter settings (such as pattern, decimal places, etc.).
		/// </summary>
		public NumberFormatInfo NumberFormatInfo
		{
			get
			{
				NumberFormatInfo nfi;

				// Cloning is required because a culture's NumberFormat may be read-only or shared;
				// edits to the clone leave the culture untouched. Fraction keeps the culture's
				// values unchanged.
				nfi = (NumberFormatInfo)Culture.NumberFormat.Clone();

				switch (Type)
				{
					case NumericType.Number:
						{
							// Only the decimal places, the patterns and the grouping are applied
							// here. Precision, LeadingZero, NativeDigits and HexLength are not
							// applied.
							nfi.NumberDecimalDigits = DecimalPlaces;
							nfi.NumberNegativePattern = NegativePattern;

							if (!GroupSeparator)
							{
								// A group size of {0} turns off digit grouping entirely.
								nfi.NumberGroupSizes = new int[]{0};
							}
						}
						break;

					case NumericType.Currency:
						{
							nfi.CurrencyDecimalDigits = DecimalPlaces;
							nfi.CurrencyNegativePattern = NegativePattern;
							nfi.CurrencyPositivePattern = PositivePattern;

							if (!GroupSeparator)
							{
								nfi.CurrencyGroupSizes = new int[]{0};
							}
						}
						break;

					case NumericType.Percentage:
						{
							nfi.PercentDecimalDigits = DecimalPlaces;
							nfi.PercentNegativePattern = NegativePattern;
							nfi.PercentPositivePattern = PositivePattern;

							if (!GroupSeparator)
							{
								nfi.PercentGroupSizes = new int[]{0};
							}
						}
						break;
				}

				return nfi;
			}
		}

		/// <exclude/>
		public NumericType Type
		{
			get;
			set;
		}

		/// <exclude/>
		public bool LeadingZero
		{
			get;
			set;
		}

		/// <summary>
		/// If false, numbers are rendered without group separators.
		/// </summary>
		public bool GroupSeparator
		{
			get;
			set;
		}

		/// <exclude/>
		public NumericPrecisionType Precision
		{
			get;
			set;
		}

		/// <exclude/>
		public int DecimalPlaces
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates how negative numbers are rendered.
		/// </summary>
		public int NegativePattern
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates how positive numbers are rendered.
		/// </summary>
		public int PositivePattern
		{
			get;
			set;
		}

		/// <summary>
		/// If true, native digits per culture will be used
		/// </summary>
		public bool NativeDigits
		{
			get;
			set;
		}

		/// <summary>
		/// Effectively, total length of hexadecimal value desired
		/// </summary>
		public int HexLength
		{
			get;
			set;
		}

		/// <summary>
		/// If true, returned hex-numbers (only) will be lowercase
		/// </summary>
		public bool Lowercase
		{
			get;
			set;
		}

		/// <exclude/>
		public FractionPrecisionType FractionPrecision
		{
			get;
			set;
		}

		/// <exclude/>
		public ImproperFractionType ImproperFractionType
		{
			get;
			set;
		}

		/// <exclude/>
		public bool SubstituteCompositeCharacters
		{ 
			get; 
			set; 
		}
	}
	#endregion

	#region LegacyFormatterEventArgs
	[Serializable()]
	public class LegacyFormatterEventArgs : EventArgs
	{
		private DateTime _sampleDateTime;

		private int _legacyFormatID = -1;
		private bool _isDate = true;

		/// <exclude/>
		public LegacyFormatterEventArgs(int legacyFormatID, bool isDate, DateTime sampleDateTime)
		{
			// The constructor always overwrites the field initializers.
			_legacyFormatID = legacyFormatID;
			_isDate = isDate;
			_sampleDateTime = sampleDateTime;
		}

		/// <exclude/>
		public int LegacyFormatID
		{
			get
			{
				return _legacyFormatID;
			}
		}

		/// <exclude/>
		public bool IsDate
		{
			get
			{
				return _isDate;
			}
		}

		/// <exclude/>
		public DateTime SampleDateTime
		{
			get
			{
				return _sampleDateTime;
			}
		}
	}
	#endregion

	#region CustomCultureID
	/// <summary>
	/// Culture identifiers for custom renderings that have no system culture.
	/// </summary>
	public struct CustomCultureID
	{ 
		/// <summary>
		/// Indicates a generic, culture-neutral rendering.
		/// </summary>
		public const int GenericCultureID = -1;

		/// <summary>
		/// Indicates an ISO 8601-compliant rendering.
		/// </summary>
		public const int ISO8601CultureID = -2;

		/// <summary>
		/// Indicates a Windows-style rendering.
		/// </summary>
		public const int WindowsCultureID = -3;

		/// <summary>
		/// Indicates a legacy-style rendering.
		/// </summary>
		public const int LegacyCultureID = -4;

		/// <summary>
		/// Indicates hexadecimal values are required rather than decimal values. Only
		/// the HexLength (number of digits) and case (upper or lower) are used to 
		/// determined the rendering.
		/// </summary>
		public const int HexadecimalCultureID = -5;

		/// <summary>
		/// Indicates roman numerals values are required rather than decimal values.
		/// </summary>
		public const int RomanNumeralsCultureID = -6;

		/// <summary>
		/// Indicates a scientific rendering.
		/// </summary>
		public const int ScientificCultureID = -7;
	}
	#endregion

	#region DateTimeDeltaUnits
	/// <summary>
	/// Valid choices for a DateTime conversion to a numeric value.
	/// </summary>
	public enum DateTimeDeltaUnits
	{
		/// <summary>
		/// Each day is 86,400 seconds, regardless of summer time/"daylight"
		/// saving time or other non-standard practices
		/// </summary>
		Seconds,

		/// <summary>
		/// Each day is 1,440 minutes, regardless of summer time or other 
		/// non-standard practices.
		/// </summary>
		Minutes,

		/// <summary>
		/// Each day is exactly 24 hours, regardless of summer time or other 
		/// non-standard practices.
		/// </summary>
		Hours,

		/// <summary>
		/// Each day is exactly 1 day, regardless of summer time or other
		/// non-standard practices.
		/// </summary>
		Days,

		/// <exclude/>
		Weeks,

		/// <exclude/>
		Months,

		/// <exclude/>
		Years,
	}
	#endregion

	#region FitToRectangleType
	/// <summary>
	/// Indicates how a picture is fit into a rectangle.
	/// </summary>
	public enum FitToRectangleType						
	{
		EntirePicture,

		Width,

		Height,
	}
	#endregion

	#region FractionPrecisionType
	/// <exclude/>
	public enum FractionPrecisionType
	{
		/// <summary>
		/// Effectively, the culture's decimal separator followed by a number.
		/// </summary>
		OneDigit,

		/// <summary>
		/// Effectively, the culture's decimal separator followed by two numbers.
		/// </summary>
		TwoDigit,

		/// <summary>
		/// Effectively, the culture's decimal separator followed by three numbers.
		/// </summary>
		ThreeDigit,

		/// <summary>
		/// Effectively, a fraction reduced to quarters, halves or whole units.
		/// </summary>
		ReducedQuarters,

		/// <summary>
		/// Effectively, a fraction reduced to eighths, quarters, halves or whole units.
		/// </summary>
		ReducedEighths,

		/// <summary>
		/// Effectively, a fraction reduced to sixteenths, eighths, quarters, halves
		/// or whole units.
		/// </summary>
		ReducedSixteenths,

		/// <summary>
		/// Effectively, a fraction in halves.
		/// </summary>
		Halves,

		/// <summary>
		/// Effectively, a fraction in quarters.
		/// </summary>
		Quarters,

		/// <summary>
		/// Effectively, a fraction in eighths.
		/// </summary>
		Eighths,

		/// <summary>
		/// Effectively, a fraction in sixteenths.
		/// </summary>
		Sixteenths,

		/// <summary>
		/// Effectively, a fraction in tenths.
		/// </summary>
		Tenths,

		/// <summary>
		/// Effectively, a fraction in hundredths.
		/// </summary>
		Hundredths,
	}
	#endregion

	#region ImproperFractionType
	/// <exclude/>
	public enum ImproperFractionType
	{
		/// <exclude/>
		Improper,

		/// <exclude/>
		Mixed,
	}
	#endregion

	#region NumericPrecisionType
	/// <exclude/>
	public enum NumericPrecisionType
	{
		/// <summary>
		/// DecimalPlaces determines the actual number of decimal digits rendered.
		/// </summary>
		FixedAt,

		/// <summary>
		/// DecimalPlaces determines the maximum number of digits that may be
		/// displayed; fewer digits are not padded.
		/// </summary>
		LimitedTo,

		/// <summary>
		/// DecimalPlaces is not used to limit the digits rendered.
		/// </summary>
		Unlimited,
	}
	#endregion

	#region NumericType
	/// <exclude/>
	public enum NumericType
	{
		/// <exclude/>
		Number,

		/// <exclude/>
		Currency,

		/// <exclude/>
		Percentage,

		/// <exclude/>
		Fraction,
	}
	#endregion

	#region PatternType
	/// <exclude/>
	public enum PatternType
	{
		/// <exclude/>
		NonLegacyPattern = -1,

		/// <exclude/>
		CustomPattern = -2,
	}
	#endregion

	#region PictureColorsType
	/// <exclude/>
	public enum PictureColorsType
	{
		/// <exclude/>
		Color_24_bit,			// uses 3 bytes per pixel
								// also "True Color" or "16.7 million colors"

		/// <exclude/>
		Color_8_bit,			// uses 1 byte per pixel
								// also "Pseudocolor" or "256 possible colors"

		/// <exclude/>
		Color_4_bit,			// uses 1/2 byte per pixel
								// also "16 possible colors"

		/// <exclude/>
		Grayscale_8_bit,		// uses 1 byte per pixel
								// also "Grayscale"

		/// <exclude/>
		Monochrome,				// uses 1/8 byte per pixel
	}
	#endregion

	#region PictureDitheringType
	/// <exclude/>
	public enum PictureDitheringType
	{
		/// <exclude/>
		None,

		/// <exclude/>
		FloydStein,

		/// <exclude/>
		Burkes,

		/// <exclude/>
		Stucki,

		/// <exclude/>
		Sierra,

		/// <exclude/>
		StevensonArce,

		/// <exclude/>
		Jarvis,

		/// <exclude/>
		Ordered,

		/// <exclude/>
		Clustered,
	}
	#endregion

	#region PictureFormatType
	/// <exclude/>
	public enum PictureFormatType
	{
		/// <exclude/>
		PNG,					// Portable Network Graphics	

		/// <exclude/>
		GIF,					// Graphics Interchange Format	

		/// <exclude/>
		JPEG,					// Joint Photographic Experts Group

		/// <exclude/>
		BMP,

		/// <exclude/>
		TIFF,					// Tagged Image File Format

		/// <exclude/>
		JPEG_2000,

		/// <exclude/>
		JPEG_XR,
	}
	#endregion

	#region PictureSizingType
	/// <exclude/>
	public enum PictureSizingType
	{
		/// <summary>
		/// Chooses between Width and Height according to size of the rectangle,
		/// and then uses the proportions to determine the other value
		/// </summary>
		FitToRectangle,			// EntirePicture, Width, Height

		/// <summary>
		/// Since aspect ratio is NOT preserved in this scaling, other properties
		/// are not used
		/// </summary>
		StretchToRectangle,

		/// <summary>
		/// Uses the provided Percentage value to scale the entire picture
		/// </summary>
		PercentageOfOriginalSize,
	}
	#endregion
}
