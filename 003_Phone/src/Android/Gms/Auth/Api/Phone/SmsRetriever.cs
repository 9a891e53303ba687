/*
 * Exposes a Java class to .NET through JNI as three string constants and two static GetClient
 * overloads. Each overload passes an Activity or Context handle to the Java getClient method and
 * wraps the returned reference as an SmsRetrieverClient. Every JNI lookup goes through the shared
 * _members table, which the static constructor fills before any member can run.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Auth.Api.Phone
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']"
	[global::Android.Runtime.Register ("com/google/android/gms/auth/api/phone/SmsRetriever", DoNotGenerateAcw=true)]
	public sealed class SmsRetriever : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']/field[@name='EXTRA_SMS_MESSAGE']"
		[Register ("EXTRA_SMS_MESSAGE")]
		public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']/field[@name='SEND_PERMISSION']"
		[Register ("SEND_PERMISSION")]
		public const string SendPermission = "com.google.android.gms.auth.api.phone.permission.SEND";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']/field[@name='SMS_RETRIEVED_ACTION']"
		[Register ("SMS_RETRIEVED_ACTION")]
		public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";

		/// <summary>
		/// Per-type JNI method and class lookup table, assigned once in the static constructor and
		/// read by every property and method below.
		/// </summary>
		static readonly JniPeerMembers _members;

		/// <summary>
		/// Raw JNI handle of the bound Java class, read from _members rather than looked up again.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the same Java class handle as class_ref, so the base object knows which Java
		/// class this wrapper binds.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference; transfer says whether the new wrapper takes over the
		/// handle or leaves it with the caller.
		/// </summary>
		internal SmsRetriever (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']/method[@name='getClient' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("getClient", "(Landroid/app/Activity;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;", "")]
		public static unsafe global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient? GetClient (global::Android.App.Activity? activity)
		{
			// The key joins the Java method name with its JNI signature, and the signature selects
			// the Activity overload of getClient.
			const string __id = "getClient.(Landroid/app/Activity;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;";
			try {
				// A single argument slot on the stack, so the call needs no heap allocation for
				// its arguments.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null activity is sent as IntPtr.Zero, which Java receives as null.
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : activity.Handle);
				// Calls the static Java method and gets back a local reference to the result.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// TransferLocalRef gives the local reference to the new wrapper, so the caller
				// never deletes it separately.
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed activity reachable until the Java call has returned, so its
				// handle stays valid during the call.
				GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetriever']/method[@name='getClient' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("getClient", "(Landroid/content/Context;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;", "")]
		public static unsafe global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient? GetClient (global::Android.Content.Context? context)
		{
			const string __id = "getClient.(Landroid/content/Context;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Same null handling as the Activity overload; the id picks the Context signature.
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : context.Handle);
				// Same static call as the Activity overload, resolved through the Context
				// signature.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps context alive through the native call, as in the Activity overload.
				GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Runs before the first member access, so _members is set before any property or GetClient
		/// uses it.
		/// </summary>
		static SmsRetriever ()
		{
			_members = new XAPeerMembers ("com/google/android/gms/auth/api/phone/SmsRetriever", typeof (SmsRetriever));
		}
	}
}
