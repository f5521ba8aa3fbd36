/*
 * Turns a DateTime, or a TimeSpan counted back from now, into an uppercase localized age label in
 * day-level buckets. Other inputs, and a DateTime in year 1, give an empty string, and ConvertBack
 * is not supported.
 */
using System;
using System.Windows.Data;

namespace EvsaVia.Converters
{
    public class EllapsedTimeConverterDay : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan span;
            DateTime start;

            if (value is DateTime)
            {
                start = (DateTime)value;
                // Year 1 is the year of default(DateTime), which is treated as having no date.
                if (start.Year == 1) return string.Empty;

                span = DateTime.Now - start;
            }
            else if (value is TimeSpan)
            {
                span = (TimeSpan)value;
                // The start is rebuilt from now so the month and year comparisons below also work
                // for a TimeSpan input.
                start = DateTime.Now - span;
            }
            else
            {
                return string.Empty;
            }

            // Goes by hours and not by calendar day: yesterday at 23:00 seen at 10:00 is 11 hours
            // and shows Today.
            if (span.TotalHours < 24) return string.Format(Resx.Instance.Today).ToUpper();
            // Between 24 and 48 hours, (int)TotalDays is 1.
            if (span.TotalDays < 2) return string.Format(Resx.Instance.Ellapsed_Day, (int)span.TotalDays).ToUpper();
            if (span.TotalDays < 7) return string.Format(Resx.Instance.Ellapsed_Days, (int)span.TotalDays).ToUpper();
            // From 7 to 13 days, (int)(TotalDays / 7) is 1.
            if (span.TotalDays < 14) return string.Format(Resx.Instance.Ellapsed_Week, (int)(span.TotalDays / 7)).ToUpper();
            // From 14 days up to one calendar month after the start; for example, 20 days gives 20
            // / 7 = 2 weeks.
            if (start.AddMonths(1) > DateTime.Now) return string.Format(Resx.Instance.Ellapsed_Weeks, (int)(span.TotalDays / 7)).ToUpper();
            if (start.AddMonths(2) > DateTime.Now) return string.Format(Resx.Instance.Ellapsed_Month, 1).ToUpper();

            // Months are approximated as 30 days; for example, 100 days gives 3.
            if (span.TotalDays < 365) return string.Format(Resx.Instance.Ellapsed_Months, (int)(span.TotalDays / 30)).ToUpper();
            if (start.AddYears(2) > DateTime.Now) return string.Format(Resx.Instance.Ellapsed_Year, 1).ToUpper();

            // Reached only after two calendar years; for example, 800 days gives 800 / 365 = 2.
            return string.Format(Resx.Instance.Ellapsed_Years, (int)(span.TotalDays / 365)).ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
