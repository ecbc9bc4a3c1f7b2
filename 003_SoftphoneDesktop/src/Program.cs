using ObjCRuntime;
using UIKit;

namespace Softphone.Desktop
{
    public class Program
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            if (OperatingSystem.IsMacCatalyst())
            {
                // Velopack defaults to RuntimeOs.OSX when it detects Mac Catalyst.
                // Override to MacCatalyst so it resolves the "MacCatalyst" runtime directory.
                var sysOsProperty = typeof(Velopack.VelopackRuntimeInfo)
                    .GetProperty("SystemOs", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                // Has to run before VelopackApp.Build, or update paths are resolved against the
                // wrong runtime directory; it throws if the property is missing.
                sysOsProperty!.SetValue(null, Enum.Parse<Velopack.RuntimeOs>("MacCatalyst"));
            }

            // Velopack handles install and update hooks here, before any UI starts.
            Velopack.VelopackApp.Build().Run();

            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
