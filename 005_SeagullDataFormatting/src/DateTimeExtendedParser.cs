/*
 * Parses a date/time string against a pattern by walking the pattern and the input side by side,
 * one pattern token at a time. Each token fills one local component, such as year, month, day, day
 * of year, a week number, weekday, time parts, AM/PM or a UTC marker, using ParseDigits and the
 * month and weekday name matchers. Only when both strings are fully consumed is a DateTime built.
 * Day of year wins first, then a non-ISO week via CalculateDateByWeek, then an ISO week via
 * CalculateDateByISO8601Week, then month and day, and missing parts come from today. Time parts
 * are added afterwards, with AM/PM adjusting the hour and a Z converting to local time.
 */
using System;
using System.Globalization;

namespace Seagull.Data.Formatting
{
	#region DateTimeExtendedParser
	/// <summary>
	/// Parses date/time strings against extended patterns, including day of year,
	/// week numbers and ISO-8601 weeks.
	/// </summary>
	public class DateTimeExtendedParser
	{
		/// <summary>
		/// Counts consecutive digits from startIndex. It returns 0 when startIndex is at the end of
		/// the string or the first character there is not a digit.
		/// </summary>
		private static int GetDigitCount(string stringIn, int startIndex)
		{
			int index;

			for (index = startIndex; index < stringIn.Length; index++)
			{
				if (!Char.IsDigit(stringIn, index))
				{
					break;
				}
			}

			return index - startIndex;
		}

		/// <exclude/>
		private static int ParseDigits(ref int numberOfDigits, string stringIn, int strIndex, int min, int max)
		{
			int digitCount;
			int number;

 
			// ParseDigits reads a number at strIndex and checks that it lies within min..max. On
			// success, numberOfDigits tells the caller how far to advance strIndex.
			digitCount = GetDigitCount(stringIn, strIndex);

			// A negative width means variable width: all available digits are taken and their
			// count is written back. For example, "2024-05" at index 0 with -1 reads 4 digits and
			// returns 2024.
			if (numberOfDigits < 0)
			{
				numberOfDigits = digitCount;
			}

			// A fixed width needs at least that many digits, but any extra digits are left unread,
			// so "123" with width 2 yields 12.
			if ((digitCount > 0) && (digitCount >= numberOfDigits))
			{
				number = Int32.Parse(stringIn.Substring(strIndex, numberOfDigits));

				if ((number >= min) && (number <= max))
				{
					return number;
				}
			}

			// Int32.MinValue is the failure sentinel that every caller tests for.
			return Int32.MinValue;
		}

		/// <exclude/>
		private static DateTime CalculateDateByWeek(int year, int weekNumber, int dayOfWeek, DayOfWeek firstDayOfWeek)
		{
			// Week 1 here is the possibly partial week holding January 1, with weeks starting on
			// firstDayOfWeek.
			DateTime startOfThisYear = new DateTime(year, 1, 1);

			if (weekNumber == 1)
			{
				// This is the offset from January 1 to the first requested weekday. If January 1
				// is a Wednesday (3) and Friday (5) is wanted, (5-3+7)%7 = 2 gives January 3.
				int dayCount = ((dayOfWeek - (int)startOfThisYear.DayOfWeek) + 7) % 7;
				DateTime thisDateAdjusted = startOfThisYear.AddDays(dayCount);

				// The adjusted date is kept only when GetWeekNumber reports 0 for it; otherwise
				// January 1 itself is returned.
				if (DateTimeTypeFormatter.GetWeekNumber(thisDateAdjusted, firstDayOfWeek) == 0)
				{
					return thisDateAdjusted;
				}

				return startOfThisYear;
			}
			else
			{
				DateTime startDateOfWeek;

				// This is the day of month on which week 2 starts. If January 1 is a Wednesday (3)
				// and weeks start Monday (1), (3-1+7)%7 = 2, so 8-2 = 6 gives Monday January 6. If
				// January 1 is itself a Monday, week 2 starts January 8.
				startDateOfWeek = new DateTime(year, 1, 8-((int)startOfThisYear.DayOfWeek-(int)firstDayOfWeek+7)%7);
				GregorianCalendar cal = new GregorianCalendar(GregorianCalendarTypes.Localized);
				// From the start of week 2, this adds weekNumber-2 weeks and then the weekday's
				// distance from firstDayOfWeek. Continuing the example, week 3 Friday gives
				// January 6 + 7 + (5-1+7)%7 = January 17.
				return cal.AddWeeks(startDateOfWeek, (weekNumber-2)).AddDays((dayOfWeek-(int)firstDayOfWeek+7)%7);

			}
		}

