/*
 * Produces sorted name lists for RobotStudio value lists from the declarations of a robot task,
 * chosen by a data type string. The static GetGenericDataDeclarationNames does the lookup. The
 * instance method memoizes its results in a dictionary keyed only by data type.
 * GetGenericDataDeclarationDefaultName picks a preferred entry from a fresh lookup. Every list the
 * lookup returns has at least one entry, an empty string when nothing matches, so element 0 can
 * always be read.
 */
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.InstructionTemplates
{
    /// <summary>
    /// This class is to get generic strings for RobotStudio ValueLists.
    /// The data declarations (robtargets, jointtargets, tools, workobjects and mechanical units) for the particular
    /// task is found and returned as an array of strings.
    /// </summary>
    public class GenericDeclarations
    {
        /// <summary>
        /// Get a generic string array from the selected data type. The data declarations for the selcted Task is returned.
        /// E.g. tooldata - Will return all tooldata for the selected Task.
        /// The result is cached per data type.
        /// </summary>
        internal string[] GetCachedGenericDataDeclarationNames(RsTask task, string dataType)
        {
            // Because the key is the data type alone, a later call with a different task returns
            // the names found for the first task. The first call for each data type fills its
            // entry.
            string[] names;
            if (m_cachedGenericDeclarations.TryGetValue(dataType, out names))
            {
                return names;
            }
            names = GetGenericDataDeclarationNames(task, dataType);
            m_cachedGenericDeclarations.Add(dataType, names);

            return names;
        }

        public static string[] GetGenericDataDeclarationNames(RsTask task, string dataType)
        {
            // A null or empty type yields one empty entry rather than an empty array.
            if (string.IsNullOrEmpty(dataType))
            {
                return new[] { string.Empty };
            }

            List<string> genericValues = new List<string>();

            switch (dataType)
            {
                // The values here are the two fixed strings, added before sorting.
                case "switch":
                    genericValues.Add(InstructionTemplateStrings.DISABLED);
                    genericValues.Add(InstructionTemplateStrings.ENABLED);
                    break;
                case "tooldata":
                    // Only declarations that are RsToolData instances count; other declaration
                    // kinds in the task are skipped.
                    foreach (RsDataDeclaration dataDeclaration in task.DataDeclarations)
                    {
                        RsToolData toolData = dataDeclaration as RsToolData;
                        if (toolData != null)
                        {
                            genericValues.Add(toolData.Name);
                        }
                    }
                    break;
                case "wobjdata":
                    foreach (RsDataDeclaration dataDeclaration in task.DataDeclarations)
                    {
                        RsWorkObject workObject = dataDeclaration as RsWorkObject;
                        if (workObject != null)
                        {
                            genericValues.Add(workObject.Name);
                        }
                    }
                    break;
                case "mecunit":
                    // Mechanical units come from the task's parent controller, and only external
                    // axes or external kinematic units are listed. A parent that is not an
                    // RsIrc5Controller gives no names.
                    RsIrc5Controller robotSystem = task.Parent as RsIrc5Controller;
                    if (robotSystem != null)
                    {
                        foreach (RsMechanicalUnit mechanicalUnit in robotSystem.MechanicalUnits)
                        {
                            if (mechanicalUnit.MechanicalUnitType == MechanicalUnitType.ExternalAxes || mechanicalUnit.MechanicalUnitType == MechanicalUnitType.ExternalKinematic)
                            {
                                genericValues.Add(mechanicalUnit.Name);
                            }
                        }
                    }
                    break;
                case "robtarget":
                case "jointtarget":
                // robtarget, jointtarget and every other type are passed through to
                // ControllerHelper with the type name unchanged.
                default:
                    // Also show targets from the current module
                    genericValues.AddRange(ControllerHelper.GetDataNamesByDataType(task, null, null, dataType, true));
                    break;
            }

            // The placeholder keeps the array non-empty; for example, a task with no work objects
            // gives { "" }.
            if (genericValues.Count == 0)
            {
                genericValues.Add(string.Empty);
            }
            // Sorting uses the default string comparer, so the order of the declarations in the
            // task does not carry over.
            genericValues.Sort();
            return genericValues.ToArray();
        }

        /// <summary>
        /// Get the default value for a selected data type.
        /// </summary>
        internal static string GetGenericDataDeclarationDefaultName(RsTask task, string dataType)
        {
            // Returns the usual system name for tool, work object, speed and zone data when the
            // lookup lists it, otherwise the first sorted name. Any other type, and an empty type,
            // gives an empty string. For example, wobjdata names { "wobj0", "wobjTable" } give
            // "wobj0", { "wA", "wB" } give "wA", and no work objects give "" from the placeholder.
            string defaultName = "";

            if (dataType.Length > 0)
            {
                if (dataType == "tooldata")
                {
                    string toolDefaultName = "tool0";
                    // This calls the uncached static lookup, so each default query scans the task
                    // again.
                    string[] genericValues = GetGenericDataDeclarationNames(task, dataType);
                    defaultName = genericValues[0];
                    foreach (string value in genericValues)
                    {
                        if (value == toolDefaultName)
                        {
                            defaultName = toolDefaultName;
                        }
                    }
                }
                if (dataType == "wobjdata")
                {
                    string wobjDefaultName = "wobj0";
                    string[] genericValues = GetGenericDataDeclarationNames(task, dataType);
                    defaultName = genericValues[0];
                    foreach (string value in genericValues)
                    {
                        if (value == wobjDefaultName)
                        {
                            defaultName = wobjDefaultName;
                        }
                    }
                }

                if (dataType == "speeddata")
                {
                    string speedDataDefaultName = "v1000";
                    string[] genericValues = GetGenericDataDeclarationNames(task, dataType);
                    defaultName = genericValues[0];
                    foreach (string value in genericValues)
                    {
                        if (value == speedDataDefaultName)
                        {
                            defaultName = speedDataDefaultName;
                        }
                    }
                }

                if (dataType == "zonedata")
                {
                    string zoneDataDefaultName = "z10";
                    string[] genericValues = GetGenericDataDeclarationNames(task, dataType);
                    defaultName = genericValues[0];
                    foreach (string value in genericValues)
                    {
                        if (value == zoneDataDefaultName)
                        {
                            defaultName = zoneDataDefaultName;
                        }
                    }
                }
            }
            return defaultName;
        }

        /// <summary>
        /// The cache is per instance, and entries are never removed. Declarations added to a task
        /// after the first lookup of a type do not show through the cached method.
        /// </summary>
        private readonly Dictionary<string, string[]> m_cachedGenericDeclarations = new Dictionary<string, string[]>();
    }
}
