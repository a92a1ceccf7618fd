// Stand-in for Oracle MICROS Simphony Ops, which no registry serves: one console workstation that is
// the extension's execution context, its OpsContext and its data store, and raises its events.
// Written from the extension's callers; not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Micros.Ops.Extensibility;
using Micros.PosCore.Extensibility;
using Micros.PosCore.Extensibility.DataStore;
using Micros.PosCore.Extensibility.DataStore.DbRecords;
using Micros.PosCore.Extensibility.Ops;

namespace Micros.Ops
{
    /// <summary>
    /// The workstation, read from workstation.json and never written back. Prompts and questions are
    /// answered by a typed line; each change to a check prints one line.
    /// </summary>
    public class OpsContext : DataStore, IExecutionContext
    {
        private Check _check;

        [JsonInclude]
        internal bool PopUp;
        [JsonInclude]
        internal long Operator;
        [JsonInclude]
        internal List<Check> Checks = new List<Check>();
        /// <summary>
        /// The loaded extension, whose events the workstation raises.
        /// </summary>
        internal OpsExtensibilityApplication Application;

        public static OpsContext Load()
        {
            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            var workstation = JsonSerializer.Deserialize<OpsContext>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "workstation.json")), options);
            workstation.EmplSession = workstation.ReadOperatorByID(workstation.Operator);
            return workstation;
        }

        [JsonInclude]
        public int WorkstationNumber { get; private set; }
        /// <summary>
        /// The signed-in operator; null once signed out.
        /// </summary>
        public Employee EmplSession { get; private set; }
        public int TransEmployeeNumber => EmplSession?.ObjectNumber ?? 0;
        public bool CheckActive => _check != null;
        public Check Check => _check;
        public int OrderTypeNumber => _check.OrderTypeNumber;
        public List<CheckDetailItem> CheckDetail => _check.Detail.Where(d => !d.Voided).ToList();
        public List<CheckSummaryData> CheckSummaryDataList => new List<CheckSummaryData>(Checks);

        /// <summary>
        /// The operator picks up an open check (the host's /check:N).
        /// </summary>
        public bool PickUp(int number)
        {
            var found = OpenChecks(c => c.Number == number);
            _check = EmplSession != null && found.Count == 1 ? found[0] : null;
            Console.WriteLine(CheckActive ? "Check {0} picked up" : "Check {0} cannot be picked up", number);
            return CheckActive;
        }

        /// <summary>
        /// Ops reloads its database.
        /// </summary>
        public void Reload()
        {
            Application?.RaiseDatabaseTablesChanged();
        }

        public decimal CalculateTotals()
        {
            return _check.Total;
        }

        public void ProcessCommand(OpsCommand command)
        {
            if (command.CommandType == OpsCommandType.TenderCommand)
            {
                Pay(_check, ReadTenderMediaByNum(command.Number), command.Arguments);
            }
        }

        public void ShowError(string message)
        {
            Console.WriteLine("ERROR: " + message);
        }

        public void ShowMessage(string message)
        {
            Console.WriteLine(message);
        }

        public bool AskQuestion(string question)
        {
            return Read(question + " (y/n)").ToLowerInvariant() is "y" or "yes";
        }

        /// <returns>the number typed; 0 when the answer is empty or not a number</returns>
        public long SimRequestNumericEntry(string prompt, string title, int maxLength)
        {
            long.TryParse(Read(title + ": " + prompt), out long value);
            return value;
        }

        public void LogException(Exception ex, string message)
        {
            Console.Error.WriteLine(message + ": " + ex);
        }

        /// <returns>0; -3 no operator or unknown employee; -1 no such open check; -2 several; -4 no such service total</returns>
        public int TransferCheckToEmployee(int checkNumber, long employeeId, int serviceTotalNumber, ExtensibilityDataInfo data)
        {
            var employee = ReadOperatorByID(employeeId);
            var found = OpenChecks(c => c.Number == checkNumber);
            var tender = ReadTenderMediaByNum(serviceTotalNumber);
            if (EmplSession == null || employee == null)
                return -3;
            if (found.Count != 1)
                return found.Count == 0 ? -1 : -2;
            if (tender?.TendMedType != TenderTypes.ServiceTotal)
                return -4;
            found[0].EmployeeNumber = employee.ObjectNumber;
            found[0].Data.Add(data);
            Console.WriteLine("Check {0} transferred to {1}, service totalled with {2}; {3}", checkNumber, employee.CheckName, tender.Name, data);
            EndTransaction();
            return 0;
        }

        internal string Read(string prompt)
        {
            Console.WriteLine(prompt);
            return Console.ReadLine()?.Trim() ?? string.Empty;
        }

        private List<Check> OpenChecks(Func<Check, bool> match)
        {
            return Checks.Where(c => c.IsOpenCheck && match(c)).ToList();
        }

        private CommandResult VoidItem(CheckDetailItem item)
        {
            item.Voided = true;
            Console.WriteLine("Check {0}: void {1} {2:0.00}", _check.Number, item.Name, item.Total);
            return new CommandResult();
        }

        /// <returns>0; -3 no operator; -1 no open check with that guid; -4 no such payment tender</returns>
        private int VoidAndCloseCheck(string guid, int payNumber, string payArgs, ExtensibilityDataInfo data)
        {
            var found = OpenChecks(c => c.Guid == guid);
            var tender = ReadTenderMediaByNum(payNumber);
            if (EmplSession == null)
                return -3;
            if (found.Count == 0)
                return -1;
            if (tender?.TendMedType != TenderTypes.Payment)
                return -4;
            _check = found[0];
            CheckDetail.ForEach(item => VoidItem(item));
            _check.AddExtensibilityData(data);
            Pay(_check, tender, payArgs);
            return 0;
        }

        private void Pay(Check check, TenderMedia tender, string arguments)
        {
            decimal due = check.Total - check.Payment;
            check.Payment += due;
            check.IsOpenCheck = false;
            Console.WriteLine("Check {0}: paid {1:0.00} with {2} ({3}), closed", check.Number, due, tender.Name, arguments);
            EndTransaction();
        }

        /// <summary>
        /// In pop-up mode the operator is signed out unless the extension aborts OpsSignOutPreviewEvent.
        /// </summary>
        private void EndTransaction()
        {
            _check = null;
            if (PopUp && Application?.RaiseSignOutPreview() != EventProcessingInstruction.AbortEvent)
            {
                EmplSession = null;
                Console.WriteLine("Operator signed out");
            }
        }
    }

    public class Check : CheckSummaryData
    {
        [JsonInclude]
        internal int Number;
        [JsonInclude]
        internal List<CheckDetailItem> Detail = new List<CheckDetailItem>();
        internal List<ExtensibilityDataInfo> Data = new List<ExtensibilityDataInfo>();
        internal decimal Total => Detail.Where(d => !d.Voided).Sum(d => d.Total);

        /// <summary>
        /// The sum of the payments on the check.
        /// </summary>
        public decimal Payment { get; set; }

        public void AddExtensibilityData(ExtensibilityDataInfo data)
        {
            Data.Add(data);
            Console.WriteLine("Check {0}: added {1}", Number, data);
        }
    }

    public enum OpsCommandType
    {
        TenderCommand
    }

    public class OpsCommand
    {
        internal readonly OpsCommandType CommandType;

        public OpsCommand(OpsCommandType commandType)
        {
            CommandType = commandType;
        }

        public int Number { get; set; }
        public string Arguments { get; set; }
    }
}

