/*
 * Holds the names used to locate the Java side of the sensor API. The static constructor sets a
 * package name and a controller class name in public static fields, which other code may
 * overwrite. GetControllerClass and GetVersionClass build fully qualified Java class names from
 * these fields when called.
 */
using Belletro.IMUSensorAPI.Infrastructure.Exceptions;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper
{
    public static class JavaLibrarySettings
    {
        public static string JavaSensorAPIPackageName;

        public static string JavaSensorAPIControllerClassName;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static JavaLibrarySettings()
        {
            JavaSensorAPIPackageName = "org.soltevio.easyandroid";
            JavaSensorAPIControllerClassName = "SensorAPIController";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetControllerClass()
        {
            // Joins the package and the class with a dot, so later changes to either field show up
            // here.
            return JavaSensorAPIPackageName + "." + JavaSensorAPIControllerClassName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetVersionClass()
        {
            return JavaSensorAPIPackageName + ".Version";
        }
    }
}
