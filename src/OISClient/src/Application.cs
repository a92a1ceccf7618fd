/*
 * Adds four operator actions to the Ops workstation: Assign, Close, CloseAllChecks and SetStatus.
 * Each takes one comma-separated key=value string, which MethodArg parses into typed options with
 * defaults. Each action attaches an ExtensibilityDataInfo record whose StringData holds
 * semicolon-separated key=value fields with a UTC "O" timestamp. Assign and CloseAllChecks set the
 * shared _suppressSignout flag while they run, and the sign-out preview handler aborts sign-out
 * while it is set. Voiding items and void-and-close call non-public OpsContext methods through
 * reflection. All operator text comes from the language collection T, except the two reflection
 * failure messages.
 */
using Micros.Ops;
using Micros.Ops.Extensibility;
using Micros.PosCore.Extensibility;
using Micros.PosCore.Extensibility.DataStore;
using Micros.PosCore.Extensibility.DataStore.DbRecords;
using Micros.PosCore.Extensibility.Ops;
using Micros.Simphony.ExtensionApp;
using Micros.Simphony.ExtensionApp.Content;
using Micros.Simphony.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace EOSS2
{
    public class Application : OpsExtensibilityApplication
    {
        /// <summary>
        /// Owns the language collection T. The database-changed handler clears it.
        /// </summary>
        private ApplicationContent AC;
        /// <summary>
        /// Operator messages are fetched by key through T.S.Get, some with format arguments such as
        /// the tender number or check counts.
        /// </summary>
        private LanguageCollection T;
        /// <summary>
        /// True only while Assign's check loop or CloseAllChecks is running. Both methods reset it
        /// in a finally block, so an early return or exception cannot leave sign-out blocked.
        /// </summary>
        private bool _suppressSignout;

        public Application(IExecutionContext context):base(context)
        {
            AC = new ApplicationContent(OpsExtensibilityEnvironment);
            T = AC.CreateLanguageCollection("OISClientText", String.Empty);

            // Both handlers are attached in the constructor, so they are active for the whole life
            // of the instance.
            OpsDatabaseTablesChangedEvent += Application_OpsDatabaseTablesChangedEvent;
            OpsSignOutPreviewEvent += Application_OpsSignOutPreviewEvent;
        }

        private EventProcessingInstruction Application_OpsSignOutPreviewEvent(object sender, OpsSignOutPreviewEventArgs args)
        {
            // Aborting keeps the operator signed in while an action is still prompting for input
            // or voiding checks. Otherwise sign-out goes ahead.
            if (_suppressSignout)
            {
                return EventProcessingInstruction.AbortEvent;
            }
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// Maps a TransferCheckToEmployee return code to a localized message and shows it. For
        /// example, -3 shows the EMPLOYEE_NOT_FOUND text and 0 shows nothing. The caller decides
        /// separately whether to stop on a nonzero code.
        /// </summary>
        private void ReportAssignError(int value)
        {
            string message = null;
            switch (value)
            {
                //not really an error - do not display any message
                case 0:
                    return;
                case -1:
                    message = T.S.Get("CHECK_NOT_FOUND");
                    break;
                case -2:
                    message = T.S.Get("MULTIPLE_CHECKS_FOUND");
                    break;
                case -3:
                    message = T.S.Get("EMPLOYEE_NOT_FOUND");
                    break;
                case -4:
                    message = T.S.Get("TENDER_MEDIA_DEFINITION_NOT_FOUND");
                    break;
                case -5:
                    message = T.S.Get("ERROR_LOADING_CHECK_DATA");
                    break;
                case -6:
                    message = T.S.Get("ERROR_PICKING_UP_CHECK");
                    break;
                case -7:
                    message = T.S.Get("SERVICE_TOTAL_FAILED");
                    break;
            }
            OpsContext.ShowError(message);
        }

        /// <summary>
        /// Same code mapping as ReportAssignError, plus -99 and -100, which come from the
        /// reflection wrapper VoidAndCloseCheck(guid, ...). It returns true only for 0, and that
        /// result becomes the per-check success flag in CloseAllChecks.
        /// </summary>
        private bool ReportCloseAllChecksError(int value)
        {
            string message = null;
            switch (value)
            {
                //not really an error - do not display any message
                case 0:
                    return true;
                case -1:
                    message = T.S.Get("CHECK_NOT_FOUND");
                    break;
                case -2:
                    message = T.S.Get("MULTIPLE_CHECKS_FOUND");
                    break;
                case -3:
                    message = T.S.Get("EMPLOYEE_NOT_FOUND");
                    break;
                case -4:
                    message = T.S.Get("TENDER_MEDIA_DEFINITION_NOT_FOUND");
                    break;
                case -5:
                    message = T.S.Get("ERROR_LOADING_CHECK_DATA");
                    break;
                case -6:
                    message = T.S.Get("ERROR_PICKING_UP_CHECK");
                    break;
                case -7:
                    message = T.S.Get("SERVICE_TOTAL_FAILED");
                    break;
                case -99:
                    // These two messages are fixed English text, not entries from T.
                    message = "Void and Close Check not supported";
                    break;
                case -100:
                    message = "Void and Close Check operation failed";
                    break;
            }
            OpsContext.ShowError(message);
            return false;
        }
        private EventProcessingInstruction Application_OpsDatabaseTablesChangedEvent(object sender, OpsDatabaseTablesChangedEventArgs args)
        {
            // invalidate contents from previous database
            try
            {
                AC.Clear();
            }
            catch (Exception)
            {
                // The exception is logged with the application name and swallowed. The handler
                // returns Continue in every case, so the event is never aborted from here.
                Logger.Log(ELogLevel.Error, string.Format("OpsDatabaseTablesChangedEvent error from '{0}'.", ApplicationName));
            }

            return EventProcessingInstruction.Continue;
        }
        /// <summary>
        /// assign a check to an emloyee
        /// </summary>
        /// <param name="args">assignment arguments, packed into a simple string</param>
        /// <remarks>
        /// batch file content will look like the following:
        ///    OISClient.exe /o EOSS2.Application /m Assign /args:"ID={0},MultipleChecks={1},ServiceTotalNumber={2}"
        /// where:
        ///    ID                 =    status written to the check   - defaults to Assigned
        ///    MultipleChecks     =    true|1 | false|0|""           - defaults to false
        ///    ServiceTotalNumber =    service total tender object number
        /// </remarks>
        [ExtensibilityMethod]
        public void Assign(object args)
        {
            try
            {
                // Assign works only when no check is open on this workstation. The checks to
                // transfer are then picked by number.
                if (OpsContext.CheckActive)
                {
                    OpsContext.ShowError(T.S.Get("NOT_ALLOWED_IN_TRANSACTION"));
                    return;
                }

                var ma = new MethodArg(Convert.ToString(args));

                // ServiceTotalNumber is required. A missing or unparsable value falls back to 0
                // and is rejected here.
                int stn = ma.Get("ServiceTotalNumber", 0);
                if (stn == 0)
                {
                    OpsContext.ShowError(T.S.Get("SERVICE_TOTAL_OPTION_NOT_DEFINED"));  
                    return;
                }
                var tm = DataStore.ReadTenderMediaByNum(stn);
                if (tm == null)
                {
                    OpsContext.ShowError(T.S.Get("TENDER_MEDIA_DEFINITION_NOT_FOUND"));
                    return;
                }
                // The tender must exist and be of type ServiceTotal, because its number is passed
                // to TransferCheckToEmployee for every check.
                if (tm.TendMedType != TenderTypes.ServiceTotal)
                {
                    OpsContext.ShowError(T.S.Get("TENDER_IS_NOT_SERVICE_TOTAL", stn)); 
                    return;
                }
                
                // "true" in any letter case or "1" enables repeated entry. Any other value means
                // one check only.
                bool isMultiple = ma.Get("MultipleChecks", false);


                var epp = new EmployeePromptParameters();
                epp.EntryParameters.Prompt = T.S.Get("ENTER_RUNNDER_ID");
                epp.EntryParameters.Title = T.S.Get("SWIPE_CARD");
                // PromptForEmployee fills epp. A cancel or an unmatched employee ends the action
                // before any transfer.
                EmployeeUtilities.PromptForEmployee(OpsContext, DataStore, epp);
                if (epp.Canceled || null == epp.Employee)
                {
                    return;
                }

                string status = ma.Get("ID", "Assigned");

                // The flag is set before the loop because every iteration waits for operator
                // input. The finally block clears it even after a break or an exception.
                _suppressSignout = true; //turn on signout suppression
                do
                {
                    // An entry of 0 or less ends the loop. For example, with MultipleChecks=1,
                    // entering 101, 102 and then 0 transfers two checks.
                    int check_number = (int)OpsContext.SimRequestNumericEntry(T.S.Get("ENTER_CHECK_NUMBER"), T.S.Get("ASSIGN_CHECK_TITLE", epp.Employee.CheckName),0);
                    if (0 >= check_number)
                        break;

                    var edi = new ExtensibilityDataInfo(status, "AssignStatus", string.Empty);
                    // The record carries the status, a UTC timestamp, the employee running the
                    // transaction, the target employee's object number and the workstation. It is
                    // attached to the transferred check.
                    edi.StringData = string.Format("Status={0};Timestamp={1};ByEmp={2};ToEmp={3};WS={4}", status, DateTime.UtcNow.ToString("O"), OpsContext.TransEmployeeNumber, epp.Employee.ObjectNumber, OpsContext.WorkstationNumber);
                    edi.SetPrintOnAllDevices(false);
                    // 0 means success. Any nonzero code is reported and stops the loop, so
                    // multi-check mode never continues after a failure.
                    int rcode = OpsContext.TransferCheckToEmployee(check_number, epp.Employee.IdNumber, stn, edi);
                    ReportAssignError(rcode);
                    if (rcode != 0)
                        break;
                    DataStore.ReadOperatorByID(OpsContext.EmplSession.OperatorID);
                } while (isMultiple);
            }
            catch (Exception ex)
            {
                Logger.Log(ELogLevel.Error, string.Format("Error in Assign method. {0}", ex.Message));
                // Errors are written to both the application log and the Ops exception log. No
                // message is shown to the operator from this catch.
                OpsContext.LogException(ex, "OISClient error in Assign operation");
            }
            finally
            {
                _suppressSignout = false; //turn off signout-suppression
            }
        }

        /// <summary>
        /// close a check by payment
        /// </summary>
        /// <param name="args">close arguments, packed into a simple string</param>
        /// <remarks>
        /// batch file content will look like the following
        ///    OISClient.exe /o EOSS2.Application /m Close /args:"PaymentNumber={0},PaymentArgs={1},PromptConfirm={2},OrderTypeFilter={3},Reason={4},VoidParams={5}"
        ///    
        ///
        ///         PaymentNumber = tender object number
        ///         PaymentArgs = exchange and round for payment
        ///         PromptConfirm = true -> confirm operation
        ///         OrderTypeFilter = allowed order type numbers
        ///         Reason = extra data written to check 
        ///         VoidParams = i.e. FG:2 or Sides:*
        /// </remarks>
        [ExtensibilityMethod]
        public void Close(object args)
        {
            try
            {
                //check active check
                if (!OpsContext.CheckActive)
                {
                    OpsContext.ShowError(T.S.Get("OPEN_CHECK_REQUIRED"));
                    return;
                }

                //check balance due
                if (OpsContext.Check.Payment != 0.00M)
                {
                    OpsContext.ShowError(T.S.Get("CLOSE_NOT_ALLOWED_WITH_PAYMENT"));
                    return;
                }

                var ma = new MethodArg(Convert.ToString(args));

                //verify method arguments
                int pn = ma.Get("PaymentNumber", 0);      //tender media 
                // PaymentNumber is required and must name a tender of type Payment. It becomes the
                // tender command number below.
                if (0 == pn)
                {
                    OpsContext.ShowError(T.S.Get("PAYMENT_OPTION_NOT_DEFINED"));
                    return;
                }
                var pd = DataStore.ReadTenderMediaByNum(pn);
                if (null == pd)
                {
                    OpsContext.ShowError(T.S.Get("PAYMENT_NOT_FOUND"));
                    return;
                }
                if (pd.TendMedType != TenderTypes.Payment)
                {
                    OpsContext.ShowError(T.S.Get("TENDER_IS_NOT_PAYMENT", pn));
                    return;
                }
                // The confirmation question is asked only when PromptConfirm is "true" or "1".
                // Answering no ends the action without changing the check.
                if (ma.Get("PromptConfirm", false))
                {
                    if (!OpsContext.AskQuestion(T.S.Get("CONFIRM_CLOSE_PROMPT")))
                        return; //no confirmation
                }
                // Entries are colon separated; non-numeric entries and entries of 0 or less are
                // dropped. For example, "1:x:0:3" gives {1,3}. An empty filter allows every order
                // type.
                string[] ordertypes = ma.Get("OrderTypeFilter", string.Empty).Split(':');
                var lotypes = new List<int>();
                int orderTypeNumber;
                foreach (var otype in ordertypes)
                {
                    if (int.TryParse(otype, out orderTypeNumber))
                    {
                        if (orderTypeNumber > 0)
                        {
                            lotypes.Add(orderTypeNumber);
                        }
                    }
                }
                //Check OrderTypeFilter
                if (lotypes.Count > 0)
                {
                    if (!lotypes.Contains((int)OpsContext.OrderTypeNumber))
                    {
                        OpsContext.ShowError(T.S.Get("OPERATION_NOT_ALLOWED_FOR_ORDERTYPE"));
                        return;
                    }
                }

                string reason = ma.Get("Reason", "Closed");
                // An empty VoidParams gives an empty ItemTypeID, so no items are voided and only
                // the record is written.
                var vps = new VoidParams(ma.Get("VoidParams", string.Empty));

                var edi = new ExtensibilityDataInfo(reason, "CloseStatus", string.Empty);
                edi.StringData = string.Format("Reason={0};Timestamp={1};ByEmp={2};WS={3};VoidParams={4}", reason, DateTime.UtcNow.ToString("O"),OpsContext.TransEmployeeNumber, OpsContext.WorkstationNumber, vps.ToString());
                edi.SetPrintOnAllDevices(false);
                // The record is added to the check before any void or tender, so it is written
                // even when no items match.
                OpsContext.Check.AddExtensibilityData(edi);
                // Void items in addition to adding extensibility data
                if (vps.ItemTypeID.ToUpper() == "FG")
                {
                    // Determine if any matching menu item would be voided.
                    // If not, do not void the modifiers and additonal items.
                    bool applyVoidsToItems = false;
                    // First pass: look for at least one menu item whose family group object number
                    // matches.
                    foreach (var ii in OpsContext.CheckDetail.Where(x => x.DetailType == CheckDetailType.OpsMenuItemDetail))
                    {
                        var mi = ii as OpsMenuItemDetail;
                        if (vps.Contains(mi.FamGrpObjNum))
                        {
                            applyVoidsToItems = true;
                            break;
                        }
                    }

                    // Void modifiers and additional items when matched.
                    if (applyVoidsToItems)
                    {
                        // On a match, every modifier and additional item on the check is voided,
                        // not only those under matched items. With FG:2 and menu items in groups 2
                        // and 5, all modifiers are voided but only the group 2 item is voided.
                        foreach (var ii in OpsContext.CheckDetail.Where(x => x.DetailType == CheckDetailType.Modifier || x.DetailType == CheckDetailType.AdditionalItem))
                        {
                            VoidItem(ii);
                        }
                    }

                    // Second pass voids the matching menu items themselves. CheckDetail is
                    // enumerated again, so it reflects the voids made above.
                    foreach (var ii in OpsContext.CheckDetail.Where(x => x.DetailType == CheckDetailType.OpsMenuItemDetail))
                    {
                        var mi = ii as OpsMenuItemDetail;
                        if (vps.Contains(mi.FamGrpObjNum))
                        {
                            VoidItem(mi);
                        }
                    }
                }

                // Totals are recalculated after the voids so the tender applies to the updated
                // balance. PaymentArgs defaults to "Cash:Cash *".
                OpsContext.CalculateTotals();
                var cmd = new OpsCommand(OpsCommandType.TenderCommand);
                cmd.Number = pn;
                cmd.Arguments = ma.Get("PaymentArgs", "Cash:Cash *");
                OpsContext.ProcessCommand(cmd);
            }
            catch (Exception ex)
            {
               // Exceptions, including the one VoidItem throws when voiding is unavailable, are
               // shown to the operator and logged.
               OpsContext.ShowError(ex.Message);
               OpsContext.LogException(ex, "OISClient error in Close operation");
            }
        }
        /// <summary>
        /// Looks up a non-public instance method named VoidItem on the runtime type of OpsContext
        /// and invokes it with the detail item. If the method is absent it throws. The result is
        /// null when the call does not return a CommandResult; Close ignores it.
        /// </summary>
        private CommandResult VoidItem(CheckDetailItem detailItem)
        {
            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo mi = OpsContext.GetType().GetMethod("VoidItem", bindingFlags);
            if (mi == null)
            {
                throw new Exception("Void Item Not Supported");
            }
            var result = mi.Invoke(OpsContext, new object[] { detailItem });
            return (result as CommandResult);
        }

        /// <summary>
        /// Filters the workstation's check summaries by order type, employee and open state. After
        /// one confirmation it voids and closes each matched check in turn, stops at the first
        /// failure, and reports completed and skipped counts.
        /// </summary>
        [ExtensibilityMethod]
        public void CloseAllChecks(object args)
        {
            try
            {
                // Suppression is turned on before validation; the finally block turns it off on
                // every exit path.
                _suppressSignout = true; //turn on signout suppression

                //check active check
                if (OpsContext.CheckActive)
                {
                    OpsContext.ShowError(T.S.Get("NOT_ALLOWED_IN_TRANSACTION"));
                    return;
                }

                // ListCnt counts every summary entry, including those the filters below exclude.
                int ListCnt = OpsContext.CheckSummaryDataList.Count;
                if (ListCnt <= 0)
                {
                    OpsContext.ShowMessage(T.S.Get("OPEN_CHECKS_NOT_FOUND"));
                    return;
                }

                MethodArg ma = new MethodArg(Convert.ToString(args));

                string[] ordertypes = ma.Get("OrderTypeFilter", string.Empty).Split(':');
                var lotypes = new List<int>();
                int orderTypeNumber;
                foreach (var otype in ordertypes)
                {
                    if (int.TryParse(otype, out orderTypeNumber))
                    {
                        if (orderTypeNumber > 0)
                        {
                            lotypes.Add(orderTypeNumber);
                        }
                    }
                }

                //verify method arguments
                int pn = ma.Get("PaymentNumber", 0);  //tender media 
                // Unlike Close, the tender type is not checked here. The payment options are read
                // again for each check in VoidAndCloseCheck.
                if (0 == pn)
                {
                    OpsContext.ShowError(T.S.Get("PAYMENT_NOT_FOUND"));
                    return;
                }

                // An EmployeeFilter of 0 matches checks of any employee.
                int ef = ma.Get("EmployeeFilter", 0); //zero means do not filter

                var coll = new List<CheckSummaryData>();

                int count = 0;
                foreach (var item in OpsContext.CheckSummaryDataList)
                {
                    // A check is kept only if it passes the order type filter, the employee filter
                    // and IsOpenCheck. For example, 5 entries with 3 open checks of order type 2
                    // and OrderTypeFilter=2 give count 3.
                    if (lotypes.Count == 0 || lotypes.Contains(item.OrderTypeNumber))
                    {
                        if ((item.EmployeeNumber == ef) || ef == 0)
                        {
                            if (item.IsOpenCheck)
                            {
                                count++;
                                coll.Add(item);
                            }
                        }
                    }
                }

                if (count > 0)
                {
                    string confirm = T.S.Get("CONFIRM_CANCEL_ALL", count, ListCnt);
                    if (OpsContext.AskQuestion(confirm + Environment.NewLine + T.S.Get("OPERATION_CANNOT_BE_UNDONE")))
                    {
                        int complete = 0;
                        foreach (var item in coll)
                        {
                            // A failure has already been reported by VoidAndCloseCheck. The loop
                            // stops there and leaves the remaining checks untouched.
                            if (!VoidAndCloseCheck(item, ma))
                                break;
                            complete++;
                        }
                        string resultstr1 = T.S.Get("CANCEL_ALL_COMPLETE", complete);
                        // Skipped is measured against ListCnt, not against the matched count. With
                        // 5 listed, 3 matched and all 3 done, it reports 3 completed and 2
                        // skipped.
                        string resultstr2 = T.S.Get("CANCEL_ALL_SKIPPED_COUNT", ListCnt - complete);
                        OpsContext.ShowMessage(resultstr1 + Environment.NewLine + resultstr2);
                    }
                }
                else
                {
                    OpsContext.ShowMessage(T.S.Get("NO_OPEN_CHECKS_TO_CANCEL", ListCnt));
                }
            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
                OpsContext.LogException(ex, "OISClient error in CloseAllChecks operation");
            }
            finally
            {
                _suppressSignout = false; //turn off signout-suppression
            }
        }
        /// <summary>
        /// Builds the CloseStatus record for one check from the shared options. Reason defaults to
        /// "NoReasonProvided" here, and the data key is spelled VoidParms. It returns true only
        /// when the wrapped call returns 0. An exception is shown and counts as a failure.
        /// </summary>
        private bool VoidAndCloseCheck(CheckSummaryData check, MethodArg options)
        {
            bool hasError = false;
            try
            {
                int pn = options.Get("PaymentNumber", 0);         //tender media 
                string pa = options.Get("PaymentArgs", "Cash:Cash *");          //tender media args
                string reason = options.Get("Reason", "NoReasonProvided");
                VoidParams vps = new VoidParams(options.Get("VoidParams", string.Empty));

                var edi = new ExtensibilityDataInfo(reason, "CloseStatus", string.Empty);
                edi.StringData = string.Format("Reason={0};Timestamp={1};ByEmp={2};WS={3};VoidParms={4}", reason, DateTime.UtcNow.ToString("O"), OpsContext.TransEmployeeNumber, OpsContext.WorkstationNumber, vps.ToString());
                edi.SetPrintOnAllDevices(false);

                int rcode = VoidAndCloseCheck(check.Guid, pn, pa, edi);
                hasError = !ReportCloseAllChecksError(rcode);
            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
                hasError = true;
            }
            return !hasError;
        }
        /// <summary>
        /// Invokes a non-public VoidAndCloseCheck method on the runtime type of OpsContext. It
        /// returns -99 if that method is absent. Otherwise the result's text is parsed as an int,
        /// so "0" gives 0 and "-3" gives -3, and any non-integer result gives -100.
        /// </summary>
        private int VoidAndCloseCheck(string guid, int payNumber, string payArgs, ExtensibilityDataInfo edi)
        {
            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo mi = OpsContext.GetType().GetMethod("VoidAndCloseCheck", bindingFlags);

            //Void & Close Check not supported
            if (mi == null)
            {
                return -99; //-99: Void & Close Check not supported
            }
            var result = mi.Invoke(OpsContext, new object[] { guid, payNumber, payArgs, edi });
            int value;
            if (int.TryParse(result.ToString(), out value))
            {
                return value;
            }
            return -100;
        }

        /// <summary>
        /// Attaches a status record to the open check: ID defaults to "Custom" and Data defaults to
        /// empty. ToEmp holds the transaction employee number. Errors are shown but not logged.
        /// </summary>
        [ExtensibilityMethod]
        public void SetStatus(object args)
        {
            try
            {
                if (!OpsContext.CheckActive)
                {
                    OpsContext.ShowError(T.S.Get("OPEN_CHECK_REQUIRED"));
                    return;
                }

                var ma = new MethodArg(Convert.ToString(args));
                string status = ma.Get("ID", "Custom");

                string data = ma.Get("Data", string.Empty);

                var edi = new ExtensibilityDataInfo(status, "AssignStatus", string.Empty);
                edi.StringData = string.Format("Status={0};Timestamp={1};Data={2};ToEmp={3};WS={4}", status, DateTime.UtcNow.ToString("O"), data, OpsContext.TransEmployeeNumber, OpsContext.WorkstationNumber);
                edi.SetPrintOnAllDevices(false);
                OpsContext.Check.AddExtensibilityData(edi);
            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
            }
        }
    }
}
