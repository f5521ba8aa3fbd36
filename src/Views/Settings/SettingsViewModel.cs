/*
 * Backs the settings page with lists of keep durations and refresh intervals, plus Save and
 * ClearCache commands. The interval list always holds the currently configured value. Save copies
 * this object's State into the application settings, then saves and applies them on a work item.
 * ClearCache deletes the store only after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVia.Model;
using NExtensions;
using NExtensions.Input;
using System.Windows;
using System.Windows.Input;

namespace EvsaVia.Views.Settings
{
    public class SettingsViewModel : EvsaVia.Settings
    {
        public SettingsViewModel()
        {
            // The array order is the order the choices are offered in.
            KeepDays = new[] { KeepDuration.Days3, KeepDuration.Days7, KeepDuration.Weeks2, KeepDuration.Month1, KeepDuration.Always, KeepDuration.None };

            // TimeSpan.MaxValue sorts after every other interval, so an inserted value always
            // lands before it.
            var durations = new List<TimeSpan> { TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(4), TimeSpan.MaxValue };
            var value = Configuration.Instance.Refresh;
            // Uses TimeSpan equality, so 60 minutes matches FromHours(1) and is not added twice.
            if (!durations.Contains(value))
            {
                // Insert the configured interval at its sorted position so a value outside the
                // preset list still appears; e.g. 45 minutes has two smaller entries, so it goes
                // at index 2, before one hour.
                var index = durations.Count(d => d < value);
                durations.Insert(index, value);
            }
            RefreshIntervals = durations.ToArray();

            Save = new Command(DoSave);
            ClearCache = new Command(DoDeleteStore);
        }
        
        public ICommand ClearCache { get; private set; }
        public KeepDuration[] KeepDays { get; private set; }
        public TimeSpan[] RefreshIntervals { get; private set; }
        public ICommand Save { get; private set; }

        /// <summary>
        /// Only the keys present in this State overwrite the application's settings, and the
        /// settings are saved before they are applied.
        /// </summary>
        public void DoSave()
        {
            Action saveAndApply = () =>
                {
                    foreach (var field in State)
                        ApplicationViewModel.Instance.Settings.State[field.Key] = field.Value;

                    ApplicationViewModel.Instance.SaveSettings();
                    ApplicationViewModel.Instance.ApplySettings(true);
                };

            // Runs as a queued work item, off the thread that invoked the command.
            saveAndApply.QueueUserWorkItem();
        }

        private void DoDeleteStore()
        {
            // Only OK deletes the store; Cancel leaves it as it is.
            var result = MessageBox.Show(Resx.Instance.ClearCacheWarning, Resx.Instance.MsgBox_Warning, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                ApplicationViewModel.Instance.DeleteStore();
            }
            return;
        }
    }
}
