using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace EvsaVia.Views.Video
{
    public partial class Video : PhoneApplicationPage
    {
        bool isLoaded;

        public Video()
        {
            InitializeComponent();
            videovm = (VideoViewModel)Resources["videovm"];
            // The view model follows the player's events to drive IsLoading and Message.
            videovm.Player = player;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The query string is read once per page instance, so coming back does not load again.
            if (isLoaded)
                return;
            isLoaded = true;

            // The keys are the ones the post page builds: videourl=<address> or <provider>id=<id>.
            string value;
            if (NavigationContext.QueryString.TryGetValue("videourl", out value))
                videovm.LoadDirectUrl(value);
            else if (NavigationContext.QueryString.TryGetValue("youtubeid", out value))
                videovm.LoadYoutube(value);
            else if (NavigationContext.QueryString.TryGetValue("dailymotionid", out value))
                videovm.LoadDailymotion(value);
            else if (NavigationContext.QueryString.TryGetValue("vimeoid", out value))
                videovm.LoadVimeo(value);
        }
    }
}
