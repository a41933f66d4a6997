/*
 * Reads a public Instance property by reflection and casts it to T. It returns null when the
 * property is absent or of another type.
 */
using System;
using System.Reflection;

namespace Syvatec.Droid
{
    static public class ObjectTypeHelper
    {
        static public T Cast<T>( this Java.Lang.Object obj ) where T : class
        {
            var propInfo = obj.GetType( ).GetProperty( "Instance" );
            return propInfo == null ? null : propInfo.GetValue( obj, null ) as T;
        }

    }
}