		private static DateTime CalculateDateByISO8601Week(int year, int weekNumber, int dayOfWeek)
		{
			DateTime startOfYear = new DateTime(year, 1, 1);
			// This finds the first Thursday of the year; ISO week 1 is the week containing it. If
			// January 1 is a Wednesday, (4-3+7)%7 = 1 gives January 2.
			DateTime weekStart = startOfYear.AddDays((4-(int)startOfYear.DayOfWeek + 7) % 7);

			// ISO weekdays run 1 = Monday to 7 = Sunday, so dayOfWeek-4 moves from that week's
			// Thursday to the wanted day. Week 1 Monday in the example above is January 2 - 3,
			// which falls on December 30 of the previous year.
			return weekStart.AddDays((weekNumber-1)*7).AddDays(dayOfWeek-4);
		}

		private static int ParseMonthString(string stringIn, out int monthLength)
		{
			bool abbreviate;

			// Input longer than three characters is compared with full invariant month names, and
			// shorter input with the three-letter forms. The match is a case-insensitive prefix
			// test.
			abbreviate = (stringIn.Length > 3);

			for (int i=1; i<=12; i++)
			{
				DateTime myDate;
				String monthString;

				// The year only serves to render the name of month i.
				myDate = new DateTime(2014, i, 1);

				monthString = myDate.ToString(abbreviate ? "MMMM" : "MMM", System.Globalization.CultureInfo.InvariantCulture);

				if (stringIn.StartsWith(monthString, true, System.Globalization.CultureInfo.InvariantCulture))
				{
					// The matched name's length, not the input length, is what the caller advances
					// by.
					monthLength = monthString.Length;					
					return i;
				}
			}

			monthLength = 0;
			return Int32.MinValue;
		}

		private static int ParseWeekDayString(string stringIn, out int dayLength)
		{
			bool abbreviate;

			// The same length rule applies as for months, with full or three-letter invariant day
			// names.
			abbreviate = (stringIn.Length > 3);

			for (int i=0; i<=6; i++)
			{
				DateTime myDate;
				String dayString;

				// Candidate names are generated from today onward, so index i is an offset from
				// today's weekday.
				myDate = DateTime.Today;
				dayString = myDate.AddDays(i).ToString(abbreviate ? "dddd" : "ddd", System.Globalization.CultureInfo.InvariantCulture);

				if (stringIn.StartsWith(dayString, true, System.Globalization.CultureInfo.InvariantCulture))
				{
					dayLength = dayString.Length;					
					// This maps the offset back to DayOfWeek numbering (0 = Sunday). If today is a
					// Wednesday (3) and "Fri" matches at i = 2, (2+3)%7 = 5 is Friday.
					return((i + (int)DateTime.Today.DayOfWeek) % 7);
				}
			}

			dayLength = 0;
			return Int32.MinValue;
		}

