// Stand-in for the host's virtual controller services (RobotStudio.Services.RobApi and RobotStudio.API.Internal):
// a store of RAPID symbols that the host fills, searched by URL the way the add-in asks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.RobApi
{
    [Flags]
    public enum RobSymbolType
    {
        Routine = 1,
        RoutineData = 2,
        Data = 4
    }

    public enum RobSymbolTransferMode
    {
        Readable,
        Optional,
        Settable,
        Variable
    }

    public enum RobSymbolSearchMethod
    {
        Block,
        Regex
    }

    public enum RobClassificationKey
    {
        Default,
        ExportSymbol
    }

    /// <summary>
    /// A RAPID symbol; its URL names its block path, e.g. /RAPID/T_ROB1/Module1/MoveL.
    /// </summary>
    public class RobSymbol
    {
        public RobSymbol(string url, RobSymbolType symbolType)
        {
            Url = url;
            SymbolType = symbolType;
        }

        public string Url { get; private set; }

        public RobSymbolType SymbolType { get; private set; }

        public string Name
        {
            get
            {
                return Url.Substring(Url.LastIndexOf('/') + 1);
            }
        }
    }

    /// <summary>
    /// A routine's parameter: its position, and its place among alternatives (0 when it has none,
    /// 1, 2, ... for the alternatives of one position).
    /// </summary>
    public class RobSymbolParameter : RobSymbol
    {
        public RobSymbolParameter(string url, string dataType, bool required, RobSymbolTransferMode mode, int parameterNum, int altParameterNum)
            : base(url, RobSymbolType.RoutineData)
        {
            DataType = dataType;
            Required = required;
            Mode = mode;
            ParameterNum = parameterNum;
            AltParameterNum = altParameterNum;
        }

        public string DataType { get; private set; }

        public bool Required { get; private set; }

        public RobSymbolTransferMode Mode { get; private set; }

        public int ParameterNum { get; private set; }

        public int AltParameterNum { get; private set; }

        public int NumDimensions { get; set; }
    }

    public class RobSymbolSearchProperties
    {
        public string BlockUrl { get; set; }

        public bool Recursive { get; set; }

        public RobSymbolSearchMethod SearchMethod { get; set; }

        public RobSymbolType SymbolTypes { get; set; }

        /// <summary>
        /// The stand-in makes no difference between exported and other symbols.
        /// </summary>
        public RobClassificationKey ClassificationKey { get; set; }
    }

    /// <summary>
    /// The RAPID domain of a controller connection.
    /// </summary>
    public class RobRapid
    {
        private readonly List<RobSymbol> m_Symbols = new List<RobSymbol>();

        /// <summary>
        /// Host side: loads a symbol, as a loaded RAPID module declares it.
        /// </summary>
        public void Add(RobSymbol symbol)
        {
            m_Symbols.Add(symbol);
        }

        /// <summary>
        /// The symbols of the asked types in BlockUrl: its direct children, or all below it when
        /// Recursive.
        /// </summary>
        public Task<RobSymbol[]> SearchSymbols(RobSymbolSearchProperties properties)
        {
            string prefix = properties.BlockUrl.TrimEnd('/') + "/";
            RobSymbol[] found = m_Symbols.Where(s => (s.SymbolType & properties.SymbolTypes) != 0
                && s.Url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && (properties.Recursive || s.Url.IndexOf('/', prefix.Length) < 0)).ToArray();
            return Task.FromResult(found);
        }

        /// <summary>
        /// The symbol at the URL, or null.
        /// </summary>
        public Task<RobSymbol> GetSymbol(string url)
        {
            return Task.FromResult(m_Symbols.FirstOrDefault(s => string.Equals(s.Url, url, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class RobControllerConnection
    {
        public RobControllerConnection()
        {
            Rapid = new RobRapid();
        }

        public RobRapid Rapid { get; private set; }
    }
}

namespace RobotStudio.API.Internal
{
    public static class ControllerHelper
    {
        /// <summary>
        /// The names of the task's data declarations of the data type. The stand-in's declarations
        /// belong to no module or routine, so those filters find them all.
        /// </summary>
        public static string[] GetDataNamesByDataType(RsTask task, string moduleName, string routineName, string dataType, bool includeCurrentModule)
        {
            return task.DataDeclarations.Where(d => d.DataType == dataType).Select(d => d.Name).ToArray();
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items and, depth first, all that the children function finds below each of them.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T descendant in children(item).Descendants(children))
                {
                    yield return descendant;
                }
            }
        }
    }
}
