/*
 * Sends one HTTP request and reports the outcome only through the OnDataReceive event, not a
 * return value. GetData checks connectivity, builds the request with an optional form-encoded
 * body, sends it and raises the event with the response and its reason phrase. Any exception is
 * recorded with App Center Crashes and reported through the event with a null response and the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Microsoft.AppCenter.Crashes;
using belvaLio.Helpers;

namespace belvaLio.Services
{
    public class HttpServices
    {
        public event DataReceive OnDataReceive;

        public delegate void DataReceive(HttpServices sender,
                                          HttpResponseMessage response,
                                          String message);

        public async Task GetData(String url,
                                 Dictionary<String, String> parameters,
                                 HttpMethod method)
        {
            HttpResponseMessage response = null;
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    // The response is still null here, so subscribers get a null response with
                    // this message.
                    OnDataReceive?.Invoke(this, response, "You don't have internet connection. Connect the internet to continue.");

                    return;
                }

                HttpClient client = new HttpClient();

                HttpRequestMessage request = new HttpRequestMessage(method, url);

                if (parameters != null)
                {
                    var content = new FormUrlEncodedContent(parameters);

                    request.Content = content;
                }

                response = await client.SendAsync(request);

                // Error status codes arrive here too, so subscribers must check the status.
                OnDataReceive?.Invoke(this, response, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("GetData()",
                                                                              ex.Message, "Web Service Exception", "HttpServices"));

                OnDataReceive?.Invoke(this, null, ex.Message);
            }
        }
    }
}
