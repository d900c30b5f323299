// Stand-in for the engine's Android Java bridge (AndroidJavaObject/Class): a tiny in-process model of the few Java objects the game calls; no device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>A Java object: named fields and methods. Members the model does not have throw AndroidJavaException,
    /// as a missing Java member does.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_ClassName;
        internal readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();
        internal readonly Dictionary<string, Func<object[], object>> m_Methods = new Dictionary<string, Func<object[], object>>();

        internal AndroidJavaObject(string className, bool model) { m_ClassName = className; }

        public T Get<T>(string fieldName)
        {
            if (!m_Fields.TryGetValue(fieldName, out object value))
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no field " + fieldName + " in " + m_ClassName);
            return (T)value;
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);

        object Invoke(string methodName, object[] args)
        {
            if (!m_Methods.TryGetValue(methodName, out Func<object[], object> method))
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + methodName + " in " + m_ClassName);
            return method(args ?? new object[0]);
        }

        /// <summary>
        /// Frees nothing here, whereas Unity's Dispose releases the Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
            // Only this class exists here, and any other name throws, whereas Unity on a device
            // finds any class the app holds.
            if (className == "com.unity3d.player.UnityPlayer") m_Fields["currentActivity"] = AndroidModel.Activity;
            else throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public T GetStatic<T>(string fieldName) => Get<T>(fieldName);
    }

    /// <summary>The player's activity: package name and package info (from Application.version), the window and its decor view.</summary>
    static class AndroidModel
    {
        internal const string PackageName = "rebellion";
        internal const int VersionCode = 1;

        internal static AndroidJavaObject Activity
        {
            get
            {
                var activity = new AndroidJavaObject("android.app.Activity", true);
                activity.m_Methods["getPackageName"] = args => PackageName;
                activity.m_Methods["getPackageManager"] = args => PackageManager();
                // Runs the runnable at once on the calling thread, whereas Android posts it to the
                // UI thread unless the caller is already on it.
                activity.m_Methods["runOnUiThread"] = args =>
                {
                    (args.Length > 0 ? args[0] as AndroidJavaRunnable : null)?.Invoke();
                    return null;
                };
                activity.m_Methods["getWindow"] = args =>
                {
                    var window = new AndroidJavaObject("android.view.Window", true);
                    window.m_Methods["getDecorView"] = a =>
                    {
                        var view = new AndroidJavaObject("android.view.View", true);
                        // The flags are only kept in the systemUiVisibility field, and no system
                        // bar changes.
                        view.m_Methods["setSystemUiVisibility"] = b => { view.m_Fields["systemUiVisibility"] = b.Length > 0 ? b[0] : 0; return null; };
                        return view;
                    };
                    return window;
                };
                return activity;
            }
        }

        static AndroidJavaObject PackageManager()
        {
            var pm = new AndroidJavaObject("android.content.pm.PackageManager", true);
            pm.m_Methods["getPackageInfo"] = args =>
            {
                if (args.Length == 0 || (string)args[0] != PackageName)
                    throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + (args.Length > 0 ? args[0] : ""));
                var info = new AndroidJavaObject("android.content.pm.PackageInfo", true);
                info.m_Fields["packageName"] = PackageName;
                info.m_Fields["versionCode"] = VersionCode;
                info.m_Fields["versionName"] = Application.version;
                return info;
            };
            return pm;
        }
    }

    /// <summary>The asset bundle download cache: this stand-in caches nothing.</summary>
    public static class Caching
    {
        public static bool compressionEnabled { get; set; }
        /// <summary>
        /// Returns true and clears nothing.
        /// </summary>
        public static bool ClearCache() => true;
    }
}
