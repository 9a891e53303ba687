/*
 * Handles the SMS Retriever broadcast. It reads the message text from the intent extras and passes
 * the first run of six digits to the shared SmsService, which completes every pending code request
 * with it.
 */
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies;
using App.Platform.Android.Features.Sms.Services;
using App.Platform.Android.Utilities.Background.Components.Extensions;

namespace App.Platform.Android.Features.Sms.Handlers;

[BroadcastReceiver(Exported = true, Permission = SmsRetriever.SendPermission), IntentFilter([SmsRetriever.SmsRetrievedAction])]
internal sealed class SmsCodeReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        
        // Try
        Native.TryInvoke(() =>
        {

            // Stores the application context in InstanceProvider before anything in the process
            // resolves a Context.
            context.RegisterInstance();

            const string regex = "[0-9]{6}";
            var message = intent?.Extras?.GetString(SmsRetriever.ExtraSmsMessage) ?? string.Empty;
            // Finds the first six consecutive digits anywhere in the text, so "Code 1234567"
            // yields "123456".
            var match = Regex.Match(message, regex);
            if (match.Success)
            {
                var smsService = Dependency.Resolve<SmsService>();
                smsService.OnCodeReceived(match.Value);
            }

        });
        
    }
}
