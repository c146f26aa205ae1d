/*
 * Builds deep copies of object graphs through reflection. DeepClone seeds a CloneReferenceLookup
 * and calls CloneProcedure, which dispatches on the runtime type. Value-like types come back
 * as-is, collections and arrays are rebuilt element by element, and other classes or structs are
 * constructed and have their instance fields copied. Each copy is mapped to its original before
 * its children are cloned, so shared references stay shared and cycles end. Objects in skipClone
 * yield null, and fieldsToKeep and fieldsToIgnore, keyed by declaring type and field name, pick
 * fields that are shared or left empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.Utils
{
    /// <summary>
    /// 
    ///  The class uses reflection to recursively copy all the object fields from the original object into the new one.
    ///  There are 2 limitations:
    /// 1. Every inner class needs a parameterless constructor. 
    /// For example we have two Classes "A" and "B". The class "A" has a property with the type "B". So the class "B" also needs a parameterless constructor.
    /// 2. Every type that the DeepCloneHelper more than once need to use the default constructor or parameterless constructor with all optional arguments.
    /// 
    /// </summary>
    internal static class DeepCloneHelper
    {
        /// <summary>
        /// Field types whose full name starts with any of these are not deep-copied; being a prefix
        /// match, "System.Func" also covers generic forms such as System.Func`2.
        /// </summary>
        static private List<string> IgnoreTypes = new List<string>
        {
            "System.Collections.Hashtable",
            "System.Action",
            "System.Func",
            "System.EventHandler",
            "System.ComponentModel.PropertyChangedEventHandler",
            "SeltaVo.ViewModel.VMCommand"
        };

        /// <summary>
        /// Field types whose namespace starts with one of these prefixes are treated the same way
        /// as IgnoreTypes.
        /// </summary>
        static private List<string> IgnoreNameSpaces = new List<string>
        {
            "CommunityToolkit.Mvvm.Input",
            "CommunityToolkit.Mvvm.Messaging",
            "Microsoft.UI",
            "SQLite",
            "WinUIEx"
        };

        /// <summary>
        /// Fields declared with exactly one of these types keep the original reference, so the copy
        /// shares the same service instance; the match is on the field's declared type, not the
        /// value's runtime type.
        /// </summary>
        static private List<Type> DirectCopyTypes = new List<Type>
        {
            typeof(IMetadataProvider),
            typeof(IViewModelBuilder),
            typeof(IMetadataDbService),
        };

        /// <summary>
        /// A null linkTable is replaced with a fresh one, but skipClone, fieldsToKeep and
        /// fieldsToIgnore are dereferenced in CloneProcedure without null checks and must be
        /// supplied. A null root throws, while nulls inside the graph are copied as null.
        /// </summary>
        static public T DeepClone<T>(T obj, CloneReferenceLookup linkTable, ReferenceObjectLookup skipClone, List<string> fieldsToKeep, List<string> fieldsToIgnore, string pathHelper = "")
        {
            if (linkTable == null)
                linkTable = new CloneReferenceLookup();

            if (obj == null)
                throw new ArgumentNullException("Object is null");

            return (T)CloneProcedure(obj, linkTable, skipClone, fieldsToKeep ,fieldsToIgnore, "");
        }

        /// <summary>
        /// Returns the copy of obj, or null when obj is null, is in skipClone, or cannot be
        /// rebuilt. pathHelper grows by one type name per level; for example, an Order holding a
        /// List&lt;Item&gt; passes "Order", then "Order.List`1", to its items.
        /// </summary>
        static private object CloneProcedure(object obj, CloneReferenceLookup linkTable, ReferenceObjectLookup skipClone, List<string> fieldsToKeep, List<string> fieldsToIgnore, string pathHelper = "")
        {
            if (obj == null)
                return null;

            Type objType = obj.GetType();

            // Value-like types skip identity tracking because they are returned unchanged below;
            // any other object is checked against skipClone first, then against the lookup, so an
            // object seen earlier returns its existing copy.
            if (!objType.IsPrimitive && !objType.IsEnum && objType != typeof(string) && objType != typeof(DateTime) && objType != typeof(decimal))
            {
                if (skipClone.Contains(obj))
                    return null;

                if (linkTable.Contains(obj))
                    return linkTable[obj];
            }

            Type nullabletype = Nullable.GetUnderlyingType(objType);
            TypeInfo info = objType.GetTypeInfo();
            string objTypeHelper = pathHelper;

            if (string.IsNullOrEmpty(objTypeHelper))
                objTypeHelper = objType.Name;
            else
                objTypeHelper = objTypeHelper + "." + objType.Name;

            // Any dictionary or generic-collection interface found here sends the object to the
            // collection branch further down.
            var listOfTypes = info.ImplementedInterfaces.Where(t => t == typeof(IDictionary) || ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>)) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ObservableDictionary<,>)))).ToList();

            if (info.IsPrimitive || info.IsEnum || objType == typeof(string) || objType == typeof(DateTime) || objType == typeof(decimal))
                return obj;

            if (nullabletype != null && (nullabletype.GetTypeInfo().IsPrimitive || nullabletype.GetTypeInfo().IsEnum || nullabletype == typeof(string) || nullabletype == typeof(DateTime) || nullabletype == typeof(decimal)))
                return obj;

            // The new queue is registered in the lookup before its items are cloned, so an item
            // referring back to the queue gets the copy. Enqueue is found by reflection, walking
            // base types if needed, and items keep their enumeration order.
            if (info.IsGenericType && objType.GetGenericTypeDefinition() == typeof(Queue<>))
            {
                var newInst = CreateEmptyCollectionInstance(obj);
                if (newInst == null)
                    return null;

                linkTable[obj] = newInst;

                var input = obj as IEnumerable;
                MethodInfo method = info.GetDeclaredMethod("Enqueue");
                Type baseT = info.BaseType;

                while (method == null && baseT != null)
                {
                    var baseInfo = baseT.GetTypeInfo();
                    method = baseInfo.GetDeclaredMethod("Enqueue");
                    baseT = baseInfo.BaseType;
                }

                if (method != null)
                {
                    foreach (var item in input)
                    {
                        // Items in skipClone are dropped from the queue rather than enqueued as
                        // null.
                        if (!skipClone.Contains(item))
                        {
                            var o = CloneProcedure(item, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                            method.Invoke(newInst, new[] { o });
                        }
                    }
                }

                return newInst;
            }

            if (info.IsGenericType && objType.GetGenericTypeDefinition() == typeof(Stack<>))
            {
                var newInst = CreateEmptyCollectionInstance(obj);
                if (newInst == null)
                    return null;

                linkTable[obj] = newInst;

                //We need to revert the Stack.
                //Otherwise we will get everything in the reverse order.
                var input = obj as IEnumerable;
                MethodInfo method = info.GetDeclaredMethod("Push");
                Type baseT = info.BaseType;

                while (method == null && baseT != null)
                {
                    var baseInfo = baseT.GetTypeInfo();
                    method = baseInfo.GetDeclaredMethod("Push");
                    baseT = baseInfo.BaseType;
                }

                if (method != null)
                {
                    List<object> referenceList = new List<object>();

                    foreach (var item in input)
                    {
                        if (!skipClone.Contains(item))
                        {
                            var o = CloneProcedure(item, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                            referenceList.Add(o);
                        }
                    }

                    // A stack enumerates from top to bottom, so pushing from last to first
                    // rebuilds it: original top C, B, A gives the list [C, B, A], pushed A, B, C,
                    // which leaves C on top again.
                    for (int i = referenceList.Count - 1; i >= 0; i--)
                    {
                        method.Invoke(newInst, new[] { referenceList[i] });
                    }
                }
                return newInst;
            }

            if (objType.IsArray)
            {
                // Every dimension keeps its length; jagged arrays clone their inner arrays as elements.
                Type elementType = objType.GetElementType();
                var initArray = obj as Array;
                if (elementType == null)
                    return null;

                // Each dimension keeps its length, so a 2x3 array gives lengths [2, 3];
                // registering the copy before its elements are cloned lets elements that point
                // back at the array reuse it.
                var copiedArray = Array.CreateInstance(elementType, Enumerable.Range(0, initArray.Rank).Select(initArray.GetLength).ToArray());
                linkTable[obj] = copiedArray;
                // Unlike the collection branches, an element in skipClone becomes null in place,
                // which keeps the array's shape.
                for (int i = 0; i < initArray.Length; i++)
                {
                    var indices = GetArrayIndices(initArray, i);
                    copiedArray.SetValue(CloneProcedure(initArray.GetValue(indices), linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper), indices);
                }

                return copiedArray;
            }

            if (listOfTypes.Count > 0)
            {
                // Entries are read through their Key and Value properties and added with the Add
                // overload matching the dictionary's type arguments. An entry whose key clones to
                // null, such as a key in skipClone, is dropped, while a null value is kept.
                if (info.IsGenericType && info.GetGenericTypeDefinition() == typeof(ObservableDictionary<,>))
                {
                    var newInst = CreateEmptyCollectionInstance(obj);
                    if (newInst == null)
                        return null;

                    linkTable[obj] = newInst;

                    var keyType = info.GenericTypeArguments[0];
                    var valueType = info.GenericTypeArguments[1];

                    MethodInfo addMethod = newInst.GetType().GetMethod("Add", new Type[] { keyType, valueType });

                    foreach (var entry in (IEnumerable)obj)
                    {
                        var entryKey = entry.GetType().GetProperty("Key");
                        var entryValue = entry.GetType().GetProperty("Value");

                        var oddKey = entryKey.GetValue(entry, null);
                        var oddValue = entryValue.GetValue(entry, null);

                        var copyedKey = CloneProcedure(oddKey, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                        var copyedValue = CloneProcedure(oddValue, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);

                        if (copyedKey != null)
                        {                            
                            addMethod.Invoke(newInst, new [] { copyedKey, copyedValue });
                        }
                    }

                    return newInst;
                }

                // Other dictionaries are walked as DictionaryEntry pairs and filled through
                // IDictionary.Add, with the same rule for null keys.
                var dic = obj as IDictionary;

                if (dic != null)
                {
                    var newInst = CreateEmptyCollectionInstance(dic);
                    if (newInst == null)
                        return null;

                    linkTable[obj] = newInst;
                    
                    var newInstD = newInst as IDictionary;
                    foreach (DictionaryEntry item in dic)
                    {
                        var key = CloneProcedure(item.Key, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                        var value = CloneProcedure(item.Value, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                        if (key != null)
                            newInstD.Add(key, value);
                    }

                    return newInstD;
                }

                // Remaining collections are filled through a reflected Add found on the type or a
                // base type; if no Add exists, the empty copy is returned.
                if (obj is IEnumerable)
                {
                    var newInst = CreateEmptyCollectionInstance(obj);
                    if (newInst == null)
                        return null;
                    linkTable[obj] = newInst;

                    var input = obj as IEnumerable;
                    MethodInfo method = info.GetDeclaredMethod("Add");
                    Type baseT = info.BaseType;                

                    while (method == null && baseT != null)
                    {
                        var baseInfo = baseT.GetTypeInfo();
                        method = baseInfo.GetDeclaredMethod("Add");
                        baseT = baseInfo.BaseType;
                    }

                    if (method != null)
                    {
                        foreach (var item in input)
                        {
                            if (!skipClone.Contains(item))
                            {
                                var o = CloneProcedure(item, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                                method.Invoke(newInst, new[] { o });
                            }
                        }
                    }
                    return newInst;
                }

                return null;
            }

            if (info.IsClass || info.IsValueType)
            {
                // Clone a reference type
                // We'll iterate all the members and clone them using reflection    
                try
                {
                    // Need to have a default parameterless constructor
                    var cnstrs = info.DeclaredConstructors.Any(x => x.IsPublic && (x.GetParameters() == null || x.GetParameters().Length == 0));

                    // Reference types without a public parameterless constructor are copied as null.
                    if (!cnstrs && !info.IsValueType)
                    {
                        return null;
                    }

                    // For a struct, Activator gives its default value. The copy is registered
                    // before any field is cloned, so a cycle such as a child pointing to its
                    // parent resolves to this copy.
                    var newInst = Activator.CreateInstance(obj.GetType());
                    linkTable[obj] = newInst;

                    var objFields = new List<FieldInfo>();
                    objFields.AddRange(objType.GetRuntimeFields());

                    // Base types are walked to add their fields. A base field is added only if no
                    // field of the same name is already collected, so a base field hidden by a
                    // same-named derived field stays at its default in the copy.
                    for (var baseT = info.BaseType; baseT != null; baseT = baseT.GetTypeInfo().BaseType)
                    {
                        foreach (var fld in baseT.GetRuntimeFields())
                        {
                            if (!objFields.Any(x => x.Name == fld.Name))
                            {
                                objFields.Add(fld);
                            }
                        }
                    }

                    foreach (var field in objFields)
                    {
                        // fd is the key matched against fieldsToKeep and fieldsToIgnore: a field
                        // Name declared on Person gives "Person.Name". An inherited field is
                        // listed under the class that declares it.
                        var fd = field.DeclaringType.Name + "." + field.Name;
                        if (field.IsStatic)
                            continue;

                        // Ignored fields are not cloned. An enumerable original gives the copy a
                        // fresh empty collection of the same type, or null if one cannot be built;
                        // any other ignored field keeps what the constructor set.
                        if (IgnoreTypes.Any(x => field.FieldType.FullName.StartsWith(x)) || IgnoreNameSpaces.Any(x => field.FieldType.Namespace.StartsWith(x)) || fieldsToIgnore.Contains(fd))
                        {
                            try
                            {
                                var shalowValue = field.GetValue(obj);
                                if (shalowValue is IEnumerable)
                                {
                                    var newColl = CreateEmptyCollectionInstance(shalowValue);
                                    field.SetValue(newInst, newColl);
                                }
                                continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // Errors while reading, cloning or setting this field are caught below, so
                        // the field keeps its constructor value and the remaining fields are still
                        // copied.
                        try
                        {
                            var initv = field.GetValue(obj);

                            if (initv != null)
                            {
                                // Kept fields, Type fields and the DirectCopyTypes services are
                                // copied by reference, and everything else is cloned recursively.
                                // A null original is never written, so the copy keeps its
                                // constructor value.
                                if (fieldsToKeep.Contains(fd) || field.FieldType == typeof(Type) || DirectCopyTypes.Contains(field.FieldType))
                                {
                                    field.SetValue(newInst, initv);
                                }
                                else
                                {
                                    var copyedValue = CloneProcedure(initv, linkTable, skipClone, fieldsToKeep, fieldsToIgnore, objTypeHelper);
                                    field.SetValue(newInst, copyedValue);
                                }
                            }
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return newInst;
                }
                catch (MissingMemberException)
                {
                    // Any error outside the per-field handling, including one from the
                    // constructor, makes the whole object's copy null.
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            else throw new ArgumentException($"DeepClone The object is unknown type");                            
        }

        /// <summary>
        /// Converts a flat row-major position into per-dimension indices, peeling off the last
        /// dimension first. For a 2x3 array, flat index 4 gives 4 % 3 = 1 and 4 / 3 = 1, then 1 % 2
        /// = 1, so the indices are [1, 1].
        /// </summary>
        static private int[] GetArrayIndices(Array arr, int flatIndex)
        {
            var indices = new int[arr.Rank];
            for (int d = arr.Rank - 1; d >= 0; d--)
            {
                int len = arr.GetLength(d);
                indices[d] = flatIndex % len;
                flatIndex /= len;
            }
            return indices;
        }

        /// <summary>
        /// Creates an empty instance of the object's own runtime type with its parameterless
        /// constructor. A non-enumerable object, or a type that cannot be built this way, gives
        /// null, which callers turn into a null copy.
        /// </summary>
        static private object CreateEmptyCollectionInstance(object objIn)
        {
            if (!(objIn is IEnumerable))
                return null;

            var collType = objIn.GetType();

            try
            {
                dynamic collection = Activator.CreateInstance(collType);

                return collection;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}
