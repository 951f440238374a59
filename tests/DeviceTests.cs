/*
 * Checks how the app reacts to device events, namely network loss and return, a push token and a
 * notification, through the Harness phone and test service. It also checks the contract of
 * HttpServices.GetData: exactly one OnDataReceive report per call, online or offline.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using belvaLio.Common;
using belvaLio.Models;
using belvaLio.Services;
using Xamarin.Forms;
using Xunit;
using static belvaLio.Tests.Harness;

namespace belvaLio.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Takes the latest toast whose message contains the text and returns its background as an
        /// ARGB int, or null if the toast has no colour. The cast expects UserDialogs.Instance to
        /// be that implementation class.
        /// </summary>
        static int? ToastColor(string text) => ((UserDialogsImplementation)UserDialogs.Instance).Showing.Last(t => t.Message.Contains(text)).BackgroundColor?.ToArgb();

        [Fact]
        public void Network_off_shows_the_offline_toast_and_on_again_the_connected_one()
        {
            var app = Start("+60123456789");
            // The page is marked busy first, so the test can show that going offline clears the
            // busy state.
            On(() => app.MainPage.IsBusy = true);
            On(() => Network(false));
            WaitForLine("[toast] No Internet, App is working in offline mode.");
            Assert.False(On(() => app.MainPage.IsBusy));
            // The offline toast is red (255, 0, 0); the reconnected toast is green (0, 128, 0).
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), ToastColor("No Internet"));

            On(() => Network(true));
            WaitForLine("[toast] Internet Connected.");
            Assert.Equal(System.Drawing.Color.FromArgb(0, 128, 0).ToArgb(), ToastColor("Internet Connected."));
        }

        [Fact]
        public void A_push_token_is_stored_and_a_notification_shows_an_alert()
        {
            Start();
            // The token is awaited by its "push-" prefix and must also be stored under the "token"
            // key.
            WaitFor(() => App.DeviceToken.StartsWith("push-"));
            Assert.Equal(App.DeviceToken, PersistentStorage.Load("token"));
            On(() => MessagingCenter.Send(new Notification { Title = "Trip", Message = "B-01 is arriving" }, "NotificationData"));
            WaitForLine("[alert] Trip: B-01 is arriving");
        }

        [Fact]
        public async Task GetData_reports_once_with_the_reply_or_offline_with_none()
        {
            Start();
            var service = new HttpServices();
            var replies = new List<(HttpResponseMessage Response, string Message)>();
            service.OnDataReceive += (sender, response, message) => replies.Add((response, message));
            var fields = new Dictionary<string, string> { { "unit_id", "2" } };
            await service.GetData(ServiceConstants.mainURL + "/employee_stop_list", fields, HttpMethod.Post);
            // Assert.Single fails on zero or repeated reports, so each GetData call must report
            // exactly once.
            var reply = Assert.Single(replies);
            Assert.Contains("\"stop_list\"", await reply.Response.Content.ReadAsStringAsync());
            Assert.Equal("OK", reply.Message);

            replies.Clear();
            On(() => Network(false));
            await service.GetData(ServiceConstants.mainURL + "/employee_stop_list", fields, HttpMethod.Post);
            reply = Assert.Single(replies);
            // Offline, the call raises no error: it reports a null response together with the
            // no-connection message.
            Assert.Null(reply.Response);
            Assert.Equal("You don't have internet connection. Connect the internet to continue.", reply.Message);
        }
    }
}
