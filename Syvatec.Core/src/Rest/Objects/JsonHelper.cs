/*
 * Turns view descriptions into nested DynamicObject trees and copies dictionaries. A process view
 * maps to an object holding its view and records, a view holds its name plus its columns and
 * details, and each detail holds its own columns and details in turn, so the tree is as deep as
 * the detail chain. Any null part becomes a null entry. The Clone overloads build a new dictionary
 * whose values are cloned when they implement ICloneable and shared otherwise.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Syvatec.Core.Rest.Objects
{

    public static class JsonHelper
    {

        /// <summary>
        /// Keys are reused as they are. A value is cloned only when it implements ICloneable. If it
        /// doesn't, or its Clone returns null, the same instance ends up in both dictionaries. A
        /// null source gives null.
        /// </summary>
        public static Dictionary<T, U> Clone<T, U>(this Dictionary<T, U> src) where U : class
        {
            if (src == null)
            {
                return null;
            }
            return src.ToDictionary(
                i => i.Key,
                i => (U)(i.Value as ICloneable)?.Clone() ?? i.Value
            );
        }

        /// <summary>
        /// Unlike the Dictionary overload, a null source is not handled here. Entries are added in
        /// parallel, so their insertion order is not fixed. The source keys are unique, so every
        /// TryAdd succeeds.
        /// </summary>
        public static ConcurrentDictionary<T, U> Clone<T, U>(this ConcurrentDictionary<T, U> src) where U : class
        {
            var result = new ConcurrentDictionary<T, U>();
            Parallel.ForEach(src, pair => result.TryAdd(
                pair.Key,
                (U)(pair.Value as ICloneable)?.Clone() ?? pair.Value
            ));
            return result;
        }


        public static ViewModels.DynamicObject ToDynamicObject (this jsonProcessView obj)
        {
            var result = new ViewModels.DynamicObject();
            // A null view is stored as a null "view" entry. The records object itself is placed in
            // the result without copying.
            result.Add("view", obj.view?.ToDynamicObject());
            result.Add("records", obj.records);
            return result;
        }


        public static ViewModels.DynamicObject ToDynamicObject(this jsonView obj)
        {
            var result = new ViewModels.DynamicObject
            {
                { "name", obj.name }
            };
            result.Add("columns", obj.columns?.ToDynamicObject());
            result.Add("details", obj.details?.ToDynamicObject());
            return result;
        }

        /// <summary>
        /// Each column keeps its dictionary key, and a null column becomes a null entry.
        /// </summary>
        public static ViewModels.DynamicObject ToDynamicObject(this ConcurrentDictionary<string, jsonColumn> obj)
        {
            var result = new ViewModels.DynamicObject();
            foreach(var pair in obj)
                result.Add(pair.Key, pair.Value?.ToDynamicObject());
            return result;
        }

        public static ViewModels.DynamicObject ToDynamicObject(this jsonColumn obj)
        {
            return new ViewModels.DynamicObject
            {
                {"name", obj.Name},
                {"reference", obj.reference },
                { "sorted", obj.sorted },
                {"sortdirection", obj.sortdirection.ToString() },
                {"vb_primitive", obj.vb_primitive.ToString() }
            };
        }

        public static ViewModels.DynamicObject ToDynamicObject(this ConcurrentDictionary<string, jsonDetail> obj)
        {
            var result = new ViewModels.DynamicObject();
            foreach (var pair in obj)
                result.Add(pair.Key, pair.Value?.ToDynamicObject());
            return result;
        }

        /// <summary>
        /// Nested details recurse through the dictionary overload, which calls back into this
        /// method for each child.
        /// </summary>
        public static ViewModels.DynamicObject ToDynamicObject(this jsonDetail obj)
        {
            var result = new ViewModels.DynamicObject
            {
                {"detailfields", obj.detailfields },
                {"parentproperty", obj.parentproperty },
                {"masterfields", obj.masterfields },
                {"ownedlist", obj.ownedlist },
                {"name", obj.Name }
            };
            result.Add("columns", obj.columns?.ToDynamicObject());
            result.Add("details", obj.details?.ToDynamicObject());
            return result;
        }

    }
}
