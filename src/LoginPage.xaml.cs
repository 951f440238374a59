/*
 * Drives phone-number sign-in: the user picks a country in a popup, which sets the phone code
 * prefix, the input hint and the length limits for the number field. Pressing the button or
 * finishing entry checks the number against the chosen country and, if online, calls the login
 * service. On success the session is stored and the app's main page is replaced with a
 * master-detail menu; on failure the error is shown. A tap handler also opens a pre-filled support
 * email.
 */
using System;
using Plugin.Connectivity;
using belvaLio.Helpers;
using belvaLio.Common;
using belvaLio.Services;
using belvaLio.Manager;
using Xamarin.Forms.Xaml;
using belvaLio.Models;
using belvaLio.Pages;
using Newtonsoft.Json;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using belvaLio.Views;

namespace belvaLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set only by Country_Selected; while null, login is refused and the user is asked to pick
        /// a country first.
        /// </summary>
        Country selectedcountry = null;
        public LoginPage()
        {
            InitializeComponent();
            // Completed fires when the user confirms the entry from the keyboard, so this path
            // reaches the same validation as tapping the button.
            NumberField.Completed += (object sender, EventArgs e) =>
            {
                if(selectedcountry != null)
                {
                    // The handler ignores both arguments, so nulls are passed.
                    LoginBtn_Clicked(null,null);
                }
                else
                {
                    DisplayAlert("Alert!", "Select Country First", "OK!");
                }
            };
        }

        void LoginBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            if (selectedcountry == null)
            {
                DisplayAlert("Alert!", "Select Country First", "OK!");
            }
            else
            {
                // Trimming first keeps stray spaces out of the length check and the value sent to
                // the service.
                NumberField.Text = NumberField.Text.Trim();
                // The minimum length is the phone code plus the format pattern, e.g. a 3-character
                // code and a 9-character pattern require at least 12 characters.
                if (String.IsNullOrEmpty(NumberField.Text) || NumberField.Text.Length < (selectedcountry.PhoneCode.Length + selectedcountry.PhoneFormat.Length))
                {
                    Helpers.Helpers.AnimateEntry(NumberField);
                    numberHolder.HasError = true;
                    numberHolder.ErrorColor = Color.Red;
                    numberHolder.ErrorText = "Please Enter Valid Phone Number";
                    // The field is reset to the country's code, so the user retypes only the local
                    // part.
                    NumberField.Text = selectedcountry.PhoneCode;
                    NumberField.Focus();
                }
                else
                {
                    numberHolder.HasError = false;
                    AuthenticateUser(NumberField.Text);
                }
            }
           
        }

        /// <summary>
        /// Checks connectivity first and falls back to probing the service host on port 443 with a
        /// 5000 ms timeout; if both fail, the method returns with no message.
        /// </summary>
        async void AuthenticateUser(string phone)
        {
            bool isConnected = CrossConnectivity.Current.IsConnected;
            if (!isConnected)
            {
                isConnected = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
            }
            if (isConnected)
            {
                try
                {
                    // The button stays disabled while the request runs to block repeated
                    // submissions, and each branch below enables it again.
                    LoginBtn.IsEnabled = false;
                    UserDialogs.Instance.ShowLoading("Logging In ... ", MaskType.Black);
                    var response = await Services.Services.LoginServices(phone);
                    if (response != null && response.Status.Equals("success"))
                    {
                        SessionManager.setEmail(phone);
                        // The unit id and name are read from App.UserDetails, not from the
                        // response object.
                        SessionManager.setCompanyID(App.UserDetails.unit.unit_id);
                        SessionManager.setCompanyName(App.UserDetails.unit.unit_name);
                        PersistentStorage.Save("TokenRegistered", "No");
                        LoginBtn.IsEnabled = true;
                        MainMenuMasterPage mainMenu = new MainMenuMasterPage();
                        NavigationPage page = new NavigationPage(new BusListInfo());
                        MainMenuPage mainMenuPage = new MainMenuPage { Master = mainMenu, Detail = page };
                        UserDialogs.Instance.HideLoading();
                        // Replacing MainPage drops the login page, so Back cannot return to it.
                        Application.Current.MainPage = mainMenuPage;

                    }
                    else
                    {
                        LoginBtn.IsEnabled = true;
                        Helpers.Helpers.AnimateEntry(NumberField);
                        UserDialogs.Instance.HideLoading();
                        // On a non-success response the title and text come from App.UserDetails.
                        await DisplayAlert(App.UserDetails.Status, App.UserDetails.Message, "Ok");
                        NumberField.Focus();
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert(ServiceConstants.ApplicationName, ServiceConstants.DataErrorMessage, "OK");
                    LoginBtn.IsEnabled = true;
                    // The error is reported to App Center with context fields after the user has
                    // been told.
                    Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("AuthenticateUser()", "Login Exception.", ex.Message, "LoginPage"));
                }
            }
        }

        /// <summary>
        /// Builds an HTML email with app and device details and opens the platform composer. A
        /// device without email support raises FeatureNotSupportedException, which gets the same
        /// alert as any other failure.
        /// </summary>
        public async Task SendEmail()
        {
            try
            {
                var toAddress = new List<string>()
                {
                    "info@passenger-support.example",
                    "feedback@passenger-support.example"
                };


                var email = new EmailMessage()
                {
                    Subject = "Need Help for telleRio Passenger App",
                    Body = $"Type your message/issue here ...!" +
                    $"<br>" +
                    $"<br>" +
                    $"<b>App Information</b>" +
                    $"<br>" + $"App Version: { AppVersion.Text}" +
                    $"<br>" + $"Build Version: { AppInfo.BuildString}" +
                    $"<br>" +
                    $"<br>" +
                    $"<b>Device Information</b>" +
                    $"<br>" + $"Manufacturer: {Xamarin.Essentials.DeviceInfo.Manufacturer}" +
                    $"<br>" + $"Model: {Xamarin.Essentials.DeviceInfo.Model}" +
                    $"<br>" + $"Platform: {Xamarin.Essentials.DeviceInfo.Platform}" +
                    $"<br>" + $"OS Version: {Xamarin.Essentials.DeviceInfo.VersionString}" +
                    $"<br>" + $"Idiom: {Xamarin.Essentials.DeviceInfo.Idiom}" +
                    $"<br>" +
                    $"<br>" +
                    $"<i>Please note that the device information is being collected just to understand the issue.</i>",
                    To = toAddress,
                    BodyFormat = EmailBodyFormat.Html
                };
                await Email.ComposeAsync(email);
            }
            catch (FeatureNotSupportedException ex)
            {
                await DisplayAlert("Alert", "Email is not configured on this device.", "OK");
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("SendMail()", "School Selector Data Exception.", ex.Message, "LoginPage"));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "Email is not configured on this device.", "OK");
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("SendMail()", "School Selector Data Exception.", ex.Message, "LoginPage"));
            }
        }

        private async void DropDown_Menu_Clicked(object sender)
        {
            // A new popup is created on each tap; its FlowDirection matches the page so
            // right-to-left layouts carry over.
            var view = new CountryViews();
            view.FlowDirection = this.FlowDirection;
           
                // Removing before adding keeps the handler attached only once.
                view.Country_Selected -= Country_Selected;
                view.Country_Selected += Country_Selected;
           

            await PopupNavigation.Instance.PushAsync(view, true);


        }

        /// <summary>
        /// Sets up the number field for the chosen country: the code is prefilled and MaxLength
        /// equals code plus format length.
        /// </summary>
        void Country_Selected(Country country)
        {
            CountrySelector.Text = country.NativeName;
            CountrySelector.Image = country.Image;
            NumberField.Text = country.PhoneCode;
            // Only "Malaysia" allows one extra digit. With a 3-character code and a 9-character
            // pattern, MaxLength becomes 13 instead of 12, and the hint lists both forms.
            if (!country.NativeName.Equals("Malaysia"))
            {
                numberHolder.HelperText = "Hint: "+ country.PhoneCode + country.PhoneFormat;
                NumberField.MaxLength = (country.PhoneCode.Length + country.PhoneFormat.Length);
           
            }
            else
            {
                numberHolder.HelperText = "Hint: " + country.PhoneCode + country.PhoneFormat + " or " + country.PhoneCode + country.PhoneFormat + "1";
                NumberField.MaxLength = (country.PhoneCode.Length + country.PhoneFormat.Length)+1;
                
            }
            // This is stored last, after the field limits are set, so login never sees a country
            // whose limits were not applied.
            selectedcountry = country;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
        }

        async void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
           // Any failure inside SendEmail is handled there, so this await does not throw for
           // compose errors.
           await SendEmail();
        }

        
    }
}
