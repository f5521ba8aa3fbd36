using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace EvsaVia.Views.Settings
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
            settings = (SettingsViewModel)this.Resources["settings"];
            // Starts from the application-level settings state, so edits survive the page being
            // recreated.
            settings.State = ApplicationViewModel.Instance.Settings.State;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Saves on every back press, before the base handling runs.
            settings.DoSave();
            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            foreach (var item in settings.State)
            {
                // Copies the values the page State lacks, which is then used as the view model's
                // store. This lets the edited values persist while the app is suspended.
                if (!State.ContainsKey(item.Key))
                    State[item.Key] = item.Value;
            }

            settings.State = State;

            base.OnNavigatedTo(e);
        }
    }
}
