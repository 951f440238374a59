/*
 * Shows the signed-in user's ID card from App.UserDetails: the labels and unit logo come first,
 * then a QR code and a barcode are built from the employee id.
 */
using belvaLio.Common;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace belvaLio.Pages.MyIdCardPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyIdCardPage : ContentPage
    {
        public MyIdCardPage()
        {
            InitializeComponent();
            LoadCard();
            // The QR code holds the Base64 of the id's ASCII bytes, with non-ASCII characters
            // turned into '?'. For example, "A1" becomes "QTE=". The barcode gets the raw id.
            byte[] result = Encoding.ASCII.GetBytes(App.UserDetails.passenger.employee_id);
            string toBase64 = Convert.ToBase64String(result);
            qrcode.BarcodeValue = toBase64;
            barcode.BarcodeValue = App.UserDetails.passenger.employee_id;
        }

        private void LoadCard()
        {
            userName.Text = App.UserDetails.passenger.name;
            userid.Text = App.UserDetails.passenger.employee_id;
            phone.Text = App.UserDetails.passenger.phone;
            // The logo URL is the base URL plus the unit's logo name. The cached copy is kept for
            // one day.
            school.Source = new UriImageSource()
            {
                Uri = new Uri(ServiceConstants.userphotoURL + App.UserDetails.unit.logo),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(1, 0, 0, 0),
            };
            company.Text = App.UserDetails.unit.unit_name;
        }
    }
}
