/*
 * Launches MainActivity when a boot broadcast arrives, including the locked-boot one sent before
 * the user unlocks, and logs any launch failure instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace ViewNi
{
    /// <summary>
    /// DirectBootAware lets the receiver run for the locked-boot broadcast.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true, DirectBootAware = true)]
    [Register("com.Teldalor.TeldalorViewNi.BootReceiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionLockedBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        private const string TAG = "BootReceiver";

        public override void OnReceive(Context? context, Intent? intent)
        {
            // With either argument null, nothing is launched or logged.
            if (context == null || intent == null) return;
            Android.Util.Log.Info(TAG, "OnReceive action=" + intent.Action);
            try
            {
                var launch = new Intent(context, typeof(MainActivity));
                // NewTask is required when starting an activity from a non-activity context;
                // ClearTop brings any existing MainActivity forward instead of stacking another.
                launch.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                context.StartActivity(launch);
                Android.Util.Log.Info(TAG, "MainActivity start requested from BootReceiver");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed launch never propagates
                // out of OnReceive.
                Android.Util.Log.Error(TAG, "StartActivity failed: " + ex);
            }
        }
    }
}
