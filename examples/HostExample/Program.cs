using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace HostExample
{
    /// <summary>
    /// Does the host's part: a station with a running controller, its task, declarations and
    /// RAPID routines; then it loads the add-in and shows the host window.
    /// </summary>
    internal static class Program
    {
        private const string Module = "/RAPID/T_ROB1/Module1/";

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            CreateStation();
            ValleTia.InstructionTemplates.Main.AddinMain();
            Application.Run(UIEnvironment.MainWindow);
        }

        /// <summary>
        /// The active station, its running controller IRC5_1 and that controller's task T_ROB1,
        /// which is returned.
        /// </summary>
        internal static RsTask CreateStation()
        {
            Station station = new Station();
            station.Name = "Station";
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
            task.DataDeclarations.Add(new RsWorkObject("wTable"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v1000", "speeddata", "[1000,500,5000,1000]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v200", "speeddata", "[200,500,5000,1000]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("z10", "zonedata", "[FALSE,10,15,1.5,0.15,1.5,0.15]"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("fine", "zonedata", "[TRUE,0,0,0,0,0,0]"));

            RobRapid rapid = ((RobControllerConnection)controller.ControllerConnection.RobConnection).Rapid;
            AddMoveRoutine(rapid, "MoveL_Process", "ToPoint");
            AddMoveRoutine(rapid, "MoveJ_Process", "ToPoint");
            AddMoveRoutine(rapid, "MoveC_Process", "CirPoint", "ToPoint");
            rapid.Add(new RobSymbol(Module + "MoveAbsJ_Process", RobSymbolType.Routine));
            rapid.Add(new RobSymbolParameter(Module + "MoveAbsJ_Process/ToJointPos", "jointtarget", true, RobSymbolTransferMode.Readable, 1, 0));
            rapid.Add(new RobSymbolParameter(Module + "MoveAbsJ_Process/Speed", "speeddata", true, RobSymbolTransferMode.Readable, 2, 0));
            rapid.Add(new RobSymbolParameter(Module + "MoveAbsJ_Process/Tool", "tooldata", true, RobSymbolTransferMode.Settable, 3, 0));
            rapid.Add(new RobSymbol(Module + "SetGun", RobSymbolType.Routine));
            rapid.Add(new RobSymbolParameter(Module + "SetGun/On", "switch", false, RobSymbolTransferMode.Readable, 1, 1));
            rapid.Add(new RobSymbolParameter(Module + "SetGun/Off", "switch", false, RobSymbolTransferMode.Readable, 1, 2));
            rapid.Add(new RobSymbolParameter(Module + "SetGun/Pressure", "num", true, RobSymbolTransferMode.Readable, 2, 0));
            rapid.Add(new RobSymbol(Module + "WaitProcess", RobSymbolType.Routine));
            rapid.Add(new RobSymbolParameter(Module + "WaitProcess/Time", "num", true, RobSymbolTransferMode.Readable, 1, 0));
            return task;
        }

        /// <summary>
        /// A move routine: its targets, then speeddata, zonedata, PERS tooldata Tool and an optional \WObj.
        /// </summary>
        private static void AddMoveRoutine(RobRapid rapid, string name, params string[] targets)
        {
            string routine = Module + name;
            rapid.Add(new RobSymbol(routine, RobSymbolType.Routine));
            int number = 1;
            foreach (string target in targets)
            {
                rapid.Add(new RobSymbolParameter(routine + "/" + target, "robtarget", true, RobSymbolTransferMode.Readable, number++, 0));
            }
            rapid.Add(new RobSymbolParameter(routine + "/Speed", "speeddata", true, RobSymbolTransferMode.Readable, number++, 0));
            rapid.Add(new RobSymbolParameter(routine + "/Zone", "zonedata", true, RobSymbolTransferMode.Readable, number++, 0));
            rapid.Add(new RobSymbolParameter(routine + "/Tool", "tooldata", true, RobSymbolTransferMode.Settable, number++, 0));
            rapid.Add(new RobSymbolParameter(routine + "/WObj", "wobjdata", false, RobSymbolTransferMode.Readable, number, 0));
        }
    }
}
