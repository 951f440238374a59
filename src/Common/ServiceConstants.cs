/*
 * Holds app-wide settings as static members: server endpoints built by joining a shared base
 * address, image upload folders, user-facing error text, notification hub settings, and map,
 * licence and analytics keys for each platform.
 */
using System;

namespace belvaLio.Common
{
	public class ServiceConstants
	{
		public static string ApplicationName = "BRITERA Passenger";
		/// <summary>
		/// Read only while the static fields initialise, so both mainURL and FCMURL move together
		/// when this changes.
		/// </summary>
		private static string baseURL = "https://cloud.transitportal.example/fleet/api/";

		public static string mainURL = baseURL + "index.php?admin";
        public static string mainImageURL = "https://cloud.transitportal.example/fleet/uploads/";

        /// <summary>
        /// Folder names are appended to mainImageURL here, but the student and staff entries below
        /// stay relative paths without that prefix.
        /// </summary>
        public static string userphotoURL = mainImageURL + "business_unit_image/";
		public static string driverphotoURL = mainImageURL + "driver_image/";
		public static string companyphotoURL = mainImageURL + "company_image/";
		public static string studentphotoURL = "uploads/student_image/";
		public static string staffphotoURL = "uploads/employee_image/";
		public static string attendantphotoURL = mainImageURL + "attendant_image/";

		public static string RemoteHost = "cloud.transitportal.example";

		/// <summary>
		/// Both messages currently carry identical text.
		/// </summary>
		public static readonly string ErrorMessage = "There might be issue with your internet connection or server not responding. Please check your internet first and try again.";
		public static readonly string DataErrorMessage = "There might be issue with your internet connection or server not responding. Please check your internet first and try again.";

		public static string FCMURL = baseURL + "index.php?Fcm/admin_fcm_register_v2";

		public const string ConnectionString = "Endpoint=sb://passenger-notify.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
		public const string NotificationHubPath = "BRITERA Passenger";

		public const string AndroidMapKey = "YOUR_ANDROID_MAP_KEY";

		public const string AppleMapKey = "YOUR_APPLE_MAP_KEY";

		/// <summary>
		/// Formatted on each read, so the end year follows the local clock rather than a value
		/// fixed at startup.
		/// </summary>
		public static string CopyrightText
		{
			get
			{
				return string.Format(@"Copyright © Evmemex 2010 - {0}. All rights reserved.", DateTime.Now.Year);
			}
		}
		public static readonly string SyncfusionLicenseKey = "YOUR_SYNCFUSION_LICENSE_KEY";
		public static readonly string AppCenterKey_ios = "YOUR_APPCENTER_IOS_KEY";
		public static readonly string AppCenterKey_android = "YOUR_APPCENTER_ANDROID_KEY";
	}
}
