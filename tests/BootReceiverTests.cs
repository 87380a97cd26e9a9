/*
 * Checks what BootReceiver does on the stub device. For either boot action it must start
 * MainActivity with NewTask and ClearTop, and that start appends an INFO line to today's log. A
 * null context or intent must change neither the log nor standard error. A StartActivity that
 * throws must end as an E/BootReceiver line on standard error instead of escaping OnReceive.
 */
using System;
using System.IO;
using Android.Content;
using Xunit;

namespace ViewNi.Tests;

public class BootReceiverTests
{
    [Theory]
    [InlineData(Intent.ActionBootCompleted)]
    [InlineData(Intent.ActionLockedBootCompleted)]
    public void Boot_starts_MainActivity_which_logs_its_start(string action)
    {
        var context = new RecordingContext();
        // Added returns only the text appended during this call, so lines that earlier tests left
        // in the shared log don't affect the assertion.
        var added = Device.Added(() => new BootReceiver().OnReceive(context, new Intent(action)));
        Assert.Equal(ActivityFlags.NewTask | ActivityFlags.ClearTop, context.Started!.Flags);
        Assert.EndsWith("[INFO] MainActivity started" + System.Environment.NewLine, added);
    }

    [Fact]
    public void Missing_arguments_do_nothing_and_a_failed_start_is_logged_not_thrown()
    {
        var stderr = Console.Error;
        var errors = new StringWriter();
        // Standard error is swapped for a StringWriter so the stub Log's E/ lines can be read; the
        // finally block puts the old writer back.
        Console.SetError(errors);
        try
        {
            var context = new RecordingContext();
            var added = Device.Added(() =>
            {
                new BootReceiver().OnReceive(null, new Intent(Intent.ActionBootCompleted));
                new BootReceiver().OnReceive(context, null);
            });
            Assert.Null(context.Started);
            // Joining the log gain and the captured standard error checks both at once: each must
            // be empty.
            Assert.Equal("", added + errors);

            new BootReceiver().OnReceive(new FailingContext(), new Intent(Intent.ActionBootCompleted));
            Assert.Contains("E/BootReceiver: StartActivity failed: System.InvalidOperationException: no activity", errors.ToString());
        }
        finally
        {
            Console.SetError(stderr);
        }
    }

    class RecordingContext : Context
    {
        public Intent? Started;

        public override void StartActivity(Intent intent)
        {
            Started = intent;
            // Calling the base keeps the stub's behaviour, so MainActivity is still created and
            // its OnCreate logs its start.
            base.StartActivity(intent);
        }
    }

    class FailingContext : Context
    {
        public override void StartActivity(Intent intent) => throw new InvalidOperationException("no activity");
    }
}
