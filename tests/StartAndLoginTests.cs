using System.Collections.Generic;
using System.Linq;
using belvaLio.Models;
using belvaLio.Pages;
using belvaLio.Views;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;
using static belvaLio.Tests.Harness;

namespace belvaLio.Tests
{
    public class StartAndLoginTests
    {
        static void ChooseCountry(LoginPage login, string name)
        {
            On(() => login.FindByName<DropDown>("CountrySelector").FindByName<Button>("OpenList").SendClicked());
            WaitForLine("[popup] CountryViews");
            On(() =>
            {
                var list = ((CountryViews)PopupNavigation.Instance.PopupStack.Last()).FindByName<ListView>("listView");
                list.SelectedItem = ((IEnumerable<Country>)list.ItemsSource).First(c => c.NativeName == name);
            });
        }

        [Fact]
        public void Logs_in_through_the_login_page_and_a_new_start_restores_the_session()
        {
            var app = Start();
            var login = On(() => (LoginPage)app.MainPage);
            ChooseCountry(login, "Malaysia");
            On(() =>
            {
                login.FindByName<Entry>("NumberField").Text = "+60123456789";
                login.FindByName<Button>("LoginBtn").SendClicked();
            });
            WaitFor(() => app.MainPage is MainMenuPage);
            WaitForLine("[page] Select Your Venue");
            Assert.IsType<BusListInfo>(Detail(app));
            Assert.Equal("+60123456789", PersistentStorage.Load("Email"));
            Assert.Equal("1", PersistentStorage.Load("CompanyID"));
            Assert.Equal("Britera Shuttle KL", PersistentStorage.Load("CompanyName"));

            var again = Restart();
            Assert.IsType<BusListInfo>(Detail(again));
            Assert.Equal("Aina Rahman", App.UserDetails.passenger.name);
        }
    }
}
