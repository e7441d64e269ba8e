/*
 * Checks proposed names for instruction templates, process templates, instruction descriptions and
 * process definitions. A name can be checked for uniqueness among the templates of a parent
 * description or definition, or among a task's descriptions or definitions of one exact type. It
 * can also be checked for allowed characters and a length of 1 to 100. Any parent object or type
 * that is not handled counts as not unique, so the name is rejected.
 */
using System;
using System.Text.RegularExpressions;

using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.InstructionTemplates
{
  public static class NamingManager
  {
    /// <summary>
    /// Returns true if parentObject does not contain a child with name <paramref name="name"/>
    /// </summary>
    /// <param name="parentObject"></param>
    /// <param name="name">The name to check</param>
    /// <returns>returns true if specified node doesn't have a child with the same name and it's a correct object type </returns>
    internal static bool UniqueName(object parentObject, string name)
    {
      bool isUniqueName = true;
      
      bool legalObject = false;

      // When the parent is an action instruction description, the name is compared,
      // case-sensitively, with its instruction templates.
      RsActionInstructionDescription actionInst = parentObject as RsActionInstructionDescription;
      if (actionInst != null)
      {
        legalObject = true;
        foreach (RsInstructionTemplate templ in actionInst.InstructionTemplates)
        {
          if (templ.Name == name)
          {
            isUniqueName = false;
          }
        }
      }

      RsProcessDefinition process = parentObject as RsProcessDefinition;
      if (process != null)
      {
        legalObject = true;

        foreach (RsProcessTemplate template in process.ProcessTemplates)
        {
          if (template.Name == name)
          {
            isUniqueName = false;
          }
        }
      }

      // A parent of any other type, including null, makes the result false even though no names
      // were compared.
      if (!legalObject)
      {
        isUniqueName = false;
      }
      
      return isUniqueName;
    }

    /// <summary>
    /// Action and move descriptions are checked separately, so one action and one move description
    /// may share a name. The type must match exactly; any other type gives false.
    /// </summary>
    internal static bool UniqueName(RsTask task, Type checkNameForThisObjectType, string name)
    {
      bool hasUniqueName = true;
      
      bool legalObject = false;

      if (checkNameForThisObjectType == typeof(RsActionInstructionDescription))
      {
        legalObject = true;
        foreach (RsInstructionDescription description in task.InstructionDescriptions)
        {
          if (description is RsActionInstructionDescription && description.Name == name)
          {
            hasUniqueName = false;
          }
        }
      }

      if (checkNameForThisObjectType == typeof(RsMoveInstructionDescription))
      {
        legalObject = true;
        foreach (RsInstructionDescription description in task.InstructionDescriptions)
        {
          if (description is RsMoveInstructionDescription && description.Name == name)
          {
            hasUniqueName = false;
          }
        }
      }

      if (checkNameForThisObjectType == typeof(RsProcessDefinition))
      {
        legalObject = true;
        foreach(RsProcessDefinition processDef in task.ProcessDefinitions)
        {
          if (processDef.Name == name)
          {
            hasUniqueName = false;
          }
        }
      }      

      if (!legalObject)
      {
        hasUniqueName = false;
      }
      
      return hasUniqueName;
    }

    public static bool ValidSigns(string name)
    {
      bool hasValidSigns = false;
      // The pattern is not anchored, so the first match must equal the whole name. For "Weld_1"
      // the match is "Weld_1" and the name passes; "Weld 1" first matches "Weld", which differs,
      // so it fails; an empty name has no match.
      Regex r = new Regex("[A-Za-z0-9_]+");           
      Match m = r.Match(name);      
      if (m.Success && m.Value == name)
      {
        hasValidSigns = true;
      }
      return hasValidSigns;
    }

    internal static bool ValidLength(string name)
    {
      bool hasValidLength = false;
      // Accepts lengths from 1 to MAXLENGTH inclusive, so a name of 100 characters passes and one
      // of 101 fails.
      if (name.Length > 0 && name.Length <= MAXLENGTH)
      {
        hasValidLength = true;
      }
      return hasValidLength;
    }

    public static bool ValidSignsAndLength(string name)
    {
      bool hasValidSigns = false;

      // The length is checked first, and && skips the regex when the length test fails.
      if (ValidLength(name) && ValidSigns(name))
      {
        hasValidSigns = true;
      }
      return hasValidSigns;
    }

    /// <summary>
    /// The upper bound used by ValidLength.
    /// </summary>
    private static int MAXLENGTH = 100;
  }
}
