/*
 * Defines an empty content page and a Label subclass with an integer LineNumber, default zero.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace belvaLio.Views
{
    public class OrientationPage : ContentPage
    { public OrientationPage()
        {
        }
    }

    public class ResizeableFontLabel : Label
    {
        public int LineNumber { get; set; } = 0;
    }
}
