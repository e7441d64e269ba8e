/*
 * Adds a command that opens a dockable window for the instruction templates of the active
 * station's active task, with one new window opened each time the command runs. Each window builds
 * an InstructionTemplatesControl for the task and rebuilds it whenever the station's active task
 * changes. It closes itself when the project closes, when the task has no containing project, or
 * when the control raises ForceClose. Each window also subscribes to the shared EditDelete button,
 * enables it when its control can delete the selection, and passes the delete on to that control.
 */
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.InstructionTemplates
{
  /// <summary>
  /// Provides a dockable window for instruction template configurations
  /// </summary>
  //#####################################################################################
  public class InstructionTemplatesWindow : DocumentWindow
  {
    /// <summary>
    /// Set to the project given to the constructor; only its Closed event is hooked here.
    /// </summary>
    private Project m_Project;
    /// <summary>
    /// The control currently shown; it is replaced, unhooked and disposed on every active-task
    /// change.
    /// </summary>
    private InstructionTemplatesControl m_InstructionTemplatesCtrl;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="proj">Associated project</param>
    public InstructionTemplatesWindow(Project proj)
      : base(null)
    {
      this.m_Project = proj;

      // If there is no station or no active task, no control is built and Control stays unset.
      CreateUserControl();
      // The ActiveTaskChanged subscription comes from the active project cast to Station, not from
      // proj.
      Station station = (Station)Project.ActiveProject;

      station.ActiveTaskChanged += new ProjectObjectPropertyChangedEventHandler(ActiveTaskChanged);
      m_Project.Closed += new System.EventHandler(Project_Closed);
      SubscribeToCommands();
    }


    /// <summary>
    ///  Called upon registration of the add-in
    /// </summary>
    public static void Register()
    {
      // Runs once from AddinMain; these handlers are static and belong to no window instance.
      CommandBarButton createInstructionTemplates = CommandBarButton.FromID("CreateInstructionTemplates");
      createInstructionTemplates.UpdateCommandUI += new UpdateCommandUIEventHandler(CreateInstructionTemplatesWindow_UpdateCommandUI);
      createInstructionTemplates.ExecuteCommand += new ExecuteCommandEventHandler(CreateInstructionTemplatesWindow_ExecuteCommand);
    }

    #region Private methods

    #region Commands
    private void SubscribeToCommands()
    {
      // Every open window adds its own handlers to the same EditDelete button, so all of them are
      // asked to update and execute.
      this.SubscribeTo("EditDelete");      
    }

    #endregion

    private void CreateUserControl()
    {
      Station station = Project.ActiveProject as Station;
      if (station == null)
        return;
      
      RsTask task = station.ActiveTask;
      if (task == null)
        return;

      // When the task no longer belongs to a project, the window closes instead of building a
      // control for it.
      if (task.ContainingProject == null)
      {
        this.Close();
        return;
      }
      //Update the caption
      string taskName = (station.DefaultTask == task) ? InstructionTemplateStrings.DEFAULT_TASK_NAME : task.Name;
      // For example, a non-default task named T_ROB2 gives the caption "<NODE_BASE_NODE>: T_ROB2",
      // while the default task uses DEFAULT_TASK_NAME.
      Caption = string.Format("{0}: {1}", InstructionTemplateStrings.NODE_BASE_NODE, taskName);

      //Create the controller for the instruction templates.
      InstructionTemplatesControl newInstructionTemplatesCtrl = new InstructionTemplatesControl(task);
      // The new control is shown before the old one is disposed, so the window never displays a
      // disposed control.
      Control = newInstructionTemplatesCtrl;
      //Dispose previous UI
      if (m_InstructionTemplatesCtrl != null)
      {
        // The handler is removed before Dispose, so the discarded control can no longer close this
        // window.
        m_InstructionTemplatesCtrl.ForceClose -= new System.EventHandler(this.m_InstructionTemplatesCtrl_ForceClose);
        m_InstructionTemplatesCtrl.Dispose();
      }
      m_InstructionTemplatesCtrl = newInstructionTemplatesCtrl;
      m_InstructionTemplatesCtrl.ForceClose += new System.EventHandler(this.m_InstructionTemplatesCtrl_ForceClose);
    }

    private void m_InstructionTemplatesCtrl_ForceClose(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void SubscribeTo(string cmdId)
    {
      CommandBarButton cmd = CommandBarButton.FromID(cmdId);
      cmd.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
      cmd.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
    }

    /// <summary>
    /// Returns true only when a station is active, the id is EditDelete, and the control reports
    /// that its selection can be deleted; any other id gives false.
    /// </summary>
    private bool OnUpdateCommand(string cmdId)
    {
      bool update = false;

      Station station = Project.ActiveProject as Station;
      if (station == null)
        return update;

      if (cmdId == "EditDelete" && m_InstructionTemplatesCtrl != null)
      {
        update = m_InstructionTemplatesCtrl.CanDeleteSelection();
      }

      return update;
    }

    private void OnExecuteCommand(string cmdId)
    {
      // Every open window gets the command; only the one whose tree can delete acts on it.
      if (cmdId == "EditDelete" && m_InstructionTemplatesCtrl != null && m_InstructionTemplatesCtrl.CanDeleteSelection())
      {
        m_InstructionTemplatesCtrl.DeleteSelectedNodeInTreeView();
        return;
      }
    }

    /// <summary>
    /// Close the window when the station is closed.
    /// </summary>
    private void Project_Closed(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private static void CreateInstructionTemplatesWindow_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      Station station = Project.ActiveProject as Station;
      if (station != null)
        e.Enabled = true;
    }

    private static void CreateInstructionTemplatesWindow_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      Station station = Project.ActiveProject as Station;
      if (station != null)
      {
        // No check for an existing window is made, so each execution adds another window.
        InstructionTemplatesWindow instructionTemplatesWindow = new InstructionTemplatesWindow(station);
        // While this window is active, every ribbon tab except Home is hidden.
        instructionTemplatesWindow.DefaultTabVisibility = false;
        instructionTemplatesWindow.SetTabVisibility("Home", true);
        UIEnvironment.Windows.Add(instructionTemplatesWindow);
      }
    }

    private void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      // Only the enabled state is decided here; the checked state is saved and written back so it
      // stays unchanged.
      // Every open window answers, so one window does not take back another's yes.
      bool check = e.Checked;
      e.Enabled = e.Enabled || OnUpdateCommand(e.Id);
      e.Checked = check;
    }
  
    private void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      // Passes the button's id on, so one handler can serve every subscribed command.
      OnExecuteCommand(e.Id);
    }


    /// <summary>
    /// Called when the active task has changed.
    /// </summary>
    private void ActiveTaskChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
    {
      CreateUserControl();
    }

    #endregion
  }
}
