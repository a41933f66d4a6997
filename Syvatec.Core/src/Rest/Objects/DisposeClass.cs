/*
 * Extension methods that empty an array, dictionary or list, first calling Dispose on its elements
 * when the declared element type implements IDisposable. A null collection is left alone. An
 * exception from one element's Dispose is ignored, so the remaining elements are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Rest.Objects
{
    public static class DisposeClass
    {

        public static void Dispose<T>(this T[] array)
        {
            if (array != null)
            {
				// The test uses the static type T, not each element's runtime type, so an object[]
				// holding a Stream is only reset, never disposed.
				if (typeof(IDisposable).IsAssignableFrom(typeof(T)))
				{
					for (int i = 0; i < array.Length; i++)
					{
						try
						{
                            if (array[i] != null)
                                (array[i] as IDisposable)?.Dispose();
						}
						catch (Exception)
						{ }
						// The slot is reset even when Dispose threw, so the array keeps its length
						// but ends up holding only default values.
						array[i] = default(T);
					}
				}
				else
				{
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = default(T);
					}
				}
            }
        }

        public static void Dispose<T, U>(this Dictionary<T, U> dict)
        {
            if (dict != null)
            {
                // Only the values are disposed; the keys are never disposed and are simply dropped
                // by Clear.
                if (typeof(IDisposable).IsAssignableFrom(typeof(U)))
                {
                    foreach (var val in dict.Values)
                    {
                        try
                        {
                            (val as IDisposable)?.Dispose();
                        }
                        catch (Exception)
                        { }
                    }
                }
                dict.Clear();
            }
        }

        public static void Dispose<T>(this List<T> list)
        {
            if (list != null)
            {
                if (typeof(IDisposable).IsAssignableFrom(typeof(T)))
                {
                    foreach (var entry in list)
                    {
                        try
                        {
                            (entry as IDisposable)?.Dispose();

                        }
                        catch (Exception)
                        { }
                    }
                }
                list.Clear();
            }
        }


    }
}
