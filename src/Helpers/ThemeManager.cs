/*
 * Builds the app's colour theme at run time and serves its resources to XAML bindings. ApplyTheme
 * picks the dark or light XML asset, splices the configured accent, secondary and app bar colours
 * into its text, parses it as XAML and merges the result into the application resources, replacing
 * the previous theme dictionary. As a value converter, Convert looks up the binding parameter as a
 * resource key, building the theme on first use. UpdateTheme raises the change notice that
 * ApplyTheme itself does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;
using EvsaVia.Model;
using System.IO;
using System.Windows.Resources;
using NExtensions;
using NExtensions.ViewModel;
using System.Windows.Markup;

namespace EvsaVia.Helpers
{
    public class ThemeManager : NotifyingObject, IValueConverter
    {
        public ThemeManager()
        {
            // Each construction overwrites Instance, so it refers to the most recently created
            // object.
            Instance = this;
        }

        public static Color? DefaultAccentColor { get; set; }

        public static ThemeManager Instance
        {
            get;
            private set;
        }

        ResourceDictionary theme;
        public ResourceDictionary Theme
        {
            get { return theme; }
            private set
            {
                if (theme == value)
                    return;

                theme = value;
                // Every property is reported changed, not just Theme.
                this.RaiseAllPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter shadows the field, which is why the body writes this.theme when it means
        /// the field.
        /// </summary>
        public void ApplyTheme(ThemeOverride theme)
        {
            if (Theme != null)
            {
                // The old dictionary is removed first so its keys do not linger alongside the new
                // theme's.
                Application.Current.Resources.MergedDictionaries.Remove(Theme);
            }

            // Assigned to the field directly, so no change notification is raised here.
            this.theme = new ResourceDictionary();

            // Fallback order is the configured main colour, then DefaultAccentColor, then the
            // platform's PhoneAccentColor resource.
            Color accentColor = Configuration.Instance.MainColor.GetColor() ?? DefaultAccentColor ?? (Color)Application.Current.Resources["PhoneAccentColor"];
            Color? secondaryColor = Configuration.Instance.SecondaryColor.GetColor();
            Color? separatorColor = Configuration.Instance.SecondaryColor.GetColor();

            if (theme == ThemeOverride.None)
            {
                // None resolves to the system's own dark or light setting.
                theme = Visibility.Visible.Equals(Application.Current.Resources["PhoneDarkThemeVisibility"]) ? ThemeOverride.Dark : ThemeOverride.Light;
            }

            // Only Dark selects the dark asset; Light, and None once resolved to Light, both use
            // the light one.
            string resourceName =
                theme == ThemeOverride.Dark ? "Assets/DarkTheme.xml" : "Assets/LightTheme.xml";

            using (Stream stream = Application.GetResourceStream(new Uri(resourceName, UriKind.Relative)).Stream)
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                stream.Dispose();
                string assetValue = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // The asset's self-closing PhoneAccentColor element becomes one holding the colour
                // as #AARRGGBB, each channel as two uppercase hex digits: A=255, R=0, G=120, B=215
                // gives #FF0078D7. If the asset lacks that exact text, nothing changes.
                assetValue = assetValue.Replace("PhoneAccentColor\"/>", "PhoneAccentColor\">#" + accentColor.A.ToString("X2") + accentColor.R.ToString("X2") + accentColor.G.ToString("X2") + accentColor.B.ToString("X2") + "</Color>");
                if (secondaryColor != null)
                {
                    // The secondary colour replaces only one of two exact stock values; an asset
                    // holding any other value keeps it.
                    if (assetValue.Contains("PhoneSecondaryColor\">#FFFFFFFF</Color>"))
                    {
                        assetValue =
                            assetValue.Replace(
                                "PhoneSecondaryColor\">#FFFFFFFF</Color>",
                                "PhoneSecondaryColor\">#" + secondaryColor.Value.A.ToString("X2") + secondaryColor.Value.R.ToString("X2") +
                                    secondaryColor.Value.G.ToString("X2") + secondaryColor.Value.B.ToString("X2") + "</Color>");
                    }
                    else if (assetValue.Contains("PhoneSecondaryColor\">#DE000000</Color>"))
                    {
                        assetValue =
                            assetValue.Replace(
                                "PhoneSecondaryColor\">#DE000000</Color>",
                                "PhoneSecondaryColor\">#" + secondaryColor.Value.A.ToString("X2") + secondaryColor.Value.R.ToString("X2") +
                                    secondaryColor.Value.G.ToString("X2") + secondaryColor.Value.B.ToString("X2") + "</Color>");
                    }
                }

                if (separatorColor != null)
                {
                    if (assetValue.Contains("PhoneAppBarColor\">#FF1F1F1F</Color>"))
                    {
                        assetValue =
                            assetValue.Replace(
                                "PhoneAppBarColor\">#FF1F1F1F</Color>",
                                "PhoneAppBarColor\">#" + separatorColor.Value.A.ToString("X2") + separatorColor.Value.R.ToString("X2") +
                                    separatorColor.Value.G.ToString("X2") + separatorColor.Value.B.ToString("X2") + "</Color>");
                    }
                    else if (assetValue.Contains("PhoneAppBarColor\">#FFDDDDDD</Color>"))
                    {
                        assetValue =
                            assetValue.Replace(
                                "PhoneAppBarColor\">#FFDDDDDD</Color>",
                                "PhoneAppBarColor\">#" + separatorColor.Value.A.ToString("X2") + separatorColor.Value.R.ToString("X2") +
                                    separatorColor.Value.G.ToString("X2") + separatorColor.Value.B.ToString("X2") + "</Color>");
                    }
                }

                // The edited text must parse as XAML with a ResourceDictionary root, or the load
                // or the cast throws.
                var themeResources = (ResourceDictionary)XamlReader.Load(assetValue);
                Theme.MergedDictionaries.Add(themeResources);
            }

            // The dictionary joins the application resources only after it has been filled.
            Application.Current.Resources.MergedDictionaries.Add(Theme);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Theme == null)
            {
                // The theme is built lazily, so a binding evaluated before any ApplyTheme call
                // still gets resources.
                ApplyTheme(Configuration.Instance.ThemeOverride);
            }

            // Keys missing from the theme fall back to the application's own resources.
            value = Theme[parameter] ?? Application.Current.Resources[parameter];

            if (value is Color && targetType == typeof(Brush))
            {
                // Colour resources are turned into brushes when the binding target expects a
                // Brush.
                return ((Color)value).ToBrush();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported; any binding that writes back throws.
            throw new NotImplementedException();
        }

        public void UpdateTheme()
        {
            // Listeners to Theme refresh here, since ApplyTheme writes the field without
            // notifying.
            this.RaisePropertyChanged(n => n.Theme);
        }
    }
}
