// Stand-in for the maker's entity libraries and database: each entity is one XML file
// in a folder per type under Data beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Fenlalio.CommonLibrary.Entities
{
    public static class BaseEntityDeserializer
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public static void AddAssemblyTypes(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                Types[type.FullName] = type;
            }
        }
    }

    public class RepositoryContext : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class XmlStore
    {
        private static string PathOf(string folder, string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", folder, fileName);
        }

        public static FileStream Create(string folder, string fileName)
        {
            string path = PathOf(folder, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public static T Read<T>(object key) where T : class
        {
            string path = PathOf(typeof(T).Name, key + ".xml");
            if (!File.Exists(path))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Write<T>(object key, T entity)
        {
            using (FileStream stream = Create(typeof(T).Name, key + ".xml"))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, entity);
            }
        }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Vortalreceiver
{
    public class FenlalioPackage
    {
    }
}

namespace AlneDex.Entities.Community.App
{
    public class AnnualPurchasingPlanSupplier
    {
    }
}

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum OutboxStateEnum
    {
        Pending,
        Sent,
        Error
    }

    public enum ItemErrorStateEnum
    {
        NotSolved
    }

    public class OutboxItem
    {
        public static readonly OutboxItemRepository Repository = new OutboxItemRepository();

        public long Id { get; set; }
        public string ContentClassName { get; set; }
        public string ContentData { get; set; }
        public string ErrorMessage { get; set; }
        public OutboxStateEnum State { get; set; }
        public int RetryCounter { get; set; }
        public int Priority { get; set; }
    }

    public class OutboxItemRepository
    {
        public OutboxItem GetById(long id) => XmlStore.Read<OutboxItem>(id);

        public void Update(OutboxItem item) => XmlStore.Write(item.Id, item);
    }

    public class OutboxItemError
    {
        public long IdOutboxItem { get; set; }
        public ItemErrorStateEnum State { get; set; }
        public DateTime Timestamp { get; set; }
        public string ContentClassName { get; set; }
        public int Priority { get; set; }

        /// <summary>
        /// Stores a new error record each time.
        /// </summary>
        public void Persist() => XmlStore.Write(Guid.NewGuid(), this);
    }
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo
    {
    }

    public class BusinessTransaction : IDisposable
    {
        public BusinessTransaction(string name, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool startNew)
        {
        }

        public bool SystemTransaction { get; set; }

        public void Dispose()
        {
        }
    }
}
