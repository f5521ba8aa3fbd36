/*
 * Data-binding converter that turns HTML text into plain display text; it converts one way only.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace EvsaVia.Converters
{
    public class StripHtmlConverter : IValueConverter
    {
        static Regex
            htmlTags = new Regex("<[^>]*>", RegexOptions.Singleline),
            space = new Regex(@"\s+", RegexOptions.Singleline);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if(string.IsNullOrEmpty(s)) return value;
            // Each tag becomes a space rather than nothing so words stay apart ("a<br>b" gives "a
            // b"). Entities are decoded after stripping, so "&lt;b&gt;" survives as the text
            // "<b>".
            return HttpUtility.HtmlDecode(htmlTags.Replace(s, " "));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
