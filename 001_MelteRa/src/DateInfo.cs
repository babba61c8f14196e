/*
 * Holds a year, month and day as public integer fields, set either from integers directly or by
 * parsing strings, where each unparsable part gets its own fixed fallback.
 */
namespace MelteRa
{
    internal class DateInfo
    {
        public DateInfo(int year, int month, int day)
        {
            this.Year = year;
            this.Month = month;
            this.Day = day;
        }

        public DateInfo(string year, string month, string day)
        {
            // TryParse writes straight into the field; a null or non-numeric string leaves it
            // zero, which the fallback then overwrites.
            if (!int.TryParse(year, out this.Year))
            {
                this.Year = 2012;
            }

            if (!int.TryParse(month, out this.Month))
            {
                this.Month = 04;
            }

            if (!int.TryParse(day, out this.Day))
            {
                this.Day = 1;
            }
        }

        public int Year;
        public int Month;
        public int Day;
    }
}
