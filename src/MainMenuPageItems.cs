/*
 * One main menu entry: id, title, Xamarin.Forms icon and background color.
 */
using Xamarin.Forms;

namespace belvaLio
{
    public class MainMenuPageItems
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ImageSource IconSource { get; set; }
        public Color bgcolor { get; set; }
    }
}
