using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleTia.InstructionTemplates.Tests
{
    /// <summary>
    /// The host's part, as examples/HostExample does it: a station with a running controller, its
    /// task T_ROB1, declarations and RAPID routines.
    /// </summary>
    internal static class Host
    {
        private const string Module = "/RAPID/T_ROB1/Module1/";

        internal static RsTask CreateStation()
        {
            Station station = new Station();
            RsIrc5Controller controller = new RsIrc5Controller("IRC5_1");
            controller.SystemState = SystemState.Start;
            station.Irc5Controllers.Add(controller);
            RsTask task = new RsTask("T_ROB1");
            controller.Tasks.Add(task);
            station.DefaultTask = task;
            station.ActiveTask = task;
            Project.ActiveProject = station;

            task.DataDeclarations.Add(new RsToolData("tool0"));
            task.DataDeclarations.Add(new RsToolData("tGun"));
            task.DataDeclarations.Add(new RsWorkObject("wobj0"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v1000", "speeddata", "[1000,500,5000,1000]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v200", "speeddata", "[200,500,5000,1000]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("z10", "zonedata", "[FALSE,10,15,1.5,0.15,1.5,0.15]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("fine", "zonedata", "[TRUE,0,0,0,0,0,0]"));

            AddMoveRoutine(controller, "MoveL_Process", "ToPoint");
            AddMoveRoutine(controller, "MoveJ_Process", "ToPoint");
            AddMoveRoutine(controller, "MoveC_Process", "CirPoint", "ToPoint");
            AddRoutine(controller, "SetGun",
                new RobSymbolParameter(Module + "SetGun/On", "switch", false, RobSymbolTransferMode.Readable, 1, 1),
                new RobSymbolParameter(Module + "SetGun/Off", "switch", false, RobSymbolTransferMode.Readable, 1, 2),
                new RobSymbolParameter(Module + "SetGun/Pressure", "num", true, RobSymbolTransferMode.Readable, 2, 0));
            AddRoutine(controller, "WaitProcess",
                new RobSymbolParameter(Module + "WaitProcess/Time", "num", true, RobSymbolTransferMode.Readable, 1, 0));
            return task;
        }

        internal static RobRapid Rapid(RsTask task)
        {
            return ((RobControllerConnection)((RsIrc5Controller)task.Parent).ControllerConnection.RobConnection).Rapid;
        }

        internal static void AddRoutine(RsIrc5Controller controller, string name, params RobSymbolParameter[] parameters)
        {
            RobRapid rapid = ((RobControllerConnection)controller.ControllerConnection.RobConnection).Rapid;
            rapid.Add(new RobSymbol(Module + name, RobSymbolType.Routine));
            foreach (RobSymbolParameter parameter in parameters)
            {
                rapid.Add(parameter);
            }
        }

        private static void AddMoveRoutine(RsIrc5Controller controller, string name, params string[] targets)
        {
            string routine = Module + name;
            List<RobSymbolParameter> parameters = new List<RobSymbolParameter>();
            foreach (string target in targets)
            {
                parameters.Add(new RobSymbolParameter(routine + "/" + target, "robtarget", true, RobSymbolTransferMode.Readable, parameters.Count + 1, 0));
            }
            parameters.Add(new RobSymbolParameter(routine + "/Speed", "speeddata", true, RobSymbolTransferMode.Readable, parameters.Count + 1, 0));
            parameters.Add(new RobSymbolParameter(routine + "/Zone", "zonedata", true, RobSymbolTransferMode.Readable, parameters.Count + 1, 0));
            parameters.Add(new RobSymbolParameter(routine + "/Tool", "tooldata", true, RobSymbolTransferMode.Settable, parameters.Count + 1, 0));
            parameters.Add(new RobSymbolParameter(routine + "/WObj", "wobjdata", false, RobSymbolTransferMode.Readable, parameters.Count + 1, 0));
            AddRoutine(controller, name, parameters.ToArray());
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

        internal static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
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
