/*
 * The launcher activity. BootReceiver opens it on boot, and its start begins the daily log.
 */
using Android.App;
using Android.OS;
using Android.Runtime;

namespace ViewNi
{
    [Activity(MainLauncher = true, DirectBootAware = true)]
    [Register("com.Teldalor.TeldalorViewNi.MainActivity")]
    public class MainActivity : Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Logger.Init(this);
            Logger.Info("MainActivity started");
        }
    }
}
