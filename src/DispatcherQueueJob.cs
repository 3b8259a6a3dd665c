/*
 * Runs a Windows service job that repeatedly takes a message from a configured queue, reads its
 * body as an outbox item id, loads that item and hands it to a dispatcher agent chosen by the
 * item's content class name, inside a system business transaction. Items without a matching agent
 * are marked as errors and updated, and failures outside sending are turned into an error history
 * record by ProcessOutboxItemError. The queue name, wait time and retry limit come from app
 * settings. The loop ends only when the base job's stopping flag is set, and that flag is checked
 * once per iteration.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Messaging;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Common.Helpers;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Communications.Dispatchers;
using Fenlalio.CommonLibrary.Generics;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;
using Fenlalio.CommonLibrary.WindowsServicesBase.Reporting;
using Fenlalio.Communication.Library.DispatcherAgent;

namespace AlneDex.Communication.DispatcherQueueJob.Service
{
    internal class DispatcherQueueJob : ThreadedSelfMonitorJob
    {
        /// <summary>
        /// Read once when the type is initialised; a missing key leaves it null.
        /// </summary>
        public static string QueueName = ConfigurationManager.AppSettings["DispatcherQueueJob.MessageQueue"];

        private static int? _TimeToWaitForMessage = null;

        /// <summary>
        /// Parsed lazily and then cached; a missing or non-numeric setting makes int.Parse throw,
        /// but since this is first read inside the receive try block, the error is logged on each
        /// loop pass instead of stopping the job.
        /// </summary>
        private static int TimeToWaitForMessage
        {
            get
            {
                if (!_TimeToWaitForMessage.HasValue)
                {
                    _TimeToWaitForMessage = int.Parse(ConfigurationManager.AppSettings["TimeToWaitForMessage"]);
                }
                return _TimeToWaitForMessage.Value;
            }
        }

        private static int? _MaxRetryCount = null;

        /// <summary>
        /// Parsed and cached like TimeToWaitForMessage; it is read only inside
        /// ProcessOutboxItemError's try block, so a bad value is logged there.
        /// </summary>
        private static int MaxRetryCount
        {
            get
            {
                if (!_MaxRetryCount.HasValue)
                {
                    _MaxRetryCount = int.Parse(ConfigurationManager.AppSettings["MaxRetryCount"]);
                }
                return _MaxRetryCount.Value;
            }
        }

        public DispatcherQueueJob()
        {
            InitializeComponent();
        }

        public override void RunThreadInternal()
        {
            do
            {
                string lockGuid = null;
                Message message = null;
                // A failed receive leaves message null, so this pass does nothing but reach the
                // stop check.
                try
                {
                    message = MessageQueueHelper.ReceiveMessage(QueueName, TimeToWaitForMessage, ref lockGuid);
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.Error(ex);
                }

                if (message != null && message.Body != null)
                {
                    long itemID;
                    // The body must be a whole number; any other body is dropped without a log
                    // entry.
                    if (long.TryParse(message.Body.ToString(), out itemID))
                    {
                        OutboxItem item = null;
                        try
                        {
                            item = OutboxItem.Repository.GetById(itemID);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.Error(ex);
                        }

                        if (item == null)
                        {
                            LogHelper.Instance.Warn($"OutboxItem : {itemID} not found");
                            // Inside a do-while, continue jumps to the isStopping test, so a
                            // missing item ends only this pass.
                            continue;
                        }

                        try
                        {
                            // A lookup that throws is caught by the outer catch, which records an
                            // error for the item.
                            IDispatcherAgent agent = DispatcherAgentFactory.GetDispatcherAgent(item.ContentClassName);
                            using (new RepositoryContext())
                            {
                                // The transaction is disposed before the repository context,
                                // because it is nested inside it.
                                using (BusinessTransaction transaction = new BusinessTransaction("AlneDex.Communications.PooledDispatcherJob.ExecuteItem", new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo(), false))
                                {
                                    transaction.SystemTransaction = true;

                                    if (agent != null)
                                    {
                                        // Send failures are logged and swallowed here, so they
                                        // never reach the outer catch and never create an error
                                        // record.
                                        try
                                        {
                                            agent.Send(item, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Instance.Error(ex);
                                        }
                                    }
                                    else//No agent
                                    {
                                        // The item is marked Error and updated first, then its
                                        // error history and an event log entry are written.
                                        item.ErrorMessage = "No Dispatcher Agent found for \"{0}\".".FormatWith("en", item.ContentClassName);
                                        item.State = OutboxStateEnum.Error;
                                        OutboxItem.Repository.Update(item);
                                        ProcessOutboxItemError(item, true);
                                        WriteEventEntry(ReportType.ERROR, item.ErrorMessage, JobName);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // The item is never null here, because the not-found case already
                            // moved on to the next pass.
                            ProcessOutboxItemError(item, true);
                        }
                    }
                }
            } while (!isStopping);
        }

        /// <summary>
        /// Persists an error history entry once retries are exhausted or when forced; otherwise the
        /// item is sent back to its queue. With MaxRetryCount 3, RetryCounter 3 persists, while
        /// RetryCounter 1 without force requeues. Both callers in this class pass true, so they
        /// always persist.
        /// </summary>
        private static void ProcessOutboxItemError(OutboxItem item, bool forcePersist = false)
        {
            try
            {
                if (item.RetryCounter >= MaxRetryCount || forcePersist)
                {
                    //Persist a history of errors.
                    OutboxItemError outboxItemError = new OutboxItemError
                    {
                        IdOutboxItem = item.Id,
                        State = ItemErrorStateEnum.NotSolved,
                        Timestamp = DateTime.Now,
                        ContentClassName = item.ContentClassName,
                        Priority = item.Priority
                    };
                    outboxItemError.Persist();
                }
                else
                {
                    OutboxItemQueueHelper.SendToQueue(item.ContentClassName, item.ContentData, item.Id, item.Priority);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the item id and not rethrown, so the run loop
                // continues.
                LogHelper.Instance.Error($"OutboxItemId : {item.Id} - {ex}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "DispatcherQueueJob";
        }

        private IContainer components;
    }
}
