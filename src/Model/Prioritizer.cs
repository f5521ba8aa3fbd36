/*
 * MEF-exported holder of two settable strings, Category and RssName.
 */
using System.ComponentModel.Composition;

namespace EvsaVia.Model
{
    [Export]
    public class Prioritizer
    {
        public string Category { get; set; }
        public string RssName { get; set; }
    }
}
