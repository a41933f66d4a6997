/*
 * Compares data objects by an identity string: the "id" of a nested "childid" object first, then
 * the object's own "id" string, and otherwise its own GetHashCode. Equals compares those hash
 * codes.
 */
using System.Collections.Generic;

namespace Syvatec.Core.ViewModels
{
    public class DynamicObjectComparer : IEqualityComparer<DynamicObject>
    {
        public static readonly DynamicObjectComparer EqualityComparer = new DynamicObjectComparer();

        public bool Equals(DynamicObject x, DynamicObject y)
        {
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;
            return (GetHashCode(x) == GetHashCode(y));
        }

        public int GetHashCode(DynamicObject obj)
        {
            if (obj == null)
                return 0;

            // Two objects with the same child id therefore match even when their top-level ids
            // differ.
            if (obj.ContainsKey("childid") && ((obj["childid"] as DynamicObject)?["id"] is string objChildIDString))
                return objChildIDString.GetHashCode();

            if (obj.ContainsKey("id") && (obj["id"] is string objIDString))
                return objIDString.GetHashCode();

            return obj.GetHashCode();
        }
    }
}
