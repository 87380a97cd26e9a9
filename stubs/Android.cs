// Stand-in for Android's API (the Mono.Android assembly) and the device under it: only the members the app
// calls. The device's settings: its storage folder, Environment.ExternalStorageDirectory, and its API level,
// Build.VERSION.SdkInt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Runtime;

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}

namespace Android.Runtime
{
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
    }

    public class RaiseThrowableEventArgs(Exception exception) : EventArgs
    {
        public Exception Exception { get; } = exception;
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs>? UnhandledExceptionRaiser;

        internal static void Raise(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new(exception));
    }
}

namespace Android.App
{
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled, Exported, DirectBootAware;
    }

    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }

    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher, DirectBootAware;
    }

    public class Activity : Content.Context
    {
        /// <summary>
        /// Empty here, so a subclass that skips base.OnCreate goes unnoticed; Android throws
        /// SuperNotCalledException in that case.
        /// </summary>
        protected internal virtual void OnCreate(OS.Bundle? savedInstanceState) { }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000 }

    public class Context
    {
        static readonly ContentResolver resolver = new();
        internal Context? app;

        public Context ApplicationContext => app ?? this;
        public ContentResolver ContentResolver => resolver;

        // The system's part: creates the intent's activity in this app and runs its OnCreate; what that
        // throws goes to UnhandledExceptionRaiser first, as on Android.
        public virtual void StartActivity(Intent intent)
        {
            // Runs OnCreate at once inside this call and ignores the intent's flags; on Android
            // the activity is created later on the main thread, and a start from a non-activity
            // context without NewTask throws.
            var activity = (Activity)Activator.CreateInstance(intent.type!)!;
            activity.app = ApplicationContext;
            try { activity.OnCreate(null); }
            catch (Exception e) { AndroidEnvironment.Raise(e); throw; }
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    public class Intent
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        internal readonly Type? type;

        public Intent(string action) => Action = action;
        public Intent(Context packageContext, Type type) => this.type = type;

        public string? Action { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class ContentValues
    {
        internal readonly Dictionary<string, string> values = new();

        public void Put(string key, string value) => values[key] = value;
    }

    public static class ContentUris
    {
        public static Net.Uri WithAppendedId(Net.Uri contentUri, long id) => new(contentUri + "/" + id);
    }

    // MediaStore's Downloads table: a row is a file under the storage folder's Download/ at
    // RELATIVE_PATH/DISPLAY_NAME, and its _id is the row's place in rows.
    public class ContentResolver
    {
        readonly List<string> rows = new();

        static string Storage => OS.Environment.ExternalStorageDirectory.AbsolutePath;

        long Id(string path)
        {
            if (!rows.Contains(path)) rows.Add(path);
            return rows.IndexOf(path);
        }

        public Net.Uri? Insert(Net.Uri url, ContentValues values)
        {
            var dir = Path.Combine(Storage, values.values[Provider.MediaStore.IMediaColumns.RelativePath]);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, values.values[Provider.MediaStore.IMediaColumns.DisplayName]);
            File.Create(path).Dispose();
            return ContentUris.WithAppendedId(url, Id(path));
        }

        // The selection is "column=? AND column=?", matched against selectionArgs in order.
        public Database.ICursor? Query(Net.Uri uri, string[]? projection, string? selection, string[]? selectionArgs, string? sortOrder)
        {
            var wanted = selection!.Split(" AND ").Select((term, i) => (column: term.Split('=')[0], value: selectionArgs![i])).ToArray();
            var downloads = Path.Combine(Storage, OS.Environment.DirectoryDownloads);
            var found = new List<Dictionary<string, object>>();
            foreach (var path in Directory.Exists(downloads) ? Directory.EnumerateFiles(downloads, "*", SearchOption.AllDirectories) : [])
            {
                var row = new Dictionary<string, object>
                {
                    [Provider.MediaStore.IMediaColumns.DisplayName] = Path.GetFileName(path),
                    [Provider.MediaStore.IMediaColumns.RelativePath] = Path.GetRelativePath(Storage, Path.GetDirectoryName(path)!) + "/",
                };
                if (wanted.All(w => row[w.column].Equals(w.value)))
                {
                    row[Provider.MediaStore.IMediaColumns.Id] = Id(path);
                    found.Add(row);
                }
            }
            // A null projection throws here, and sortOrder is ignored; Android returns all columns
            // for a null projection.
            return new Cursor(projection!, found);
        }

        // "wa" appends, "w" truncates.
        public Stream? OpenOutputStream(Net.Uri uri, string mode) =>
            new FileStream(rows[int.Parse(uri.LastPathSegment)], mode == "wa" ? FileMode.Append : FileMode.Create);

        sealed class Cursor(string[] projection, List<Dictionary<string, object>> rows) : Database.ICursor
        {
            public bool MoveToFirst() => rows.Count > 0;
            public int GetColumnIndex(string columnName) => Array.IndexOf(projection, columnName);
            public long GetLong(int columnIndex) => Convert.ToInt64(rows[0][projection[columnIndex]]);
            public void Dispose() { }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        long GetLong(int columnIndex);
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;

        internal Uri(string text) => this.text = text;

        internal string LastPathSegment => text[(text.LastIndexOf('/') + 1)..];
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Settable here so a run can pick the API level; on Android it is read-only and fixed
            /// by the device.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; }
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory { get; set; }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new(Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
    }

    public sealed class Bundle { }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public interface IMediaColumns
        {
            const string Id = "_id", DisplayName = "_display_name", RelativePath = "relative_path", MimeType = "mime_type";
        }

        public static class Downloads
        {
            public static Net.Uri ExternalContentUri { get; } = new("content://media/external/downloads");
        }
    }
}

namespace Android.Util
{
    // Prints to standard error as logcat shows it.
    public static class Log
    {
        public static void Info(string tag, string msg) => Console.Error.WriteLine($"I/{tag}: {msg}");
        public static void Error(string tag, string msg) => Console.Error.WriteLine($"E/{tag}: {msg}");
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string AbsolutePath { get; } = Path.GetFullPath(path);
    }
}
