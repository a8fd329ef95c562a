/*
 * Maps dates to week numbers and back. The reverse lookup steps whole weeks from the year's first
 * Thursday, so its result is always a Monday.
 */
using System;
using System.Globalization;

namespace jalriRel
{
    public static class DateTimeController
    {
		public static int GetWeekOfYear(DateTime time)
		{
			return DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Thursday);
		}

		public static DateTime FirstDateOfWeekIso8601(int year, int weekOfYear)
		{
			DateTime jan1 = new DateTime(year, 1, 1);
			// Example: 1 January falling on a Friday gives 4 − 5 = −1, so the first Thursday is 31
			// December.
			int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

			DateTime firstThursday = jan1.AddDays(daysOffset);
			var cal = CultureInfo.CurrentCulture.Calendar;
			int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

			var weekNum = weekOfYear;
			if (firstWeek <= 1)
			{
				weekNum -= 1;
			}
			var result = firstThursday.AddDays(weekNum * 7);
			return result.AddDays(-3);
		}
	}
}
