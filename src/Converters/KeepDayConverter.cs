/*
 * Turns a KeepDuration value into its localized label for one-way data binding, reading each label
 * from the shared Resx instance so the text follows the resource culture.
 */
using System;
using System.Windows.Data;


namespace EvsaVia.Converters
{
    public class KeepDayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-KeepDuration value gives null here and shows as an empty string.
            var keepDayValue = value as KeepDuration?;
            if (keepDayValue == null)
            {
                return string.Empty;
            }

            switch ((KeepDuration)keepDayValue)
            {
                case KeepDuration.Always:
                    return Resx.Instance.KeepAlways;

                case KeepDuration.None:
                    return Resx.Instance.KeepNone;

                case KeepDuration.Days3:
                    return Resx.Instance.Keep3Days;

                case KeepDuration.Days7:
                    return Resx.Instance.Keep7Days;

                case KeepDuration.Weeks2:
                    return Resx.Instance.Keep2Weeks;

                case KeepDuration.Month1:
                    return Resx.Instance.Keep1Month;
            }

            // Any KeepDuration value outside the six cases above also shows as empty.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back from a label is unsupported, so bindings must stay one-way.
            throw new NotSupportedException();
        }
    }
}
