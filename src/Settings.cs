/*
 * Persisted user preferences exposed as bindable properties. Each getter reads through LoadState.
 * Each setter writes through SaveState and raises PropertyChanged only when the value differs from
 * what the getter currently returns, so assigning an equal value does neither.
 */
using NExtensions.ViewModel;
using NExtensions.Phone;
using EvsaVia.Model;

namespace EvsaVia
{
    public class Settings : ApplicationSettings
    {
        public string CommentAuthor
        {
            get { return this.LoadState(_ => _.CommentAuthor); }
            set
            {
                // The comparison goes through the getter, so it checks against the stored value
                // rather than a cached field.
                if(CommentAuthor != value)
                {
                    this.SaveState(_ => _.CommentAuthor, value);
                    this.RaisePropertyChanged(n => n.CommentAuthor);
                }
            }
        }
        public string CommentEmail
        {
            get { return this.LoadState(_ => _.CommentEmail); }
            set
            {
                if(CommentEmail != value)
                {
                    this.SaveState(_ => _.CommentEmail, value);
                    this.RaisePropertyChanged(n => n.CommentEmail);
                }
            }
        }
        public string CommentSite
        {
            get { return this.LoadState(_ => _.CommentSite); }
            set
            {
                if(CommentSite != value)
                {
                    this.SaveState(_ => _.CommentSite, value);
                    this.RaisePropertyChanged(n => n.CommentSite);
                }
            }
        }

        public KeepDuration KeepDuration
        {
            get { return this.LoadState(_ => _.KeepDuration, KeepDuration.Always); }
            set
            {
                if(KeepDuration != value)
                {
                    this.SaveState(_ => _.KeepDuration, value);
                    this.RaisePropertyChanged(n => n.KeepDuration);
                }
            }
        }

        public System.TimeSpan RefreshInterval
        {
            get 
            { 
                System.TimeSpan res = this.LoadState(_ => _.RefreshInterval); 
                // Zero is treated as unset, so both a missing entry and a stored TimeSpan.Zero
                // read back as Configuration.Instance.Refresh.
                if(res == System.TimeSpan.Zero)
                {
                    res = Configuration.Instance.Refresh;
                }
                return res;
            }
            set
            {
                // The comparison uses the substituted value. With nothing stored, assigning the
                // configured refresh value equals the getter's result and saves nothing. Assigning
                // TimeSpan.Zero when the getter returns some other value saves zero, which then
                // reads back as the configured value again.
                if(RefreshInterval != value)
                {
                    this.SaveState(_ => _.RefreshInterval, value);
                    this.RaisePropertyChanged(n => n.RefreshInterval);
                }
            }
        }

        public bool RunUnderLockScreen
        {
            get { return this.LoadState(_ => _.RunUnderLockScreen); }
            set
            {
                if (RunUnderLockScreen != value)
                {
                    this.SaveState(_ => _.RunUnderLockScreen, value);
                    this.RaisePropertyChanged(n => n.RunUnderLockScreen);
                }
            }
        }
    }
}
