// Stand-in for Android's application framework (Android.App, Android.Content, Android.OS,
// Android.Runtime, Android.Graphics, Android.Text.Method): the members the app calls, with
// activities run by the Host in this folder instead of the Android system.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        public View ContentView { get; private set; }
        public AssetManager Assets { get { return AssetManager.Instance; } }
        public Android.Content.Context BaseContext { get { return this; } }
        public ScreenOrientation RequestedOrientation { get; set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRestoreInstanceState(Android.OS.Bundle savedInstanceState) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        /// <summary>
        /// Every creation gets a null savedInstanceState, and OnRestoreInstanceState is never
        /// called, so each start looks like a first launch; Android passes saved state to a
        /// recreated activity.
        /// </summary>
        internal void PerformCreate() { OnCreate(null); }
        internal void PerformResume() { OnResume(); }
        internal void PerformPause() { OnPause(); }
        internal void PerformDestroy() { OnDestroy(); }

        /// <summary>
        /// Ignores the feature and always returns true; Android applies it and returns whether it
        /// is supported.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures feature) { return true; }

        public void SetContentView(int layoutResId)
        {
            SetContentView(LayoutInflater.Inflate(layoutResId, this));
        }

        public void SetContentView(View view)
        {
            var frame = new Android.Widget.FrameLayout(this);
            frame.AddView(view);
            ContentView = frame;
        }

        public View FindViewById(int id) { return ContentView == null ? null : ContentView.FindViewById(id); }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        public void StartActivity(Type activityType) { Host.Current.StartActivity(activityType); }
        public void StartActivity(Android.Content.Intent intent) { StartActivity(intent.ActivityType); }
        public virtual void Finish() { Host.Current.Finish(this); }
    }

    public class AlertDialog
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons { get; } = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        /// <summary>Runs the handler of the button with this text and closes the dialog.</summary>
        public bool Press(string text)
        {
            foreach (var button in Buttons)
            {
                if (string.Equals(button.Key, text, StringComparison.OrdinalIgnoreCase))
                {
                    Host.Current.Dialog = null;
                    button.Value?.Invoke(this, new DialogClickEventArgs());
                    return true;
                }
            }
            return false;
        }

        public class Builder
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Android.Content.Context context) { }
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add(new(text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add(new(text, handler)); return this; }
            /// <summary>
            /// Only one dialog is current: showing another replaces it, where Android can keep
            /// several on screen.
            /// </summary>
            public AlertDialog Show() { Host.Current.Dialog = _dialog; return _dialog; }
        }
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.Content
{
    public class Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent
    {
        public Type ActivityType { get; }
        public Intent(Context context, Type type) { ActivityType = type; }
        /// <summary>
        /// Flags are dropped, where Android stores them in the intent to change how the activity
        /// starts.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) { return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenLayout = 0x100, ScreenSize = 0x400 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content.Res
{
    public class Configuration { }

    /// <summary>Opens the packaged assets: the Assets folder beside the app's assembly.</summary>
    public class AssetManager
    {
        public static AssetManager Instance { get; } = new AssetManager();
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Root, fileName));
        }
    }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    /// <summary>Android's own resources that the app names.</summary>
    public class Resource
    {
        public class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads a PNG's size from its header; the pixels are not needed here.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var header = new byte[24];
            // Only PNG data gives a bitmap, and anything else, or fewer than 24 bytes, gives null;
            // Android also decodes formats such as JPEG.
            if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
            {
                return null;
            }
            return new Bitmap { Width = ReadBigEndian(header, 16), Height = ReadBigEndian(header, 20) };
        }

        internal static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }
    public class LinkMovementMethod : IMovementMethod { }
}
