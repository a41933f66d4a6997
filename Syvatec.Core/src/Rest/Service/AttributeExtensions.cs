/*
 * Reads a value from the first attribute of the requested type found on a type or its ancestors,
 * and returns default(TValue), such as null or 0, when there is none.
 */
using System;
using System.Linq;

namespace Syvatec.Core.Rest.Service
{
    public static class AttributeExtensions
    {
        public static TValue GetAttributeValue<TAttribute, TValue>(
            this Type type, 
            Func<TAttribute, TValue> valueSelector)
            where TAttribute : Attribute
        {
            var att = type.GetCustomAttributes(
                typeof(TAttribute), true
            ).FirstOrDefault() as TAttribute;
            if (att != null)
            {
                return valueSelector(att);
            }
            return default(TValue);
        }
    }
}
