/*
 * Persistable entity keyed by an integer and a string, wired so the OpenAccess runtime can track
 * and load it through an attached state manager. Property setters route writes through that
 * manager when one is attached and write the backing fields directly otherwise, while getters
 * always read the fields. The runtime addresses the two fields by slot number: 0 for _id and 1 for
 * _location, in SetField, ReplaceField and ProvideField calls. The static constructor registers
 * the field layout, an ObjectId identity and a factory. NewInstance attaches a manager, loads
 * flags and copies both key values out of an ObjectId, in that order.
 */
using System;
using Telerik.OpenAccess;
using Telerik.OpenAccess.Metadata;
using Telerik.OpenAccess.Data.Common;
using Telerik.OpenAccess.Metadata.Fluent;
using Telerik.OpenAccess.Metadata.Fluent.Advanced;
using Telerik.OpenAccess.FluentAPI.Meta;
using Telerik.OpenAccess.Query;
using System.ComponentModel;
using Telerik.OpenAccess.SPI;
using Telerik.OpenAccess.SPI.dataobjects;
using Telerik.OpenAccess.RT;
using Telerik.OpenAccess.Exceptions;

namespace DeleteDontCommitSample
{
  public class CompositePK : Telerik.OpenAccess.SPI.dataobjects.PersistenceCapable
  {
    #region Property Get Set		
    
    private int _id;
    public virtual int Id
    {
      get
      {
        // Reads the field directly, with no state-manager call on read.
        return OpenAccessEnhancedGet_id(this);
      }
      set
      {
        // With a state manager attached, this goes to SetField with slot 0, passing the old and
        // new value; a detached object just stores the value.
        OpenAccessEnhancedSet_id(this, value);
      }
    }

    private string _location;
    public virtual string Location
    {
      get
      {
        return OpenAccessEnhancedGet_location(this);
      }
      set
      {
        // Same routing as Id, through SetStringField with slot 1.
        OpenAccessEnhancedSet_location(this, value);
      }
    }

    
    /// <summary>
    /// Null while the object is detached; the methods below either test it for null or need it set.
    /// NonSerialized keeps it out of binary serialization.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
		[NonSerialized]
    protected StateManager OpenAccessEnhancedStateManager;
        
    /// <summary>
    /// Filled only by OpenAccessEnhancedReplaceFlags from the state manager; it stays 0 on a
    /// detached object.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
		[NonSerialized]
    protected short OpenAccessEnhancedFlags;
    
    /// <summary>
    /// Never assigned in this class, so it keeps its default of 0 and slot numbers are simply 0 for
    /// _id and 1 for _location.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static readonly int OpenAccessEnhancedInheritedFieldCount;
    /// <summary>
    /// Set to 2 in the static constructor, one slot per persistent field.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static readonly int OpenAccessEnhancedSlotCount;

    #endregion

    #region Default Constructor

    /// <summary>
    /// Parameterless constructor used by the registered factory and by both NewInstance overloads.
    /// </summary>
    public CompositePK()
    {
    }

    #endregion

    

    #region IPersistenceCapable implementation
        
