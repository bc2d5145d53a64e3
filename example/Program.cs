// Plays Android for the app: creates MainActivity with its launching intent (the notification type
// of the push that opened it, when one is given as the argument) and calls OnCreate, OnStart and
// OnResume. The console is the device: a line answers the dialog on screen; "pause" and "resume"
// send the app to the background and back; "push {json}" delivers a push; "quit" ends it.
using System;
using Android.App;
using Dorridex.Droid;
using Parse;
using Xamarin.Forms.Platform.Android;

var mainThread = Application.SynchronizationContext;
var instrumentation = new Instrumentation();
MainActivity activity = null;
DeviceScreen.Interactive = true;

mainThread.Send(_ =>
{
    activity = new MainActivity();
    if (args.Length > 0)
        activity.Intent.PutExtra(MainActivity.NotificationTypeExtra, int.Parse(args[0]));
    instrumentation.CallActivityOnCreate(activity, null);
    instrumentation.CallActivityOnStart(activity);
    instrumentation.CallActivityOnResume(activity);
}, null);

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (DeviceScreen.Answer(line))
        continue;
    if (line == "quit")
        break;
    if (line == "pause")
    {
        mainThread.Send(_ =>
        {
            instrumentation.CallActivityOnPause(activity);
            instrumentation.CallActivityOnStop(activity);
        }, null);
    }
    else if (line == "resume")
    {
        mainThread.Send(_ =>
        {
            instrumentation.CallActivityOnStart(activity);
            instrumentation.CallActivityOnResume(activity);
        }, null);
    }
    else if (line.StartsWith("push "))
    {
        var payload = line.Substring(5);
        mainThread.Post(_ => ParsePush.DeliverPush(payload), null);
    }
    else if (line.Length > 0)
    {
        Console.WriteLine("commands: pause, resume, push {json}, quit; or the answer to the dialog on screen");
    }
}

// No more input: what is still asked is cancelled.
DeviceScreen.Interactive = false;
while (DeviceScreen.Answer(null))
{
}
