// Stand-in for the host program's environment (ABB.Robotics.RobotStudio.Environment and the host services the
// add-in calls): a plain host window with a tool strip of commands, document tabs and an output list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ABB.Robotics.RobotStudio
{
    public enum LogMessageSeverity
    {
        Information,
        Warning,
        Error
    }

    public class LogMessage
    {
        public LogMessage(string text)
            : this(text, LogMessageSeverity.Information)
        {
        }

        public LogMessage(string text, LogMessageSeverity severity)
        {
            Text = text;
            Severity = severity;
        }

        public string Text { get; private set; }

        public LogMessageSeverity Severity { get; private set; }

        public override string ToString()
        {
            return Severity == LogMessageSeverity.Information ? Text : Severity + ": " + Text;
        }
    }

    /// <summary>
    /// Writes messages to the host window's output list and to the standard output.
    /// </summary>
    public static class Logger
    {
        public static void AddMessage(LogMessage message)
        {
            Console.WriteLine(message);
            UIEnvironment.MainWindow.AddOutput(message.ToString());
        }
    }

    /// <summary>
    /// The host's settings, kept in memory for the session.
    /// </summary>
    public static class Options
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static object GetValue(string category, string name)
        {
            object value;
            s_Values.TryGetValue(category + "/" + name, out value);
            return value;
        }

        public static void SetValue(string category, string name, object value)
        {
            s_Values[category + "/" + name] = value;
        }
    }

    public enum FolderType
    {
        Documents
    }

    /// <summary>
    /// The host's folders: its program folder, and folders under the user's documents.
    /// </summary>
    public static class AppConfiguration
    {
        public static string BinDirectory
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public static string UserRobotStudioDirectory
        {
            get
            {
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "RobotStudio");
            }
        }

        public static string UserProjectDirectory
        {
            get
            {
                return Path.Combine(UserRobotStudioDirectory, "Projects");
            }
        }

        public static string GetDocumentFolder(FolderType folderType, bool create)
        {
            string folder = Path.Combine(UserRobotStudioDirectory, folderType.ToString());
            if (create)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception exception)
        {
            Logger.AddMessage(new LogMessage(exception.ToString(), LogMessageSeverity.Error));
        }
    }
}

