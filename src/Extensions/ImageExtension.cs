/*
 * XAML markup extension that turns the resource name in Source into an embedded image, through
 * Helpers.GetImageFromResource.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace belvaLio.Extensions
{
    /// <summary>
    /// {ext:Image Source=Assets.logo.png}: the embedded image of that name.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // An unset Source gives null, because passing null on would make GetImageFromResource
            // throw when it calls Replace.
            return Source == null ? null : Helpers.Helpers.GetImageFromResource(Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
