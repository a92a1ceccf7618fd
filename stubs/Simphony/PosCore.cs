// Stand-in for Oracle MICROS Simphony Ops and its extensibility SDK, which no registry serves:
// the PosCore types that the extension calls, written from its callers. Not the maker's code.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Micros.PosCore.Extensibility.DataStore.DbRecords;

namespace Micros.PosCore.Extensibility
{
    /// <summary>
    /// The host that runs an extension: the stand-in workstation, Micros.Ops.OpsContext.
    /// </summary>
    public interface IExecutionContext
    {
    }

    public interface IExtensibilityAssemblyFactory
    {
        ExtensibilityAssemblyBase Create(IExecutionContext context);

        void Destroy(ExtensibilityAssemblyBase app);
    }

    public abstract class ExtensibilityAssemblyBase
    {
        public abstract void Destroy();
    }

    /// <summary>
    /// Marks the methods that a key or a batch file may call by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExtensibilityMethodAttribute : Attribute
    {
    }

    public enum EventProcessingInstruction
    {
        Continue,
        AbortEvent
    }

    /// <summary>
    /// Data an extension adds to a check.
    /// </summary>
    public class ExtensibilityDataInfo
    {
        internal readonly string Value;
        internal readonly string Name;

        public ExtensibilityDataInfo(string value, string name, string description)
        {
            Value = value;
            Name = name;
        }

        public string StringData { get; set; }

        /// <summary>
        /// The stand-in has no printers: nothing to set.
        /// </summary>
        public void SetPrintOnAllDevices(bool print)
        {
        }

        public override string ToString()
        {
            return string.Format("{0} {1}: {2}", Name, Value, StringData);
        }
    }
}

namespace Micros.PosCore.Extensibility.DataStore
{
    public enum TenderTypes
    {
        Payment,
        ServiceTotal
    }

    /// <summary>
    /// The workstation's database, read from its data file.
    /// </summary>
    public class DataStore
    {
        [JsonInclude]
        internal List<TenderMedia> Tenders = new List<TenderMedia>();
        [JsonInclude]
        internal List<Employee> Employees = new List<Employee>();

        /// <returns>null when no tender media has that object number</returns>
        public TenderMedia ReadTenderMediaByNum(int number)
        {
            return Tenders.Find(t => t.ObjectNumber == number);
        }

        /// <returns>null when no employee has that ID</returns>
        public Employee ReadOperatorByID(long id)
        {
            return Employees.Find(e => e.IdNumber == id);
        }
    }
}

namespace Micros.PosCore.Extensibility.DataStore.DbRecords
{
    public class TenderMedia
    {
        [JsonInclude]
        internal int ObjectNumber;
        [JsonInclude]
        internal string Name;

        public TenderTypes TendMedType { get; set; }
    }

    public class Employee
    {
        public long IdNumber { get; set; }
        public int ObjectNumber { get; set; }
        public string CheckName { get; set; }

        /// <summary>
        /// The signed-in operator is an employee: its operator ID is its ID.
        /// </summary>
        public long OperatorID => IdNumber;
    }
}

namespace Micros.PosCore.Extensibility.Ops
{
    public enum CheckDetailType
    {
        OpsMenuItemDetail,
        Modifier,
        AdditionalItem
    }

    /// <summary>
    /// A line of a check: a modifier or an additional item, or, as OpsMenuItemDetail, a menu item.
    /// </summary>
    [JsonDerivedType(typeof(OpsMenuItemDetail), "menuItem")]
    public class CheckDetailItem
    {
        [JsonInclude]
        internal string Name;
        [JsonInclude]
        internal decimal Total;
        internal bool Voided;

        public CheckDetailType DetailType { get; set; }
    }

    public class OpsMenuItemDetail : CheckDetailItem
    {
        public int FamGrpObjNum { get; set; }
    }

    public class CheckSummaryData
    {
        public string Guid { get; set; }
        public int OrderTypeNumber { get; set; }
        /// <summary>
        /// The object number of the check's owner.
        /// </summary>
        public int EmployeeNumber { get; set; }
        public bool IsOpenCheck { get; set; }
    }

    public class CommandResult
    {
    }
}
