/*
 * Binds an abstract Java client class to .NET in both directions. Calls from .NET on a
 * Java-created instance go through SmsRetrieverClientInvoker, which invokes the Java methods by
 * name and signature and wraps the returned Task. Calls from Java into a managed subclass go
 * through the Get...Handler methods, which build and cache one delegate per method. That
 * delegate's n_ function finds the managed object for the Java receiver and calls its override.
 * Each of the two classes keeps its own _members table, built in its static constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Auth.Api.Phone
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetrieverClient']"
	[global::Android.Runtime.Register ("com/google/android/gms/auth/api/phone/SmsRetrieverClient", DoNotGenerateAcw=true)]
	public abstract class SmsRetrieverClient : global::Android.Gms.Common.Apis.GoogleApi {
		/// <summary>
		/// Lookup table for the abstract type, shared by its class handle and threshold properties.
		/// </summary>
		static readonly JniPeerMembers _members;

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Protected so only subclasses, including the invoker, can wrap a Java reference.
		/// </summary>
		protected SmsRetrieverClient (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Cached Java-to-managed delegate for startSmsRetriever; null until the handler is first
		/// requested.
		/// </summary>
		static Delegate? cb_startSmsRetriever;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetrieverClient']/method[@name='startSmsRetriever' and count(parameter)=0]"
		[Register ("startSmsRetriever", "()Lcom/google/android/gms/tasks/Task;", "GetStartSmsRetrieverHandler")]
		public abstract unsafe global::Android.Gms.Tasks.Task? StartSmsRetriever ();

#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute above, so the runtime finds it by that name when it
		/// binds the native method; the delegate is created once and reused.
		/// </summary>
		static Delegate GetStartSmsRetrieverHandler ()
		{
			if (cb_startSmsRetriever == null)
				cb_startSmsRetriever = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_StartSmsRetriever);
			return cb_startSmsRetriever;
		}

		/// <summary>
		/// Entry point when Java calls startSmsRetriever on a managed subclass.
		/// </summary>
		static IntPtr n_StartSmsRetriever (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because the receiver reference belongs to the Java caller; the lookup
			// is assumed to find a managed object.
			global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Converts the managed Task into a new local reference for Java to own.
			return JNIEnv.ToLocalJniHandle (__this.StartSmsRetriever ());
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached delegate for startSmsUserConsent, filled lazily like cb_startSmsRetriever.
		/// </summary>
		static Delegate? cb_startSmsUserConsent_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetrieverClient']/method[@name='startSmsUserConsent' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("startSmsUserConsent", "(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;", "GetStartSmsUserConsent_Ljava_lang_String_Handler")]
		public abstract unsafe global::Android.Gms.Tasks.Task? StartSmsUserConsent (string p0);

#pragma warning disable 0169
		/// <summary>
		/// Same lazy create-and-cache pattern as GetStartSmsRetrieverHandler, with a delegate type
		/// that takes one extra object argument.
		/// </summary>
		static Delegate GetStartSmsUserConsent_Ljava_lang_String_Handler ()
		{
			if (cb_startSmsUserConsent_Ljava_lang_String_ == null)
				cb_startSmsUserConsent_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_StartSmsUserConsent_Ljava_lang_String_);
			return cb_startSmsUserConsent_Ljava_lang_String_;
		}

		static IntPtr n_StartSmsUserConsent_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Auth.Api.Phone.SmsRetrieverClient> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Copies the Java string into a managed string without taking over the caller's
			// reference.
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// The null-forgiving operator passes a possibly null string straight to the override.
			return JNIEnv.ToLocalJniHandle (__this.StartSmsUserConsent (p0!));
		}
#pragma warning restore 0169

		static SmsRetrieverClient ()
		{
			_members = new XAPeerMembers ("com/google/android/gms/auth/api/phone/SmsRetrieverClient", typeof (SmsRetrieverClient));
		}
	}

	/// <summary>
	/// Registered under the same Java class name as the abstract type, so a Java object of that
	/// type can be wrapped by this concrete class.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/gms/auth/api/phone/SmsRetrieverClient", DoNotGenerateAcw=true)]
	internal class SmsRetrieverClientInvoker : SmsRetrieverClient {
		/// <summary>
		/// Keyed to the invoker type, so ThresholdType reports the invoker rather than the abstract
		/// base.
		/// </summary>
		static readonly JniPeerMembers _members;

		public SmsRetrieverClientInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetrieverClient']/method[@name='startSmsRetriever' and count(parameter)=0]"
		[Register ("startSmsRetriever", "()Lcom/google/android/gms/tasks/Task;", "GetStartSmsRetrieverHandler")]
		public override unsafe global::Android.Gms.Tasks.Task? StartSmsRetriever ()
		{
			// No parameters, so the argument pointer is null; the Java side dispatches to the
			// object's own implementation.
			var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("startSmsRetriever.()Lcom/google/android/gms/tasks/Task;", this, null);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.auth.api.phone']/class[@name='SmsRetrieverClient']/method[@name='startSmsUserConsent' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("startSmsUserConsent", "(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;", "GetStartSmsUserConsent_Ljava_lang_String_Handler")]
		public override unsafe global::Android.Gms.Tasks.Task? StartSmsUserConsent (string p0)
		{
			// Creates a local Java string reference that must be deleted after the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("startSmsUserConsent.(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs even if the call throws, so each call releases its local string reference.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Builds the invoker's own table under the shared Java class name.
		/// </summary>
		static SmsRetrieverClientInvoker ()
		{
			_members = new XAPeerMembers ("com/google/android/gms/auth/api/phone/SmsRetrieverClient", typeof (SmsRetrieverClientInvoker));
		}
	}
}
