/*
 * Drives start-up and login through the Harness: Start creates the App, with or without a stored
 * phone number, and most control reads and changes go through On. The tests find controls by their
 * XAML names and fire clicks and completions. They then wait on the App's main page or on lines
 * the harness records in Phone.Phone.Lines, such as popups, alerts and the composed mail.
 * ChooseCountry is shared by the login tests and must run before a number can be accepted. Stored
 * results are read back through PersistentStorage.
 */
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
        /// <summary>
        /// Opens the drop-down's list, waits until the harness logs the CountryViews popup, then
        /// selects the country whose NativeName matches. First throws if nothing matches, so the
        /// name must be one the list offers.
        /// </summary>
        static void ChooseCountry(LoginPage login, string name)
        {
            On(() => login.FindByName<DropDown>("CountrySelector").FindByName<Button>("OpenList").SendClicked());
            WaitForLine("[popup] CountryViews");
            On(() =>
            {
                // The popup just opened is the top of PopupNavigation's stack, hence Last().
                var list = ((CountryViews)PopupNavigation.Instance.PopupStack.Last()).FindByName<ListView>("listView");
                list.SelectedItem = ((IEnumerable<Country>)list.ItemsSource).First(c => c.NativeName == name);
            });
        }

        [Fact]
        public void Logs_in_through_the_login_page_and_stores_the_session()
        {
            var app = Start();
            var login = On(() => (LoginPage)app.MainPage);
            ChooseCountry(login, "Malaysia");
            On(() =>
            {
                login.FindByName<Entry>("NumberField").Text = "+60123456789";
                login.FindByName<Button>("LoginBtn").SendClicked();
            });
            // Waits for the main page to become the menu and for the venue page line before
            // reading Detail, so the assertions see the finished navigation.
            WaitFor(() => app.MainPage is MainMenuPage);
            WaitForLine("[page] Select Your Venue");
            Assert.IsType<BusListInfo>(Detail(app));
            // Email holds the phone number that was typed, and SessionDetail contains the user's
            // name from the login reply.
            Assert.Equal("+60123456789", PersistentStorage.Load("Email"));
            Assert.Equal("1", PersistentStorage.Load("CompanyID"));
            Assert.Equal("Britera Shuttle KL", PersistentStorage.Load("CompanyName"));
            Assert.Contains("Aina Rahman", PersistentStorage.Load("SessionDetail"));
        }
        [Fact]
        public void Start_with_a_stored_session_shows_the_menu_with_the_bus_list()
        {
            // Passing a number to Start begins with a stored session, so the menu is the main page
            // at once and there is no login step.
            var app = Start("+60123456789");
            var master = On(() => ((MainMenuPage)app.MainPage).Master);
            Assert.Equal("Aina Rahman", On(() => master.FindByName<Label>("UserName").Text));
            Assert.Equal("+60123456789", On(() => master.FindByName<Label>("UserId").Text));
            Assert.Equal("App Version: v1.0.0", On(() => master.FindByName<Label>("Version").Text));
            Assert.IsType<BusListInfo>(Detail(app));
            // The App Center line is awaited rather than checked at once, since it may be logged
            // after the menu is already shown.
            WaitForLine("[appcenter] started: Analytics, Crashes");
        }

        [Fact]
        public void Start_without_a_session_shows_the_login_page()
        {
            var app = Start();
            Assert.IsType<LoginPage>(On(() => app.MainPage));
        }

        [Fact]
        public void A_chosen_country_sets_the_code_the_hint_and_the_length()
        {
            var app = Start();
            var login = On(() => (LoginPage)app.MainPage);
            var dropDown = On(() => login.FindByName<DropDown>("CountrySelector"));
            var number = On(() => login.FindByName<Entry>("NumberField"));
            var holder = On(() => login.FindByName<SfTextInputLayout>("numberHolder"));
            ChooseCountry(login, "Malaysia");
            On(() =>
            {
                Assert.Equal("Malaysia", dropDown.FindByName<Label>("Title").Text);
                Assert.NotNull(dropDown.FindByName<Image>("Icon").Source);
                Assert.Equal("+60", number.Text);
                // MaxLength follows the longest hint number: "+601234567891" has 13 characters,
                // and for Singapore "+6591234567" has 11.
                Assert.Equal("Hint: +60123456789 or +601234567891", holder.HelperText);
                Assert.Equal(13, number.MaxLength);
            });
            // Selecting a country closes the popup, so the stack is empty again.
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            ChooseCountry(login, "Singapore");
            On(() =>
            {
                Assert.Equal("+65", number.Text);
                Assert.Equal("Hint: +6591234567", holder.HelperText);
                Assert.Equal(11, number.MaxLength);
            });
        }

        [Fact]
        public void Login_refuses_no_country_a_short_number_and_an_unknown_number()
        {
            var app = Start();
            var login = On(() => (LoginPage)app.MainPage);
            var number = On(() => login.FindByName<Entry>("NumberField"));
            var proceed = On(() => login.FindByName<Button>("LoginBtn"));
            var holder = On(() => login.FindByName<SfTextInputLayout>("numberHolder"));
            On(() => number.SendCompleted());
            On(() => proceed.SendClicked());
            // With no country chosen, both the Completed event and the button click raise the same
            // alert, so the line must appear twice.
            WaitFor(() => Phone.Phone.Lines.Count(l => l == "[alert] Alert!: Select Country First") == 2);

            ChooseCountry(login, "Malaysia");
            On(() =>
            {
                // "+6012345678" has 11 characters, one short of the 12 in the shorter Malaysian
                // hint. The field therefore shows an error and is reset to the country code, with
                // no request sent.
                number.Text = "+6012345678";
                proceed.SendClicked();
                Assert.True(holder.HasError);
                Assert.Equal("Please Enter Valid Phone Number", holder.ErrorText);
                Assert.Equal("+60", number.Text);
                number.Text = "+60111111111";
                proceed.SendClicked();
            });
            // The unregistered number gets a failed reply. Once the button is enabled again, the
            // page is still the login page and no session was stored.
            WaitForLine("[alert] failed: Phone number is not registered.");
            WaitFor(() => proceed.IsEnabled);
            Assert.Same(login, On(() => app.MainPage));
            Assert.Equal("", PersistentStorage.Load("SessionDetail"));
        }

        [Fact]
        public void Contact_support_composes_the_mail_with_the_app_and_device_details()
        {
            var app = Start();
            var login = On(() => (LoginPage)app.MainPage);
            Tap(On(() => login.FindByName<StackLayout>("ContactBtn")));
            WaitForLine("[email]");
            // The whole composed mail is one recorded line. The checks match pieces of it: the
            // support addresses, the subject, the app and build version, and the device block.
            var mail = Phone.Phone.Lines.First(l => l.StartsWith("[email]"));
            Assert.Contains("to: info@passenger-support.example, feedback@passenger-support.example", mail);
            Assert.Contains("subject: Need Help for telleRio Passenger App", mail);
            Assert.Contains("<br>App Version: App Version: v1.0<br>Build Version: 0<br>", mail);
            Assert.Contains("<b>Device Information</b><br>Manufacturer: ", mail);
            Assert.Contains("<br>Platform: Android<br>", mail);
        }
    }
}
