/*
 * Aggregates over a collection. The first child names the operation, the second yields an object
 * array of records, and the third is evaluated with each record as the view model to get that
 * item's value. The operations are select, count, sum, max, min and avg; an unknown name or a
 * collection that is not an object array yields null. select returns the non-null values as
 * compact JSON, while the other folds start from the first record's value and walk the rest.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Array : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // Exactly three children are required (operation, collection, per-item expression);
            // any other count throws.
            if (array.Count != 3)
                throw new ArgumentException();

            // The name is lower-cased, so matching ignores case; a name that is not a string
            // throws here.
            var operation = (array[0].Eval(viewModel, parent) as string).ToLower();
            var query = array[1].Eval(viewModel, parent) as object[];
            // temp seeds sum, max, min and avg with the first record's value; it stays null for an
            // empty array or a null first record.
            var temp = query?.FirstOrDefault();
            if (temp != null)
                temp = array[2].Eval(temp as IDictionary<string, object>, parent);

            if (query != null)
            {
                switch (operation)
                {
                    case "select":
                        var list = new List<object>();
                        foreach (var item in query)
                        {
                            var t = array[2].Eval(item as IDictionary<string, object>, parent);
                            if (t != null)
                                list.Add(t);
                        }
                        // Dates use a fixed pattern with milliseconds and a Z suffix, and the
                        // brackets at both ends are trimmed so the result reads as a list, e.g.
                        // values 1.5 and "a" give 1.5,"a".
                        return JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Include,
                            Converters = new List<JsonConverter>
                            {
                                new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'"}
                            }
                        }).Trim(new char[] { '[', ']' });

                    case "count":
                        // Only records whose expression is not null are counted, and the count is
                        // a double: values 4, null and 7 give 2.
                        var count = 0d;
                        foreach (var item in query)
                        {
                            if (array[2].Eval(item as IDictionary<string, object>, parent) != null)
                                count++;
                        }
                        return count;

                    case "sum":
                        // Skip(1) because the first record's value already sits in temp.
                        foreach (var item in query.Skip(1))
                        {
                            var st = array[2].Eval(item as IDictionary<string, object>, parent);
                            CastValues(ref temp, ref st);
                            if (temp is double)
                            {
                                temp = (double)temp + (double)st;
                            }
                            else if (temp is DateTime date)
                            {
                                // A date sum keeps the first date and adds the time of day of each
                                // later one.
                                temp = date.Add(((DateTime)st).TimeOfDay);
                            }
                            else if (temp is string)
                            {
                                temp = (string)temp + (string)st;
                            }
                        }
                        return temp;

                    case "max":
                        foreach (var item in query.Skip(1))
                        {
                            var st = array[2].Eval(item as IDictionary<string, object>, parent);
                            CastValues(ref temp, ref st);
                            if (temp is double)
                            {
                                temp = Math.Max(((double)temp), ((double)st));
                            }
                            else if (temp is DateTime)
                            {
                                if ((DateTime)st > (DateTime)temp)
                                    temp = ((DateTime)st);
                            }
                            else if (temp is string)
                            {
                                // string.Compare uses culture-sensitive ordering, so max keeps the
                                // value that sorts last.
                                if (string.Compare((string)st, (string)temp) > 0)
                                    temp = (string)st;
                            }
                        }
                        return temp;

                    case "min":
                        foreach (var item in query.Skip(1))
                        {
                            var st = array[2].Eval(item as IDictionary<string, object>, parent);
                            CastValues(ref temp, ref st);
                            if (temp is double)
                            {
                                temp = Math.Min(((double)temp), ((double)st));
                            }
                            else if (temp is DateTime)
                            {
                                if ((DateTime)st < (DateTime)temp)
                                    temp = ((DateTime)st);
                            }
                            else if (temp is string)
                            {
                                // For strings min keeps the value that sorts first.
                                if (string.Compare((string)st, (string)temp) < 0)
                                    temp = (string)st;
                            }
                        }
                        return temp;

                    case "avg":
                        // A date seed is divided by the record count first, and each later date
                        // adds its ticks divided by the count, e.g. 100 and 300 ticks over two
                        // records give 50 + 150 = 200.
                        if (temp is DateTime)
                        {
                            temp = new DateTime(((DateTime)temp).Ticks / query.Count());
                        }
                        foreach (var item in query.Skip(1))
                        {
                            var st = array[2].Eval(item as IDictionary<string, object>, parent);
                            CastValues(ref temp, ref st);
                            if (temp is double)
                            {
                                temp = (double)temp + (double)st;
                            }
                            else if (temp is DateTime date)
                            {
                                temp = new DateTime(date.Ticks + ((DateTime)st).Ticks / query.Count());
                            }
                            else if (temp is string)
                            {
                                temp = (string)temp + (string)st;
                            }
                        }
                        // The divisor is the total record count, e.g. values 2, 4 and 9 give 15 /
                        // 3 = 5.
                        if (temp is double)
                        {
                            return (double)temp / query.Count();
                        }
                        else if (temp is DateTime)
                        {
                            return temp;
                        }
                        else if (temp is string)
                        {
                            // Strings are concatenated and the result is their mean length: "ab"
                            // and "cde" give 5 / 2 = 2.5.
                            return (double)(temp as string).Length / (double)query.Count();
                        }
                        // A seed of any other type, such as null, ends with the null return below.
                        break;
                    default:
                        break;
                }
            }
            return null;
        }
    }
}
