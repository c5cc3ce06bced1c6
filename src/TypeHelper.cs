using System;
using System.Reflection;

namespace MelbeMex.Sys
{
    /// <summary>
    /// Finds types by name, so configuration can name a type without its assembly.
    /// </summary>
    public class TypeHelper
    {
        private TypeHelper()
        {
        }

        /// <summary>
        /// Type.GetType first, then each loaded assembly; null when no assembly has the type.
        /// </summary>
        public static Type GetType(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
