// Stand-in for the host program's station object model (ABB.Robotics.RobotStudio and .Stations), written from
// the add-in's calls: just enough of projects, controllers, tasks and instruction templates to run it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace ABB.Robotics.RobotStudio
{
    public enum ProjectObjectChangeType
    {
        Created,
        Removed
    }

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; private set; }

        public ProjectObjectChangeType ChangeType { get; private set; }
    }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class ProjectObjectPropertyChangedEventArgs : EventArgs
    {
        public ProjectObjectPropertyChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }

    public delegate void ProjectObjectPropertyChangedEventHandler(object sender, ProjectObjectPropertyChangedEventArgs e);

    /// <summary>
    /// Base of every object in a project; collections set Parent when they take a child.
    /// </summary>
    public class ProjectObject
    {
        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        public string Name { get; set; }

        public ProjectObject Parent { get; internal set; }

        /// <summary>
        /// The project at the top of the parent chain, or null for an object outside a project.
        /// </summary>
        public Project ContainingProject
        {
            get
            {
                ProjectObject current = this;
                while (current != null && !(current is Project))
                {
                    current = current.Parent;
                }
                return current as Project;
            }
        }

        internal static void RaiseProjectObjectChanged(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            if (ProjectObjectChanged != null)
            {
                ProjectObjectChanged(changedObject, new ProjectObjectChangedEventArgs(changedObject, changeType));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A list of project objects that parents what it holds and tells the project of each addition.
    /// </summary>
    public class ProjectObjectCollection<T> : Collection<T>, ICollection where T : ProjectObject
    {
        private readonly ProjectObject m_Owner;

        public ProjectObjectCollection(ProjectObject owner)
        {
            m_Owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = m_Owner;
            ProjectObject.RaiseProjectObjectChanged(item, ProjectObjectChangeType.Created);
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = m_Owner;
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            item.Parent = null;
            ProjectObject.RaiseProjectObjectChanged(item, ProjectObjectChangeType.Removed);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }

    /// <summary>
    /// A document of the host; the active one is what the add-in works on.
    /// </summary>
    public class Project : ProjectObject
    {
        private static readonly ProjectUndoContext s_UndoContext = new ProjectUndoContext();

        public static Project ActiveProject { get; set; }

        public static ProjectUndoContext UndoContext
        {
            get
            {
                return s_UndoContext;
            }
        }

        public event EventHandler Closed;

        /// <summary>
        /// Host side: closes the project; its objects no longer belong to an active project.
        /// </summary>
        public void Close()
        {
            if (ActiveProject == this)
            {
                ActiveProject = null;
            }
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    public enum CancelUndoStepType
    {
        Undo,
        CancelInternativeSteps
    }

    /// <summary>
    /// The host's undo steps, begun and ended in pairs and possibly nested. The stand-in keeps the
    /// nesting only; it records no object changes.
    /// </summary>
    public static class UndoContext
    {
        private static int s_OpenSteps;

        public static void BeginUndoStep(string name)
        {
            s_OpenSteps++;
        }

        /// <summary>
        /// Joins what follows to the open step, or opens one; it is ended by EndUndoStep.
        /// </summary>
        public static void AppendToUndoStep(string name)
        {
            s_OpenSteps++;
        }

        public static void EndUndoStep()
        {
            if (s_OpenSteps == 0)
            {
                throw new InvalidOperationException("No undo step is open.");
            }
            s_OpenSteps--;
        }

        public static void CancelUndoStep(CancelUndoStepType cancelType)
        {
        }
    }

    /// <summary>
    /// The undo context of the projects, as the add-in reaches it through Project.UndoContext.
    /// </summary>
    public class ProjectUndoContext
    {
        public event EventHandler Undone;

        public event EventHandler Redone;

        public void BeginUndoStep(string name)
        {
            UndoContext.BeginUndoStep(name);
        }

        public void EndUndoStep()
        {
            UndoContext.EndUndoStep();
        }

        /// <summary>
        /// Host side: the user's Undo command.
        /// </summary>
        public void Undo()
        {
            if (Undone != null)
            {
                Undone(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Host side: the user's Redo command.
        /// </summary>
        public void Redo()
        {
            if (Redone != null)
            {
                Redone(this, EventArgs.Empty);
            }
        }
    }

    public class CommonException : Exception
    {
        public CommonException(string message)
            : base(message)
        {
        }
    }
}

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SystemState
    {
        Stopped = 0,
        Start = 1,
        RegularMode = 1,
        StateMotorsOn = 1
    }

    public enum MotionType
    {
        Any,
        All,
        Robot,
        Joint,
        Linear,
        Circular,
        Logic,
        Metrics
    }

    /// <summary>
    /// Each value has two or three names; in this order Mono's ToString gives None, Execution, Via,
    /// Reference and Pattern.
    /// </summary>
    public enum RsPointType
    {
        None = 0,
        Execution = 1,
        To = 1,
        Instructed = 1,
        Via = 2,
        Cicrcular = 2,
        Calibrated = 3,
        Reference = 3,
        Pattern = 4,
        Exact = 4
    }

    public enum ParameterAccessMode
    {
        Variable,
        Reference,
        Persistent
    }

    public enum MechanicalUnitType
    {
        Robot,
        ExternalAxes,
        ExternalKinematic
    }

    public class Station : Project
    {
        private RsTask m_ActiveTask;

        public Station()
        {
            Irc5Controllers = new ProjectObjectCollection<RsIrc5Controller>(this);
        }

        public event ProjectObjectPropertyChangedEventHandler ActiveTaskChanged;

        public ProjectObjectCollection<RsIrc5Controller> Irc5Controllers { get; private set; }

        public RsTask DefaultTask { get; set; }

        public RsTask ActiveTask
        {
            get
            {
                return m_ActiveTask;
            }
            set
            {
                m_ActiveTask = value;
                if (ActiveTaskChanged != null)
                {
                    ActiveTaskChanged(this, new ProjectObjectPropertyChangedEventArgs("ActiveTask"));
                }
            }
        }
    }

    public class ControllerConnection
    {
        public object RobConnection { get; set; }
    }

    public class RsIrc5Controller : ProjectObject
    {
        public RsIrc5Controller(string name)
        {
            Name = name;
            Tasks = new ProjectObjectCollection<RsTask>(this);
            MechanicalUnits = new ProjectObjectCollection<RsMechanicalUnit>(this);
            ControllerConnection = new ControllerConnection();
            ControllerConnection.RobConnection = new global::RobotStudio.Services.RobApi.RobControllerConnection();
        }

        public ProjectObjectCollection<RsTask> Tasks { get; private set; }

        public ProjectObjectCollection<RsMechanicalUnit> MechanicalUnits { get; private set; }

        public SystemState SystemState { get; set; }

        public ControllerConnection ControllerConnection { get; private set; }
    }

    public class RsMechanicalUnit : ProjectObject
    {
        public RsMechanicalUnit(string name, MechanicalUnitType mechanicalUnitType)
        {
            Name = name;
            MechanicalUnitType = mechanicalUnitType;
        }

        public MechanicalUnitType MechanicalUnitType { get; private set; }
    }

    public class RsInstructionDescriptionCollection : ProjectObjectCollection<RsInstructionDescription>
    {
        public RsInstructionDescriptionCollection(ProjectObject owner)
            : base(owner)
        {
        }
    }

    public class RsProcessDefinitionCollection : ProjectObjectCollection<RsProcessDefinition>
    {
        public RsProcessDefinitionCollection(ProjectObject owner)
            : base(owner)
        {
        }
    }

    public partial class RsTask : ProjectObject
    {
        private static readonly Regex s_RapidName = new Regex("^[A-Za-z][A-Za-z0-9_]{0,31}$");

        public RsTask(string name)
        {
            Name = name;
            InstructionDescriptions = new RsInstructionDescriptionCollection(this);
            ProcessDefinitions = new RsProcessDefinitionCollection(this);
            PathProcedures = new ProjectObjectCollection<RsPathProcedure>(this);
            DataDeclarations = new ProjectObjectCollection<RsDataDeclaration>(this);
        }

        public RsInstructionDescriptionCollection InstructionDescriptions { get; private set; }

        public RsProcessDefinitionCollection ProcessDefinitions { get; private set; }

        public ProjectObjectCollection<RsPathProcedure> PathProcedures { get; private set; }

        public ProjectObjectCollection<RsDataDeclaration> DataDeclarations { get; private set; }

        /// <summary>
        /// A letter, then letters, digits or underscores; 32 characters at most.
        /// </summary>
        public static bool IsValidRapidName(string name)
        {
            return name != null && s_RapidName.IsMatch(name);
        }

        public RsDataDeclaration[] FindDataDeclarationsByType(Type type)
        {
            List<RsDataDeclaration> found = new List<RsDataDeclaration>();
            foreach (RsDataDeclaration declaration in DataDeclarations)
            {
                if (type.IsInstanceOfType(declaration))
                {
                    found.Add(declaration);
                }
            }
            return found.ToArray();
        }
    }

    public class RsPathProcedure : ProjectObject
    {
        public RsPathProcedure(string name)
        {
            Name = name;
            Instructions = new ProjectObjectCollection<RsInstruction>(this);
        }

        public ProjectObjectCollection<RsInstruction> Instructions { get; private set; }
    }

    public class RsInstruction : ProjectObject
    {
        public RsInstruction(string name)
        {
            Name = name;
        }
    }

    public abstract class RsDataDeclaration : ProjectObject
    {
        public abstract string DataType { get; }
    }

    public class RsToolData : RsDataDeclaration
    {
        public RsToolData(string name)
        {
            Name = name;
        }

        public override string DataType
        {
            get
            {
                return "tooldata";
            }
        }
    }

    public class RsWorkObject : RsDataDeclaration
    {
        public RsWorkObject(string name)
        {
            Name = name;
        }

        public override string DataType
        {
            get
            {
                return "wobjdata";
            }
        }
    }

    /// <summary>
    /// A declaration of any other RAPID data type, with its initial value as written.
    /// </summary>
    public class RsGenericDataDeclaration : RsDataDeclaration
    {
        private readonly string m_DataType;

        public RsGenericDataDeclaration(string name, string dataType, string initialExpression)
        {
            Name = name;
            m_DataType = dataType;
            InitialExpression = initialExpression;
        }

        public override string DataType
        {
            get
            {
                return m_DataType;
            }
        }

        public string InitialExpression { get; set; }
    }

    public class RsAttributeCollection
    {
        private readonly Dictionary<string, object> m_Attributes = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                return m_Attributes[key];
            }
            set
            {
                m_Attributes[key] = value;
            }
        }

        public bool ContainsAttributeKey(string key)
        {
            return m_Attributes.ContainsKey(key);
        }
    }

    public abstract class RsInstructionDescription : ProjectObject
    {
        protected RsInstructionDescription(string name)
        {
            Name = name;
            InformationText = string.Empty;
            Attributes = new RsAttributeCollection();
            InstructionParameterGroups = new ProjectObjectCollection<RsInstructionParameterGroup>(this);
        }

        public string InformationText { get; set; }

        public RsAttributeCollection Attributes { get; private set; }

        public ProjectObjectCollection<RsInstructionParameterGroup> InstructionParameterGroups { get; private set; }
    }

    public class RsActionInstructionDescription : RsInstructionDescription
    {
        public RsActionInstructionDescription(string name)
            : base(name)
        {
            InstructionTemplates = new ProjectObjectCollection<RsInstructionTemplate>(this);
        }

        public ProjectObjectCollection<RsInstructionTemplate> InstructionTemplates { get; private set; }
    }

    public class RsMoveInstructionDescription : RsInstructionDescription
    {
        public RsMoveInstructionDescription(string name, MotionType motionType)
            : this(name, motionType, false)
        {
        }

        public RsMoveInstructionDescription(string name, MotionType motionType, bool useBrush)
            : base(name)
        {
            MotionType = motionType;
            UseBrush = useBrush;
        }

        public MotionType MotionType { get; private set; }

        public bool UseBrush { get; set; }
    }

    /// <summary>
    /// One parameter of an instruction, or several that are alternatives to each other.
    /// </summary>
    public class RsInstructionParameterGroup : ProjectObject
    {
        public RsInstructionParameterGroup()
        {
            InstructionParameters = new ProjectObjectCollection<RsInstructionParameter>(this);
        }

        public ProjectObjectCollection<RsInstructionParameter> InstructionParameters { get; private set; }
    }

    public class RsInstructionParameter : ProjectObject
    {
        public RsInstructionParameter(string name)
        {
            Name = name;
        }

        public string DataType { get; set; }

        public ParameterAccessMode AccessMode { get; set; }

        public int Dimensions { get; set; }

        public bool Optional { get; set; }

        public RsPointType PointType { get; set; }

        public bool SyncReferencedData { get; set; }
    }

    public class RsInstructionTemplate : ProjectObject
    {
        public RsInstructionTemplate()
        {
            InstructionArguments = new ProjectObjectCollection<RsInstructionArgument>(this);
        }

        public ProjectObjectCollection<RsInstructionArgument> InstructionArguments { get; private set; }
    }

    public class RsInstructionArgument : ProjectObject
    {
        public RsInstructionArgument(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Value { get; set; }

        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Names the move instruction descriptions that a process uses and holds its templates.
    /// </summary>
    public class RsProcessDefinition : ProjectObject
    {
        public RsProcessDefinition(string jointInstructionName, string linearInstructionName, string circularInstructionName)
        {
            JointInstructionName = jointInstructionName;
            LinearInstructionName = linearInstructionName;
            CircularInstructionName = circularInstructionName;
            ProcessTemplates = new ProjectObjectCollection<RsProcessTemplate>(this);
        }

        public string JointInstructionName { get; private set; }

        public string LinearInstructionName { get; private set; }

        public string CircularInstructionName { get; private set; }

        public ProjectObjectCollection<RsProcessTemplate> ProcessTemplates { get; private set; }
    }

    /// <summary>
    /// Holds one instruction template for each of the joint, linear and circular motion types.
    /// </summary>
    public class RsProcessTemplate : ProjectObject
    {
        private RsInstructionTemplate m_Joint;
        private RsInstructionTemplate m_Linear;
        private RsInstructionTemplate m_Circular;

        public RsProcessTemplate(RsInstructionTemplate jointTemplate, RsInstructionTemplate linearTemplate, RsInstructionTemplate circularTemplate)
        {
            SetTemplate(MotionType.Joint, jointTemplate);
            SetTemplate(MotionType.Linear, linearTemplate);
            SetTemplate(MotionType.Circular, circularTemplate);
        }

        public MotionType ActiveMotionType { get; set; }

        /// <summary>
        /// The template of a joint, linear or circular motion; null for any other motion type.
        /// </summary>
        public RsInstructionTemplate GetTemplate(MotionType motionType)
        {
            switch (motionType)
            {
                case MotionType.Joint:
                    return m_Joint;
                case MotionType.Linear:
                    return m_Linear;
                case MotionType.Circular:
                    return m_Circular;
                default:
                    return null;
            }
        }

        public void SetTemplate(MotionType motionType, RsInstructionTemplate template)
        {
            RsInstructionTemplate old = GetTemplate(motionType);
            if (old != null)
            {
                old.Parent = null;
            }
            switch (motionType)
            {
                case MotionType.Joint:
                    m_Joint = template;
                    break;
                case MotionType.Linear:
                    m_Linear = template;
                    break;
                case MotionType.Circular:
                    m_Circular = template;
                    break;
                default:
                    throw new ArgumentException("A process template holds joint, linear and circular templates only.", "motionType");
            }
            if (template != null)
            {
                template.Parent = this;
            }
        }
    }
}
