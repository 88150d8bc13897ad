/*
 * Reflection-driven helpers that read attributes from properties, copy named members between
 * objects, pull values and IDs out of record lists by property name, turn DataTable rows into
 * typed objects, build classification classes and filter records with query expression trees. Most
 * list helpers take their PropertyInfo from the first item, return null for empty input or unknown
 * names, and swallow exceptions into default results. Filtering runs from QueryList to
 * ValidateRecord, which applies the optional Active check and fetches the executable tree;
 * ValidateExpression then recurses through And and Or groups down to ValidateCondition.
 * ValidateCondition converts the record value and the compare value to a common form (number, day
 * count, text or QuickScore parts) and hands them to CompareQueryValues, CompareStringValues or
 * CompareQuickScoreValues. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;

namespace CyneTra.Core.Utl
{
    /// <summary>
    /// extension methods
    /// </summary>
    public static class ExtensionMethod
    {
        /// <summary>
        /// get property catewgory
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sPropName"></param>
        /// <returns></returns>
        public static string GetFieldCategory(this object p, string sPropName)
        {
            // Looks up a public property by exact name on the runtime type and returns the text of
            // the first Category attribute declared on it. When no Category attribute is present,
            // indexing the empty array throws and the catch returns an empty string. A null object
            // gets the same empty string as an unknown property name.
            try
            {
                PropertyInfo property = p.GetType().GetProperty(sPropName);
                if (property == null)
                    return "";

                object[] attrs = property.GetCustomAttributes(typeof(CategoryAttribute), false);
                CategoryAttribute ca = attrs[0] as CategoryAttribute;
                return ca.Category;
            }
            catch { return ""; }
        }

        /// <summary>
        /// get field read only status by name
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sPropName"></param>
        /// <returns></returns>
        public static bool IsFieldReadonly(object p, string sPropName)
        {
            // Resolves the name on the runtime type and defers to the PropertyInfo overload. An
            // unknown name, a null object or any error reads as not read-only.
            try
            {
                PropertyInfo property = p.GetType().GetProperty(sPropName);
                if (property == null)
                    return false;
                else
                    return IsFieldReadonly(property);
            }
            catch { return false; }
        }

        /// <summary>
        /// get field read only status by property
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        public static bool IsFieldReadonly(this PropertyInfo propertyInfo)
        {
            try
            {

                // Only attributes declared on the property itself are requested (inherit is
                // false). With no ReadOnly attribute the property counts as writable; with one,
                // its IsReadOnly flag decides, so ReadOnly(false) also yields false.
                object[] attrs = propertyInfo.GetCustomAttributes(typeof(ReadOnlyAttribute), false);
                if (attrs == null || attrs.Length == 0)
                    return false;
                return (attrs[0] as ReadOnlyAttribute).IsReadOnly;
            }
            catch { return false; }
        }

        /// <summary>
        /// is this field browsable
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        public static bool IsFieldBrowsable(this PropertyInfo propertyInfo)
        {
            try
            {
                // Browsable is the default: a null property, a property with no Browsable
                // attribute, or an error while reading attributes all return true. Only an
                // explicit Browsable(false) hides a field.
                if (propertyInfo == null)
                    return true;

                object[] attrs = propertyInfo.GetCustomAttributes(typeof(BrowsableAttribute), false);
                if (attrs == null || attrs.Length == 0)
                    return true;

                return (attrs[0] as BrowsableAttribute).Browsable;
            }
            catch { return true; }
        }

        /// <summary>
        /// get candidate model name
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetFieldDisplayName(this PropertyInfo property)
        {
            // Names are chosen in a fixed order: a DisplayName attribute wins over a Display
            // attribute's Name, and the property's own name is the fallback. For example, a
            // property Diameter marked only with Display(Name = "Pipe Diameter") returns "Pipe
            // Diameter".
            var displayNameAttribute = property.GetCustomAttribute<DisplayNameAttribute>();
            if (displayNameAttribute != null)
            {
                return displayNameAttribute.DisplayName;
            }

            var displayAttribute = property.GetCustomAttribute<DisplayAttribute>();
            if (displayAttribute != null)
            {
                return displayAttribute.Name;
            }
            return property.Name;
        }

        /// <summary>
        /// The display name of the asset type's property that a map field is named after; a field
        /// with no such property keeps its own name.
        /// </summary>
        public static string GetFieldDisplayName(this Type pAssetType, string sField)
        {
            // An empty field name or a null type skips the lookup entirely, and the field text is
            // handed back unchanged, exactly as for a name with no matching property.
            PropertyInfo property = string.IsNullOrEmpty(sField) ? null : pAssetType?.GetProperty(sField);
            return property == null ? sField : property.GetFieldDisplayName();
        }

        /// <summary>
        /// The display name of a water output map field: node fields are read from the junction,
        /// link fields from the pipe.
        /// </summary>
        public static string GetWaterMapFieldDisplayName(bool bIsNode, string sField)
        {
            // Only two types are consulted: node fields use Junction's properties and every other
            // field uses Pipe's, so a node field that exists only on Pipe falls back to its raw
            // name.
            return GetFieldDisplayName(bIsNode ? typeof(CyneTra.Core.Water.Junction) : typeof(CyneTra.Core.Water.Pipe), sField);
        }

        /// <summary>
        /// update a given field or property
        /// </summary>
        /// <param name="pFrom"></param>
        /// <param name="pTo"></param>
        /// <param name="sFieldName"></param>
        private static void UpdateField(object pFrom, object pTo, string sFieldName)
        {
            // A public field with the name on the source decides the path. When one is found, only
            // a field of that name on the target is written, and a target that exposes the name as
            // a property instead is left untouched. Without a source field, properties are copied
            // instead, and a missing member on either side ends the call quietly.
            try
            {
                System.Reflection.FieldInfo fi = pFrom.GetType().GetField(sFieldName);
                if (fi != null)
                {
                    System.Reflection.FieldInfo fiTo = pTo.GetType().GetField(sFieldName);
                    if (fiTo == null)
                        return;
                    object oVal = fi.GetValue(pFrom);
                    fiTo.SetValue(pTo, oVal);
                }
                else
                {
                    PropertyInfo pi = pFrom.GetType().GetProperty(sFieldName);
                    if (pi == null)
                        return;
                    PropertyInfo piTo = pTo.GetType().GetProperty(sFieldName);
                    if (piTo == null)
                        return;
                    object oVal = pi.GetValue(pFrom);
                    // Errors such as a target property with no setter, a value of the wrong type
                    // or a null object land in the empty catch. That one member is skipped, and
                    // the remaining names in UpdateFields still run.
                    piTo.SetValue(pTo, oVal);
                }
            }
            catch { }
        }

        /// <summary>
        /// update fields on one object from another object
        /// based on the field set
        /// </summary>
        /// <param name="pFrom"></param>
        /// <param name="pTo"></param>
        /// <param name="pFieldSet"></param>
        public static void UpdateFields(this object pFrom, object pTo, HashSet<string> pFieldSet)
        {
            // A null or empty name set copies nothing. Names are copied one at a time in the set's
            // enumeration order, and each failure stays inside UpdateField, so the call never
            // reports which names were applied.
            if (pFieldSet == null || pFieldSet.Count < 1)
                return;
            foreach (string sFieldName in pFieldSet)
            {
                UpdateField(pFrom, pTo, sFieldName);
            }
        }

        /// <summary>
        /// check if a give value type is numeric
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool IsNumericType(Type type)
        {
            // Only these eleven exact types count. Nullable wrappers such as int?, enums, char and
            // bool are not numeric here, which governs IsFieldNumarical, the zero test in
            // GetMissingValueList and the maximum tracking in GetListFieldValuePairs.
            return type == typeof(byte)
                || type == typeof(sbyte)
                || type == typeof(short)
                || type == typeof(ushort)
                || type == typeof(int)
                || type == typeof(uint)
                || type == typeof(long)
                || type == typeof(ulong)
                || type == typeof(float)
                || type == typeof(double)
                || type == typeof(decimal);
        }

        /// <summary>
        /// check if a field value is numeric
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sPropName"></param>
        /// <returns></returns>
        public static bool IsFieldNumarical(object p, string sPropName)
        {
            try
            {
                // Judges the declared property type, not the current value, so an int? property
                // returns false even when it holds a number. An unknown name or a null object also
                // gives false.
                PropertyInfo property = p.GetType().GetProperty(sPropName);
                if (property == null)
                    return false;

                Type t = property.PropertyType;
                return IsNumericType(t);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// save a given object to Json file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="sFile"></param>
        /// <param name="nFormat"></param>
        /// <returns></returns>
        public static bool SaveToJson<T>(this T source, string sFile,
            Formatting nFormat = Newtonsoft.Json.Formatting.Indented)
        {
            // A null source is refused up front. Otherwise the object is serialised with Json.NET
            // in the given formatting and written with File.WriteAllText, which replaces any
            // existing file; serialisation or I/O failures turn into false instead of an
            // exception.
            if (source == null)
                return false;
            try
            {
                string sJson = JsonConvert.SerializeObject(source, nFormat);
                File.WriteAllText(sFile, sJson);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// get invalid missing fields from a given list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="sIDField"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static List<string> GetInvalidValueList<T>(this IList<T> source, string sIDField, string fieldName)
        {
            // Null or empty input returns null rather than an empty list, so callers can tell
            // "nothing to check" apart from "no invalid values".
            if (source == null || source.Count < 1)
                return null;

            PropertyInfo pValueProInfo;
            PropertyInfo pIDProInfo;
            var first = source[0];
            // Both property lookups use the first item's runtime type and are reused for every
            // item, so all items must share those properties. Either name missing on that type
            // returns null.
            pValueProInfo = first.GetType().GetProperty(fieldName);
            if (pValueProInfo == null)
                return null;

            pIDProInfo = first.GetType().GetProperty(sIDField);
            if (pIDProInfo == null)
                return null;

            return source.Where(s =>
            {
                var obj = pValueProInfo.GetValue(s, null);
                if (obj == null)
                {
                    return true;
                }
                return Convert.ToDouble(obj) <= 0;
            }).Select(p =>
            {
                var obj = pIDProInfo.GetValue(p, null);
                if (obj == null)
                    return "";
                return Convert.ToString(obj);
            }).ToList();
        }

        /// <summary>
        /// get missing fields
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="sIDField"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static List<string> GetMissingValueList<T>(this IList<T> source, string sIDField, string fieldName)
        {
            if (source == null || source.Count < 1)
                return null;

            PropertyInfo pValueProInfo;
            PropertyInfo pIDProInfo;
            var first = source[0];
            pValueProInfo = first.GetType().GetProperty(fieldName);
            if (pValueProInfo == null)
                return null;
            pIDProInfo = first.GetType().GetProperty(sIDField);
            if (pIDProInfo == null)
                return null;
            // The value property's declared type picks the test once for the whole list: strings
            // count as missing when empty, the eleven numeric types when exactly zero, and any
            // other type only when null. Unlike GetInvalidValueList, a negative number is not
            // missing, so -3 passes here while 0 and null do not.
            var nType = pValueProInfo.PropertyType;
            return source.Where(s =>
            {
                var obj = pValueProInfo.GetValue(s, null);
                if (obj == null)
                {
                    return true;
                }
                if (nType == typeof(string))
                    return string.IsNullOrEmpty(Convert.ToString(obj));
                else if (IsNumericType(nType))

                    return Convert.ToDouble(obj) == 0;

                return false;
            })
            .Select(p =>
           {
               // IDs come back in source order as strings. A record whose ID is null still appears
               // as an empty string, so the result can hold blanks and duplicates.
               var obj = pIDProInfo.GetValue(p, null);
               if (obj == null)
                   return "";
               return Convert.ToString(obj);
           }).ToList();
        }

        /// <summary>
        /// extension method to extract double values from a given list and field name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static List<double> GetValueList<T>(this IList<T> source, string fieldName)
        {
            // Returns null for null or empty input or when the first item lacks the property;
            // otherwise it returns one double per item in list order.
            if (source == null || source.Count < 1)
                return null;

            PropertyInfo pProInfo;
            var first = source[0];
            pProInfo = first.GetType().GetProperty(fieldName);
            if (pProInfo == null)
                return null;

            // For string properties each value is cut to its first space-delimited token by
            // GetFirstToken and parsed by Str2Dbl with 0 as the fallback, and a null string
            // becomes 0. This path reuses the first item's PropertyInfo for all items.
            if (pProInfo.PropertyType == typeof(string))
            {
                return source.Select(s =>
                {
                    var obj = pProInfo.GetValue(s, null);
                    if (obj == null)
                        return 0;
                    string sVal = (string)obj;
                    sVal = StringHandling.GetFirstToken(sVal, " ");
                    return StringHandling.Str2Dbl(sVal, 0);
                }).ToList();
            }
            else
            {
                return source.Select(s =>
                Convert.ToDouble(s.GetType().GetProperty(fieldName).GetValue(s, null))).ToList();
            }
        }

        /// <summary>
        /// extracts certain number of items from list in a random order
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static IEnumerable<T> PickRandom<T>(this IList<T> source, int count)
        {
            // Each item gets a random sort key from a fresh Random, and Take keeps the first count
            // items of the shuffled order. The result is lazy, so every enumeration reshuffles and
            // can yield a different subset. A count above the list size returns every item, and
            // zero or less returns none.
            var rnd = new Random();
            return source.OrderBy(x => rnd.Next()).Take(count);
        }
        /// <summary>
        /// extract uid as key and field value as value pairs from a list of objects
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="inputList"></param>
        /// <param name="sIDField"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetTwinListFieldValuePairs<E>(this List<E> inputList, string sIDField, string sField)
        {
            // A null or empty list returns null, like the sibling methods.
            if (string.IsNullOrEmpty(sIDField))
                return null;
            if (string.IsNullOrEmpty(sField))
                return null;
            if (inputList == null || inputList.Count < 1)
                return null;

            // get the first item to figure out the field type
            PropertyInfo pInfo = inputList[0].GetType().GetProperty(sField);
            // The value and ID properties are taken from the first item's runtime type and reused
            // for every item. Either name missing there returns null.
            if (pInfo == null)
                return null;

            PropertyInfo idInfo = inputList[0].GetType().GetProperty(sIDField);
            if (idInfo == null)
                return null;

            // Each entry maps an ID string to a double. Null or blank IDs are skipped, the first
            // record seen for an ID wins and later duplicates are ignored. An item that throws
            // during reading or conversion is dropped on its own by the catch.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (E e in inputList)
            {
                try
                {
                    if (idInfo.GetValue(e) == null)
                        continue;

                    string sKey = Convert.ToString(idInfo.GetValue(e));
                    if (string.IsNullOrWhiteSpace(sKey))
                        continue;//ignore empty key

                    if (dict.ContainsKey(sKey))
                        continue; //skip duplicates

                    double nVal = 0;
                    var val = pInfo.GetValue(e);

                    if (pInfo.PropertyType == typeof(string))
                    {
                        if (val != null)
                        {
                            string sVal = (string)val;
                            sVal = StringHandling.GetFirstToken(sVal, " ");
                            nVal = StringHandling.Str2Dbl(sVal, 0);
                        }
                    }
                    else
                    {
                        nVal = Convert.ToDouble(val);
                    }

                    dict.Add(sKey, nVal);

                }
                catch (Exception) { }

            }

            return dict;
        }

        /// <summary>
        /// return quick score components
        /// </summary>
        /// <param name="sQuickScore"></param>
        /// <param name="nHighestScore"></param>
        /// <param name="nHighestCount"></param>
        /// <param name="n2ndScore"></param>
        /// <param name="n2ndCount"></param>
        /// <returns></returns>
        private static bool GetQuickScoreValues(string sQuickScore, ref int nHighestScore, ref int nHighestCount,
            ref int n2ndScore, ref int n2ndCount)
        {
            // All four outputs are zeroed first, so any early return leaves the parts not yet read
            // at 0.
            nHighestScore = 0;
            nHighestCount = 0;
            n2ndScore = 0;
            n2ndCount = 0;

            // The text is read one character per part: position 0 is the highest score digit,
            // position 1 its count, position 2 the second score digit and position 3 that score's
            // count. Text shorter than two characters, or text that starts with a non-digit,
            // fails.
            if (string.IsNullOrWhiteSpace(sQuickScore) || sQuickScore.Length < 2)
                return false;

            string sVal = sQuickScore.Substring(0, 1);
            if (!StringHandling.IsNumeric(sVal))
                return false;

            nHighestScore = StringHandling.Str2Int(sVal, 0);
            // A highest score of zero ends parsing with success and every other part at 0, as for
            // "00".
            if (nHighestScore <= 0)
                return true;

            string sNext = sQuickScore.Substring(1, 1);
            if (StringHandling.IsNumeric(sNext))
            {
                nHighestCount = StringHandling.Str2Int(sNext, 0);
            }
            else
            {
                // A count that is not a digit is taken from its character code as 10 + code - 64.
                // For 'C' (code 67) that gives 13, so letters extend counts past 9.
                int nVal = sNext[0];
                nHighestCount = 10 + nVal - 64;
            }

            // A two-character score is complete: "52" yields highest score 5 with count 2 and a
            // zero second part.
            if (sQuickScore.Length < 3)
                return true;

            // A third character that is not a digit fails the call, with the first pair already
            // stored.
            sVal = sQuickScore.Substring(2, 1);
            if (!StringHandling.IsNumeric(sVal))
                return false;

            // A second score of zero ends parsing successfully with its count left at 0, as for
            // "520".
            n2ndScore = StringHandling.Str2Int(sVal, 0);
            if (n2ndScore <= 0)
                return true;

            // A positive second score needs its count: "523" returns false with 5, 2 and 3 stored,
            // while "5231" returns true with a second count of 1. A letter count follows the same
            // code rule as above.
            if (sQuickScore.Length < 4)
                return false;

            sNext = sQuickScore.Substring(3, 1);
            if (StringHandling.IsNumeric(sNext))
            {
                n2ndCount = StringHandling.Str2Int(sNext, 0);
            }
            else
            {
                int nVal = sNext[0];
                n2ndCount = 10 + nVal - 64;
            }
            return true;
        }

        /// <summary>
        /// check if one quick score >, < then other
        /// </summary>
        /// <param name="nQ1"></param>
        /// <param name="nQ2"></param>
        /// <param name="nQ3"></param>
        /// <param name="nQ4"></param>
        /// <param name="nQC1"></param>
        /// <param name="nQC2"></param>
        /// <param name="nQC3"></param>
        /// <param name="nQC4"></param>
        /// <returns></returns>
        private static bool IsQuickScoreEqual(int nQ1, int nQ2, int nQ3, int nQ4, int nQC1, int nQC2, int nQC3, int nQC4)
        {
            // Equality needs all four parts to match position by position.
            return nQ1 == nQC1 && nQ2 == nQC2 && nQ3 == nQC3 && nQ4 == nQC4;
        }

        /// <summary>
        /// check if a quick score is less than the other
        /// </summary>
        /// <param name="nQ1"></param>
        /// <param name="nQ2"></param>
        /// <param name="nQ3"></param>
        /// <param name="nQ4"></param>
        /// <param name="nQC1"></param>
        /// <param name="nQC2"></param>
        /// <param name="nQC3"></param>
        /// <param name="nQC4"></param>
        /// <returns></returns>
        private static bool IsQuickScoreLess(int nQ1, int nQ2, int nQ3, int nQ4, int nQC1, int nQC2, int nQC3, int nQC4)
        {
            // Parts are compared lexicographically: the first part decides, and each later part is
            // consulted only when all earlier ones tie. For instance, (5,2,0,0) is less than
            // (5,3,0,0), and (5,2,3,1) is less than (5,2,3,2). Equal tuples return false.
            bool bRes = false;
            if (nQ1 < nQC1)
                bRes = true;
            else if (nQ1 == nQC1)
            {
                if (nQ2 < nQC2)
                    bRes = true;
                else if (nQ2 == nQC2)
                {
                    if (nQ3 < nQC3)
                        bRes = true;
                    else if (nQ3 == nQC3)
                    {
                        bRes = nQ4 < nQC4;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// check if a quick score is greater than the other
        /// </summary>
        /// <param name="nQ1"></param>
        /// <param name="nQ2"></param>
        /// <param name="nQ3"></param>
        /// <param name="nQ4"></param>
        /// <param name="nQC1"></param>
        /// <param name="nQC2"></param>
        /// <param name="nQC3"></param>
        /// <param name="nQC4"></param>
        /// <returns></returns>
        private static bool IsQuickScoreGreater(int nQ1, int nQ2, int nQ3, int nQ4, int nQC1, int nQC2, int nQC3, int nQC4)
        {
            // Mirrors IsQuickScoreLess with the comparisons reversed. For example, (6,0,0,0) is
            // greater than (5,9,9,9) because the first part decides before any count is looked at.
            bool bRes = false;
            if (nQ1 > nQC1)
                bRes = true;
            else if (nQ1 == nQC1)
            {
                if (nQ2 > nQC2)
                    bRes = true;
                else if (nQ2 == nQC2)
                {
                    if (nQ3 > nQC3)
                        bRes = true;
                    else if (nQ3 == nQC3)
                    {
                        bRes = nQ4 > nQC4;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// validate a given record with a given query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="x"></param>
        /// <param name="pQuery"></param>
        /// <param name="bActiveCheck"></param>
        /// <returns></returns>
        private static bool ValidateRecord<T>(this T x, QueryInfo pQuery, bool bActiveCheck = false, bool bConvertString = true)
        {
            // Tests one record for QueryList and QueryChildTableList, running EnsurePortableValues
            // on the query before each record. The Active filter applies only when the caller asks
            // for it and the query is active-only, and then only to records with a non-null bool
            // Active property. Records without such a property pass this step.
            pQuery.EnsurePortableValues();
            if (bActiveCheck && pQuery.ActiveOnly)
            {

                PropertyInfo info = x.GetType().GetProperty("Active");
                if (info != null)
                {
                    if (info.PropertyType == typeof(bool))
                    {
                        object value = info.GetValue(x);
                        if (value != null)
                        {
                            if (!(bool)value)
                                return false;
                        }
                    }
                }
            }

            // The query is evaluated through the tree returned by GetExecutableExpression, and a
            // null tree rejects every record.
            QueryExpressionInfo expression = pQuery.GetExecutableExpression();
            if (expression == null)
                return false;

            return ValidateExpression(x, pQuery, expression, bConvertString);
        }

        /// <summary>
        /// validate a record against an expression tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="x"></param>
        /// <param name="pQuery"></param>
        /// <param name="pExpression"></param>
        /// <param name="bConvertString"></param>
        /// <returns></returns>
        private static bool ValidateExpression<T>(T x, QueryInfo pQuery, QueryExpressionInfo pExpression, bool bConvertString)
        {
            // Evaluates the tree recursively: a condition node is tested directly, and a group
            // combines the results of its children.
            if (pExpression == null)
                return false;

            if (pExpression.IsCondition)
                return ValidateCondition(x, pQuery, pExpression, bConvertString);

            // Only non-null children that are groups, or conditions naming a field, take part;
            // conditions with an empty Field are dropped silently. A group left with no such
            // children is false, so an empty nested group fails an And parent and adds nothing to
            // an Or parent.
            var aValidNodes = pExpression.Children?
                .Where(p => p != null && ((p.IsCondition && !string.IsNullOrEmpty(p.Field)) || p.IsGroup))
                .ToList() ?? new List<QueryExpressionInfo>();
            if (aValidNodes.Count < 1)
                return false;

            // Or returns on the first passing child. Every other operator value is treated as And,
            // which stops at the first failing child.
            if (pExpression.LogicalOperator == QueryLogicalOperator.Or)
            {
                foreach (var pChild in aValidNodes)
                {
                    if (ValidateExpression(x, pQuery, pChild, bConvertString))
                        return true;
                }

                return false;
            }

            foreach (var pChild in aValidNodes)
            {
                if (!ValidateExpression(x, pQuery, pChild, bConvertString))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// validate a single condition against a record
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="x"></param>
        /// <param name="pQuery"></param>
        /// <param name="pCondition"></param>
        /// <param name="bConvertString"></param>
        /// <returns></returns>
        private static bool ValidateCondition<T>(T x, QueryInfo pQuery, QueryExpressionInfo pCondition, bool bConvertString)
        {
            
            // nScore, n2Score, n2Count and n1Count receive the record's QuickScore parts in
            // GetQuickScoreValues' output order (highest score, its count, second score, its
            // count). The nC variables hold the compare value's parts in the same order, and isInt
            // marks that the QuickScore path is taken.
            int nScore = 0;
            int n2Score = 0;
            int n2Count = 0;
            int n1Count = 0;
            int nC3Score = 0;
            int nC2Score = 0;
            int nC1Count = 0;
            int nC2Count = 0;
            bool isInt = false;
            object val = 0;

            // The field is matched by exact name first and then case-insensitively among public
            // instance properties, so "diameter" still finds Diameter. A field found by neither
            // lookup fails the condition.
            PropertyInfo pInfo = x.GetType().GetProperty(pCondition.Field);
            if (pInfo == null)
                pInfo = x.GetType().GetProperty(
                    pCondition.Field,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (pInfo == null)
                return false;
            var recordValue = pInfo.GetValue(x);
            // IsNull and IsNotNull test the raw property value, before any conversion, against a
            // null compare value. A null value is null, an empty string also counts as null
            // through CompareStringValues, and any other non-null value is not null.
            if (pCondition.Operation == CompareFieldOperation.IsNull || pCondition.Operation == CompareFieldOperation.IsNotNull)
                return CompareQueryValues(pCondition.Operation, recordValue, null);
            // Text-pattern, Contains and DoesNotContain operations use the raw value, so the numeric
            // parsing below does not apply to them.
            if (IsTextPatternOperation(pCondition.Operation))
            {
                val = recordValue;
            }
            else if (pCondition.Operation == CompareFieldOperation.Contains ||
                     pCondition.Operation == CompareFieldOperation.DoesNotContain)
            {
                val = recordValue;
            }
            else if (pInfo.PropertyType == typeof(string))
            {
                // With bConvertString set, most string fields are compared as numbers taken from
                // their leading token. Description, Tag and AssetId stay text, and QuickScore is
                // parsed below.
                if (bConvertString && pCondition.Field != "Description" && pCondition.Field != "Tag" && pCondition.Field != "AssetId" && pCondition.Field != "QuickScore")
                {
                    // A null string leaves val at its initial 0, so it is compared as zero.
                    // Quality text containing a colon is trimmed with TrimFirstToken on ":" and
                    // cut at a percent sign if one remains. The first space-delimited token is
                    // then parsed with 0 as the fallback.
                    if (recordValue != null)
                    {
                        string sVal = (string)recordValue;
                        if (pCondition.Field == "Quality" && !string.IsNullOrEmpty(sVal) && sVal.IndexOf(":") >= 0)
                        {
                            sVal = StringHandling.TrimFirstToken(sVal, ":");
                            if (sVal.IndexOf("%") >= 0)
                                sVal = StringHandling.GetFirstToken(sVal, "%");
                        }
                        sVal = StringHandling.GetFirstToken(sVal, " ");
                        val = StringHandling.Str2Dbl(sVal, 0);
                    }
                }
                else
                {
                    // QuickScore text is split into four integer parts, not parsed as one number,
                    // and is compared through CompareQuickScoreValues further down. The parse
                    // result is not checked, so a malformed score compares as the parts read
                    // before parsing stopped, with the rest at 0.
                    if (pCondition.Field == "QuickScore")
                    {
                        isInt = true;
                        if (recordValue != null)
                        {
                            string sVal = (string)recordValue;
                            GetQuickScoreValues(sVal, ref nScore, ref n2Score, ref n2Count, ref n1Count);
                        }
                    }
                    else
                    {
                        val = recordValue;
                    }
                }
            }
            else if (pInfo.PropertyType == typeof(bool))
            {
                // A bool becomes 1 or 0 so that the ordering operators work, and the compare side
                // is mapped the same way below.
                val = (bool)recordValue ? 1 : 0;
            }
            else if (pInfo.PropertyType == typeof(DateTime))
            {
                // Dates are reduced to a double according to the condition's ValueType: Date
                // compares whole days, Time compares seconds since midnight, and other types
                // compare the full timestamp.
                val = GetDateTimeComparableValue(Convert.ToDateTime(recordValue), pCondition.ValueType);
            }
            else if (Nullable.GetUnderlyingType(pInfo.PropertyType)?.IsEnum == true)
            {
                // nullable enum
                if (recordValue != null)
                    val = (int)recordValue;
                else
                    val = -1;
            }
            else
            {
                val = Convert.ToDouble(recordValue);
            }
            // The literal compare value comes from GetEvaluationValue. When the condition names
            // another field as its operand, that field's value on the same record replaces it,
            // found by the same exact-then-case-insensitive lookup, and it goes through the same
            // conversions below.
            object pComparingVal = pQuery.GetEvaluationValue(pCondition);

            // It is possible that the comparing val is a field
            if (QueryInfo.IsFieldOperand(pCondition))
            {
                PropertyInfo pComparingInfo = x.GetType().GetProperty(pCondition.CompareField);
                if (pComparingInfo == null)
                    pComparingInfo = x.GetType().GetProperty(
                        pCondition.CompareField,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (pComparingInfo == null)
                    return false;

                // get the comparing value from the new field
                pComparingVal = pComparingInfo.GetValue(x);
            }

            // cVal1 is brought into the same form as val so that the final comparison compares
            // like with like. It stays 0 when an enum name on a plain enum field cannot be parsed.
            object cVal1 = 0;
            if (isInt)
            {
                // The compare value is parsed as QuickScore text, and a null compare value leaves
                // all four of its parts at 0.
                if (pComparingVal != null)
                {
                    string sVal = pComparingVal.ToString();
                    GetQuickScoreValues(sVal, ref nC3Score, ref nC2Score, ref nC2Count, ref nC1Count);
                }
                return CompareQuickScoreValues(pCondition.Operation, nScore, n2Score, n2Count, n1Count, nC3Score, nC2Score, nC2Count, nC1Count);
            }
            // For plain enums the compare text is parsed by name with case-sensitive TryParse and
            // stored as an int, while val holds the double of the underlying value; dynamic
            // comparison still matches them numerically. Nullable enums parse case-insensitively,
            // and an unknown name becomes -1.
            if (pInfo.PropertyType.IsEnum && pComparingVal is string str1)
            {
                // Property is enum → compare names
                if (Enum.TryParse(pInfo.PropertyType, str1, out var parsed))
                    cVal1 = (int)parsed;
            }
            else if (Nullable.GetUnderlyingType(pInfo.PropertyType)?.IsEnum == true && pComparingVal is string str)
            {
                var enumType = Nullable.GetUnderlyingType(pInfo.PropertyType);
                if (Enum.TryParse(enumType, str, true, out var parsed))
                    cVal1 = (int)parsed;
                else
                    cVal1 = -1; // Invalid value → never matches
            }
            else if (IsTextPatternOperation(pCondition.Operation))
            {
                // Text-pattern and Contains operations pass the compare value through unchanged
                // for the text handling in CompareStringValues and ContainsQueryValue.
                cVal1 = pComparingVal;
            }
            else if (pCondition.Operation == CompareFieldOperation.Contains ||
                     pCondition.Operation == CompareFieldOperation.DoesNotContain)
            {
                cVal1 = pComparingVal;
            }
            else if (pInfo.PropertyType == typeof(string) &&
                     (!bConvertString || pCondition.Field == "Description" || pCondition.Field == "Tag" || pCondition.Field == "AssetId"))
            {
                // Fields kept as text, and every string field when bConvertString is off, compare
                // against the raw compare value. With bConvertString on, other string fields fall
                // to the final branch, and their compare value must convert to a double.
                cVal1 = pComparingVal;
            }
            else if (pInfo.PropertyType == typeof(bool))
            {
                // The compare value is normalised to text, read by Str2Bool with false as the
                // fallback, and mapped to 1 or 0 to match the record side.
                var boolStr = QueryInfo.NormalizePortableValue(pComparingVal) ?? "";
                cVal1 = StringHandling.Str2Bool(boolStr, false) ? 1 : 0;
            }
            else if (pInfo.PropertyType == typeof(DateTime))
            {
                // The compare text is converted by StringHandling.ConvertToDateTime and reduced
                // with the same ValueType as the record. With Time, for example, 13:30:00 on both
                // sides becomes 48600 seconds.
                cVal1 = GetDateTimeComparableValue(
                    StringHandling.ConvertToDateTime(pComparingVal.ToString()),
                    pCondition.ValueType);
            }
            else
            {
                cVal1 = Convert.ToDouble(pComparingVal);
            }
            
            return CompareQueryValues(pCondition.Operation, val, cVal1) ;
        }

        /// <summary>
        /// compare values based on a given condition
        /// </summary>
        /// <param name="nOperation"></param>
        /// <param name="nQ1"></param>
        /// <param name="nQ2"></param>
        /// <param name="nQ3"></param>
        /// <param name="nQ4"></param>
        /// <param name="nQC1"></param>
        /// <param name="nQC2"></param>
        /// <param name="nQC3"></param>
        /// <param name="nQC4"></param>
        /// <returns></returns>
        private static bool CompareQuickScoreValues(CompareFieldOperation nOperation, int nQ1, int nQ2, int nQ3, int nQ4,
            int nQC1, int nQC2, int nQC3, int nQC4)
        {
            // Maps each operation onto the lexicographic part comparisons, with GreaterEqual and
            // LessEqual adding exact equality. Operations without a case here, such as Contains,
            // give false.
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                    return nQ1 == nQC1 && nQ2 == nQC2 && nQ3 == nQC3 && nQ4 == nQC4;
                case CompareFieldOperation.NotEqual:
                    // NotEqual is true when any of the four parts differs, for example (5,2,3,1)
                    // against (5,2,3,2).
                    return !(nQ1 == nQC1 && nQ2 == nQC2 && nQ3 == nQC3) ||
                           nQ4 != nQC4;
                case CompareFieldOperation.Greater:
                    return IsQuickScoreGreater(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4);
                case CompareFieldOperation.Less:
                    return IsQuickScoreLess(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4);
                case CompareFieldOperation.GreaterEqual:
                    return IsQuickScoreGreater(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4) ||
                           IsQuickScoreEqual(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4);
                case CompareFieldOperation.LessEqual:
                    return IsQuickScoreLess(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4) ||
                           IsQuickScoreEqual(nQ1, nQ2, nQ3, nQ4, nQC1, nQC2, nQC3, nQC4);
                default: break;
            }
            return false;
        }

        /// <summary>
        /// Date drops the time of day before converting through ToDecimalDays. Time keeps only
        /// seconds since midnight, so 13:30:00 gives 48600. Any other value type converts the full
        /// date and time through ToDecimalDays.
        /// </summary>
        private static double GetDateTimeComparableValue(DateTime dtValue, QueryValueType nValueType)
        {
            switch (nValueType)
            {
                case QueryValueType.Date:
                    return StringHandling.ToDecimalDays(dtValue.Date);
                case QueryValueType.Time:
                    return dtValue.TimeOfDay.TotalSeconds;
                default:
                    return StringHandling.ToDecimalDays(dtValue);
            }
        }

        private static bool ContainsQueryValue(object pRecordValue, object pCompareValue)
        {
            // Contains means "equals one of": the record value is normalised to one text and
            // checked, ignoring case, against every text that NormalizePortableValues yields for
            // the compare value. For a record value "PVC" and compare values "pvc" and "DI" the
            // result is true. A null or empty record text matches nothing.
            if (pRecordValue == null || pCompareValue == null)
                return false;

            string recordText = QueryInfo.NormalizePortableValue(pRecordValue);
            if (string.IsNullOrEmpty(recordText))
                return false;

            foreach (var compareText in QueryInfo.NormalizePortableValues(pCompareValue))
            {
                if (!string.IsNullOrEmpty(compareText) &&
                    string.Equals(recordText, compareText, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private static bool IsTextPatternOperation(CompareFieldOperation nOperation)
        {
            return nOperation == CompareFieldOperation.BeginsWith ||
                   nOperation == CompareFieldOperation.EndsWith ||
                   nOperation == CompareFieldOperation.ContainsText ||
                   nOperation == CompareFieldOperation.DoesNotContainText;
        }

        private static bool CompareQueryValues(CompareFieldOperation nOperation, object pRecordValue, object pCompareValue)
        {
            // A null record value equals an empty or null compare value and differs from any
            // non-empty one. IsNull is true for it, and every ordering and text operation is
            // false.
            if (pRecordValue == null)
            {
                string compareText = QueryInfo.NormalizePortableValue(pCompareValue);
                switch (nOperation)
                {
                    case CompareFieldOperation.Equal:
                        return string.IsNullOrEmpty(compareText);
                    case CompareFieldOperation.NotEqual:
                        return !string.IsNullOrEmpty(compareText);
                    case CompareFieldOperation.IsNull:
                        return true;
                    case CompareFieldOperation.IsNotNull:
                        return false;
                    default:
                        return false;
                }
            }

            // Strings go to text comparison, and other values compare through dynamic dispatch on
            // their converted runtime types.
            if (pRecordValue is string)
                return CompareStringValues(nOperation, pRecordValue, pCompareValue);

            // The operators resolve at run time, so a double record value against an int compare
            // value still compares numerically (3.0 == 3 is true). Text-pattern operations reach
            // the default case here, so BeginsWith on a numeric field is false.
            dynamic val = pRecordValue;
            dynamic compareVal = pCompareValue;
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                    return val == compareVal;
                case CompareFieldOperation.NotEqual:
                    return val != compareVal;
                case CompareFieldOperation.Greater:
                    return val > compareVal;
                case CompareFieldOperation.Less:
                    return val < compareVal;
                case CompareFieldOperation.GreaterEqual:
                    return val >= compareVal;
                case CompareFieldOperation.LessEqual:
                    return val <= compareVal;
                case CompareFieldOperation.Contains:
                    return ContainsQueryValue(pRecordValue, pCompareValue);
                case CompareFieldOperation.DoesNotContain:
                    return !ContainsQueryValue(pRecordValue, pCompareValue);
                case CompareFieldOperation.IsNull:
                    return false;
                case CompareFieldOperation.IsNotNull:
                    return true;
                default:
                    return false;
            }
        }

        private static bool CompareStringValues(CompareFieldOperation nOperation, object pRecordValue, object pCompareValue)
        {
            // Both sides are normalised to text, and every comparison ignores case under ordinal
            // rules, so "abc" equals "ABC" and ordering follows character codes rather than
            // culture.
            string recordText = QueryInfo.NormalizePortableValue(pRecordValue);
            string compareText = QueryInfo.NormalizePortableValue(pCompareValue);
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                    return string.Equals(recordText, compareText, StringComparison.OrdinalIgnoreCase);
                case CompareFieldOperation.NotEqual:
                    return !string.Equals(recordText, compareText, StringComparison.OrdinalIgnoreCase);
                case CompareFieldOperation.Greater:
                    return string.Compare(recordText, compareText, StringComparison.OrdinalIgnoreCase) > 0;
                case CompareFieldOperation.Less:
                    return string.Compare(recordText, compareText, StringComparison.OrdinalIgnoreCase) < 0;
                case CompareFieldOperation.GreaterEqual:
                    return string.Compare(recordText, compareText, StringComparison.OrdinalIgnoreCase) >= 0;
                case CompareFieldOperation.LessEqual:
                    return string.Compare(recordText, compareText, StringComparison.OrdinalIgnoreCase) <= 0;
                case CompareFieldOperation.Contains:
                    return ContainsQueryValue(pRecordValue, pCompareValue);
                case CompareFieldOperation.DoesNotContain:
                    return !ContainsQueryValue(pRecordValue, pCompareValue);
                case CompareFieldOperation.BeginsWith:
                    // Begins, ends and contains-text checks go through CompareTextValue, which
                    // fails when either text is empty. DoesNotContainText negates that result, so
                    // an empty search text makes it true for every string record.
                    return CompareTextValue(pRecordValue, pCompareValue, (sRecordValue, sCompareValue) => sRecordValue.StartsWith(sCompareValue, StringComparison.OrdinalIgnoreCase));
                case CompareFieldOperation.EndsWith:
                    return CompareTextValue(pRecordValue, pCompareValue, (sRecordValue, sCompareValue) => sRecordValue.EndsWith(sCompareValue, StringComparison.OrdinalIgnoreCase));
                case CompareFieldOperation.ContainsText:
                    return CompareTextValue(pRecordValue, pCompareValue, (sRecordValue, sCompareValue) => sRecordValue.IndexOf(sCompareValue, StringComparison.OrdinalIgnoreCase) >= 0);
                case CompareFieldOperation.DoesNotContainText:
                    return !CompareTextValue(pRecordValue, pCompareValue, (sRecordValue, sCompareValue) => sRecordValue.IndexOf(sCompareValue, StringComparison.OrdinalIgnoreCase) >= 0);
                case CompareFieldOperation.IsNull:
                    // For a string record, IsNull also accepts an empty normalised text.
                    return string.IsNullOrEmpty(recordText);
                case CompareFieldOperation.IsNotNull:
                    return !string.IsNullOrEmpty(recordText);
                default:
                    return false;
            }
        }

        private static bool CompareTextValue(object pRecordValue, object pCompareValue, Func<string, string, bool> pCompare)
        {
            string recordText = QueryInfo.NormalizePortableValue(pRecordValue);
            string compareText = QueryInfo.NormalizePortableValue(pCompareValue);
            // An empty record text, an empty search text or a missing predicate fails the match
            // before the predicate runs.
            if (string.IsNullOrEmpty(recordText) || string.IsNullOrEmpty(compareText) || pCompare == null)
                return false;

            return pCompare(recordText, compareText);
        }

        /// <summary>
        /// query a list of items with the given query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="pQuery"></param>
        /// <param name="bActiveCheck"></param>
        /// <returns></returns>
        public static List<T> QueryList<T>(this IList<T> source, QueryInfo pQuery, bool bActiveCheck = false,
            bool bConvertString = true)
        {
            // A query with no first field returns null before any record is tested. pQuery must be
            // non-null, because this check runs outside the try.
            if (string.IsNullOrEmpty(pQuery.Field1))
                return null;

            try
            {
                // Matching records are kept in source order. Any exception while validating a
                // record, such as a failed conversion, abandons the whole query and returns null
                // instead of partial results.
                var queryitems = from x in source
                                 where x.ValidateRecord(pQuery, bActiveCheck, bConvertString)
                                 select x;
                return queryitems.ToList();

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Queries the records on their own fields (an inspection record carries its asset's
        /// attributes, which joinAsset names) and, with joinObservation, also keeps a record when
        /// one of its observation rows (its public Conditions list) passes the query. Null when
        /// the query has no first field.
        /// </summary>
        public static List<T> QueryList<T>(this IList<T> source, QueryInfo pQuery, bool joinAsset, bool joinObservation, bool bActiveCheck = false)
        {
            // Direct matches come from the three-argument QueryList, so string fields are
            // converted as numbers. A null result, from an empty first field or a failed query, is
            // returned as is, and so are the direct matches when joinObservation is off.
            List<T> reslist = QueryList(source, pQuery, bActiveCheck);
            if (reslist == null || !joinObservation)
                return reslist;
            // Records whose Conditions children match are merged with the direct matches by
            // walking the source again. This keeps source order and does not add a record twice
            // when it matches both ways; Contains relies on the items' equality. A failed child
            // query counts as having no child matches.
            List<T> childlist = QueryChildTableList(source, "Conditions", pQuery, bActiveCheck) ?? new List<T>();
            return source.Where(x => reslist.Contains(x) || childlist.Contains(x)).ToList();
        }

        /// <summary>
        /// query items based on a child table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="sChildPropertyName"></param>
        /// <param name="pQuery"></param>
        /// <param name="bActiveCheck"></param>
        /// <param name="bConvertString"></param>
        /// <returns></returns>
        public static List<T> QueryChildTableList<T>(this IList<T> source, string sChildPropertyName,
            QueryInfo pQuery, bool bActiveCheck = false, bool bConvertString = true)
        {
            // Both the query's first field and the child member name are required, and a missing
            // one returns null.
            if (string.IsNullOrEmpty(pQuery.Field1))
                return null;
            if (string.IsNullOrEmpty(sChildPropertyName))
                return null;

            try
            {
                var queryitems = source.Where(x =>
                {
                    // The children are read from a public instance field, not a property, of each
                    // record's runtime type. A record without that field, or with a null value in
                    // it, does not match.
                    System.Reflection.FieldInfo childInfo = x.GetType().GetField(sChildPropertyName);
                    if (childInfo == null)
                        return false;

                    object oChildren = childInfo.GetValue(x);
                    if (oChildren == null)
                        return false;

                    // Only values implementing IList are searched. A record matches as soon as one
                    // child passes ValidateRecord, which evaluates the child against its own
                    // runtime type.
                    if (oChildren is System.Collections.IList aChildren)
                    {
                        foreach (object pChild in aChildren)
                        {
                            if (ValidateRecord<object>(pChild, pQuery, bActiveCheck, bConvertString))
                                return true;
                        }
                    }

                    return false;
                });
                return queryitems.ToList();

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// get field index in the table
        /// </summary>
        /// <param name="pCols"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private static int GetFieldIndex(DataColumnCollection pCols, string fieldName)
        {
            // Column names are compared after removing spaces, with DefectCode renamed to
            // PACP_Code, and the match with the property name is exact and case-sensitive; a
            // column "Pipe Length" matches property PipeLength. The index returned belongs to the
            // original column name. Columns with empty names are ignored, and -1 means no match.
            foreach (DataColumn col in pCols)
            {
                string colname = col.ColumnName;
                if (string.IsNullOrEmpty(colname))
                {

                }
                else
                {
                    if (colname.IndexOf(" ") >= 0)
                        colname = colname.Replace(" ", "");
                    if (colname == "DefectCode")
                        colname = "PACP_Code";
                    if (colname == fieldName)
                        return pCols.IndexOf(col.ColumnName);
                }
            }

            return -1;
        }

        /// <summary>
        /// converts a data table to a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static List<T> ToList<T>(this DataTable table) where T : class, new()
        {
            // Each row becomes a new T filled property by property. A failure on one property is
            // swallowed and leaves its constructor default, while a failure outside the property
            // loop returns null for the whole table.
            try
            {
                List<T> list = new List<T>();
                DataColumnCollection cols = table.Columns;
                foreach (var row in table.AsEnumerable())
                {
                    T obj = new T();
                    foreach (var prop in obj.GetType().GetProperties())
                    {
                        try
                        {
                            // These properties are never filled from the table and keep whatever
                            // value the constructor sets.
                            if (prop.Name == "UID" || prop.Name == "Score" || prop.Name == "DraftRehabMethod" || prop.Name == "Cost" ||
                                prop.Name == "TotalCost" || prop.Name == "PeakScore" || prop.Name == "QuickScore" || prop.Name == "TotalScore" ||
                                prop.Name == "MeanScore" || prop.Name == "StructuralPeakScore" || prop.Name == "StructuralQuickScore" || prop.Name == "StructuralTotalScore" ||
                                prop.Name == "StructuralMeanScore" || prop.Name == "OMPeakScore" || prop.Name == "OMQuickScore" || prop.Name == "OMTotalScore" ||
                                prop.Name == "OMMeanScore" || prop.Name == "QCCheck" || prop.Name == "PipeID" ||
                                prop.Name == "VideoName" || prop.Name == "VideoName2" ||
                                prop.Name == "VideoLocation" || prop.Name == "HeaderAccuracyLevel" || prop.Name == "DetailAccuracyPoints" || prop.Name == "SourceID"
                            )
                                continue;

                            // Pre_Cleaning reads the column named "Pre-Cleaning" directly, since
                            // space stripping in GetFieldIndex cannot turn a hyphen into an
                            // underscore. If that column is absent, the lookup throws and the
                            // property stays at its default.
                            if (prop.Name == "Pre_Cleaning")
                            {
                                PropertyInfo pInfo = obj.GetType().GetProperty(prop.Name);
                                pInfo.SetValue(obj, Convert.ChangeType(row["Pre-Cleaning"], pInfo.PropertyType), null);
                                continue;
                            }

                            int idx = GetFieldIndex(cols, prop.Name);
                            if (idx < 0)
                                continue; //not found!

                            // Database nulls leave the property at its default instead of being
                            // converted.
                            if (row[idx] == DBNull.Value)
                                continue;

                            PropertyInfo propInfo = obj.GetType().GetProperty(prop.Name);
                            if (prop.Name == "Clock_At_From" || prop.Name == "Clock_To")
                            {
                                // The two clock fields are converted by DBObj2Dbl rather than by
                                // Convert.ChangeType.
                                propInfo.SetValue(obj, StringHandling.DBObj2Dbl(row[idx]), null);
                            }
                            else
                            {
                                // Nullable properties convert to their underlying type. Enums
                                // accept either a name, matched case-insensitively, or a numeric
                                // cell value. Everything else goes through Convert.ChangeType,
                                // which throws on mismatched types and so leaves that property at
                                // its default.
                                Type tProp = Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;
                                object oVal = tProp.IsEnum
                                    ? (row[idx] is string sEnum ? Enum.Parse(tProp, sEnum, true) : Enum.ToObject(tProp, row[idx]))
                                    : Convert.ChangeType(row[idx], tProp);
                                propInfo.SetValue(obj, oVal, null);
                            }
                        }
                        catch (Exception) { }
                    }
                    list.Add(obj);
                }

                return list;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// create a list based on a given ranges
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="inputList"></param>
        /// <param name="pClassifyInfo"></param>
        /// <param name="nClass"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static bool CreateListClassification<E>(this List<E> inputList, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            // Rebuilds pClassifyInfo.Classes in place from the values of one property across the
            // list. It returns false only for an empty field name, an empty list or an unknown
            // property on the first item.
            if (string.IsNullOrEmpty(sField))
                return false;
            if (inputList == null || inputList.Count < 1)
                return false;

            // get the first item to figure out the filetype
            PropertyInfo pFieldProInfo = inputList[0].GetType().GetProperty(sField);
            if (pFieldProInfo == null)
                return false;
            // int, long, double and float count as numeric here; decimal and every other type are
            // classified by distinct text instead.
            bool bNumericType = pFieldProInfo.PropertyType == typeof(int) || pFieldProInfo.PropertyType == typeof(long) ||
                                       pFieldProInfo.PropertyType == typeof(double) || pFieldProInfo.PropertyType == typeof(float) || pFieldProInfo.PropertyType == typeof(float);
            List<string> aUniq = new List<string>();


            double nMin = 0;
            double nMax = 0;
            string sUniqValue = "";
            double nValue = 0;
            int nScore = 0;
            double nBreaker = 0;
            bool bIntValue = false;
            if (bNumericType)
            {
                // Numeric fields start min and max at the first value and mark the result as
                // ranges. bIntValue later decides how breakers are rounded.
                pClassifyInfo.UniqueValue = false;
                nMin = Convert.ToDouble(pFieldProInfo.GetValue(inputList[0]));
                nMax = nMin;
                bIntValue = pFieldProInfo.PropertyType == typeof(int) || pFieldProInfo.PropertyType == typeof(long);
            }
            else
            {
                // Text fields start a fresh class list that holds the first item's value at score
                // 0.
                pClassifyInfo.UniqueValue = true;
                sUniqValue = Convert.ToString(pFieldProInfo.GetValue(inputList[0]));
                pClassifyInfo.Classes = new List<ClassInfo>();
                pClassifyInfo.Classes.Add(new ClassInfo()
                {
                    ID = pClassifyInfo.ID.ToString(),
                    Score = nScore,
                    Class = sUniqValue,
                    Label = sUniqValue
                });
            }

            foreach (E e in inputList)
            {
                if (bNumericType)
                {
                    nValue = Convert.ToDouble(pFieldProInfo.GetValue(e));
                    if (nValue < nMin)
                        nMin = nValue;
                    if (nValue > nMax)
                        nMax = nValue;
                }
                else
                {
                    // Values are compared as text, and a null becomes an empty string through
                    // Convert.ToString, so nulls form their own class. Each newly seen value gets
                    // the next score, capped at 10: values A, B, A, C give A 0, B 1 and C 2.
                    string sVal = Convert.ToString(pFieldProInfo.GetValue(e));
                    // A new class is added for each value not already among the classes.
                    if (sVal != sUniqValue && !pClassifyInfo.Classes.Any(c => c.Class == sVal))
                    {
                        sUniqValue = sVal;
                        nScore++;
                        if (nScore > 10)
                            nScore = 10;

                        pClassifyInfo.Classes.Add(new ClassInfo()
                        {
                            ID = pClassifyInfo.ID.ToString(),
                            Score = nScore,
                            Class = sUniqValue,
                            Label = sUniqValue
                        });
                    }


                }
            }

            // valid ranges
            if (nMax > nMin)
            {
                // generate classes
                pClassifyInfo.Classes = new List<ClassInfo>();
                // Ranges are built only when max exceeds min. For text fields both stay 0, so the
                // unique-value classes survive. A numeric list whose values are all equal leaves
                // the existing Classes untouched.
                int score;
                // Each class gets an upper breaker at an equal step and an integer score scaled to
                // 10. With min 0, max 100 and nClass 4, i runs from 1 to 4 and gives scores 2, 5,
                // 7, 10 and breakers 25, 50, 75, 100, labelled "<25" to "<100". An nClass of zero
                // or less leaves an empty list.
                for (int i = 1; i <= nClass; i++)
                {
                    score = i * 10 / nClass;
                    if (score > 10)
                        score = 10;
                    nBreaker = nMin + i * (nMax - nMin) / nClass;
                    // Integer fields round breakers to whole numbers and other fields to four
                    // decimals; min 0, max 10 and nClass 3 give breakers 3, 7 and 10 for an int
                    // field.
                    if (bIntValue)
                        nBreaker = Math.Round(nBreaker, 0);
                    else
                        nBreaker = Math.Round(nBreaker, 4);

                    pClassifyInfo.Classes.Add(new ClassInfo()
                    {
                        ID = pClassifyInfo.ID.ToString(),
                        Score = score,
                        Breaker = nBreaker,
                        Label = "<" + nBreaker.ToString()
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// extract uid->field value pair as a dictionary
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="inputList"></param>
        /// <param name="sIDField"></param>
        /// <param name="sField"></param>
        /// <param name="bMaxValue"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetListFieldValuePairs<E>(this List<E> inputList, string sIDField, string sField, bool bMaxValue = false)
        {
            // Returns null when either name is empty, when the list is empty, or when the first
            // item lacks either property.
            if (string.IsNullOrEmpty(sIDField))
                return null;
            if (string.IsNullOrEmpty(sField))
                return null;

            if (inputList == null || inputList.Count < 1)
                return null;

            // get the first item to figure out the filetype
            PropertyInfo pInfo = inputList[0].GetType().GetProperty(sField);
            if (pInfo == null)
                return null;

            PropertyInfo idInfo = inputList[0].GetType().GetProperty(sIDField);
            if (idInfo == null)
                return null;

            // Values are stored as read, not converted. Null or blank IDs and null values are
            // skipped. For a repeated ID the first value stays, unless bMaxValue is set and the
            // property type is numeric, in which case the larger value wins: ID P1 with 3 then 7
            // gives 7 with bMaxValue and 3 without.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (E e in inputList)
            {
                try
                {
                    if (idInfo.GetValue(e) == null)
                        continue;

                    string sKey = Convert.ToString(idInfo.GetValue(e));
                    if (string.IsNullOrWhiteSpace(sKey))
                        continue;//ignore empty key

                    if (pInfo.GetValue(e) == null)
                        continue; //can't include an empty value

                    if (dict.ContainsKey(sKey))
                    {
                        if (bMaxValue)
                        {
                            object val = pInfo.GetValue(e);
                            if (val == null)
                                continue;
                            Type vType = pInfo.PropertyType;
                            if (IsNumericType(vType))
                            {
                                var vdict = dict[sKey];
                                if (vdict != null)
                                {
                                    double nV = Convert.ToDouble(vdict);
                                    double nCurValue = Convert.ToDouble(val);
                                    if (nCurValue > nV)
                                    {
                                        dict[sKey] = val;
                                    }
                                }
                                else
                                {
                                    dict[sKey] = val;
                                }
                            }
                        }
                    }
                    else
                    {
                        dict.Add(sKey, pInfo.GetValue(e));
                    }
                }
                catch (Exception) { }

            }


            return dict;
        }

        /// <summary>
        /// extract unique values from a list of objects
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="inputList"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static List<Object> GetListUniqueValues<E>(this List<E> inputList, string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return null;

            if (inputList == null || inputList.Count < 1)
                return null;

            // get the first item to figure out the filetype
            PropertyInfo pInfo = inputList[0].GetType().GetProperty(sField);
            if (pInfo == null)
                return null;

            // Distinct values are gathered in first-seen order, with nulls skipped. List.Contains
            // uses Equals, so boxed numbers match by value and strings by exact, case-sensitive
            // text. Each check scans the list, so the cost grows with the square of the number of
            // distinct values.
            List<object> aUniq = new List<object>();

            foreach (E e in inputList)
            {
                try
                {

                    if (pInfo.GetValue(e) == null)
                        continue;

                    object val = pInfo.GetValue(e);
                    if (aUniq.Contains(val))
                        continue; //skip duplicates;

                    aUniq.Add(val);

                }
                catch (Exception) { }

            }

            return aUniq;
        }

        /// <summary>
        /// obtain all the field names for a given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<string> GetFieldNames<T>()
        {
            // Only public instance properties whose type is a primitive, string or DateTime are
            // listed, so decimal, nullable, enum and collection properties are left out. The order
            // follows GetProperties.
            List<string> sFields = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime))
                .Select(p => p.Name).ToList();
            return sFields;
        }
    }
}
