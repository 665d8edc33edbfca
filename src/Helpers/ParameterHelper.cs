/*
 * Reads, writes, compares and creates Revit element parameters for the rest of the add-in,
 * returning null, empty or false for missing elements, names or parameters. Lookups go through
 * LookupParameter. The wantProjectParameter overloads tell project-bound parameters from other
 * same-named ones using a static id set, which is built once from the document's ParameterBindings
 * and kept until ClearProjectParameterIdsCache. Writing goes through SetParameterValue, which
 * parses text by storage type; SetParameterValueWithRetry repeats that call when it throws. The
 * binding-map methods find or change project parameter bindings by definition name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DocumentExtensions = Calrerel.Stratus.Works.Revit.Extensions.DocumentExtensions;
using ParameterExtensions = Calrerel.Stratus.Works.Revit.Extensions.ParameterExtensions;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class ParameterHelper
    {
        /// <summary>
        /// Ids of the InternalDefinitions found in the binding map of whichever document was passed
        /// when the set was built; null means not built yet. Being static, it is shared by every
        /// document and every call until ClearProjectParameterIdsCache resets it.
        /// </summary>
        private static HashSet<ElementId> projectParameterIdsCache;

        /// <summary>
        /// Clone Parameter Value
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CloneParameterValues(Element source, Element target)
        {
            // get parameter list of target element
            var targetParams = target.Parameters;
            // pSource holds a parameter of target and is the one written, while pDest comes from
            // source and supplies the value. Parameters pair when both are shared with the same
            // GUID, or when both are non-shared with the same id.
            foreach (Parameter pSource in targetParams)
            {
                // Read-only parameters of target are never written.
                if (pSource.IsReadOnly) continue;
                // match the parameter from second element
                foreach (Parameter pDest in source.Parameters.Cast<Parameter>().Where(pDest => (pDest.IsShared && pSource.IsShared && pDest.GUID == pSource.GUID) || (!pSource.IsShared && !pDest.IsShared && pSource.Id.IntegerValue == pDest.Id.IntegerValue)))
                {
                    // match the value
                    switch (pSource.StorageType)
                    {
                        case StorageType.Double:
                            pSource.Set(pDest.AsDouble());
                            break;
                        case StorageType.String:
                            pSource.Set(pDest.AsString());
                            break;
                        case StorageType.Integer:
                            pSource.Set(pDest.AsInteger());
                            break;
                        case StorageType.ElementId:
                            pSource.Set(pDest.AsElementId());
                            break;
                    }
                    // Only the first matching source parameter is used. StorageType.None matches
                    // no case, so such a pair copies nothing but still ends the inner loop.
                    break;
                }
            }
        }

        /// <summary>
        /// Creates a shared parameter definition in a throwaway shared parameter file and binds it
        /// as an instance parameter to categorySet under builtInParameterGroup. Returns false with
        /// no changes when a project parameter named parameterName is already bound. The binding
        /// changes the document, so the caller needs an open transaction.
        /// </summary>
        public static bool CreateParameter(Document document, string parameterName, string sharedParameterGroupName, ForgeTypeId forgeTypeId, Guid parameterGuid, string parameterDescription, bool userModifiable, bool visible, CategorySet categorySet, BuiltInParameterGroup builtInParameterGroup)
        {
            if (ProjectParameterExists(document, parameterName))
                return false;

            // Get the previous shared parameter filename to be restored later.
            var previousSharedParameterFilename = document.Application
                .SharedParametersFilename;

            // Create a temporary shared parameter file for the parameter creation.
            var temporarySharedParameterFilename = System.IO.Path.GetTempFileName() + ".txt";

            // OpenSharedParameterFile reads the file named by SharedParametersFilename, so that
            // file has to exist before the setting is switched to it.
            using (System.IO.File.Create(temporarySharedParameterFilename))
            {
                // The temporary file will be empty, so it is closed immediately.
            }

            // Set the temporary filename as the current shared parameter
            // filename and get the shared parameter file object.
            document.Application.SharedParametersFilename = temporarySharedParameterFilename;

            // Setup the parameter options
            ExternalDefinition parameterDefinition = null;

            try
            {
                // This only reads the temporary file because SharedParametersFilename was switched
                // just above; the user's own file is restored once the definition has been created,
                // or creating it has failed.
                var sharedParameterFile = document.Application
                    .OpenSharedParameterFile();

                // Create a new shared parameter group.
                var sharedParameterGroup = sharedParameterFile.Groups.Create(
                    sharedParameterGroupName);

                // forgeTypeId sets the parameter's data type. The GUID given here is what later
                // code such as CloneParameterValues matches shared parameters by, rather than
                // their name.
                var opt = new ExternalDefinitionCreationOptions(parameterName, forgeTypeId)
                {
                    GUID = parameterGuid,
                    Description = parameterDescription,
                    UserModifiable = userModifiable,
                    Visible = visible
                };

                parameterDefinition = sharedParameterGroup.Definitions.Create(opt) as ExternalDefinition;
            }
            finally
            {
                // Restore the previous shared parameter filename.
                document.Application.SharedParametersFilename = previousSharedParameterFilename;

                // Delete the temporary shared parameter filename.
                System.IO.File.Delete(temporarySharedParameterFilename);
            }

            // Bind the definition to the categories
            var newBinding = document.Application.
                Create.NewInstanceBinding(categorySet);

            // Binds the new definition as an instance parameter of every category in categorySet,
            // shown under builtInParameterGroup. From here on ProjectParameterExists finds it by
            // name.
            document.ParameterBindings.Insert(parameterDefinition, newBinding, builtInParameterGroup);
            return true;
        }

        /// <summary>
        /// Walks the binding map and reports whether any InternalDefinition key has exactly this
        /// name (case-sensitive string equality); keys of other definition types are not counted.
        /// </summary>
        public static bool ProjectParameterExists(Document document, string parameterName)
        {
            var pIter = document.ParameterBindings.ForwardIterator();

            while (pIter.MoveNext())
            {
                var internalDef = pIter.Key as InternalDefinition;
                if (internalDef != null && internalDef.Name == parameterName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls the wantProjectParameter overload with false, so it is true only for a parameter
        /// of this name that is not project-bound. A name carried only by a project parameter gives
        /// false.
        /// </summary>
        public static bool ParameterExists(Element element, string parameterName)
        {
            return LookupParameter(element, parameterName, false) != null;
        }

        /// <summary>
        /// Finds the binding whose definition has this name, then walks the elements of each bound
        /// category as returned by DocumentExtensions.GetElements. It returns the first parameter
        /// of that name found on those elements. Null document, empty name, no matching binding, or
        /// no element carrying the parameter all give null. Cost grows with the number of elements
        /// scanned.
        /// </summary>
        public static Parameter LookupProjectParameter(Document document, string parameterName)
        {
            if (document == null || string.IsNullOrEmpty(parameterName))
                return null;

            var pIter = document.ParameterBindings.ForwardIterator();
            while (pIter.MoveNext())
            {
                ElementBinding eleBinding = pIter.Current as ElementBinding;
                Definition internalDefinition = pIter.Key;
                if (eleBinding != null && internalDefinition != null && internalDefinition.Name == parameterName)
                {

                    foreach (Category bindingcategory in eleBinding.Categories)
                    {
                        // Categories with an invalid id are skipped; every other id is cast
                        // straight to BuiltInCategory for the element query.
                        if (bindingcategory.Id != ElementId.InvalidElementId)
                        {
                            var elements = DocumentExtensions.GetElements(document, (BuiltInCategory)bindingcategory.Id.IntegerValue, null, true, false);
                            foreach (var e in elements)
                            {
                                var p = ParameterHelper.LookupParameter(e, parameterName);
                                if (p != null)
                                {
                                    return p;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds each category from categories that is not yet bound to the named project parameter.
        /// Only the first InternalDefinition of that name with an ElementBinding is changed.
        /// Returns true when it is found, even if nothing was added, and false otherwise. Example:
        /// a parameter bound to Walls, called with {Walls, Doors}: Doors is inserted, Walls is
        /// skipped, and ReInsert runs once.
        /// </summary>
        public static bool ApplyCategoriesToParameter(Document document, string parameterName, CategorySet categories)
        {
            BindingMap bindingMap = document.ParameterBindings;
            var pIter = bindingMap.ForwardIterator();

            while (pIter.MoveNext())
            {
                if (pIter.Key is InternalDefinition && (pIter.Key as InternalDefinition).Name == parameterName && pIter.Current is ElementBinding)
                {
                    bool anyInserted = false;
                    ElementBinding eleBinding = pIter.Current as ElementBinding;
                    foreach (Category category in categories)
                    {
                        if (!eleBinding.Categories.Contains(category))
                        {
                            eleBinding.Categories.Insert(category);
                            anyInserted = true;
                        }
                    }
                    if (anyInserted)
                    {
                        // Editing the Categories set of the retrieved binding does not update the
                        // document by itself. ReInsert writes the changed binding back into the
                        // map, and it is skipped when no category was new.
                        bindingMap.ReInsert(pIter.Key, eleBinding);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the bound categories of the first InternalDefinition named parameterName, each
        /// id cast to BuiltInCategory. An empty name, no match, or a binding that is not an
        /// ElementBinding all give an empty list.
        /// </summary>
        public static List<BuiltInCategory> GetAllCategoriesForParameter(Document document, string parameterName)
        {
            List<BuiltInCategory> categories = new List<BuiltInCategory>();
            if (!string.IsNullOrEmpty(parameterName))
            {
                var pIter = document.ParameterBindings.ForwardIterator();
                while (pIter.MoveNext())
                {
                    if (pIter.Key is InternalDefinition && (pIter.Key as InternalDefinition).Name == parameterName)
                    {
                        var eleBinding = pIter.Current as ElementBinding;
                        if (eleBinding == null)
                            break;

                        foreach (Category category in eleBinding.Categories)
                        {
                            categories.Add((BuiltInCategory)category.Id.IntegerValue);
                        }
                        // Stops after the first matching definition, so a later binding with the
                        // same name is ignored.
                        break;
                    }
                }
            }
            return categories;

        }

        /// <summary>
        /// Call this after bindings change or before working on another document, so the next
        /// GetAllProjectParameterIds rebuilds the set.
        /// </summary>
        public static void ClearProjectParameterIdsCache()
        {
            projectParameterIdsCache = null;
        }

        /// <summary>
        /// Builds the cache on the first call and afterwards returns the same set, whatever
        /// document is passed. A null or family document yields an empty set that is still cached,
        /// so later project-document calls also see it empty until it is cleared.
        /// </summary>
        public static HashSet<ElementId> GetAllProjectParameterIds(Document document)
        {
            if (projectParameterIdsCache == null)
            {
                projectParameterIdsCache = new HashSet<ElementId>();

                if (document != null && !document.IsFamilyDocument)
                {
                    var pIter = document.ParameterBindings.ForwardIterator();
                    // Places the iterator before the first entry so MoveNext starts from the
                    // beginning of the map.
                    pIter.Reset();
                    while (pIter.MoveNext())
                    {
                        if (pIter.Key != null)
                        {
                            InternalDefinition internalDefinition = pIter.Key as InternalDefinition;
                            if (internalDefinition != null)
                            {
                                projectParameterIdsCache.Add(internalDefinition.Id);
                            }
                        }
                    }
                }
            }
            return projectParameterIdsCache;
        }

        /// <summary>
        /// Convert a parameter to a string.
        /// </summary>
        public static string GetParameterValue(Parameter parameter)
        {
            // Integer, Double and ElementId parameters that have a value are formatted with the
            // current culture: Double in Revit internal units, ElementId as its integer. Every
            // other case, including those types without a value, uses AsString. A null parameter
            // gives an empty string.
            if (parameter != null)
            {
                if (parameter.StorageType == StorageType.Integer && parameter.HasValue)
                {
                    return parameter.AsInteger().ToString();
                }
                if (parameter.StorageType == StorageType.Double && parameter.HasValue)
                {
                    return parameter.AsDouble().ToString();
                }
                if (parameter.StorageType == StorageType.ElementId && parameter.HasValue)
                {
                    return parameter.AsElementId().IntegerValue.ToString();
                }
                else
                {
                    return parameter.AsString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Convert parameter to string using internal parameter name
        /// </summary>
        public static bool LookupParameterValue(Element element, string parameterName, out string parameterValue)
        {
            // Returns true whenever the parameter exists, even if its text is empty. An empty name
            // or a missing parameter returns false and leaves parameterValue empty.
            parameterValue = string.Empty;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null)
            {
                parameterValue = GetParameterValue(parameter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the overload above, but the parameter is chosen by the wantProjectParameter
        /// overload, so a same-named parameter on the unwanted side is skipped.
        /// </summary>
        public static bool LookupParameterValue(Element element, string parameterName, bool wantProjectParameter, out string parameterValue)
        {
            parameterValue = string.Empty;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null)
            {
                parameterValue = GetParameterValue(parameter);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a Double parameter. Its value is converted by
        /// ParameterExtensions.AsWeightInKg and set only when HasValue, otherwise it stays 0. A
        /// parameter of another storage type returns false.
        /// </summary>
        public static bool LookupParameterValueAsWeight(Element element, string parameterName, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = ParameterExtensions.AsWeightInKg(parameter);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Project-aware form of the weight lookup above; the same storage type and HasValue rules
        /// apply.
        /// </summary>
        public static bool LookupParameterValueAsWeight(Element element, string parameterName, bool wantProjectParameter, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = ParameterExtensions.AsWeightInKg(parameter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern as the weight lookup, with the value converted by
        /// ParameterExtensions.AsBendingMoment.
        /// </summary>
        public static bool LookupParameterValueAsBendingMoment(Element element, string parameterName, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = ParameterExtensions.AsBendingMoment(parameter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Project-aware form of the bending moment lookup above.
        /// </summary>
        public static bool LookupParameterValueAsBendingMoment(Element element, string parameterName, bool wantProjectParameter, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = ParameterExtensions.AsBendingMoment(parameter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the raw AsDouble value with no unit conversion, so it is in Revit internal
        /// units. A Double parameter with no value gives true and 0.
        /// </summary>
        public static bool LookupParameterValueAsDouble(Element element, string parameterName, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = parameter.AsDouble();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Project-aware form of the raw double lookup above.
        /// </summary>
        public static bool LookupParameterValueAsDouble(Element element, string parameterName, bool wantProjectParameter, out double parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null && parameter.StorageType == StorageType.Double)
            {
                if (parameter.HasValue)
                    parameterValue = parameter.AsDouble();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Integer counterpart: a Double parameter of the same name gives false rather than a
        /// rounded value.
        /// </summary>
        public static bool LookupParameterValueAsInteger(Element element, string parameterName, out int parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null && parameter.StorageType == StorageType.Integer)
            {
                if (parameter.HasValue)
                    parameterValue = parameter.AsInteger();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Project-aware form of the integer lookup above.
        /// </summary>
        public static bool LookupParameterValueAsInteger(Element element, string parameterName, bool wantProjectParameter, out int parameterValue)
        {
            parameterValue = 0;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null && parameter.StorageType == StorageType.Integer)
            {
                if (parameter.HasValue)
                    parameterValue = parameter.AsInteger();
                return true;
            }

            return false;
        }

        /// <summary>
        /// For an ElementId parameter, resolves the referenced element and returns its Name. An id
        /// that resolves to nothing or to an invalid object leaves the value empty but still
        /// returns true. Any other storage type falls back to the text from LookupParameterValue,
        /// where a missing parameter gives false.
        /// </summary>
        public static bool LookupParameterValueAsElementIdName(Element element, string parameterName, out string parameterValue)
        {
            parameterValue = string.Empty;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName);

            if (parameter != null && parameter.StorageType == StorageType.ElementId)
            {
                if (parameter.HasValue)
                {
                    var paramElement = element.Document.GetElement(parameter.AsElementId());
                    if (paramElement?.IsValidObject == true)
                    {
                        parameterValue = paramElement.Name;
                    }
                }
                return true;
            }
            else
                return LookupParameterValue(element, parameterName, out parameterValue);
        }

        /// <summary>
        /// Project-aware version; the fallback keeps the same wantProjectParameter choice.
        /// </summary>
        public static bool LookupParameterValueAsElementIdName(Element element, string parameterName, bool wantProjectParameter, out string parameterValue)
        {
            parameterValue = string.Empty;

            if (string.IsNullOrEmpty(parameterName))
                return false; //These aren't the params you're looking for! :)
            Parameter parameter = LookupParameter(element, parameterName, wantProjectParameter);

            if (parameter != null && parameter.StorageType == StorageType.ElementId)
            {
                if (parameter.HasValue)
                {
                    var paramElement = element.Document.GetElement(parameter.AsElementId());
                    if (paramElement?.IsValidObject == true)
                    {
                        parameterValue = paramElement.Name;
                    }
                }
                return true;
            }
            else
                return LookupParameterValue(element, parameterName, wantProjectParameter, out parameterValue);
        }

        /// <summary>
        /// Returns every parameter on the element with this name via Element.GetParameters, or an
        /// empty list for a null element. Unlike LookupParameter, it does not check IsValidObject.
        /// </summary>
        public static IEnumerable<Parameter> LookupParameters(Element element, string parameterName)
        {
            if (element != null)
                return element.GetParameters(parameterName);
            else
                return new List<Parameter>();
        }

        /// <summary>
        /// Base lookup used by most methods here: a null or invalid element gives null, otherwise
        /// Revit's LookupParameter returns the first parameter with that name.
        /// </summary>
        public static Parameter LookupParameter(Element element, string parameterName)
        {
            if (element != null && element.IsValidObject)
            {
                return element.LookupParameter(parameterName);
            }
            return null;
        }

        /// <summary>
        /// Starts from the first parameter with the name. If its project-bound status does not
        /// match wantProjectParameter, it scans all same-named parameters for the first that does,
        /// and returns null when none does. Example: an element carries two parameters named X, and
        /// the first found is not project-bound; with wantProjectParameter true, the scan returns
        /// the project-bound one.
        /// </summary>
        public static Parameter LookupParameter(this Element element, string parameterName, bool wantProjectParameter)
        {
            var param = LookupParameter(element, parameterName);
            if (param != null)
            {
                // Uses the static cache, so the answer depends on which document built it and on
                // it being cleared after binding changes.
                var projectParameterIds = ParameterHelper.GetAllProjectParameterIds(element.Document);
                var isProjectParam = IsProjectParameter(param, projectParameterIds);
                if (wantProjectParameter && !isProjectParam
                    || !wantProjectParameter && isProjectParam)
                {
                    param = null;
                    foreach (Parameter p in LookupParameters(element, parameterName))
                    {
                        isProjectParam = IsProjectParameter(p, projectParameterIds);
                        if (wantProjectParameter && isProjectParam
                         || !wantProjectParameter && !isProjectParam)
                        {
                            param = p;
                            break;
                        }

                    }
                }
            }
            return param;
        }

        /// <summary>
        /// A parameter counts as a project parameter only when its definition is an
        /// InternalDefinition whose id is in the set; any other definition type counts as not.
        /// </summary>
        private static bool IsProjectParameter(Parameter parameter, HashSet<ElementId> projectParameterIds)
        {
            var isProjectParam = false;
            if (parameter.Definition is InternalDefinition internalDefinition)
            {
                isProjectParam = projectParameterIds.Contains(internalDefinition.Id);
            }

            return isProjectParam;
        }

        /// <summary>
        /// Returns the LookupParameter result unchanged, null included.
        /// </summary>
        public static Parameter LookupParameterAssert(this Element element, string parameterName)
        {
            var result = LookupParameter(element, parameterName);
            return result;
        }

        /// <summary>
        /// Returns the project-aware LookupParameter result unchanged, null included.
        /// </summary>
        public static Parameter LookupParameterAssert(this Element element, string parameterName, bool wantProjectParameter)
        {
            var result = LookupParameter(element, parameterName, wantProjectParameter);
            return result;
        }

        /// <summary>
        /// Set a string value to a parameter.
        /// </summary>
        public static void SetParameterValue(Parameter p, string value)
        {
            // Parses value by the parameter's storage type using the current culture and writes
            // only when parsing succeeds; text that fails to parse is ignored. Integer, Double and
            // String writes are skipped when the stored value already equals the new one, which
            // avoids needless document changes. ElementId is always written. A null parameter does
            // nothing, and writes need an open transaction.
            if (p != null)
            {
                if (p.StorageType == StorageType.Integer)
                {
                    int intVal;
                    if (int.TryParse(value, out intVal))
                    {
                        if (!p.HasValue || p.AsInteger() != intVal)
                        {
                            p.Set(intVal);
                        }
                    }
                }
                else if (p.StorageType == StorageType.Double)
                {
                    double dVal;
                    if (double.TryParse(value, out dVal))
                    {
                        // The double comparison is exact, so a value that differs only in its last
                        // digits is still written.
                        if (!p.HasValue || p.AsDouble() != dVal)
                        {
                            p.Set(dVal);
                        }
                    }
                }
                else if (p.StorageType == StorageType.ElementId)
                {
                    int intVal;
                    if (int.TryParse(value, out intVal))
                    {
                        // The integer text becomes the id value, so "123" gives ElementId 123.
                        var elId = new ElementId((Int32)intVal);
                        p.Set(elId);
                    }
                }
                else
                {
                    // String and None storage land here. Null and empty text compare unequal, so
                    // setting empty text over a null value still calls Set.
                    if (!p.HasValue || p.AsString() != value)
                    {
                        p.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Calls SetParameterValue until it returns without throwing, swallowing each exception.
        /// The limit is checked before the increment, so with the default of 4 the count reaches 5
        /// and the method gives up after the sixth failed try. The caller gets no sign of the
        /// failure.
        /// </summary>
        public static void SetParameterValueWithRetry(this Parameter parameter, string value, int numberOfRetries = 4)
        {
            int count = 0;
            while (true)
            {
                try
                {
                    ParameterHelper.SetParameterValue(parameter, value);
                    break;
                }
                catch (Exception)
                {
                    if (count > numberOfRetries)
                    {
                        break;
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// The numeric overloads go through text, so the value is formatted with the current
        /// culture and parsed back in SetParameterValue according to the parameter's storage type.
        /// </summary>
        public static void SetParameterValueWithRetry(this Parameter parameter, double value, int numberOfRetries = 4)
        {
            SetParameterValueWithRetry(parameter, value.ToString(), numberOfRetries);
        }

        public static void SetParameterValueWithRetry(this Parameter parameter, int value, int numberOfRetries = 4)
        {
            SetParameterValueWithRetry(parameter, value.ToString(), numberOfRetries);
        }

        public static void SetParameterValueWithRetry(this Parameter parameter, ElementId value, int numberOfRetries = 4)
        {
            // Passes the id's integer value as text, which only an ElementId or Integer parameter
            // parses back as a number.
            SetParameterValueWithRetry(parameter, value.IntegerValue.ToString(), numberOfRetries);
        }


        /// <summary>
        /// Compares parameter and value based on StorageType
        /// </summary>
        public static bool CompareParameterValues(Parameter parameter, double value)
        {
            // The double is turned into current-culture text and parsed again by the string
            // overload.
            return CompareParameterValues(parameter, value.ToString());
        }

        /// <summary>
        /// Compares parameter and value based on StorageType
        /// </summary>
        public static bool CompareParameterValues(Parameter parameter, string value)
        {
            // Compares by storage type. Double is checked within an absolute tolerance of 0.0001,
            // Integer exactly after Convert.ToInt32, and String and other types by the text from
            // GetParameterValue. Text that cannot be converted makes the catch return false rather
            // than throw.
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    {
                        try
                        {
                            string pValue = GetParameterValue(parameter);
                            // AsDouble is in internal units, so value must be too. Example: stored
                            // 2.50004 against "2.5" differs by 0.00004 and counts as equal, while
                            // 2.5002 does not.
                            if (Math.Abs(parameter.AsDouble() - Convert.ToDouble(value)) < 0.0001)
                                return true;
                            else
                                return false;
                        }
                        catch
                        {
                            string pValue = GetParameterValue(parameter);
                            return false;
                        }
                    }
                case StorageType.Integer:
                    {
                        try
                        {
                            string pValue = GetParameterValue(parameter);
                            // Convert.ToInt32 throws on text such as "3.5", which the catch turns
                            // into false.
                            if (parameter.AsInteger() == Convert.ToInt32(value))
                                return true;
                            else
                                return false;
                        }
                        catch
                        {
                            string pValue = GetParameterValue(parameter);
                            return false;
                        }
                    }
                case StorageType.String:
                    {

                        try
                        {
                            string pValue = GetParameterValue(parameter);
                            // The comparison is exact and case-sensitive; a null stored string
                            // equals only a null value.
                            if (pValue == value)
                                return true;
                            else
                                return false;
                        }
                        catch
                        {
                            string pValue = GetParameterValue(parameter);
                            return false;
                        }
                    }
                // ElementId parameters land here and compare their id as integer text, such as
                // "123"; a parameter with no value compares its AsString result.
                default:
                    {
                        try
                        {
                            string pValue = GetParameterValue(parameter);
                            if (pValue == value)
                                return true;
                            else
                                return false;
                        }
                        catch
                        {
                            string pValue = GetParameterValue(parameter);
                            return false;
                        }
                    }
            }
        }
    }
}
