using Xamarin.Forms;

namespace belvaLio.Models
{
    /// <summary>
    /// One row of the profile list: its label, value and icon.
    /// </summary>
    public class ProfileListModel
    {
        public string Title { get; set; }
        public string Value { get; set; }
        public ImageSource IconSource { get; set; }
    }
}
