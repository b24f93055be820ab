/*
 * Turns any object into a JSON string holding its type name and a text value for logging. Value
 * types and strings use ToString. Other objects use a static GetLoggableInfo extension found by
 * reflection for their exact type name. Failing that, each readable public property is rendered
 * recursively with a depth counter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Serilog;

namespace BelriVo.FlexiCapture.Common.Logger.Extensions
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Returns the bare text "null", not JSON, for a null target or when the depth counter
        /// reaches zero. With the default depth 2, the object's properties are rendered at depth 1
        /// and their properties at depth 0, so third-level values appear as "null".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string GetLoggableInfo(this object targetToLog, int recursionStopper = 2)
        {
            if (targetToLog == null || recursionStopper == 0) return "null";

            // COM objects exposing IDispatch get their type from DispatchUtility, since GetType on
            // a COM wrapper reports only the generic __ComObject type.
            var extendedType = DispatchUtility.ImplementsIDispatch(targetToLog)
                ? DispatchUtility.GetType(targetToLog, false)
                : targetToLog.GetType();
            var gotIt = TryGetGetLoggableInfoMethod(extendedType, out var loggerMethod);

            var typeStr = extendedType.ToString();
            // The found extension is static, so the first Invoke argument is ignored and the
            // target is passed as its single parameter.
            var value = targetToLog switch
            {
                ValueType _ => targetToLog.ToString(),
                string _ => targetToLog.ToString(),
                _ when gotIt => loggerMethod.Invoke(targetToLog, new[] { targetToLog }).ToString(),
                _ => GetLoggableInfoForProperties(targetToLog, extendedType, recursionStopper)
            };

            return JsonConvert.SerializeObject(new
            {
                Type = typeStr,
                Value = value
            });
        }

        private static string GetLoggableInfoForProperties(object targetToLog, Type extendedType, int recursionStopper)
        {
            var properties = extendedType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(prop => prop.GetGetMethod() != null);

            var builder = new StringBuilder();

            builder.Append("Properties list: ");
            var ok = false;
            foreach (var property in properties)
            {
                // Indexers are skipped because their getters need arguments.
                if (property.GetGetMethod().GetParameters().Length != 0)
                    continue;
                // A getter that throws arrives as TargetInvocationException and is skipped
                // silently. Any other failure is logged as a warning, and the loop continues.
                try
                {
                    builder.Append(" '" + property.Name + "' : '" +
                                   GetLoggableInfo(property.GetValue(targetToLog), recursionStopper - 1) + "' ");
                    ok = true;
                }
                catch (TargetInvocationException)
                {
                    // skip
                }
                catch (Exception exception)
                {
                    Log.Logger.Warning($"GetLoggableInfo--{exception}");
                }
            }

            // If no property was rendered, for example because every getter threw, the result is
            // empty rather than just the header.
            return ok
                ? builder.ToString()
                : string.Empty;
        }

        /// <summary>
        /// Scans the executing assembly on every call for GetLoggableInfo extension methods outside
        /// this class. Only sealed, non-generic, top-level types are scanned, which includes static
        /// classes. A method matches when its single parameter type's short Name equals the
        /// target's, ignoring namespace and inheritance. For example, an IProperties target
        /// resolves to PropertiesExtensions. Scan errors are logged and give false.
        /// </summary>
        private static bool TryGetGetLoggableInfoMethod(Type extendedType, out MethodInfo infoMethod)
        {
            infoMethod = null;
            // A plain object has no dedicated formatter, so the scan is skipped.
            if (extendedType == typeof(object)) return false;
            try
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                var types = executingAssembly.GetTypes().Where(type => type.IsSealed && !type.IsGenericType && !type.IsNested);
                var methods = types.SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic), (type, method) => new { type, method })
                    .Where(f => f.method.IsDefined(typeof(ExtensionAttribute), false))
                    .Where(f => f.method.Name == "GetLoggableInfo")
                    .Where(f => f.method?.DeclaringType?.FullName != null && !f.method.DeclaringType.FullName.Equals(typeof(ObjectExtensions).FullName, StringComparison.InvariantCultureIgnoreCase)).Select(f => f.method);
                infoMethod = methods
                    .FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.Name ==
                                            extendedType.Name);
                return infoMethod != null;
            }
            catch (Exception exception)
            {
                Log.Logger.Warning($"TryGetGetLoggableInfoMethod : {exception}");
            }

            return false;
        }
    }

}