    /// <summary>
    /// A detached object reports false here and in the other state queries below instead of
    /// throwing.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OpenAccessEnhancedIsPersistent()
    {
      if (this.OpenAccessEnhancedStateManager == null) return false; 
      return this.OpenAccessEnhancedStateManager.IsPersistent(this);
	  }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OpenAccessEnhancedIsTransactional()
    {
      if (this.OpenAccessEnhancedStateManager == null) return false; 
      return this.OpenAccessEnhancedStateManager.IsTransactional(this);
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OpenAccessEnhancedIsNew()
    {
      if (this.OpenAccessEnhancedStateManager == null) return false; 
      return this.OpenAccessEnhancedStateManager.IsNew(this);
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OpenAccessEnhancedIsDirty(string fieldName)
    {
      if (this.OpenAccessEnhancedStateManager == null) return false; 
      return this.OpenAccessEnhancedStateManager.IsDirty(this, fieldName);
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OpenAccessEnhancedIsDeleted()
    {
      if (this.OpenAccessEnhancedStateManager == null) return false; 
      return this.OpenAccessEnhancedStateManager.IsDeleted(this);
    }
    
    /// <summary>
    /// Does nothing when detached.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OpenAccessEnhancedMakeDirty(string fieldName)
    {
      if (this.OpenAccessEnhancedStateManager != null)
        this.OpenAccessEnhancedStateManager.MakeDirty(this, fieldName);
    }
    
    /// <summary>
    /// Returns null when detached, as does OpenAccessEnhancedGetObjectId.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IPersistenceManager OpenAccessEnhancedGetPersistenceManager()
    {
      if (this.OpenAccessEnhancedStateManager == null) return null; 
      return this.OpenAccessEnhancedStateManager.GetPersistenceManager(this);
    }        
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IObjectId OpenAccessEnhancedGetObjectId()
    {
      if (this.OpenAccessEnhancedStateManager == null) return null; 
      return this.OpenAccessEnhancedStateManager.GetObjectId(this);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int OpenAccessEnhancedGet_id(CompositePK owner)
    {
      return owner._id;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OpenAccessEnhancedSet_id(CompositePK owner, int value)
    {
      // Reads the reference once, so the null test and the call use the same manager.
      StateManager sm = owner.OpenAccessEnhancedStateManager;
      // A detached object takes the else branch and stores the value without notifying any
      // manager.
      if (sm != null)
      sm.SetField(owner, 0 + OpenAccessEnhancedInheritedFieldCount, owner._id, value);
      else owner._id = value;
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static string OpenAccessEnhancedGet_location(CompositePK owner)
    {
      return owner._location;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OpenAccessEnhancedSet_location(CompositePK owner, string value)
    {
      StateManager sm = owner.OpenAccessEnhancedStateManager;
      // SetStringField gets slot 1 + 0 = 1 plus the old and new strings.
      if (sm != null)
      sm.SetStringField(owner, 1 + OpenAccessEnhancedInheritedFieldCount, owner._location, value);
      else owner._location = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceStateManager(StateManager stateManager)
    {
      // When a manager is already attached, that manager decides what gets stored, through
      // ReplacingStateManager; only a detached object takes the new manager as is.
      if (this.OpenAccessEnhancedStateManager != null) this.OpenAccessEnhancedStateManager = this.OpenAccessEnhancedStateManager.ReplacingStateManager(this, stateManager);
      else this.OpenAccessEnhancedStateManager = stateManager;
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceField(int fieldNumber)
    {
      // Subtracting the inherited count maps the runtime's field number to the local slot; with
      // the count at 0, field 1 maps to _location. Any other number throws MemberAccessException.
      // The manager must be attached, because the calls below use it directly.
      switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount)
      {
        case 0:
          this._id = this.OpenAccessEnhancedStateManager.ReplacingField<int>(this, fieldNumber);
          break;
        case 1:
          this._location = this.OpenAccessEnhancedStateManager.ReplacingStringField(this, fieldNumber);
          break;
		    default:
			    throw new MemberAccessException("Internal error: struct slot access (replaceField_invalidSlotNumber, slot=-1)");
      }
		}

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedProvideField(int fieldNumber)
    {
      // Mirror of ReplaceField: hands the current field value to the manager under the same slot
      // mapping and throws on unknown slots.
      switch (fieldNumber - OpenAccessEnhancedInheritedFieldCount)
      {
        case 0:
          this.OpenAccessEnhancedStateManager.ProvidedField<int>(this, fieldNumber, this._id);
          break;
        case 1:
          this.OpenAccessEnhancedStateManager.ProvidedStringField(this, fieldNumber, this._location);
          break;
		    default:
			    throw new MemberAccessException("Internal error: struct slot access (provideField_invalidSlotNumber, slot=-1)");
      }
		}

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedPreSerialize()
    {
      // Only an attached manager is told before serialization; a detached object serializes as is.
      if (this.OpenAccessEnhancedStateManager != null)
        this.OpenAccessEnhancedStateManager.PreSerialize(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceFlags()
    {
      // A detached object keeps its current flags.
      if (this.OpenAccessEnhancedStateManager != null)
        this.OpenAccessEnhancedFlags = this.OpenAccessEnhancedStateManager.ReplacingFlags(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedReplaceFields(int[] fieldNumbers)
    {
      // Processes numbers in array order, so an invalid number throws after the earlier slots are
      // already replaced; a null array throws before any work.
      for (int i = 0; i < fieldNumbers.Length; ++i)
      {
        OpenAccessEnhancedReplaceField(fieldNumbers[i]);
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedProvideFields(int[] fieldNumbers)
    {
      // Same order and failure behaviour as OpenAccessEnhancedReplaceFields.
      for (int i = 0; i < fieldNumbers.Length; ++i)
      {
        OpenAccessEnhancedProvideField(fieldNumbers[i]);
      }
    }

    /// <summary>
    /// Factory handed to the registry in the static constructor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static PersistenceCapable OpenAccessEnhancedCreateInstance()
    {
      return new CompositePK();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    static CompositePK()
    {      
      // Must be set before the array below, whose length it gives.
      OpenAccessEnhancedSlotCount = 2;
      PersistentClassesRegistry.RegistryFieldInfo[] fields = new PersistentClassesRegistry.RegistryFieldInfo[OpenAccessEnhancedSlotCount];
      // Fields are found through reflection by their private names, so renaming _id or _location
      // makes GetField return null here. The array index must match the slot numbers used in
      // ReplaceField and ProvideField.
      fields[0] = new PersistentClassesRegistry.RegistryFieldInfo(typeof(CompositePK).GetField("_id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), true, false, false, "Id");
      fields[1] = new PersistentClassesRegistry.RegistryFieldInfo(typeof(CompositePK).GetField("_location", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), true, false, false, "Location");
      Type baseType = null;
      // ObjectId is the identity type, matching the ObjectId built in
      // OpenAccessEnhancedNewObjectIdInstance; a null baseType means there is no persistent base
      // class.
      Type identity = typeof(Telerik.OpenAccess.ObjectId);
      PersistentClassesRegistry.RegisterType(typeof(CompositePK), identity, fields, baseType, new PersistentClassesRegistry.CreateInstance(OpenAccessEnhancedCreateInstance));
      // Registers both entity types of the assembly together, SinglePK included.
      PersistentClassesRegistry.RegisterAssembly(new Type[] {typeof(CompositePK), typeof(SinglePK)});
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int OpenAccessEnhancedGetManagedFieldCount()
    {
      // Gives 0 + 2 = 2 here, since the inherited count is never set.
      return OpenAccessEnhancedInheritedFieldCount + OpenAccessEnhancedSlotCount;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedCopyKeyFieldsToObjectId(IObjectId id)
    {
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void OpenAccessEnhancedCopyKeyFieldsFromObjectId(IObjectId id)
    {
      // Throws InvalidCastException if id is not an ObjectId. The key positions must match
      // OpenAccessEnhancedNewObjectIdInstance: index 0 is the int Id and index 1 the string
      // Location. Values go straight into the fields, so no SetField calls happen.
      ObjectId oid = (ObjectId)id;
      _id = (int)oid[0];
      _location = (string)oid[1];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual IObjectId OpenAccessEnhancedNewObjectIdInstance()
    {
      // Builds a key from the current field values in the order _id, _location; for example, Id 5
      // and Location "here" give key values {5, "here"}.
      return new ObjectId(typeof(CompositePK), new object[] { _id, _location });
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual IObjectId OpenAccessEnhancedNewObjectIdInstance(string idString)
    {
      // Builds the key from its string form, without reading the field values.
      return new ObjectId(idString, typeof(CompositePK));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager, IObjectId id)
    {
      CompositePK result = new CompositePK();
      // Order matters: flags can only be read once the manager is attached, and the key fields are
      // copied last, straight into the fields.
      result.OpenAccessEnhancedReplaceStateManager(stateManager);
      result.OpenAccessEnhancedReplaceFlags();
      result.OpenAccessEnhancedCopyKeyFieldsFromObjectId(id);
      return result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual PersistenceCapable OpenAccessEnhancedNewInstance(StateManager stateManager)
    {
      CompositePK result = new CompositePK();
      // Same as the overload above but copies no key values, so Id stays 0 and Location null until
      // the manager replaces them.
      result.OpenAccessEnhancedReplaceStateManager(stateManager);
      result.OpenAccessEnhancedReplaceFlags();
      return result;
    }

    #endregion
  }
}
