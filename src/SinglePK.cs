/*
 * Persistent entity with a single int key field, built to be tracked by a StateManager. Reading Id
 * always returns _id directly. Writing Id assigns _id only when no manager is attached; otherwise
 * the write goes to the manager's SetField. The manager moves values in and out by field number
 * through ReplaceField and ProvideField, and slot 0 is _id. The static constructor registers the
 * field and a factory, and NewInstance uses these to build an instance from an ObjectId.
 */
using System;
using System.ComponentModel;
using Telerik.OpenAccess;
using Telerik.OpenAccess.SPI;
using Telerik.OpenAccess.SPI.dataobjects;

namespace DeleteDontCommitSample
{
  /// <summary>
  /// Persistent entity whose identity is its Id alone; the database gives the Id on insert.
  /// </summary>
  public class SinglePK : Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable
  {
    #region Property Get Set

    /// <summary>
    /// The static constructor finds this field by the name "_id" through reflection, so renaming it
    /// makes that lookup return null.
    /// </summary>
    private int _id;
    public virtual int Id
    {
      get
      {
        return OpenAccessEnhancedGet_id(this);
      }
      set
      {
        OpenAccessEnhancedSet_id(this, value);
      }
    }

    /// <summary>
    /// Null until a context adds or loads the instance; while it is null, setting Id writes _id
    /// directly.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [NonSerialized]
    protected StateManager OpenAccessEnhancedStateManager;

    [EditorBrowsable(EditorBrowsableState.Never)]
    [NonSerialized]
    protected short OpenAccessEnhancedFlags;

    /// <summary>
    /// Field numbers passed to the state manager are offsets from this count, so slot 0 is _id.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static readonly int OpenAccessEnhancedInheritedFieldCount;

    #endregion

    #region IPersistenceCapable implementation

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int OpenAccessEnhancedGet_id(SinglePK owner)
    {
      return owner._id;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OpenAccessEnhancedSet_id(SinglePK owner, int value)
    {
      StateManager sm = owner.OpenAccessEnhancedStateManager;
      // With a manager attached, this branch never assigns _id. It only hands the old and new
      // values to SetField. The field number is 0 plus the inherited count, which is never
      // assigned and stays 0.
      if (sm != null)
      sm.SetField(owner, 0 + OpenAccessEnhancedInheritedFieldCount, owner._id, value);
      else owner._id = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceStateManager(StateManager stateManager)
    {
      // If the instance already has a manager, that manager chooses its successor, which may be
      // itself. Only an instance with no manager takes the argument as given.
      if (this.OpenAccessEnhancedStateManager != null) this.OpenAccessEnhancedStateManager = this.OpenAccessEnhancedStateManager.ReplacingStateManager(this, stateManager);
      else this.OpenAccessEnhancedStateManager = stateManager;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceField(int fieldNumber)
    {
      // Turns the absolute field number back into this class's slot. With the inherited count at
      // 0, field number 0 maps to _id and any other number throws.
      switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount)
      {
        case 0:
          // Stores the value the manager returns for this field, without marking anything dirty.
          this._id = this.OpenAccessEnhancedStateManager.ReplacingField<int>(this, fieldNumber);
          break;
        default:
          throw new MemberAccessException("Internal error: struct slot access (replaceField_invalidSlotNumber, slot=-1)");
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedProvideField(int fieldNumber)
    {
      switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount)
      {
        case 0:
          this.OpenAccessEnhancedStateManager.ProvidedField<int>(this, fieldNumber, this._id);
          break;
        default:
          throw new MemberAccessException("Internal error: struct slot access (provideField_invalidSlotNumber, slot=-1)");
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceFlags()
    {
      if (this.OpenAccessEnhancedStateManager != null)
        this.OpenAccessEnhancedFlags = this.OpenAccessEnhancedStateManager.ReplacingFlags(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedProvideFields(int[] fieldNumbers)
    {
      // Fields are provided in array order, so an invalid number throws after the earlier entries
      // have already been provided.
      for (int i = 0; i < fieldNumbers.Length; ++i)
      {
        OpenAccessEnhancedProvideField(fieldNumbers[i]);
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private static PersistenceCapable OpenAccessEnhancedCreateInstance()
    {
      return new SinglePK();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    static SinglePK()
    {
      PersistentClassesRegistry.RegistryFieldInfo[] fields = new PersistentClassesRegistry.RegistryFieldInfo[1];
      // This is the single entry in the array, matching the single slot that ReplaceField and
      // ProvideField accept.
      fields[0] = new PersistentClassesRegistry.RegistryFieldInfo(typeof(SinglePK).GetField("_id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), true, false, false, "Id");
      Type baseType = null;
      Type identity = typeof(Telerik.OpenAccess.ObjectId);
      PersistentClassesRegistry.RegisterType(typeof(SinglePK), identity, fields, baseType, new PersistentClassesRegistry.CreateInstance(OpenAccessEnhancedCreateInstance));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedCopyKeyFieldsFromObjectId(IObjectId id)
    {
      ObjectId oid = (ObjectId)id;
      // The unboxing cast throws if slot 0 holds anything other than an int, such as a long. The
      // key is written straight into _id and bypasses SetField.
      _id = (int)oid[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual IObjectId OpenAccessEnhancedNewObjectIdInstance()
    {
      // A new id is built from the current _id on each call, so an instance not yet inserted, with
      // _id still 0, gives key 0.
      return new ObjectId(typeof(SinglePK), new object[] { _id });
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager, IObjectId id)
    {
      SinglePK result = new SinglePK();
      // The order matters. ReplaceFlags does nothing while the manager is null, so the manager
      // must be attached first.
      result.OpenAccessEnhancedReplaceStateManager(stateManager);
      result.OpenAccessEnhancedReplaceFlags();
      result.OpenAccessEnhancedCopyKeyFieldsFromObjectId(id);
      return result;
    }

    #endregion
  }
}
