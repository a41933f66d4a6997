/*
 * Extension helpers that turn values into other forms using the invariant culture: strings to and
 * from nullable numbers, loosely typed values to a small set of nullable forms, and values to
 * requested types. Other helpers test emptiness against the shared EmptyObject sentinel, compare
 * DynamicObject arrays, and read or write properties by dotted path through reflection. ChangeType
 * and NormalizeObject catch conversion failures and return the unconverted value, so callers must
 * check the result's type themselves.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Kernel
{
	public static class krnlHelper
	{
		#region Public Fields

		/// <summary>
		/// Sentinel that is matched by reference only, so another new object() is not treated as
		/// empty by IsNull.
		/// </summary>
		public static object EmptyObject = new object();

		#endregion Public Fields

		#region Public Methods

		public static string ToString(this int? value)
		{
			if (value == null) return null;
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToString(this decimal? value)
		{
			if (value == null) return null;
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		public static int? ToInt(this string value)
		{
            if (String.IsNullOrEmpty(value)) return null;
			// The invariant group separator is a comma, so "1,234" is parsed as 1234. Null or
			// empty input yields null, and non-numeric text makes Parse throw.
			return Int32.Parse(value.Replace(CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator, String.Empty), CultureInfo.InvariantCulture);
		}

		public static decimal? ToDecimal(this string value)
		{
            if (String.IsNullOrEmpty(value)) return null;
			return Decimal.Parse(value.Replace(CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator, String.Empty), CultureInfo.InvariantCulture);
		}

		public static object[] CloneArray(this object[] src)
		{
			var srcArray = (Array)src;
			// The copy keeps the runtime element type, so a string[] passed as object[] comes back
			// as a string[]. ICloneable items are cloned and other items are shared by reference.
			var dstArray = Array.CreateInstance(srcArray.GetType().GetElementType(), srcArray.Length);
			for (int i = 0; i < srcArray.Length; i++)
			{
				var o = srcArray.GetValue(i);
				var item = (o as ICloneable)?.Clone() ?? o;
				dstArray.SetValue(item, i); 
			}
			return dstArray as object[];
		}

		public static object ChangeType(this object value, Type type)
		{
			try
			{
				// For a nullable target, the value is first converted to the underlying type and
				// then wrapped in the nullable type.
				var utype = Nullable.GetUnderlyingType(type);
				if (utype != null)
				{
					value = Convert.ChangeType(value, utype, CultureInfo.InvariantCulture);
					value = Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(utype), value);
				}
				else if (!(value is string) || (value as string) != "null")
				{
					value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception ex)
			{
				// The error is discarded. If the first conversion succeeded but wrapping failed,
				// value already holds the converted underlying value.
				var err = ex.Message;
			}
			return value;
		}

		public static object NormalizeObject(this object value, ref Type type)
		{
			if (value is IRestSyvatecFilter)
				return value;
            else
            {
                object returnValue = value;
                // value must be non-null, or GetType throws. Types not listed, such as Single or
                // Byte, fall through with their value unchanged. An Int64 outside the int range
                // throws OverflowException here, outside any try.
                switch (value.GetType().Name)
                {
                    case "Int64":
                    case "Int32":
                    case "Int16":
                        returnValue = (int?)Convert.ToInt32(value);
                        break;
                    case "DateTime":
                        var dtValue = (DateTime?)value;
                        if (dtValue != null)
                        {
                            // A DateTime dated Time.ZeroDate keeps only its clock part. For
                            // example, 14:30:05.250 on that date becomes Time(14, 30, 5, 250).
                            if (dtValue.Value.Date == Time.ZeroDate)
                            {
                                returnValue = new Time(dtValue.Value.Hour, dtValue.Value.Minute, dtValue.Value.Second, dtValue.Value.Millisecond);
                            }
                            else
                            {
                                returnValue = dtValue;
                            }
                        }
                        break;
                    case "Double":
                        returnValue = (decimal?)Convert.ToDecimal(value);
                        break;
                    case "Decimal":
                        returnValue = (decimal?)value;
                        break;
                    case "Boolean":
                        returnValue = (bool?)value;
                        break;
                    case "String":
                        // Returns before the type step runs, so type stays as the caller passed
                        // it.
                        if ((string)value == "null")
                            return null;
                        returnValue = (string)value;
                        break;
                }
                // When type is null, the caller gets back the normalized runtime type. Otherwise
                // the result is converted toward type, and on failure the normalized value is
                // returned as is.
                if (type == null)
                {
                    type = returnValue.GetType();
                }
                else if (returnValue.GetType() != type)
                {
                    try {
                        var utype = Nullable.GetUnderlyingType(type);
                        if (utype != null) 
                        {
                            returnValue = Convert.ChangeType(returnValue, utype, CultureInfo.InvariantCulture);
                            returnValue = Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(utype), returnValue);
                        }
                        else returnValue = Convert.ChangeType(returnValue, type, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        var err = ex.Message;
                    }
                }
                return returnValue;
            }
        }

		public static bool IsNull(this object obj)
		{
			if (obj == null || obj == EmptyObject)
				return true;
			var asArray = obj as object[];
			if (asArray != null && asArray.Length == 0)
				return true;
			return false;
		}

		public static bool IsNull(this object obj, bool isFirst)
		{
			// With isFirst true, EmptyObject does not count as null; only null and zero-length
			// object arrays do.
			if (obj == null || (!isFirst && obj == EmptyObject))
				return true;
			var asArray = obj as object[];
			if (asArray != null && asArray.Length == 0)
				return true;
			return false;
		}

		public static bool IsNullOrEmpty(this object obj, object other)
		{
			// True only when obj is null or a zero-length array and other is also empty. For
			// example, (null, EmptyObject) gives true, while (EmptyObject, null) gives false.
			if (IsNull(obj, true) && IsNull(obj, true) == IsNull(other, false))
				return true;
			return false;
		}

		public static int CompareTo(this string str, DynamicObject obj)
		{
			if (obj == null)
				return 1;
			// The comparison is delegated to the DynamicObject and negated, giving the order from
			// the string's side. A null object sorts before any string.
			return -obj.CompareTo(str);
		}

		public static bool Compare(object a, object b)
		{
			if (a == b)
				return true;
			if (a != null)
				return a.Equals(b);
			return false;
		}

		public static bool ArrayEquals(this object a, object b)
		{
			if (a == b)
				return true;
			// Two empty values are equal even when they are different instances, such as null and
			// a zero-length array.
			if (IsNull(a) && IsNull(a) == IsNull(b))
				return true;
			if (a != null)
			{
				if (b == null)
					return false;
				var va = a as DynamicObject[];
				// A non-null argument that is not a DynamicObject[] throws instead of returning
				// false.
				if (va == null)
					throw new InvalidCastException();
				var vb = b as DynamicObject[];
				if (vb == null)
					throw new InvalidCastException();
				if (va.Count() != vb.Count())
					return false;
				// Elements are compared pairwise, in order, with
				// DynamicObjectComparer.EqualityComparer.
				return va.SequenceEqual(vb, DynamicObjectComparer.EqualityComparer);
			}
			return false;
		}

		public static object GetPropValue(this object obj, string name)
		{
		    if (obj == null)
		        return null;
			PropertyInfo propInfo = null;
            // The dotted path is walked one property per segment, as in "Address.City". A missing
            // property or a null final value yields null, but a null value met along the path
            // throws.
            foreach (var n in name.Split('.'))
            {
				if (obj == null)
					throw new Exception(String.Format("Invalid get object property {0}", name));                  
				propInfo = obj.GetType().GetProperty(n);
				if (propInfo == null)
                    return null;
				obj = propInfo.GetValue(obj, null);
            }
            return obj;
		}

		public static void SetPropValue(this object obj, string name, object value)
		{
			if (obj == null)
				throw new Exception(String.Format("Invalid set object property {0}", name));
			// Every segment except the last must resolve to an existing property with a non-null
			// value. For "Address.City", the Address property is read and City is set on it. A
			// missing property or a null value along the path throws.
			var names = name.Split('.');
			var propBaseString = names.Last();
			foreach (var n in names.Take(names.Length - 1))
			{
				var propInfo = obj.GetType().GetProperty(n);
				if (propInfo == null)
					throw new Exception(String.Format("Invalid set object property {0}", name));
				obj = propInfo.GetValue(obj, null);
				if (obj == null)
					throw new Exception(String.Format("Invalid set object property {0}", name)); 
			}
			var propInfoB = obj.GetType().GetProperty(propBaseString);
			if (propInfoB == null)
				throw new Exception(String.Format("Invalid set object property {0}", name)); 
			// The value is assigned without conversion, so it must already fit the property type.
			propInfoB.SetValue(obj, value);
		}

		#endregion Public Methods
	}
}
