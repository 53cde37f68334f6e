/*
 * A XAML markup extension that turns its Text key into a localized string from the AppResources
 * resources in this assembly. The culture comes from the Ilocalize service on iOS and Android
 * only; elsewhere it stays null, and ResourceManager then uses the current UI culture. A key with
 * no entry is logged and returned unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using LandeTec.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeTec.I8N
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo _cultureInfo;
        const string ResourceId = "LandeTec.Resources.AppResources";

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                _cultureInfo = DependencyService.Get<Ilocalize>().GetCurrentCultureInfo();
            }
        }

        /// <summary>
        /// Set from XAML as the content property; a null value makes ProvideValue return an empty
        /// string.
        /// </summary>
        public string Text { set; get; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var translation = ResMgr.Value.GetString(Text, _cultureInfo);

            if (translation == null)
            {
                Serilog.Log.Error($"Key '{Text}' was not found in resources '{ResourceId}' for culture '{_cultureInfo.Name}'.", nameof(Text));
                translation = Text; 
            }
            return translation;
        }

        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
    }
}
