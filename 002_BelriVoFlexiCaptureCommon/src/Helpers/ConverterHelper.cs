using System;
using System.ComponentModel;
using System.Reflection;

namespace BelriVo.FlexiCapture.Common.Helpers
{
    public static class ConverterHelper
    {
        /// <summary>
        /// Never throws: any failure returns false with default. Only types with a public static
        /// TryParse(string, out T) are supported, such as int, DateTime or Guid.
        /// </summary>
        public static bool TryConvertTo<T>(this string stringValue, out T convertedValue)
        {
            try
            {
                var type = typeof(T);
                // Strings need no parsing; a null input comes back as null with true.
                if (type == typeof(string))
                {
                    convertedValue = (T)Convert.ChangeType(stringValue, typeof(T));
                    return true;
                }

                //Check for nullable
                var isNullable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
                // For Nullable<T>, null or empty input is a successful null; otherwise parsing
                // targets T. Example: "" as int? gives null and true, "" as int gives false.
                if (isNullable)
                {
                    //if the input string is null, there is no need to continue - just return null
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        convertedValue = default;
                        return true;
                    }
                    //Get the underlying type that you want to convert it to.
                    type = new NullableConverter(type).UnderlyingType;

                }

                //Get the TryParse method on the underlying type. If theres not one fail.
                var parameterTypes = new[] { typeof(string), type.MakeByRefType() };
                // TryParse(string, out) uses the current culture, so whether "1,5" parses as a
                // double depends on thread settings.
                MethodInfo tryParseMethod = type.GetMethod("TryParse", parameterTypes);
                if (tryParseMethod == null)
                {
                    convertedValue = default;
                    return false;
                }

                //Invoke tryParse passing in or stringValue, and an object to receive the parsed value.
                var parameters = new object[] { stringValue, null };
                // Invoke writes the out value back into parameters[1]; a boxed int also unboxes
                // into int?.
                bool success = (bool)tryParseMethod.Invoke(null, parameters);
                if (!success)
                {
                    convertedValue = default;
                    return false;
                }

                //If we are here this is the successfully parsed value of type T
                convertedValue = (T)parameters[1];
                return true;
            }
            catch
            {
                convertedValue = default;
                return false;
            }
        }
    }
}
