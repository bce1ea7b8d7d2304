// Part of the stand-in for the Unity engine: AndroidJavaObject/Class/Proxy, AndroidJNI and AndroidJNIHelper, reaching C# classes registered under Java class names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Type> s_Classes = new Dictionary<string, Type>();
        static readonly Dictionary<long, object> s_GlobalRefs = new Dictionary<long, object>();
        static long s_LastRef;

        internal object m_Object;
        internal Type m_Type;
        IntPtr m_Ref;

        /// <summary>Makes a C# class reachable under a Java class name (what the .jar/.aar would provide on a device).</summary>
        public static void Register(string javaClassName, Type csharpType)
        {
            lock (s_Classes)
                s_Classes[javaClassName] = csharpType;
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Type = FindClass(className);
            object[] a = Unwrap(args);
            ConstructorInfo ctor = m_Type.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), a));
            if (ctor == null)
                throw new MissingMethodException(className, "<init>");
            m_Object = ctor.Invoke(ToParameters(ctor.GetParameters(), a));
        }

        internal AndroidJavaObject(object obj)
        {
            m_Object = obj;
            m_Type = obj.GetType();
        }

        internal AndroidJavaObject(Type type)
        {
            m_Type = type;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(m_Type, m_Object, methodName, Unwrap(args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Result<T>(Invoke(m_Type, m_Object, methodName, Unwrap(args)));
        }

        /// <summary>A global reference to the Java object; AndroidJNIHelper resolves it while this object is not disposed.</summary>
        public IntPtr GetRawObject()
        {
            lock (s_GlobalRefs)
            {
                if (m_Ref == IntPtr.Zero && m_Object != null)
                {
                    m_Ref = new IntPtr(++s_LastRef);
                    s_GlobalRefs[s_LastRef] = m_Object;
                }
                return m_Ref;
            }
        }

        public void Dispose()
        {
            lock (s_GlobalRefs)
            {
                s_GlobalRefs.Remove(m_Ref.ToInt64());
                m_Ref = IntPtr.Zero;
                m_Object = null;
            }
        }

        internal static object FromGlobalRef(IntPtr globalRef)
        {
            lock (s_GlobalRefs)
                return s_GlobalRefs[globalRef.ToInt64()];
        }

        internal static Type FindClass(string className)
        {
            lock (s_Classes)
            {
                Type type;
                if (s_Classes.TryGetValue(className, out type))
                    return type;
            }
            throw new TypeLoadException("java.lang.ClassNotFoundException: " + className);
        }

        internal static object Invoke(Type type, object target, string methodName, object[] a)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), a));
            if (method == null)
                throw new MissingMethodException(type.FullName, methodName);
            try
            {
                return method.Invoke(target, ToParameters(method.GetParameters(), a));
            }
            catch (TargetInvocationException e)
            {
                // Unity surfaces an exception thrown on the Java side as AndroidJavaException, but
                // this stub rethrows the called method's own exception, unwrapped and with its
                // stack trace kept.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static T Result<T>(object result)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return result == null ? default(T) : (T)(object)new AndroidJavaObject(result);
            if (result == null || result is T)
                return (T)result;
            return (T)Convert.ChangeType(result, typeof(T));
        }

        internal static object[] Unwrap(object[] args)
        {
            return (args ?? new object[0]).Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).m_Object : a).ToArray();
        }

        static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
                return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type p = parameters[i].ParameterType;
                // Unity picks the Java overload from a JNI signature built from the argument
                // types, so a C# int matches only an int parameter; this stub takes the first
                // constructor or method whose parameter count fits, lets any primitive fill any
                // primitive parameter and then converts it, so an int 5 also reaches a long
                // parameter.
                bool fits = args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]) || (p.IsPrimitive && args[i].GetType().IsPrimitive);
                if (!fits)
                    return false;
            }
            return true;
        }

        static object[] ToParameters(ParameterInfo[] parameters, object[] args)
        {
            return args.Select((a, i) => a == null || parameters[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, parameters[i].ParameterType)).ToArray();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className))
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Result<T>(Invoke(m_Type, null, methodName, Unwrap(args)));
        }
    }

    /// <summary>An object that Java code calls back: the simulated Java side calls Invoke with the Java method name.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            object[] javaArgs = args.Select(a => a == null || a is string || a.GetType().IsPrimitive ? a : new AndroidJavaObject(a)).ToArray();
            object result = AndroidJavaObject.Invoke(GetType(), this, methodName, javaArgs);
            return result == null ? null : new AndroidJavaObject(result);
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            // Unity attaches the calling thread to the Java VM and returns the JNI status, but
            // this stub attaches nothing and always returns 0, as DetachCurrentThread does too.
            return 0;
        }

        public static int DetachCurrentThread()
        {
            return 0;
        }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            object javaArray = AndroidJavaObject.FromGlobalRef(array);
            return (ArrayType)(javaArray is Array ? ((Array)javaArray).Clone() : javaArray);
        }
    }
}
