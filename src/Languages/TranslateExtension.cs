using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Languages
{
    /// <summary>
    /// {helpers:Translate Text=Key} or {helpers:Translate Key}: a one-way binding to the key's text
    /// that follows LocalizationResourceManager.SetCulture.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        /// <summary>
        /// The service provider is not used, so callers may pass null.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = LocalizationResourceManager.Instance
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
