/*
 * Tree node that swaps its icon for an error or warning symbol with a tooltip, remembering the
 * prior icon so a reset can restore it; error outranks warning.
 */
using System.Windows.Forms;

namespace ValleTia.InstructionTemplates
{
  internal class TreeNodeEx : TreeNode
  {
    private string m_oldImageKey;
    private bool m_duplicate;

    internal bool Duplicate
    {
      get
      {
        return this.m_duplicate;
      }
      set
      {
        this.m_duplicate = value;
      }
    }

    internal TreeNodeEx(string text, string imageKey)
      : base(text)
    {
      Name = text;
      SetIcon(imageKey);
    }

    internal void SetError(string toolTipText)
    {
      ToolTipText = toolTipText;
      if ("ErrorSymbol" != ImageKey)
      {
        // Coming from a warning keeps the key saved before the warning, so reset returns the
        // original icon.
        if ("WarningSymbol" != ImageKey)
          m_oldImageKey = ImageKey;
        SetIcon("ErrorSymbol");
      }
    }

    internal void ResetNode()
    {
      m_duplicate = false;
      // Only the error state is undone; a warning icon and tooltip remain.
      if (ImageKey != "ErrorSymbol")
        return;
      ToolTipText = string.Empty;
      SetIcon(m_oldImageKey);
    }

    private void SetIcon(string imageKey)
    {
      ImageKey = imageKey;
      SelectedImageKey = imageKey;
    }

    internal void ResetNodeAndSubNodesRecursive()
    {
      ResetNode();
      // The cast requires every child node to be a TreeNodeEx.
      foreach (TreeNodeEx node in Nodes)
        node.ResetNodeAndSubNodesRecursive();
    }

    internal void SetWarning(string toolTipText)
    {
      // An error is never downgraded to a warning.
      if ("ErrorSymbol" == ImageKey)
        return;
      ToolTipText = toolTipText;
      if ("WarningSymbol" == ImageKey)
        return;
      m_oldImageKey = ImageKey;
      SetIcon("WarningSymbol");
    }
  }
}
