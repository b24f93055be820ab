using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BelriVo.FlexiCapture.Common.Logger.Extensions
{
    /// <summary>
    /// Finds the type behind a COM object from the type information its IDispatch exposes.
    /// </summary>
    internal static class DispatchUtility
    {
        [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
            [PreserveSig] int GetTypeInfoCount(out int typeInfoCount);
            [PreserveSig] int GetTypeInfo(int typeInfoIndex, int lcid, out ITypeInfo typeInfo);
        }

        public static bool ImplementsIDispatch(object obj)
        {
            return obj != null && Marshal.IsComObject(obj) && obj is IDispatch;
        }

        /// <summary>
        /// The imported type named by the object's type information; null, or an exception when
        /// throwIfNotFound is set, when there is none.
        /// </summary>
        public static Type GetType(object obj, bool throwIfNotFound)
        {
            if (ImplementsIDispatch(obj) && ((IDispatch) obj).GetTypeInfo(0, 0, out var typeInfo) == 0)
            {
                typeInfo.GetDocumentation(-1, out var name, out _, out _, out _);
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes())
                    .FirstOrDefault(t => t.IsImport && t.Name == name);
                if (type != null) return type;
            }

            if (throwIfNotFound) throw new TypeLoadException("No type found for the IDispatch type information");
            return null;
        }
    }
}
