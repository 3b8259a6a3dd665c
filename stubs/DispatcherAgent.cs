// Stand-in for the maker's dispatcher agents: the factory reads the agent type from App.config,
// and the one agent here writes the item's content to a file in place of sending it.
using System;
using System.Configuration;
using System.IO;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Communications.Dispatchers;

namespace Fenlalio.CommonLibrary.Entities.Communications.Dispatchers
{
    public interface IDispatcherAgent
    {
        void Send(OutboxItem item, bool updateItem);
    }
}

namespace Fenlalio.Communication.Library.DispatcherAgent
{
    public static class DispatcherAgentFactory
    {
        /// <summary>
        /// Creates the agent named under "DispatcherAgent.{contentClassName}"; null where none is.
        /// </summary>
        public static IDispatcherAgent GetDispatcherAgent(string contentClassName)
        {
            string typeName = ConfigurationManager.AppSettings["DispatcherAgent." + contentClassName];
            return typeName == null ? null : (IDispatcherAgent)Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }

    public class FileDispatcherAgent : IDispatcherAgent
    {
        public void Send(OutboxItem item, bool updateItem)
        {
            using (StreamWriter writer = new StreamWriter(XmlStore.Create("Sent", item.Id + ".txt")))
            {
                writer.Write(item.ContentData);
            }
            if (updateItem)
            {
                item.State = OutboxStateEnum.Sent;
                OutboxItem.Repository.Update(item);
            }
        }
    }
}
