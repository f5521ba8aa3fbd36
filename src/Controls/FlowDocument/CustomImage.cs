/*
 * Image element for flow documents with a flag that marks video thumbnails.
 */
namespace EvsaVia.Controls.FlowDocument
{
    public class CustomImage : NExtensions.Controls.FlowDocument.Image
    {
        public bool IsVideoThumb {
            get;
            set;
        }
    }
}
