// Replacement for the NExtensions library (not available): the flow-document image and the
// notification box menu. The menu is a stand-in: it prints its commands and runs the one the host
// was told to pick.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NExtensions.Controls.FlowDocument
{
    public class Image
    {
        public Uri Source { get; set; }
    }
}

namespace NExtensions.Phone.Controls
{
    public class NotificationBoxCommand
    {
        public NotificationBoxCommand(string content, Action execute)
        {
            Content = content;
            Execute = execute;
        }

        public string Content { get; private set; }
        public Action Execute { get; private set; }
    }

    public class NotificationBox
    {
        /// <summary>
        /// The title of the command the host picks in the next box shown; none is picked when null.
        /// </summary>
        public static string Choice { get; set; }

        public Style Style { get; set; }

        public static void Show(bool showAgainOption, Action<NotificationBox> setup, params NotificationBoxCommand[] commands)
        {
            var box = new NotificationBox();
            if (setup != null)
                setup(box);
            Console.WriteLine("[NotificationBox] " + string.Join(" | ", commands.Select(a => a.Content)));
            var chosen = commands.FirstOrDefault(a => a.Content == Choice);
            if (chosen != null)
                chosen.Execute();
        }
    }
}
