using System;
using System.IO;
using Android.Content;
using Android.OS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViewNi.Tests;

// The stand-in device that all tests share, since Logger initializes once per process.
static class Device
{
    public static readonly string Storage = Directory.CreateTempSubdirectory().FullName;
    public static readonly string TodayLog = Path.Combine(Storage, "Download", "ViewNiLogs", $"app-{DateTime.Now:yyyyMMdd}.log");

    static Device() => Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(Storage);

    // Boots the app at this API level, as the system does; MainActivity starts the Logger.
    public static Context Boot(BuildVersionCodes api)
    {
        Build.VERSION.SdkInt = api;
        var app = new Context();
        new BootReceiver().OnReceive(app, new Intent(Intent.ActionBootCompleted));
        return app;
    }

    // What the log gains, appended, while the action runs.
    public static string Added(Action action)
    {
        var before = Read();
        action();
        var after = Read();
        Assert.StartsWith(before, after);
        return after[before.Length..];
    }

    static string Read() => File.Exists(TodayLog) ? File.ReadAllText(TodayLog) : "";
}
