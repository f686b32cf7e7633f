// Stand-in for the ORM runtime's context: keeps the rows in a SQLite file through
// Microsoft.Data.Sqlite, in place of the server that the backend configuration names, and
// manages the state of the instances it adds, loads and deletes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Telerik.OpenAccess.Metadata;
using Telerik.OpenAccess.SPI;
using Telerik.OpenAccess.SPI.dataobjects;

namespace Telerik.OpenAccess
{
  /// <summary>
  /// In this stub the context ignores the backend configuration. Telerik OpenAccess instead uses
  /// the backend that configuration names. Add and Delete only queue instances. FlushChanges writes
  /// the queue inside the open transaction, SaveChanges commits it, and ClearChanges rolls it back;
  /// both then begin a new transaction. The Manager tracks each instance by reference, and an
  /// identity map tracks them by key, so reloading a row returns the object already held.
  /// </summary>
  public class OpenAccessContext : IDisposable, IPersistenceManager
  {
    /// <summary>A mapped class with its columns and registered fields, both in slot order.</summary>
    private record Mapping(Type Type, string Table, Column[] Columns, PersistentClassesRegistry.RegistryFieldInfo[] Fields, PersistentClassesRegistry.CreateInstance Create)
    {
      public int[] Keys { get; } = Enumerable.Range(0, Columns.Length).Where(i => Columns[i].Key).ToArray();
    }

    private class InstanceState
    {
      public bool New, Deleted;
      public readonly HashSet<string> Dirty = new();
    }

    private readonly SqliteConnection connection;
    private SqliteTransaction transaction;
    private readonly Dictionary<Type, Mapping> mappings = new();
    private readonly Dictionary<ObjectId, PersistenceCapable> identityMap = new();
    private readonly List<PersistenceCapable> inserts = new(), deletes = new();
    private readonly Manager manager;

    /// <summary>
    /// <paramref name="connection"/> names one of the config's connection strings, or is one.
    /// </summary>
    public OpenAccessContext(string connection, BackendConfiguration backendConfiguration, MetadataSource metadataSource)
    {
      manager = new Manager(this);
      this.connection = new SqliteConnection(ConfigurationManager.ConnectionStrings[connection]?.ConnectionString ?? connection);
      this.connection.Open();
      foreach (MappedClass mapped in metadataSource.Classes)
      {
        RuntimeHelpers.RunClassConstructor(mapped.Type.TypeHandle);
        var (fields, create) = PersistentClassesRegistry.Types[mapped.Type];
        var m = new Mapping(mapped.Type, mapped.Table, fields.Select(f => mapped.Columns[f.Field.Name]).ToArray(), fields, create);
        mappings[m.Type] = m;
        string columns = string.Join(", ", m.Columns.Select(c => c.Generated ? $"\"{c.Name}\" INTEGER PRIMARY KEY AUTOINCREMENT" : $"\"{c.Name}\" {c.SqlType}"));
        string key = m.Columns.Any(c => c.Generated) ? "" : $", PRIMARY KEY ({Names(m, m.Keys)})";
        Command($"CREATE TABLE IF NOT EXISTS \"{m.Table}\" ({columns}{key})").ExecuteNonQuery();
      }
      transaction = this.connection.BeginTransaction(deferred: true);
    }

    public void Add(object entity)
    {
      var pc = (PersistenceCapable)entity;
      pc.OpenAccessEnhancedReplaceStateManager(manager);
      if (manager.States.TryAdd(pc, new InstanceState { New = true })) inserts.Add(pc);
    }

    public void Delete(object entity)
    {
      var pc = (PersistenceCapable)entity;
      manager.States[pc].Deleted = true;
      deletes.Add(pc);
    }

    /// <summary>Writes the pending inserts and deletes inside the open transaction, which stays open.</summary>
    public void FlushChanges()
    {
      foreach (PersistenceCapable pc in inserts)
      {
        Mapping m = mappings[pc.GetType()];
        int[] slots = Enumerable.Range(0, m.Columns.Length).Where(i => !m.Columns[i].Generated).ToArray();
        pc.OpenAccessEnhancedProvideFields(slots);
        string values = slots.Length == 0 ? "DEFAULT VALUES" : $"({Names(m, slots)}) VALUES ({string.Join(", ", slots.Select((_, n) => "@p" + n))})";
        Command($"INSERT INTO \"{m.Table}\" {values}", slots.Select(i => manager.Slots[i]).ToArray()).ExecuteNonQuery();
        foreach (int slot in Enumerable.Range(0, m.Columns.Length).Except(slots))
        {
          manager.Slots[slot] = Convert.ChangeType(Command("SELECT last_insert_rowid()").ExecuteScalar(), m.Fields[slot].Field.FieldType);
          pc.OpenAccessEnhancedReplaceField(slot);
        }
        identityMap[(ObjectId)pc.OpenAccessEnhancedNewObjectIdInstance()] = pc;
      }
      foreach (PersistenceCapable pc in deletes)
      {
        Mapping m = mappings[pc.GetType()];
        Command($"DELETE FROM \"{m.Table}\" WHERE {Where(m)}", ((ObjectId)pc.OpenAccessEnhancedNewObjectIdInstance()).Values).ExecuteNonQuery();
      }
      inserts.Clear();
      deletes.Clear();
    }

    public void SaveChanges()
    {
      FlushChanges();
      transaction.Commit();
      foreach (var (pc, state) in manager.States.ToList())
      {
        state.New = false;
        if (state.Deleted) Forget(pc);
      }
      transaction = connection.BeginTransaction(deferred: true);
    }

