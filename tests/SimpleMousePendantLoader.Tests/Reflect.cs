using System;
using System.Linq;
using System.Reflection;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// Reaches the form's private members by name, so the tests drive the code the program runs.
    /// A Type as target means its static members.
    /// </summary>
    internal static class Reflect
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            FieldInfo field = type.GetField(name, All);
            return (T)(field != null ? field.GetValue(instance) : type.GetProperty(name, All).GetValue(instance));
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            FieldInfo field = type.GetField(name, All);
            if (field != null)
            {
                field.SetValue(instance, value);
            }
            else
            {
                type.GetProperty(name, All).SetValue(instance, value);
            }
        }

        /// <summary>
        /// Calls the method of that name with as many parameters as arguments are given; an
        /// exception it throws comes out as itself.
        /// </summary>
        public static object Call(object target, string name, params object[] arguments)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            MethodInfo method = type.GetMethods(All).Single(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            try
            {
                return method.Invoke(instance, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
