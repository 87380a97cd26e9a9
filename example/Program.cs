// Plays the Android system's part for ViewNi on the stand-in device of stubs/: its storage is the folder
// given first, its API level the one given second (29 when left out). It delivers BOOT_COMPLETED to
// BootReceiver, then prints where today's log is and whether it exists.
using System;
using Android.Content;
using ViewNi;

Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(args[0]);
Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)(args.Length > 1 ? int.Parse(args[1]) : 29);
new BootReceiver().OnReceive(new Context(), new Intent(Intent.ActionBootCompleted));
Console.WriteLine(Logger.GetCurrentLogPath());
Console.WriteLine(Logger.CurrentLogExists());
