/*
 * Boots the stub device at an API level and checks what Logger appends to today's log. At API 29
 * lines reach the file through MediaStore, and the reported path is relative to storage. At 28
 * they are written straight to the file, and the reported path is the full one. Unhandled and
 * unobserved task exceptions must show up as ERROR entries.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xunit;

namespace ViewNi.Tests;

public class LoggerTests
{
    [Fact]
    public void From_Android_10_lines_go_in_order_through_MediaStore()
    {
        Device.Boot(BuildVersionCodes.Q);
        var added = Device.Added(() => { Logger.Info("one"); Logger.Warn("two"); Logger.Error("three"); });
        // Each line must read as two non-space fields, then the bracketed level, then the message,
        // in call order.
        Assert.Matches(@"^\S+ \S+ \[INFO\] one\r?\n\S+ \S+ \[WARN\] two\r?\n\S+ \S+ \[ERROR\] three\r?\n$", added);
        Assert.Equal("Download/ViewNiLogs/" + Path.GetFileName(Device.TodayLog), Logger.GetCurrentLogPath());
        Assert.True(Logger.CurrentLogExists());
    }

    [Fact]
    public void Before_Android_10_lines_go_to_the_file_in_Download()
    {
        Device.Boot((BuildVersionCodes)28);
        var added = Device.Added(() => Logger.Info("file"));
        Assert.EndsWith("[INFO] file" + System.Environment.NewLine, added);
        Assert.Equal(Device.TodayLog, Logger.GetCurrentLogPath());
    }

    [Fact]
    public void Unhandled_and_unobserved_exceptions_are_logged_as_errors()
    {
        var app = Device.Boot(BuildVersionCodes.Q);
        var added = Device.Added(() =>
        {
            // The stub's StartActivity passes the exception to UnhandledExceptionRaiser before
            // rethrowing, so Logger can record it and the exception still arrives here.
            Assert.Throws<InvalidOperationException>(() => app.StartActivity(new Intent(app, typeof(CrashingActivity))));
            LeaveFaultedTask();
            // The faulted task is never observed, because ContinueWith does not observe it, so
            // collecting it and running finalizers raises TaskScheduler.UnobservedTaskException.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        });
        Assert.Contains("[ERROR] [UnhandledException]\nSystem.InvalidOperationException: crashed", added);
        Assert.Contains("[ERROR] [UnobservedTaskException]\nSystem.AggregateException", added);
        Assert.Contains("TimeoutException: task failed", added);
    }

    /// <summary>
    /// NoInlining keeps the task reference in its own frame, so nothing in this method still holds
    /// it when GC.Collect runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void LeaveFaultedTask() => Task.Run(() => throw new TimeoutException("task failed")).ContinueWith(_ => { }).Wait();

    class CrashingActivity : Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState) => throw new InvalidOperationException("crashed");
    }
}
