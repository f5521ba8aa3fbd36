/*
 * Turns a past DateTime, or a TimeSpan counted back from now, into a localized "time ago" string.
 * It picks a Resx format by testing the span against rising limits, from seconds up to years. Any
 * other input type gives an empty string, and only the forward direction is implemented.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvsaVia.Converters
{
    public class EllapsedTimeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan span;
            DateTime dt;

            if(value is DateTime)
            {
                dt = (DateTime)value;
                // Year 1 is the year of DateTime's default value, so such a date is treated as
                // unset and shown as empty.
                if (dt.Year == 1) 
                    return string.Empty;
                span = DateTime.Now - dt;
            } else if(value is TimeSpan)
            {
                span = (TimeSpan)value;
                // The start time is rebuilt from the span because the month and year checks below
                // use calendar arithmetic on dt.
                dt = DateTime.Now - span;
            } else
		        return string.Empty;
            
            // A date in the future gives a negative span, which also lands in this first branch.
            if (span.TotalSeconds < 60)
                    return string.Format(Resx.Instance.Ellapsed_LessThanAMinute, (int)span.TotalSeconds);
            // The checks run in ascending order, so each test only sees spans past the previous
            // limit; for example, 90 seconds fails the first test and gives a minute count of 1.
            if (span.TotalMinutes < 2)
                return string.Format(Resx.Instance.Ellapsed_Minute, (int)span.TotalMinutes);
            
            if (span.TotalMinutes < 60)
                return string.Format(Resx.Instance.Ellapsed_Minutes, (int)span.TotalMinutes);
            
            if (span.TotalHours < 2)
                return string.Format(Resx.Instance.Ellapsed_Hour, (int)span.TotalHours);
            
            if (span.TotalHours < 24)
                return string.Format(Resx.Instance.Ellapsed_Hours, (int)span.TotalHours);
            
            if (span.TotalDays < 2)
                return string.Format(Resx.Instance.Ellapsed_Day, (int)span.TotalDays);
            
            if (span.TotalDays < 7)
                return string.Format(Resx.Instance.Ellapsed_Days, (int)span.TotalDays);
            
            if (span.TotalDays < 14)
                return string.Format(Resx.Instance.Ellapsed_Week, (int)(span.TotalDays / 7));
            
            // From 14 days on, the month limits come from calendar months rather than day counts;
            // for example, 20 days ago gives a weeks value of 2.
            if (dt.AddMonths(1) > DateTime.Now) //less than a month
                return string.Format(Resx.Instance.Ellapsed_Weeks, (int)(span.TotalDays / 7));
            
            if (dt.AddMonths(2) > DateTime.Now) //less than two months
                return string.Format(Resx.Instance.Ellapsed_Month, 1);
            
            // The month count uses 30-day blocks; for example, 100 days gives 3.
            if (span.TotalDays < 365)
                return string.Format(Resx.Instance.Ellapsed_Months, (int)(span.TotalDays / 30));
            
            if (dt.AddYears(2) > DateTime.Now) // less than two years
                return string.Format(Resx.Instance.Ellapsed_Year, 1);

            // The year count uses 365-day blocks; for example, 800 days is past the two-year check
            // and gives 2.
            return string.Format(Resx.Instance.Ellapsed_Years, (int)(span.TotalDays / 365));
        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
