// Stands in for UnityEngine sub-namespaces that the code imports without calling into them (Profiling, Playables, Scripting, UIElements, UI.Extensions: one plain type each) and for Social, whose sign-in signs nobody in.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.Impl.LocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>Nobody is signed in: every sign-in reports failure.</summary>
    public class LocalUser
    {
        public bool authenticated => false;

        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}

namespace UnityEngine.UI.Extensions
{
    public static class ExtentionMethods
    {
    }
}
