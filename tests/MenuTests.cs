/*
 * Tests the flyout menu. Each test logs in a phone through Harness, picks a menu entry by id with
 * Choose, and checks what follows. The checks cover the page each entry opens, the ID card's
 * labels and barcodes read back from their images, the profile rows, and the sign-out prompt with
 * what storage keeps afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using belvaLio.Models;
using belvaLio.Pages;
using belvaLio.Pages.DataPages;
using belvaLio.Pages.MyIdCardPage;
using belvaLio.Pages.ProfilePage;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;
using static belvaLio.Tests.Harness;

namespace belvaLio.Tests
{
    public class MenuTests
    {
        internal static void Choose(App app, int id)
        {
            On(() =>
            {
                ((FlyoutPage)app.MainPage).IsPresented = true;
                // First throws if no menu entry has that id. The app is expected to react to the
                // selection; the first test checks that it closes the menu and clears
                // SelectedItem.
                MainMenuMasterPage.ListView.SelectedItem = MainMenuMasterPage.MenuItems.First(i => i.Id == id);
            });
        }

        // Reads the barcode image back as a scanner would.
        static string Decode(Page page, string name)
        {
            // The cast expects the view's source to be a stream, which here is the BMP the barcode
            // view renders.
            var source = (StreamImageSource)On(() => page.FindByName<ZXingBarcodeImageView>(name).Source);
            var bmp = new MemoryStream();
            source.Stream(CancellationToken.None).Result.CopyTo(bmp);
            var b = bmp.ToArray();
            // Width and height are read at offsets 18 and 22, inside the 40-byte info header that
            // follows the 14-byte file header.
            int w = BitConverter.ToInt32(b, 18), h = BitConverter.ToInt32(b, 22);
            var pixels = new byte[w * h * 4];
            // BMP rows are stored bottom-up from offset 54, so output row y comes from stored row
            // h-1-y. For example, with h = 3, row 0 is read at 54 + 2·w·4.
            for (int y = 0; y < h; y++)
                Array.Copy(b, 54 + (h - 1 - y) * w * 4, pixels, y * w * 4, w * 4);
            var reader = new BarcodeReaderGeneric { Options = { TryHarder = true, PureBarcode = true } };
            // TryHarder and PureBarcode suit a clean generated image. A failed read returns null
            // instead of throwing.
            return reader.Decode(new RGBLuminanceSource(pixels, w, h, RGBLuminanceSource.BitmapFormat.BGRA32))?.Text;
        }

        [Fact]
        public void Each_menu_item_opens_its_page_as_the_detail_and_closes_the_menu()
        {
            var app = Start("+60123456789");
            // Menu ids 0 to 3 open these pages. The card and profile titles are built from the
            // logged-in passenger's name.
            var pages = new (int Id, Type Type, string Title)[]
            {
                (0, typeof(BusListInfo), "Select Your Bus/Van"), (1, typeof(AttendanceTrack), "My Attendance Track"),
                (2, typeof(MyIdCardPage), "Aina Rahman's Card"), (3, typeof(Profile), "Aina Rahman's Profile")
            };
            foreach (var item in pages)
            {
                Choose(app, item.Id);
                var page = Detail(app);
                Assert.IsType(item.Type, page);
                Assert.Equal(item.Title, page.Title);
                // After each choice the flyout is closed, the selection is cleared, and the page's
                // title is printed as a "[page]" line.
                Assert.False(On(() => ((FlyoutPage)app.MainPage).IsPresented));
                Assert.Null(On(() => MainMenuMasterPage.ListView.SelectedItem));
                WaitForLine("[page] " + item.Title);
            }
        }

        [Fact]
        public void My_card_shows_the_passenger_and_barcodes_of_the_employee_id()
        {
            var app = Start("+60123456789");
            Choose(app, 2);
            var card = Detail(app);
            On(() =>
            {
                Assert.Equal("Aina Rahman", card.FindByName<Label>("userName").Text);
                Assert.Equal("EMP1001", card.FindByName<Label>("userid").Text);
                Assert.Equal("+60123456789", card.FindByName<Label>("phone").Text);
                Assert.Equal("Britera Shuttle KL", card.FindByName<Label>("company").Text);
            });
            // The QR code holds the employee id encoded as Base64 of its ASCII bytes, while the 1D
            // barcode holds the id as it is.
            Assert.Equal(Convert.ToBase64String(Encoding.ASCII.GetBytes("EMP1001")), Decode(card, "qrcode"));
            Assert.Equal("EMP1001", Decode(card, "barcode"));
            // The school image is the unit's logo, recognised by the name in its PNG text entry.
            Assert.True(BusListTests.Is(On(() => card.FindByName<Image>("school").Source), "unit1_logo"));
        }

        [Fact]
        public void Profile_lists_seven_rows_in_a_list_350_high()
        {
            var app = Start("+60123456789");
            Choose(app, 3);
            var profile = Detail(app);
            On(() =>
            {
                var list = profile.FindByName<ListView>("listView");
                // The four empty profile fields show "Not Available", the same text GetValidData
                // gives for an empty value.
                Assert.Equal(new[] { "EMP1001", "+60123456789", "Not Available", "Not Available", "Not Available", "Not Available", "Britera Shuttle KL" },
                    ((IEnumerable<ProfileListModel>)list.ItemsSource).Select(row => row.Value));
                Assert.Equal(350, list.HeightRequest);
            });
        }

        [Fact]
        public void Logout_asks_first_and_keeps_only_the_push_token_and_the_phone()
        {
            var app = Start("+60123456789");
            // The push token must be stored before sign-out so that the test can check it
            // survives.
            WaitFor(() => PersistentStorage.Load("token") != "");
            // The menu page disappears and appears again, as around a modal page or on resume.
            On(() =>
            {
                app.MainPage.SendDisappearing();
                app.MainPage.SendAppearing();
            });
            // Declining the alert leaves the user signed in. The finally block restores acceptance
            // even if the wait fails, so later tests still get their alerts accepted.
            Phone.Phone.AcceptAlerts = false;
            try
            {
                Choose(app, 4);
                WaitForLine("[alert] BRITERA Passenger: Are you sure want to sign out?");
            }
            finally
            {
                Phone.Phone.AcceptAlerts = true;
            }
            Assert.IsType<MainMenuPage>(On(() => app.MainPage));
            // Exactly one prompt line is allowed, so the disappearing and reappearing above must
            // not make the menu ask twice.
            Assert.Single(Phone.Phone.Lines, l => l.EndsWith("Are you sure want to sign out?"));
            Assert.NotEqual("", PersistentStorage.Load("SessionDetail"));

            Choose(app, 4);
            WaitFor(() => app.MainPage is LoginPage);
            // Sign-out clears the session and company id but keeps the phone number under "Email"
            // and the push token.
            Assert.Equal("", PersistentStorage.Load("SessionDetail"));
            Assert.Equal("", PersistentStorage.Load("CompanyID"));
            Assert.Equal("+60123456789", PersistentStorage.Load("Email"));
            Assert.StartsWith("push-", PersistentStorage.Load("token"));

            // A new start in the same process (statics kept, as Android may do) shows the login page.
            var again = Phone.Phone.Start(Url);
            Assert.IsType<LoginPage>(On(() => again.MainPage));
        }
    }
}
