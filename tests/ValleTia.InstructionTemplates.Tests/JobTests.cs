/*
 * Checks the add-in's command end to end. The test builds the example station and runs the
 * add-in's entry point so the command exists. It then executes the command and expects exactly one
 * new document window, captioned with the task's name and holding the templates control.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Xunit;

namespace ValleTia.InstructionTemplates.Tests
{
    public class JobTests
    {
        [Fact]
        public void Job01_CommandOpensWindowOnTask()
        {
            RsTask task = Host.CreateStation();
            Main.AddinMain();
            CommandBarButton command = CommandBarButton.FromID("CreateInstructionTemplates");
            Assert.True(command.UpdateUI());

            int before = UIEnvironment.Windows.Count;
            command.Execute();

            DocumentWindow window = UIEnvironment.Windows.Last();
            Assert.Equal(before + 1, UIEnvironment.Windows.Count);
            Assert.Equal("Task: T_ROB1", window.Caption);
            Assert.IsType<InstructionTemplatesControl>(window.Control);
            window.Close();
        }
    }
}
