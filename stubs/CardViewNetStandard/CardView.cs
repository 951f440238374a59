// Stand-in for the CardViewNetStandard package (not served here): a card container showing CardViewContent and holding its look settings.
using Xamarin.Forms;

namespace CardViewNetStandard
{
    public class CardView : ContentView
    {
        public View CardViewContent
        {
            get => Content;
            set => Content = value;
        }

        public LayoutOptions CardViewHorizontalOptions { get; set; }
        public Thickness CardViewInnerFrameOutlineColorThickness { get; set; }
        public bool CardViewHasShadow { get; set; }
        public Color CardViewInnerFrameOutlineColor { get; set; }
        public Color CardViewOutlineColor { get; set; }
    }
}
