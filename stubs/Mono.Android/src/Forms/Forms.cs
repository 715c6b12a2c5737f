// Stand-in for Xamarin.Forms.Forms.Init of Xamarin.Forms.Platform.Android: gives Xamarin.Forms the device's platform services and registers the app's dependencies and effects.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using HuntTagDevice;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object Gate = new object();

        private static bool IsInitialized { get; set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (Gate)
            {
                if (IsInitialized)
                {
                    return;
                }

                Device.PlatformServices = new AndroidPlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                DependencyService.Register<IDeserializer, PropertiesDeserializer>();
                Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine("[Xamarin.Forms] " + category + ": " + message)));

                // The app's assemblies are all loaded on Android before this runs; here they are loaded
                // now, so the [assembly: Dependency] and [assembly: ExportEffect] attributes are found.
                LoadWithReferences(activity.GetType().Assembly);
                LoadWithReferences(typeof(Xamarin.Forms.Xaml.XamlParseException).Assembly);
                Registrar.RegisterAll(new[] { typeof(HandlerAttribute) });

                Screen.Start();
                IsInitialized = true;
            }
        }

        private static void LoadWithReferences(Assembly assembly)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName())))
                {
                    try
                    {
                        Assembly.Load(name);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // A reference that is never used at run time need not be there.
                    }
                }
            }
        }
    }
}
