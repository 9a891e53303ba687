// Stand-in: the host's part of Android. It starts the app on the stand-in device (launcher activity:
// OnCreate, OnResume) and then reads console lines, each one thing the page, the user or the phone does
// (see ../../shared/DESIGN.md, "The device console"). What the device shows is printed, one line each.
using System.Globalization;
using System.Reflection;
using StandIn;

Phone.Launch(Assembly.Load("App.Platform.Android"));

while (Console.ReadLine() is { } line)
{
    line = line.Trim();
    var space = line.IndexOf(' ');
    var (command, argument) = space < 0 ? (line, string.Empty) : (line[..space], line[(space + 1)..].Trim());
    try
    {
        switch (command)
        {
            case "":
                break;
            case var _ when line.StartsWith('{'):
                _ = Phone.PostMessage(line);
                break;
            case "back":
                Phone.Back();
                break;
            case "pause":
                Phone.Pause();
                break;
            case "resume":
                Phone.Resume();
                break;
            case "open":
                Phone.OpenUri(argument);
                break;
            case "link":
                Phone.Link(argument);
                break;
            case "keyboard":
                Phone.Keyboard(int.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "tap":
                if (!Phone.Tap(int.Parse(argument, CultureInfo.InvariantCulture))) Device.Print("device", $"no notification {argument}");
                break;
            case "push":
                Messaging.Push(argument);
                break;
            case "newtoken":
                Messaging.NewToken();
                break;
            case "sms":
                if (!Phone.Sms(argument)) Device.Print("device", "no app listens for SMS");
                break;
            case "boot":
                Phone.Broadcast("android.intent.action.BOOT_COMPLETED");
                break;
            case "replaced":
                Phone.Broadcast("android.intent.action.MY_PACKAGE_REPLACED");
                break;
            case "grant" or "revoke":
                Device.SetGrant(argument, command == "grant");
                break;
            case "set":
                var parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Device.Set(parts[0], parts[1] == "on");
                break;
            case "location":
                var fix = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                Device.SetLocation(fix[0], fix[1], fix.Length > 2 ? (float)fix[2] : 10f);
                break;
            case "auth":
                if (!Device.Answer(argument)) Device.Print("device", "no prompt is open");
                break;
            case "quit":
                return;
            default:
                Device.Print("device", $"unknown command: {command}");
                break;
        }
    }
    catch (Exception exception) when (exception is FormatException or IndexOutOfRangeException or InvalidOperationException or ArgumentException or System.Text.Json.JsonException or Android.Content.ActivityNotFoundException)
    {
        Device.Print("device", exception.Message);
    }
}
