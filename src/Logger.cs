/*
 * Appends timestamped, leveled text lines to a per-day log file in a subfolder of the public
 * Downloads directory, and routes unhandled, AppDomain and unobserved task exceptions into it.
 * Init must run first, because until it stores the application context every write and query
 * returns early. Each public log call formats one line and passes it to Write. Write takes a
 * single lock, switches the file name when the local date changes, and hands the line to
 * TryWriteDownloads. On Android 10 (Q) and later the file is found or created through the
 * MediaStore Downloads collection and its content URI is cached; on older versions it is appended
 * to by file path.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using System;
using System.IO;
using System.Text;

namespace ViewNi;

[Register("com.Teldalor.TeldalorViewNi.Logger")]
public static class Logger
{
    // ===== Explicit init =====
    private static bool _inited;
    // Keep a reusable application context to avoid handler leaks.
    private static Context _ctx;

    /// <summary>
    /// Cached MediaStore URI of today's file on Q and later; null means the next write must look it
    /// up or create it again.
    /// </summary>
    private static Android.Net.Uri _dlTodayUri;

    /// <summary>
    /// Held across the day rollover and the write, so lines from different threads don't interleave
    /// and the cached name and URI stay consistent.
    /// </summary>
    private static readonly object _lock = new();
    private static string _baseName = "app";
    private static string _dlSubDir = "ViewNiLogs";   // Downloads/ViewNiLogs
    /// <summary>
    /// Empty until Init; Write compares it with the current date to detect a new day.
    /// </summary>
    private static string _todayStamp = "";
    /// <summary>
    /// Built as base name, dash, date and ".log", for example app-yyyyMMdd.log with the date filled
    /// in.
    /// </summary>
    private static string _dlTodayDisplayName = "";

    public static void Init(Context ctx, string downloadSubDir = "ViewNiLogs", string fileBaseName = "app")
    {
        // Later calls return at once, so the handlers are attached only once and the first call's
        // arguments win.
        if (_inited) return;
        _inited = true;

        _ctx = ctx.ApplicationContext;
        // Null or blank arguments keep the defaults.
        if (!string.IsNullOrWhiteSpace(downloadSubDir))
            _dlSubDir = downloadSubDir;

        if (!string.IsNullOrWhiteSpace(fileBaseName))
            _baseName = fileBaseName;

        _todayStamp = DateTime.Now.ToString("yyyyMMdd");
        _dlTodayDisplayName = _baseName + "-" + _todayStamp + ".log";

        _dlTodayUri = null;

        // Each handler swallows its own failure so that reporting an exception can never throw
        // again.
        AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
        {
            try { Error(e.Exception, "[UnhandledException]"); } catch { }
        };

        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
        {
            try { Error(e.ExceptionObject as Exception ?? new Exception("AppDomain.UnhandledException")); } catch { }
        };

        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            try { Error(e.Exception, "[UnobservedTaskException]"); } catch { }
            // Runs even when Error failed, so the exception is still marked observed.
            e.SetObserved();
        };

        Info($"Logger initialized. target=Download/{_dlSubDir}");
    }

    // ===================== Public API =====================
    public static void Info(string msg) => Write("INFO", msg);
    public static void Warn(string msg) => Write("WARN", msg);
    public static void Error(string msg) => Write("ERROR", msg);
    /// <summary>
    /// With a message, the message comes first and the exception text follows on the next line.
    /// </summary>
    public static void Error(Exception ex, string msg = null) => Write("ERROR", msg == null ? ex.ToString() : $"{msg}\n{ex}");

    /// <summary>
    /// On Q and later this returns a relative "Download/&lt;subdir&gt;/&lt;name&gt;" string rather
    /// than an absolute path; before Init it returns an empty string.
    /// </summary>
    public static string GetCurrentLogPath()
    {
        if (_ctx == null) return "";
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            return "Download/" + _dlSubDir + "/" + _dlTodayDisplayName;
        var dir = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, _dlSubDir);
        return System.IO.Path.Combine(dir, _dlTodayDisplayName);
    }

    public static bool CurrentLogExists()
    {
        if (_ctx == null) return false;
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            return FindExistingDownloadsItem(_dlTodayDisplayName) != null;
        return System.IO.File.Exists(GetCurrentLogPath());
    }

    // ===================== Core write =====================
    private static void Write(string level, string text)
    {
        try
        {
            var now = DateTime.Now;
            // Taken from the same timestamp as the line, so each line lands in the file named for
            // its own day.
            var stamp = now.ToString("yyyyMMdd");

            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {text}{System.Environment.NewLine}";

            lock (_lock)
            {
                // On a new day the name changes and the cached URI is dropped, so the next step
                // finds or creates that day's item.
                if (_todayStamp != stamp)
                {
                    _todayStamp = stamp;
                    _dlTodayDisplayName = _baseName + "-" + _todayStamp + ".log";
                    _dlTodayUri = null;
                }

                TryWriteDownloads(line);
            }
        }
        catch (Exception ex)
        {
            // Failures go only to logcat; callers never see an exception.
            Android.Util.Log.Error("Logger", $"Write failed: {ex}");
        }
    }


    private static void TryWriteDownloads(string line)
    {
        try
        {
            if (_ctx == null) return;

            if (Build.VERSION.SdkInt >=Android.OS.BuildVersionCodes.Q)
            {
                EnsureTodayDownloadsFile_QPlus();
                // Both lookup and insert failed, so this line is dropped.
                if (_dlTodayUri == null) return;

                // "wa" asks for append mode; if the provider returns null, the code retries with
                // plain "w".
                using var os = _ctx.ContentResolver.OpenOutputStream(_dlTodayUri, "wa"); // append-ish
                if (os == null)
                {
                    using var os2 = _ctx.ContentResolver.OpenOutputStream(_dlTodayUri, "w");
                    if (os2 == null) return;
                    var bytes2 = Encoding.UTF8.GetBytes(line);
                    os2.Write(bytes2, 0, bytes2.Length);
                    os2.Flush();
                    return;
                }

                var bytes = Encoding.UTF8.GetBytes(line);
                os.Write(bytes, 0, bytes.Length);
                os.Flush();
                return;
            }

            var downloadsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            var dir = System.IO.Path.Combine(downloadsDir.AbsolutePath, _dlSubDir);

            // CreateDirectory does nothing when the folder already exists, so it is safe to run
            // for every line.
            System.IO.Directory.CreateDirectory(dir);

            var path = System.IO.Path.Combine(dir, _dlTodayDisplayName);
            System.IO.File.AppendAllText(path, line, System.Text.Encoding.UTF8);
        }
        catch (Exception ex)
        {
            Android.Util.Log.Error("Logger", $"Downloads log write failed: {ex}");
        }
    }

    private static void EnsureTodayDownloadsFile_QPlus()
    {
        if (_ctx == null) return;
        // Only the first write after Init or after a day change reaches the content resolver.
        if (_dlTodayUri != null) return;

        _dlTodayUri = FindExistingDownloadsItem(_dlTodayDisplayName);
        if (_dlTodayUri != null) return;

        // A failed insert leaves the URI null, so the next write tries the lookup and insert
        // again.
        _dlTodayUri = CreateDownloadsItem(_dlTodayDisplayName);
    }

    private static Android.Net.Uri FindExistingDownloadsItem(string displayName)
    {
        if (_ctx == null) return null;

        var projection = new[]
        {
            MediaStore.IMediaColumns.Id,
            MediaStore.IMediaColumns.DisplayName,
            MediaStore.IMediaColumns.RelativePath
        };

        // Matching both name and folder keeps a same-named file elsewhere in Downloads from being
        // reused.
        var sel = $"{MediaStore.IMediaColumns.DisplayName}=? AND {MediaStore.IMediaColumns.RelativePath}=?";
        // The folder is compared with a trailing slash, e.g. Download/ViewNiLogs/.
        var rel = System.IO.Path.Combine(Android.OS.Environment.DirectoryDownloads, _dlSubDir) + "/";
        var args = new[] { displayName, rel };

        using var cursor = _ctx.ContentResolver.Query(
            MediaStore.Downloads.ExternalContentUri,
            projection,
            sel,
            args,
            null);

        // Only the first matching row is used.
        if (cursor != null && cursor.MoveToFirst())
        {
            var idCol = cursor.GetColumnIndex(MediaStore.IMediaColumns.Id);
            // A missing ID column gives -1, so the method returns null.
            long id = idCol >= 0 ? cursor.GetLong(idCol) : -1;
            if (id >= 0)
                return Android.Content.ContentUris.WithAppendedId(MediaStore.Downloads.ExternalContentUri, id);
        }
        return null;
    }

    private static Android.Net.Uri CreateDownloadsItem(string displayName)
    {
        if (_ctx == null) return null;

        var values = new ContentValues();
        values.Put(MediaStore.IMediaColumns.DisplayName, displayName);
        values.Put(MediaStore.IMediaColumns.MimeType, "text/plain");
        values.Put(MediaStore.IMediaColumns.RelativePath, System.IO.Path.Combine(Android.OS.Environment.DirectoryDownloads, _dlSubDir));

        try
        {
            return _ctx.ContentResolver.Insert(MediaStore.Downloads.ExternalContentUri, values);
        }
        catch (Exception ex)
        {
            // Reported to logcat rather than through Write, since Write would try to create this
            // same item again.
            Android.Util.Log.Error("Logger", $"Create downloads item failed: {ex}");
            return null;
        }
    }


}
