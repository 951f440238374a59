/*
 * Fills a popup's list from Country.All, which builds a new list on each access. A row selection
 * becomes a Country_Selected call, and the popup then closes.
 */
using belvaLio.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace belvaLio.Views
{
    /// <summary>
    /// Popup listing the countries; choosing one raises Country_Selected and closes the popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryViews : PopupPage
    {
        public delegate void CountrySelectedHandler(Country country);
        public event CountrySelectedHandler Country_Selected;

        public CountryViews()
        {
            InitializeComponent();
            listView.ItemsSource = Country.All;
        }

        private async void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null SelectedItem fails this test and does nothing. Subscribers run before
            // PopAsync, while the popup is still open.
            if (e.SelectedItem is Country country)
            {
                Country_Selected?.Invoke(country);
                await PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
