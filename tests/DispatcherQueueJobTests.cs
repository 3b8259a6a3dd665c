/*
 * Runs the dispatcher job end to end against a real message queue and the XML-file store. It seeds
 * two outbox items, empties the queue and queues four bodies, two of them bad. It then runs the
 * job on its own thread until an error record appears or about ten seconds pass. Finally it checks
 * the stored items, the file the agent wrote and the single error record.
 */
using System;
using System.IO;
using System.Messaging;
using System.Threading;
using System.Xml.Serialization;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Helpers;
using Xunit;
using Job = AlneDex.Communication.DispatcherQueueJob.Service.DispatcherQueueJob;

namespace AlneDex.Communication.DispatcherQueueJob.Tests
{
    public class DispatcherQueueJobTests
    {
        [Fact]
        public void DispatchesQueuedItemsAndRecordsThoseWithNoAgent()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            if (Directory.Exists(data))
            {
                // Removes what an earlier run stored, so that the single-file and count checks
                // below see only this run's files.
                Directory.Delete(data, true);
            }
            // Each Update writes Data/OutboxItem/<Id>.xml, and only these two ids are written, so
            // the queued 99 has no item behind it.
            OutboxItem.Repository.Update(new OutboxItem { Id = 1, ContentClassName = "Email", ContentData = "Hello" });
            OutboxItem.Repository.Update(new OutboxItem { Id = 2, ContentClassName = "Fax", ContentData = "Hi" });
            // Receiving declares the queue on a fresh broker, where Purge fails, and clears what a run before left.
            string lockGuid = null;
            while (MessageQueueHelper.ReceiveMessage(Job.QueueName, 100, ref lockGuid) != null)
            {
            }
            using (MessageQueue queue = new MessageQueue(Job.QueueName))
            {
                // An unknown id and a body that is no number come first: the job must go on past them.
                foreach (string body in new[] { "99", "not a number", "1", "2" })
                {
                    queue.Send(body);
                }
            }

            Job job = new Job();
            job.StartJob();
            string errors = Path.Combine(data, "OutboxItemError");
            // Waits up to 200 times 50 ms, about 10 s, for the folder to appear. The folder first
            // appears when an error record is persisted. The loop stops either way, so if no
            // record ever comes, the checks below fail.
            for (int i = 0; i < 200 && !Directory.Exists(errors); i++)
            {
                Thread.Sleep(50);
            }
            // StopJob sets the stop flag and joins the job thread, so the job is no longer running
            // when the files are read.
            job.StopJob();

            Assert.Equal(OutboxStateEnum.Sent, OutboxItem.Repository.GetById(1).State);
            Assert.Equal("Hello", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(data, "Sent")))));
            OutboxItem failed = OutboxItem.Repository.GetById(2);
            Assert.Equal(OutboxStateEnum.Error, failed.State);
            Assert.Equal("No Dispatcher Agent found for \"Fax\".", failed.ErrorMessage);
            using (FileStream stream = File.OpenRead(Assert.Single(Directory.GetFiles(errors))))
            {
                OutboxItemError error = (OutboxItemError)new XmlSerializer(typeof(OutboxItemError)).Deserialize(stream);
                Assert.Equal(2, error.IdOutboxItem);
                Assert.Equal(ItemErrorStateEnum.NotSolved, error.State);
            }
            // There are still two files here, so neither the unknown id nor the non-numeric body
            // may have added an outbox item.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(data, "OutboxItem")).Length);
        }
    }
}
