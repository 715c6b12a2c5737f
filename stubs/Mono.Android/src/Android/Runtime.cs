// Stand-in for Android.Runtime in Mono.Android: GeneratedEnumAttribute and ResourceIdManager.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>On Android this copies library resource ids into the app's; here the app's ids are already final.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
