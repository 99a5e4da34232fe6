/*
 * Compares two objects of the same runtime type member by member and returns a readable list of
 * differences, or an empty string when every compared value is equal. Each object is read into a
 * name-to-value hashtable of its public instance fields and readable non-indexed properties, named
 * members can be excluded, and values are compared with object.Equals.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class ReflectionHelper
    {
        public static string CheckChangedProperties(object objOld, object objNew)
        {
            return CheckChangedProperties(objOld, objNew, null);
        }
        
        /// <summary>
        /// Throws when either object is null (reported under the name objOld) or when the runtime
        /// types differ. Example: Price 1 before and 2 after yields "Field name = Price; Old value
        /// = 1; New value = 2\n", one line per changed member.
        /// </summary>
        public static string CheckChangedProperties(object objOld, object objNew, string[] uncomparableFields)
        {
            if (objOld == null || objNew == null)
            {
                throw new ArgumentNullException("objOld", "Comparable objects could not be null");
            }

            if (!objOld.GetType().Equals(objNew.GetType()))
            {
                throw new ArgumentException(string.Format("Object New and object Old have different types: {0} and {1}",
                                                          objOld.GetType().Name, objNew.GetType().Name));
            }

            var hastableNew = fillObjectPropertiesAndFieldsHashtable(objNew);
            var hastableOld = fillObjectPropertiesAndFieldsHashtable(objOld);
            
            //removing uncomparable fields from hashtables
            if (uncomparableFields != null)
            {
                // Both objects have the same type, so a name present in the new table is also in
                // the old one and is removed from both.
                foreach( var field in uncomparableFields )
                {
                    if (hastableNew.ContainsKey(field)) 
                    {
                        hastableNew.Remove( field );
                        hastableOld.Remove(field);
                    }
                }
            }

            if (hastableNew.Keys.Count != hastableOld.Keys.Count)
            {
                return "Objects have different sets of fields";
            }

            var resultCheck = new StringBuilder();
            foreach (var key in hastableOld.Keys)
            {
                if (!hastableNew.ContainsKey(key))
                {
                    resultCheck.AppendFormat("New instance doesn't have the property {0}", key);
                    continue;
                }

                // object.Equals handles nulls and uses each value's own Equals, so nested objects
                // without an Equals override are compared by reference and count as changed when
                // they are distinct instances.
                if (!object.Equals(hastableNew[key], hastableOld[key]))
                {
                    resultCheck.AppendFormat("Field name = {0}; Old value = {1}; New value = {2}\n", key, hastableOld[key],
                                             hastableNew[key]);
                }
            }
            return resultCheck.ToString();
        }

        /// <summary>
        /// Field and property values share one name space; a property is written after fields, so
        /// it overwrites a field of the same name. Public inherited instance members are included
        /// by Instance | Public alone.
        /// </summary>
        private static Hashtable fillObjectPropertiesAndFieldsHashtable(object obj)
        {
            var type = obj.GetType();
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            var fields = type.GetFields(flags);
            var properties = type.GetProperties(flags);
            
            var objectValuesHash = new Hashtable();

            foreach (var fieldInfo in fields)
            {
                objectValuesHash[fieldInfo.Name] = fieldInfo.GetValue(obj);
            }

            foreach (var propertyInfo in properties)
            {
                // Indexers need arguments and write-only properties cannot be read, so both are
                // skipped; a getter that throws propagates out of CheckChangedProperties.
                if (propertyInfo.CanRead && propertyInfo.GetIndexParameters().Length == 0)
                {
                    objectValuesHash[propertyInfo.Name] = propertyInfo.GetValue(obj, null);
                }
            }

            return objectValuesHash;
        }
    }
}