		/// <exclude/>
		public static bool TryParseExtendedPatterns(string stringIn, string pattern, out DateTime dateTime)
		{
			int      dayOfYear = -1;
			int      fractionalSeconds = 0;

			int      strIndex = 0;
			int      patIndex = 0;

			int      year = -1;
			int      month = -1;
			int      day = -1;

			int      hour = -1;
			int      minute = -1;
			int      second = -1;
			int      millisecond = -1;

			// This holds the first day of the week for non-ISO week numbers: Sunday for 'U' and
			// Monday for 'W'.
			DayOfWeek   dayOfWeek = DayOfWeek.Sunday;
			int      weekOfYear = -1;
			int      weekDay = 0;

			// When true, parsed week numbers are zero-based and are incremented before
			// CalculateDateByWeek.
			bool     firstWeekOfYearAlwaysOne = true;
			int      weekOfYearISO = -1;
			int      dayOfWeekISO = 1;

			bool     pmTimeIndicated = false;
			bool     amTimeIndicated = false;

			bool     utcTimeIndicated = false;

			dateTime = DateTime.MinValue;
			
			try
			{
				// 'K' and 'F' can match nothing, so they are still processed after the input is
				// exhausted.
				while ((patIndex < pattern.Length) && ((strIndex < stringIn.Length) || (pattern[patIndex] == 'K') || (pattern[patIndex] == 'F')))
				{
					int     tokenLen = 0;
					int      numDigits = 0;

					char    patternChar = pattern[patIndex];
				
					switch (pattern[patIndex])
					{
						#region Move to Day Of Year

						case 'j':
						{
							// For 'j', a single letter reads variable width, "jjj" needs three
							// digits, and "jj" is rejected.
							tokenLen = Math.Min(DateTimeTypeFormatter.TokenLength(pattern, patIndex), 3);

							if (tokenLen == 2)
							{
								return false;
							}

							// Across tokens, a single letter means variable width, and a repeated
							// letter means a fixed width equal to the token length.
							numDigits = (tokenLen == 1) ? -1 : tokenLen;
							dayOfYear = ParseDigits(ref numDigits, stringIn, strIndex, 1, 366);
							if (dayOfYear == Int32.MinValue)
							{
								return false;
							}

							
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						#endregion

						#region Move to weekday number

						case 'u':		//ISO weekday: 1-7 [1=Monday]
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = (tokenLen == 1) ? -1 : tokenLen;
							
							dayOfWeekISO = ParseDigits(ref numDigits, stringIn, strIndex, 1, 7);
							if (dayOfWeekISO == Int32.MinValue)
							{
								return false;
							}

							// This maps the ISO weekday onto Sunday-based numbering: 7 (Sunday)
							// becomes 0 and 1 (Monday) stays 1.
							weekDay = (dayOfWeekISO % 7);
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'U':		//Sunday-based week of year number
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = (tokenLen == 1) ? -1 : tokenLen;

							// 'U' weeks start on Sunday and are numbered from 0.
							dayOfWeek             =  DayOfWeek.Sunday;
							firstWeekOfYearAlwaysOne = true;
							weekOfYear = ParseDigits(ref numDigits, stringIn, strIndex, 0, 53);
							if (weekOfYear == Int32.MinValue)
							{
								return false;
							}

							
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'v':		//ISO-8601 week-based year
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							// Up to four letters read a variable-width year; longer tokens read a
							// fixed width.
							numDigits = (tokenLen <= 4) ? -1 : tokenLen;
							
							year = ParseDigits(ref numDigits, stringIn, strIndex, 0, Int32.MaxValue);

							if (weekOfYearISO <= 0)
							{
								weekOfYearISO = 1;
							}

							// Clearing weekOfYear here, and in 'V', while 'W' clears
							// weekOfYearISO, means the last week token in the pattern decides
							// which week branch builds the date.
							weekOfYear = -1;

							if (year == Int32.MinValue)
							{
								return false;
							}

							
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'V':		//ISO-8601 week number
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = (tokenLen == 1) ? -1 : tokenLen;

							weekOfYearISO = ParseDigits(ref numDigits, stringIn, strIndex, 1, 53);
							weekOfYear = -1;

							if (weekOfYearISO == Int32.MinValue)
							{
								return false;
							}

							
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'w':		//non-ISO legacy weekday number
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = tokenLen;
						
							weekDay = ParseDigits(ref numDigits, stringIn, strIndex, 0, 6);
							if (weekDay == Int32.MinValue)
							{
								return false;
							}

							// This converts a 0 = Sunday weekday to ISO numbering: 0 becomes 7 and
							// 3 stays 3.
							dayOfWeekISO = 1 + (weekDay + 6) % 7;
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'W':		//week-of-year
						{
							int     minValue;
							int     maxValue;

							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = 0;

							dayOfWeek         = DayOfWeek.Monday;
							// "W" and "WW" read zero-based weeks 0..53. "WWW" (variable width) and
							// "WWWW" (two digits) read one-based weeks 1..54.
							firstWeekOfYearAlwaysOne      = (tokenLen <= 2);

							minValue = firstWeekOfYearAlwaysOne ? 0 : 1;
							maxValue = firstWeekOfYearAlwaysOne ? 53 : 54;

							if (firstWeekOfYearAlwaysOne)
							{
								numDigits = (tokenLen == 1) ? -1 : tokenLen;
							}
							else
							{
								numDigits = (tokenLen == 3) ? -1 : (tokenLen - 2);
							}

							weekOfYear = ParseDigits(ref numDigits, stringIn, strIndex, minValue, maxValue);

							// A week number is capped at two digits, so a variable-width read that
							// found three or more digits is re-read as two.
							if (numDigits > 2)
							{
								numDigits = 2;
								weekOfYear = ParseDigits(ref numDigits, stringIn, strIndex, minValue, maxValue);
							}

							weekOfYearISO     = -1;

							if (weekOfYear == Int32.MinValue)
							{
								return false;
							}
							
							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;


						#endregion

						#region Move to Year

						case 'Y':		//'Y' or 'y' = Year
						case 'y':
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);

							// "yyy" takes all available digits but demands at least three.
							if ((patternChar == 'y') && (tokenLen == 3))	//3 digit years: special case
							{
								numDigits = -1;
								year = ParseDigits(ref numDigits, stringIn, strIndex, 0, Int32.MaxValue);
								if (numDigits < 3)
								{
									return false;
								}
							}
							else
							{
								numDigits = tokenLen;
								year = ParseDigits(ref numDigits, stringIn, strIndex, 0, Int32.MaxValue);
							}

							if (year == Int32.MinValue)
							{
								return false;
							}

							// "Y" and "YY" add the current decade or century base. With "YY",
							// baseYear is 100, so a current year of 2031 turns "07" into 2000 + 7
							// = 2007. Lowercase 'y' keeps the digits as written.
							if (Char.IsUpper(patternChar) && (tokenLen < 4))
							{
								int baseYear;

								baseYear = (int)Math.Pow(10, tokenLen);
								year += (DateTime.Today.Year / baseYear) * baseYear;
							}

							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						#endregion

						#region Move to month, day, or hour

						case 'd':
						case 'M':
						{
							bool shouldBeDay;

							shouldBeDay = (patternChar == 'd');

							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);

							// One or two letters read a number, capped at 31 for days and 12 for
							// months.
							if (tokenLen <= 2)
							{
								int maxValue;

								numDigits = (tokenLen == 1) ? -1 : tokenLen;
								maxValue = shouldBeDay ? 31 : 12;
								
								int num = ParseDigits(ref numDigits, stringIn, strIndex, 1, maxValue);
								if (num == Int32.MinValue)
								{
									return false;
								}

								if (shouldBeDay)
								{
									day = num;
								}
								else
								{
									month = num;
								}
							}
							else if (tokenLen >= 3)
							{
								String monthOrDay;

								// "MMM" and "ddd" look at exactly three characters, while longer
								// tokens look at the rest of the input. Fewer than three remaining
								// characters throw, which the outer catch turns into false.
								monthOrDay = (tokenLen == 3) ? stringIn.Substring(strIndex, 3) : stringIn.Substring(strIndex);
								numDigits = 0;

								if (shouldBeDay)
								{
									// A day name sets weekDay, which only the week-based build
									// uses; it does not set day.
									weekDay = ParseWeekDayString(monthOrDay, out numDigits);
									if (weekDay == Int32.MinValue)
									{
										return false;
									}
								}
								else
								{
									month = ParseMonthString(monthOrDay, out numDigits);
									if (month == Int32.MinValue)
									{
										return false;
									}
								}
							}

							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 'h':
						case 'H':
						{
							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = (tokenLen == 1) ? -1 : tokenLen;

							// 'H' accepts 0..23 and 'h' accepts 0..12, and 'h' is adjusted later
							// by AM/PM.
							hour = ParseDigits(ref numDigits, stringIn, strIndex, 0, Char.IsUpper(patternChar) ? 23 : 12);
							if (hour == Int32.MinValue)
							{
								return false;
							}

							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						#endregion

						#region Move to minute, second, millisecond

						case 'm':
						case 's':
						{
							int num;

							tokenLen = DateTimeTypeFormatter.TokenLength(pattern, patIndex);
							numDigits = (tokenLen == 1) ? -1 : tokenLen;

							num = ParseDigits(ref numDigits, stringIn, strIndex, 0, 59);
							if (num == Int32.MinValue)
							{
								return false;
							}

							if (patternChar == 'm')
							{
								minute = num;
							}
							else
							{
								second = num;
							}

							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;

						case 't':
						{
							DateTime now;
							
							tokenLen = Math.Min(DateTimeTypeFormatter.TokenLength(pattern, patIndex), 2);
							try
							{
								String ampmString;

								ampmString = stringIn.Substring(strIndex, tokenLen).ToUpper();
								now = DateTime.Today;						   

								// The upper-cased input is compared with the first one or two
								// letters of the invariant "PM", taken from noon today, and then
								// "AM".
								if (ampmString == DateTime.Today.AddHours(12).ToString("tt", System.Globalization.CultureInfo.InvariantCulture).Substring(0, tokenLen))
								{
									pmTimeIndicated = true;
								}
								else if (ampmString == now.ToString("tt", System.Globalization.CultureInfo.InvariantCulture).Substring(0, tokenLen))
								{
									pmTimeIndicated = false;
									amTimeIndicated = true;
								}
								else
								{
									return false;
								}
							}
							catch
							{
								return false;
							}

							patIndex += tokenLen;
							strIndex += tokenLen;
						}
						break;

						case 'f':
						{
							// 'f' requires exactly tokenLen digits, at most 7. Only the first
							// three become milliseconds, right-padded, so "5" gives 500 and
							// "12345" gives 123.
							tokenLen = Math.Min(DateTimeTypeFormatter.TokenLength(pattern, patIndex), 7);
							numDigits = tokenLen;

							fractionalSeconds = ParseDigits(ref numDigits, stringIn, strIndex, 0, Int32.MaxValue);
							if (fractionalSeconds == Int32.MinValue)
							{
								return false;
							}

							millisecond = Int32.Parse(stringIn.Substring(strIndex, Math.Min(numDigits, 3)).PadRight(3, '0'));

							patIndex += tokenLen;
							strIndex += tokenLen;
						}
						break;

						case 'F':
						{
							tokenLen = Math.Min(DateTimeTypeFormatter.TokenLength(pattern, patIndex), 7);
							numDigits = -1;

							fractionalSeconds = ParseDigits(ref numDigits, stringIn, strIndex, 0, Int32.MaxValue);
							// 'F' is optional: with no digits, nothing is consumed and the
							// milliseconds are 0.
							if (fractionalSeconds == Int32.MinValue)
							{
								millisecond = 0;
							}
							else
							{
								millisecond = Int32.Parse(stringIn.Substring(strIndex, Math.Min(numDigits, 3)).PadRight(3, '0'));
							}

							patIndex += tokenLen;
							strIndex += numDigits;
						}
						break;


						#endregion

						#region Move past Z

						case 'K':
						{
							// 'K' consumes a trailing 'Z' if present, and otherwise matches
							// nothing.
							if ((strIndex < stringIn.Length) && (stringIn[strIndex] == 'Z'))
							{
								++strIndex;
								utcTimeIndicated = true;
							}
							
							++patIndex;
						}
						break;

						#endregion

						#region Default: literals

						default:
						{
							if (DateTimeTypeFormatter.IsLiteral(pattern[patIndex]))
							{
								int patternIndex;

								// For a literal, both indices jump ahead by the span up to
								// FindNextPattern's result, less one for a backslash escape or two
								// otherwise. The characters themselves are not compared.
								patternIndex = DateTimeTypeFormatter.FindNextPattern(pattern, patIndex);
								strIndex = (strIndex + patternIndex - patIndex);
								strIndex -= (pattern[patIndex] == '\\') ? 1 : 2;
								patIndex = patternIndex;
							}
							else if (stringIn[strIndex] == pattern[patIndex])
							{
								++strIndex;
								++patIndex;
							}
							else
							{
								return false;
							}
						}
						break;

						#endregion
					}
				}


				// Leftover input or pattern means the match failed.
				if ((patIndex < pattern.Length) || (strIndex < stringIn.Length))
				{
					return false;
				}


				if (dayOfYear >= 0)
				{
					dateTime = new DateTime((year >= 0) ? year : DateTime.Today.Year, 1, 1);
					// Day of year 60 gives January 1 plus 59 days.
					dateTime = dateTime.AddDays(dayOfYear - 1);
				}
				else
				{
					if (year < 0)
					{
						year = DateTime.Today.Year;
					}

					if (weekOfYear >= 0)
					{
						if (firstWeekOfYearAlwaysOne)
						{
							// This turns a zero-based week into the one-based numbering
							// CalculateDateByWeek expects.
							++weekOfYear;
						}

						// weekDay defaults to 0 (Sunday) when no weekday token was parsed.
						dateTime = CalculateDateByWeek(year, weekOfYear, weekDay, dayOfWeek);
					}
					else if (weekOfYearISO >= 1)
					{
						// dayOfWeekISO defaults to 1 (Monday) when no weekday token was parsed.
						dateTime = CalculateDateByISO8601Week(year, weekOfYearISO, dayOfWeekISO);
					}
					else
					{
						if (month < 0)
						{
							month = DateTime.Today.Month;
						}

						if (day < 0)
						{
							day = DateTime.Today.Day;
						}

						// An impossible date such as February 30 throws here and becomes false.
						dateTime = new DateTime(year, month, day);
					}
				}

					if (hour >= 0)
					{
						if (pmTimeIndicated)
						{
							// A PM hour below 12 gains 12, so 3 becomes 15, while 12 AM becomes 0.
							if (hour < 12)
							{
								hour += 12;
							}
						}
						else if (amTimeIndicated && (hour == 12))
						{
							hour = 0;
						}

						dateTime = dateTime.AddHours(hour);
					}

					if (minute >= 0)
					{
						dateTime = dateTime.AddMinutes(minute);
					}

					if (second >= 0)
					{
						dateTime = dateTime.AddSeconds(second);
					}

					if (millisecond >= 0)
					{
						dateTime = dateTime.AddMilliseconds(millisecond);
					}

					if (utcTimeIndicated)
					{
						// 'Z' marks the parsed value as UTC, and ToLocalTime treats the
						// Unspecified kind as UTC.
						dateTime = dateTime.ToLocalTime();
					}
			}
			catch
			{
				// Any exception from parsing, substrings or date arithmetic reports failure.
				return false;
			}

			return true;
		}
	}
	#endregion
}
