/*
 * Wraps one deferred call to a Java method. The constructor captures the target AndroidJavaObject,
 * the method name and the arguments, and Execute later passes them unchanged to
 * AndroidJavaObject.Call. GetParametersString joins the arguments into one readable line.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    public class BackgroundTask : IBackgroundTask
    {
        private readonly string methodName;
        private readonly AndroidJavaObject javaObject;
        private readonly object[] parameters;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BackgroundTask(AndroidJavaObject javaObject, string methodName, params object[] parameters)
        {
            this.javaObject = javaObject;
            this.methodName = methodName;
            this.parameters = parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            javaObject.Call(methodName, parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetJavaMethodName()
        {
            return methodName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetParametersString()
        {
            string s = "";
            for (int i = 0; i < parameters.Length; i++)
            {
                s += parameters[i].ToString();
                // The separator goes only between items, so the arguments 1 and true give "1,
                // True", and no arguments give an empty string.
                if (i < parameters.Length - 1)
                {
                    s += ", ";
                }
            }

            return s;
        }

    }
}