namespace ABB.Robotics.RobotStudio.Environment
{
    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id, bool enabled, bool isChecked)
        {
            Id = id;
            Enabled = enabled;
            Checked = isChecked;
        }

        public string Id { get; private set; }

        public bool Enabled { get; set; }

        public bool Checked { get; set; }
    }

    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    /// <summary>
    /// A host command, one instance an id; the host window shows it as a tool strip button.
    /// </summary>
    public class CommandBarButton
    {
        private static readonly Dictionary<string, CommandBarButton> s_Buttons = new Dictionary<string, CommandBarButton>();

        private CommandBarButton(string id)
        {
            Id = id;
        }

        public event UpdateCommandUIEventHandler UpdateCommandUI;

        public event ExecuteCommandEventHandler ExecuteCommand;

        public string Id { get; private set; }

        public bool Enabled { get; private set; }

        public bool Checked { get; private set; }

        public static CommandBarButton FromID(string id)
        {
            CommandBarButton button;
            if (!s_Buttons.TryGetValue(id, out button))
            {
                button = new CommandBarButton(id);
                s_Buttons.Add(id, button);
                UIEnvironment.MainWindow.AddCommand(button);
            }
            return button;
        }

        /// <summary>
        /// Host side: asks the subscribers whether the command is enabled; it is not without one.
        /// </summary>
        public bool UpdateUI()
        {
            UpdateCommandUIEventArgs args = new UpdateCommandUIEventArgs(Id, false, Checked);
            if (UpdateCommandUI != null)
            {
                UpdateCommandUI(this, args);
            }
            Enabled = args.Enabled;
            Checked = args.Checked;
            return Enabled;
        }

        /// <summary>
        /// Host side: runs the command, as a click on its button does when it is enabled.
        /// </summary>
        public void Execute()
        {
            if (ExecuteCommand != null)
            {
                ExecuteCommand(this, new ExecuteCommandEventArgs(Id));
            }
        }
    }

    /// <summary>
    /// A window in the host's document area; it shows Control in a tab captioned Caption.
    /// </summary>
    public class DocumentWindow
    {
        private readonly TabPage m_TabPage = new TabPage();
        private Control m_Control;

        public DocumentWindow(string id)
        {
            DefaultTabVisibility = true;
        }

        public bool DefaultTabVisibility { get; set; }

        public string Caption
        {
            get
            {
                return m_TabPage.Text;
            }
            set
            {
                m_TabPage.Text = value;
            }
        }

        public Control Control
        {
            get
            {
                return m_Control;
            }
            set
            {
                if (m_Control != null)
                {
                    m_TabPage.Controls.Remove(m_Control);
                }
                m_Control = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    m_TabPage.Controls.Add(value);
                }
            }
        }

        internal TabPage TabPage
        {
            get
            {
                return m_TabPage;
            }
        }

        /// <summary>
        /// The stand-in shows every window in every ribbon tab, so this is only kept.
        /// </summary>
        public void SetTabVisibility(string tabId, bool visible)
        {
        }

        /// <summary>
        /// Takes the window out of the host and disposes its control.
        /// </summary>
        public void Close()
        {
            UIEnvironment.Windows.Remove(this);
            if (m_Control != null)
            {
                m_Control.Dispose();
            }
        }
    }

    public class DocumentWindowCollection : Collection<DocumentWindow>
    {
        protected override void InsertItem(int index, DocumentWindow item)
        {
            base.InsertItem(index, item);
            UIEnvironment.MainWindow.ShowDocument(item);
        }

        protected override void RemoveItem(int index)
        {
            DocumentWindow item = this[index];
            base.RemoveItem(index);
            UIEnvironment.MainWindow.HideDocument(item);
        }
    }

    public static class UIEnvironment
    {
        private static readonly DocumentWindowCollection s_Windows = new DocumentWindowCollection();
        private static HostWindow s_MainWindow;

        public static DocumentWindowCollection Windows
        {
            get
            {
                return s_Windows;
            }
        }

        public static HostWindow MainWindow
        {
            get
            {
                if (s_MainWindow == null || s_MainWindow.IsDisposed)
                {
                    s_MainWindow = new HostWindow();
                }
                return s_MainWindow;
            }
        }
    }

    /// <summary>
    /// The host window: a tool strip button for each command, enabled on idle from its
    /// subscribers; the document windows in tabs; the output messages in a list.
    /// </summary>
    public class HostWindow : Form
    {
        private readonly ToolStrip m_ToolStrip = new ToolStrip();
        private readonly TabControl m_Documents = new TabControl();
        private readonly ListBox m_Output = new ListBox();
        private readonly Dictionary<ToolStripButton, CommandBarButton> m_Commands = new Dictionary<ToolStripButton, CommandBarButton>();

        public HostWindow()
        {
            Text = "Robot Station";
            Size = new Size(1000, 700);
            m_Documents.Name = "documents";
            m_Documents.Dock = DockStyle.Fill;
            m_Output.Name = "output";
            m_Output.Dock = DockStyle.Bottom;
            m_Output.Height = 110;
            Controls.Add(m_Documents);
            Controls.Add(m_Output);
            Controls.Add(m_ToolStrip);
            Application.Idle += Application_Idle;
        }

        protected override void Dispose(bool disposing)
        {
            Application.Idle -= Application_Idle;
            base.Dispose(disposing);
        }

        internal void AddCommand(CommandBarButton command)
        {
            ToolStripButton button = new ToolStripButton(command.Id);
            button.Name = command.Id;
            button.Enabled = false;
            button.Click += delegate { command.Execute(); };
            m_Commands.Add(button, command);
            m_ToolStrip.Items.Add(button);
        }

        internal void ShowDocument(DocumentWindow window)
        {
            m_Documents.TabPages.Add(window.TabPage);
            m_Documents.SelectedTab = window.TabPage;
        }

        internal void HideDocument(DocumentWindow window)
        {
            // Mono's tab control throws when the page that holds the window's active control is
            // removed, even when the focus has left the window.
            if (window.TabPage.Contains(ActiveControl))
            {
                ActiveControl = m_Output;
            }
            m_Documents.TabPages.Remove(window.TabPage);
        }

        internal void AddOutput(string text)
        {
            m_Output.Items.Add(text);
            m_Output.TopIndex = m_Output.Items.Count - 1;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            foreach (KeyValuePair<ToolStripButton, CommandBarButton> pair in m_Commands)
            {
                pair.Key.Enabled = pair.Value.UpdateUI();
            }
        }
    }

    /// <summary>
    /// Context help of a control; the stand-in has no help viewer, so it only keeps the topic.
    /// </summary>
    public class HelpTool
    {
        public string HelpID { get; set; }

        public Control HelpParent { get; set; }
    }

    /// <summary>
    /// The host's busy indicator; the stand-in shows none.
    /// </summary>
    public static class ThreadedProgressPane
    {
        public static void StartProgressBar()
        {
        }

        public static void StopProgressBar()
        {
        }
    }

    public static class DpiSupport
    {
        public static Size SmallImageSize
        {
            get
            {
                return new Size(16, 16);
            }
        }
    }
}

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>
    /// A folder offered beside a file dialog.
    /// </summary>
    public class FileDialogPlace
    {
        public FileDialogPlace(string path)
        {
            Path = path;
        }

        public FileDialogPlace(System.Environment.SpecialFolder folder)
            : this(System.Environment.GetFolderPath(folder))
        {
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// The host's file dialogs, shown as the framework's own.
    /// </summary>
    public abstract class ExtendedFileDialog
    {
        private readonly FileDialog m_Dialog;

        protected ExtendedFileDialog(FileDialog dialog)
        {
            m_Dialog = dialog;
        }

        /// <summary>
        /// Places are only stored in this stub and never reach the framework dialog, so its side
        /// bar does not list them, unlike the host's dialog, which offers them beside the file
        /// list.
        /// </summary>
        public FileDialogPlace[] Places { get; set; }

        public string Filter
        {
            get { return m_Dialog.Filter; }
            set { m_Dialog.Filter = value; }
        }

        public DialogResult ShowDialog(IntPtr owner)
        {
            return m_Dialog.ShowDialog(Control.FromHandle(owner));
        }
    }

    public class ExtendedOpenFileDialog : ExtendedFileDialog
    {
        private readonly OpenFileDialog m_Dialog;

        public ExtendedOpenFileDialog()
            : this(new OpenFileDialog())
        {
        }

        private ExtendedOpenFileDialog(OpenFileDialog dialog)
            : base(dialog)
        {
            m_Dialog = dialog;
        }

        public string InitialDirectory
        {
            get { return m_Dialog.InitialDirectory; }
            set { m_Dialog.InitialDirectory = value; }
        }

        public bool MultiSelect
        {
            get { return m_Dialog.Multiselect; }
            set { m_Dialog.Multiselect = value; }
        }

        public string[] FileNames
        {
            get { return m_Dialog.FileNames; }
        }
    }

    public class ExtendedSaveFileDialog : ExtendedFileDialog
    {
        private readonly SaveFileDialog m_Dialog;

        public ExtendedSaveFileDialog()
            : this(new SaveFileDialog())
        {
        }

        private ExtendedSaveFileDialog(SaveFileDialog dialog)
            : base(dialog)
        {
            m_Dialog = dialog;
        }

        public string DefaultExt
        {
            get { return m_Dialog.DefaultExt; }
            set { m_Dialog.DefaultExt = value; }
        }

        public string FileName
        {
            get { return m_Dialog.FileName; }
            set { m_Dialog.FileName = value; }
        }
    }
}
