/*
 * Gets a file name for an Android URI, defaulting to the application context.
 */
using System;
using Android.Content;
using AndroidX.DocumentFile.Provider;
using Xamarin.Essentials;

namespace Garsania.Android.Platform
{
	public static class UriHelper
    {
		public static string ResolveFileName(global::Android.Net.Uri uri, Context context = null)
		{
            if (context == null)
            {
                context = global::Android.App.Application.Context;
            }

            if (global::Android.Provider.DocumentsContract.IsDocumentUri(context, uri))
            {
                // Document provider URIs report their name through DocumentFile. Other URIs use
                // the last path segment, so a path ending in files/report.pdf gives report.pdf.
                var documentFile = DocumentFile.FromSingleUri(context, uri);
                return documentFile.Name;
            }

			return uri.LastPathSegment;
		}
	}
}
