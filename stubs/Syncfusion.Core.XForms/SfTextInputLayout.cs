// Stand-in for the Syncfusion.Xamarin.Core package (not served here): a text input layout showing its input view and holding hint, error and helper texts.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled }

    [ContentProperty("InputView")]
    public class SfTextInputLayout : ContentView
    {
        public View InputView
        {
            get => Content;
            set => Content = value;
        }

        public string Hint { get; set; }
        public bool HasError { get; set; }
        public Color ErrorColor { get; set; }
        public string ErrorText { get; set; }
        public string HelperText { get; set; }
        public Color ContainerBackgroundColor { get; set; }
        public bool EnableHintAnimation { get; set; }
        public ContainerType ContainerType { get; set; }
        public double OutlineCornerRadius { get; set; }
    }
}