    public void ClearChanges()
    {
      transaction.Rollback();
      inserts.Clear();
      deletes.Clear();
      foreach (var (pc, state) in manager.States.ToList())
      {
        state.Deleted = false;
        if (state.New) Forget(pc);
      }
      transaction = connection.BeginTransaction(deferred: true);
    }

    public IQueryable<T> GetAll<T>()
    {
      // Here the key columns of every row are read and any LINQ applied afterwards runs in memory
      // over those objects. Telerik OpenAccess's LINQ provider translates queries to SQL instead.
      return Load(mappings[typeof(T)], "").Cast<T>().AsQueryable();
    }

    /// <summary>The instance with that key: this context's own first, else its row, else null.</summary>
    public T GetObjectByKey<T>(ObjectKey key)
    {
      Mapping m = mappings.Values.First(x => x.Type.FullName == key.TypeName);
      ObjectId id = Id(m, i => key.Values[i]);
      return (T)(identityMap.GetValueOrDefault(id) ?? Load(m, " WHERE " + Where(m), id.Values).FirstOrDefault());
    }

    /// <summary>Rolls back what was not saved and closes the connection.</summary>
    public void Dispose()
    {
      transaction.Dispose();
      connection.Dispose();
      manager.States.Clear();
    }

    private List<PersistenceCapable> Load(Mapping m, string where, params object[] values)
    {
      var result = new List<PersistenceCapable>();
      using SqliteDataReader reader = Command($"SELECT {Names(m, m.Keys)} FROM \"{m.Table}\"{where}", values).ExecuteReader();
      while (reader.Read())
      {
        ObjectId id = Id(m, reader.GetValue);
        if (!identityMap.TryGetValue(id, out PersistenceCapable pc))
        {
          pc = m.Create().OpenAccessEnhancedNewInstance(manager, id);
          manager.States[pc] = new InstanceState();
          identityMap[id] = pc;
        }
        result.Add(pc);
      }
      return result;
    }

    private void Forget(PersistenceCapable pc)
    {
      manager.States.Remove(pc);
      identityMap.Remove((ObjectId)pc.OpenAccessEnhancedNewObjectIdInstance());
    }

    private static ObjectId Id(Mapping m, Func<int, object> value)
    {
      return new ObjectId(m.Type, m.Keys.Select((slot, i) => Convert.ChangeType(value(i), m.Fields[slot].Field.FieldType)).ToArray());
    }

    private static string Names(Mapping m, int[] slots) => string.Join(", ", slots.Select(i => $"\"{m.Columns[i].Name}\""));

    private static string Where(Mapping m) => string.Join(" AND ", m.Keys.Select((slot, n) => $"\"{m.Columns[slot].Name}\" = @p{n}"));

    private SqliteCommand Command(string sql, params object[] values)
    {
      SqliteCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      command.CommandText = sql;
      for (int n = 0; n < values.Length; n++) command.Parameters.AddWithValue("@p" + n, values[n]);
      return command;
    }

    /// <summary>The context's state manager: what it knows of each instance, and the values in transit by slot.</summary>
    private class Manager : StateManager
    {
      private readonly OpenAccessContext context;
      public readonly Dictionary<PersistenceCapable, InstanceState> States = new(ReferenceEqualityComparer.Instance);
      public readonly Dictionary<int, object> Slots = new();

      public Manager(OpenAccessContext context)
      {
        this.context = context;
      }

      public bool IsPersistent(PersistenceCapable pc) => States.ContainsKey(pc);
      public bool IsTransactional(PersistenceCapable pc) => States.ContainsKey(pc);
      public bool IsNew(PersistenceCapable pc) => States.GetValueOrDefault(pc)?.New == true;
      public bool IsDeleted(PersistenceCapable pc) => States.GetValueOrDefault(pc)?.Deleted == true;
      public bool IsDirty(PersistenceCapable pc, string fieldName) => States.GetValueOrDefault(pc)?.Dirty.Contains(fieldName) == true;
      public void MakeDirty(PersistenceCapable pc, string fieldName) => States.GetValueOrDefault(pc)?.Dirty.Add(fieldName);
      public IPersistenceManager GetPersistenceManager(PersistenceCapable pc) => context;
      public IObjectId GetObjectId(PersistenceCapable pc) => pc.OpenAccessEnhancedNewObjectIdInstance();

      /// <summary>Marks the field dirty and hands the new value back to the instance.</summary>
      public void SetField<T>(PersistenceCapable pc, int fieldNumber, T currentValue, T newValue)
      {
        MakeDirty(pc, context.mappings[pc.GetType()].Fields[fieldNumber].Field.Name);
        Slots[fieldNumber] = newValue;
        pc.OpenAccessEnhancedReplaceField(fieldNumber);
      }

      public void SetStringField(PersistenceCapable pc, int fieldNumber, string currentValue, string newValue) => SetField(pc, fieldNumber, currentValue, newValue);

      /// <summary>An instance stays with this manager while this context tracks it.</summary>
      public StateManager ReplacingStateManager(PersistenceCapable pc, StateManager stateManager) => States.ContainsKey(pc) ? this : stateManager;

      public T ReplacingField<T>(PersistenceCapable pc, int fieldNumber) => (T)Slots[fieldNumber];
      public string ReplacingStringField(PersistenceCapable pc, int fieldNumber) => (string)Slots[fieldNumber];
      public void ProvidedField<T>(PersistenceCapable pc, int fieldNumber, T value) => Slots[fieldNumber] = value;
      public void ProvidedStringField(PersistenceCapable pc, int fieldNumber, string value) => Slots[fieldNumber] = value;

      // Every field is loaded with its row, so nothing is fetched before serializing and reads
      // need no flags.
      public void PreSerialize(PersistenceCapable pc) { }
      public short ReplacingFlags(PersistenceCapable pc) => 0;
    }
  }
}
