// Stands in for AOT.MonoPInvokeCallbackAttribute (Mono/IL2CPP marker for native callbacks; no effect here).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
