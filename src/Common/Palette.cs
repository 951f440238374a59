using Xamarin.Forms;

namespace belvaLio.Common
{
    /// <summary>
    /// The theme colours of App.xaml (AlternateTheme and MainTheme) for code and {x:Static}.
    /// </summary>
    public static class Palette
    {
        public static readonly Color AltTheme = Color.FromHex("#203864");
        public static readonly Color MainTheme = Color.FromHex("#E7B432");
    }
}
