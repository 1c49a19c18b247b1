/*
 * Turns a small set of status keys into short Android toasts, and also shows a fixed no-connection
 * toast. Callers pass an Activity as the toast context.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views; 
using Android.Widget;
using Android.OS;

namespace ApprovalAppNS.cynelor.Helpers
{
	public class ToastHelper {
		public const string NOT_CHECKED = "ToastHelper.NOT_CHECKED";
		public const string PARSE_ERROR = "ToastHelper.PARSE_ERROR";

		public const string OK = "ToastHelper.OK";

		/// <summary>
		/// Any message other than the three constants matches no case and shows nothing, including
		/// an empty string, so passing an empty status does nothing.
		/// </summary>
		public static void ShowOutputMessage (Activity activity, string message) {
			switch (message) {
			case NOT_CHECKED:
				Toast.MakeText (activity, Resource.String.notChecked, ToastLength.Short).Show ();
				break;

			case PARSE_ERROR:
				Toast.MakeText (activity, Resource.String.parseError, ToastLength.Short).Show ();
				break;

			case OK:
				Toast.MakeText (activity, Resource.String.actionOK, ToastLength.Long).Show ();
				break;
			}
		}

		public static void ShowNoInternetConnection (Activity activity) {
			Toast.MakeText (activity, Resource.String.noInternetConnection, ToastLength.Long).Show ();
		}
	}
}
