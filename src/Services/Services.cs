/*
 * Wraps each backend call in a static async method that posts form-encoded fields to a path under
 * ServiceConstants.mainURL and returns the reply as a raw string or a parsed model. Every method
 * takes the same path: check connectivity, post with a 10-second timeout, read the body as a
 * string, and return null when there is no connection, the body is empty, or any exception occurs.
 * Exceptions are reported to App Center Crashes. LoginServices fills App.UserDetails, which
 * BusListServices and BusStopsServices read, so a login has to come first. StopsServices and
 * AttendancePointsServices also save the raw reply to PersistentStorage.
 */
#region Namespace
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using belvaLio.Common;
using System.Threading;
using belvaLio.Manager;
using Xamarin.Forms;
using System.Collections.Generic;
using belvaLio.Models;
using belvaLio.Helpers;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions.Abstractions;
#endregion


namespace belvaLio.Services
{
	public static class Services
	{
		/// <summary>
		/// Sends the phone number together with the identifier from the platform's IDevice service.
		/// The parsed model is returned whatever its Status is, so callers must check Status
		/// themselves.
		/// </summary>
		public static async Task<LoginModel> LoginServices(string phone)
		{
			// The reachability probe runs only when IsConnected is false. It tries
			// ServiceConstants.RemoteHost on port 443 with a 5000 ms timeout, and the call goes
			// ahead if the host answers.
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"phone", phone },
					{"uuid", DependencyService.Get<IDevice>().GetIdentifier() }
				});
					// A timeout surfaces as an exception, so the catch below turns a slow server
					// into a null result.
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/passenger_login", postData);
					// The HTTP status code is not checked, so a non-success reply that has a body
					// is handled the same way as a normal reply.
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					// The raw reply is stored as the session only once it has parsed with the
					// success status, so an error reply never becomes the session.
					App.UserDetails = JsonConvert.DeserializeObject<LoginModel>(content);
					if (App.UserDetails.Status.Equals("success"))
						SessionManager.setSessionDetail(content);
					return App.UserDetails;
				}
				catch (Exception ex)
				{
					// The first argument names the method and its parameter types so the report
					// can be traced back to this call.
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary(nameof(LoginServices) + "(string)", ex.Message, "Login User Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the body unparsed, leaving deserialization to the caller. A null means no
		/// connection, an empty body or an error.
		/// </summary>
		public static async Task<string> BusListServices(string unit_id)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					// Reads the passenger id from App.UserDetails. Without a prior login this line
					// throws, and the catch returns null.
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"unit_id", unit_id },
					{"employee_id", App.UserDetails.passenger.id }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/employee_bus_list_v1", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					return content;
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary(nameof(BusListServices) + "(string)", ex.Message, "Bus List Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Needs only the bus id and reads no session state, so it works without App.UserDetails.
		/// </summary>
		public static async Task<BusTrackModel> BusTrackingServices(string bus_id)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"bus_id", bus_id }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/bus_track", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					return JsonConvert.DeserializeObject<BusTrackModel>(content);
				}
				catch (Exception ex)
				{
					// The method name here is a literal, not nameof, so it will not follow a
					// rename of the method.
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("BusTrackServices(string)", ex.Message, "Bus Track Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Combines the given bus id with the unit id of the logged-in user taken from
		/// App.UserDetails.
		/// </summary>
		public static async Task<BusStopsModel> BusStopsServices(string bus_id)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					// If App.UserDetails or its unit is null, this throws, and the catch returns
					// null.
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"bus_id", bus_id },
					{"unit_id", App.UserDetails.unit.unit_id }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/bus_stops", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					return JsonConvert.DeserializeObject<BusStopsModel>(content);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary(nameof(BusStopsServices) + "(string)", ex.Message, "Bus Stops Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike BusListServices, the unit id comes only from the parameter, not from the session.
		/// </summary>
		public static async Task<StopListModel> StopsServices(string unit_id)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"unit_id", unit_id }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/employee_stop_list", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					// The raw JSON is stored under "StopList" before parsing, so the stored copy
					// is kept even if deserialization then throws.
					PersistentStorage.Save("StopList", content);
					return JsonConvert.DeserializeObject<StopListModel>(content);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary(nameof(StopsServices) + "(string)", ex.Message, "Stps Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// The date string is passed to the server unchanged, so the caller sets its format.
		/// </summary>
		public static async Task<EmployeeTrackModel> AttendancePointsServices(string employee_id, string date)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{"employee_id", employee_id },
					{"date", date }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/employee_track", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					// Saves the raw reply under "EmployeeTrack" before parsing, in the same order
					// as StopsServices.
					PersistentStorage.Save("EmployeeTrack", content);
					return JsonConvert.DeserializeObject<EmployeeTrackModel>(content);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("EmployeeTrackServices(string,string)", ex.Message, "Employee Track Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}
        
        /// <summary>
        /// Posts employee_id, bus_id and status to /favorites_bus. The status value is passed
        /// through unchanged from the caller.
        /// </summary>
        public static async Task<Response> AddtoFav(string bus_id, string employee_id, string status)
		{
			bool connection = CrossConnectivity.Current.IsConnected;

			if (!connection)
			{
				connection = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
			}
			if (connection)
			{
				try
				{
					var postData = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{ "employee_id", employee_id },
					{ "bus_id", bus_id },
					{ "status", status }
				});
					var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
					HttpResponseMessage response = await http.PostAsync(ServiceConstants.mainURL + "/favorites_bus", postData);
					var content = await response.Content.ReadAsStringAsync();

					if (string.IsNullOrEmpty(content))
					{
						return null;
					}

					return JsonConvert.DeserializeObject<EmployeeTrackModel>(content);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary(nameof(AddtoFav) + "(string,string,string)", ex.Message, "Employee Track Service Exception", "Services"));
					return null;
				}
			}

			return null;
		}
	}
}
