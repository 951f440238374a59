/*
 * Code-behind for a drop-down header view: write-only properties fill XAML-named Title and Icon
 * elements, and a click handler raises Menu_Clicked with this view as sender.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace belvaLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDown : ContentView
    {
        public delegate void MenuClickedHanlder(object sender);
        public event MenuClickedHanlder Menu_Clicked;

        public string Text
        {
            set{ Title.Text = value; }
        }

        public ImageSource Image
        {
            set{ Icon.Source = value; }
        }

        private void OpenList_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call skips raising when nothing has subscribed.
            Menu_Clicked?.Invoke(this);
        }

        public DropDown()
        {
            // Creates Title and Icon, so the Text and Image setters only work after this runs.
            InitializeComponent();
        }
    }
}