namespace Micros.Ops.Extensibility
{
    public delegate EventProcessingInstruction OpsDatabaseTablesChangedEventDelegate(object sender, OpsDatabaseTablesChangedEventArgs args);

    public class OpsDatabaseTablesChangedEventArgs : EventArgs
    {
    }

    public class OpsSignOutPreviewEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The base of an Ops extension: it attaches to the workstation that creates it until Destroy().
    /// </summary>
    public abstract class OpsExtensibilityApplication : ExtensibilityAssemblyBase
    {
        protected OpsExtensibilityApplication(IExecutionContext context)
        {
            OpsContext = (OpsContext)context;
            OpsContext.Application = this;
        }

        public event OpsDatabaseTablesChangedEventDelegate OpsDatabaseTablesChangedEvent;
        public event Func<object, OpsSignOutPreviewEventArgs, EventProcessingInstruction> OpsSignOutPreviewEvent;

        public OpsContext OpsContext { get; }
        public DataStore DataStore => OpsContext;
        /// <summary>
        /// The environment by which ApplicationContent finds the extension's files.
        /// </summary>
        public OpsExtensibilityApplication OpsExtensibilityEnvironment => this;
        public string ApplicationName => GetType().FullName;

        public override void Destroy()
        {
            OpsContext.Application = null;
        }

        internal void RaiseDatabaseTablesChanged()
        {
            OpsDatabaseTablesChangedEvent?.Invoke(this, new OpsDatabaseTablesChangedEventArgs());
        }

        internal EventProcessingInstruction? RaiseSignOutPreview()
        {
            return OpsSignOutPreviewEvent?.Invoke(this, new OpsSignOutPreviewEventArgs());
        }
    }
}
