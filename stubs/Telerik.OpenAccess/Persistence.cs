// Stand-in for the ORM runtime: the types that persistent classes and the unit of work use
// (identity, keys, the class registry and the contract between the context and an instance).
// BackendConfiguration is accepted as the program sets it; the rows go to SQLite whatever it names.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Telerik.OpenAccess.SPI;
using Telerik.OpenAccess.SPI.dataobjects;

namespace Telerik.OpenAccess
{
  public class BackendConfiguration
  {
    public string Backend { get; set; }
    public string ProviderName { get; set; }
  }

  public interface IUnitOfWork
  {
    void Add(object entity);
    void Delete(object entity);
    void SaveChanges();
    void ClearChanges();
    IQueryable<T> GetAll<T>();
    T GetObjectByKey<T>(ObjectKey key);
  }

  /// <summary>The context that an instance belongs to.</summary>
  public interface IPersistenceManager { }

  public interface IObjectId { }

  /// <summary>Identity of a persistent instance: its class and its key values in slot order.</summary>
  public class ObjectId : IObjectId
  {
    private readonly Type type;
    internal readonly object[] Values;

    public ObjectId(Type type, object[] values)
    {
      this.type = type;
      Values = values;
    }

    /// <summary>
    /// Parses the form that ToString gives, each value to the type of the field in its slot; the key
    /// fields of the mapped classes lead their slots.
    /// </summary>
    public ObjectId(string idString, Type type)
      : this(type, idString.Split('|').Select((v, i) => Convert.ChangeType(v, PersistentClassesRegistry.Types[type].Fields[i].Field.FieldType, CultureInfo.InvariantCulture)).ToArray())
    {
    }

    public object this[int index] => Values[index];

    public override bool Equals(object obj) => obj is ObjectId other && other.type == type && other.Values.SequenceEqual(Values);

    public override int GetHashCode() => Values.Aggregate(type.GetHashCode(), HashCode.Combine);

    public override string ToString() => string.Join("|", Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
  }

  /// <summary>Key of a persistent instance: its class's full name and its key values in key order.</summary>
  public class ObjectKey
  {
    internal readonly string TypeName;
    internal readonly object[] Values;

    public ObjectKey(string typeName, params object[] values)
    {
      TypeName = typeName;
      Values = values;
    }
  }
}

namespace Telerik.OpenAccess.SPI
{
  /// <summary>Each persistent class's fields in slot order and its factory.</summary>
  public static class PersistentClassesRegistry
  {
    public delegate PersistenceCapable CreateInstance();

    public class RegistryFieldInfo
    {
      internal readonly FieldInfo Field;

      // The flags and the property name are taken as persistent classes pass them; the model
      // decides keys and columns.
      public RegistryFieldInfo(FieldInfo field, bool flag1, bool flag2, bool flag3, string propertyName)
      {
        Field = field;
      }
    }

    internal static readonly ConcurrentDictionary<Type, (RegistryFieldInfo[] Fields, CreateInstance Create)> Types = new();

    public static void RegisterType(Type type, Type identity, RegistryFieldInfo[] fields, Type baseType, CreateInstance create)
    {
      Types[type] = (fields, create);
    }

    /// <summary>Registers an assembly's persistent classes by running their static constructors.</summary>
    public static void RegisterAssembly(Type[] types)
    {
      foreach (Type type in types) RuntimeHelpers.RunClassConstructor(type.TypeHandle);
    }
  }
}

namespace Telerik.OpenAccess.SPI.dataobjects
{
  /// <summary>What the context calls on a persistent instance.</summary>
  public interface PersistenceCapable
  {
    void OpenAccessEnhancedReplaceStateManager(StateManager stateManager);
    void OpenAccessEnhancedReplaceField(int fieldNumber);
    void OpenAccessEnhancedProvideFields(int[] fieldNumbers);
    PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager, IObjectId id);
    IObjectId OpenAccessEnhancedNewObjectIdInstance();
  }

  /// <summary>What a persistent instance asks of the context that manages it.</summary>
  public interface StateManager
  {
    bool IsPersistent(PersistenceCapable pc);
    bool IsTransactional(PersistenceCapable pc);
    bool IsNew(PersistenceCapable pc);
    bool IsDirty(PersistenceCapable pc, string fieldName);
    bool IsDeleted(PersistenceCapable pc);
    void MakeDirty(PersistenceCapable pc, string fieldName);
    IPersistenceManager GetPersistenceManager(PersistenceCapable pc);
    IObjectId GetObjectId(PersistenceCapable pc);
    void SetField<T>(PersistenceCapable pc, int fieldNumber, T currentValue, T newValue);
    void SetStringField(PersistenceCapable pc, int fieldNumber, string currentValue, string newValue);
    StateManager ReplacingStateManager(PersistenceCapable pc, StateManager stateManager);
    T ReplacingField<T>(PersistenceCapable pc, int fieldNumber);
    string ReplacingStringField(PersistenceCapable pc, int fieldNumber);
    void ProvidedField<T>(PersistenceCapable pc, int fieldNumber, T value);
    void ProvidedStringField(PersistenceCapable pc, int fieldNumber, string value);
    void PreSerialize(PersistenceCapable pc);
    short ReplacingFlags(PersistenceCapable pc);
  }
}
