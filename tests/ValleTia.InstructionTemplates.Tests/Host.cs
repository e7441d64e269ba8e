using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleTia.InstructionTemplates.Tests
{
    /// <summary>
    /// The host's part: the station of examples/HostExample, and what the tests add to it.
    /// </summary>
    internal static class Host
    {
        internal static RsTask CreateStation()
        {
            return HostExample.Program.CreateStation();
        }

        /// <summary>
        /// The control on the task, as the window holds it; Mono's tree raises AfterSelect only
        /// once it has a handle.
        /// </summary>
        internal static InstructionTemplatesControl Open(RsTask task)
        {
            InstructionTemplatesControl control = new InstructionTemplatesControl(task);
            control.CreateControl();
            return control;
        }

        internal static T Find<T>(Control control, string name) where T : Control
        {
            return (T)control.Controls.Find(name, true).Single();
        }

        internal static TreeView Tree(Control control)
        {
            return Find<TreeView>(control, "treeViewInstructionTemplate");
        }

        /// <summary>
        /// The lines of the host window's output list.
        /// </summary>
        internal static List<string> Output()
        {
            return Find<ListBox>(UIEnvironment.MainWindow, "output").Items.Cast<string>().ToList();
        }

        internal static void AddRoutine(RsIrc5Controller controller, string name, params RobSymbolParameter[] parameters)
        {
            RobRapid rapid = ((RobControllerConnection)controller.ControllerConnection.RobConnection).Rapid;
            rapid.Add(new RobSymbol("/RAPID/T_ROB1/Module1/" + name, RobSymbolType.Routine));
            foreach (RobSymbolParameter parameter in parameters)
            {
                rapid.Add(parameter);
            }
        }
    }

    /// <summary>
    /// Drives modal dialogs as a user does: on idle, finds the open form, lets the test fill it and
    /// click, and records the text of any message box it closes.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Queue<Action<Form>> m_Steps = new Queue<Action<Form>>();
        private readonly List<string> m_Messages = new List<string>();

        internal Dialogs(params Action<Form>[] steps)
        {
            foreach (Action<Form> step in steps)
            {
                m_Steps.Enqueue(step);
            }
            Application.Idle += Application_Idle;
        }

        /// <summary>
        /// The texts of the message boxes that were shown and closed.
        /// </summary>
        internal List<string> Messages
        {
            get
            {
                return m_Messages;
            }
        }

        public void Dispose()
        {
            Application.Idle -= Application_Idle;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null)
            {
                return;
            }
            if (form.GetType().Name == "MessageBoxForm")
            {
                m_Messages.Add(MessageText(form));
                form.Close();
                return;
            }
            Action<Form> step = m_Steps.Count > 0 ? m_Steps.Dequeue() : f => f.Close();
            step(form);
        }

        private static string MessageText(Form form)
        {
            // Mono's message box draws its text; it keeps it in a private field.
            System.Reflection.FieldInfo field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }
    }
}
