/*
 * Data context for the sample's two entity sets, built on OpenAccessContext with shared static
 * settings. Every instance reuses one backend configuration (SQL Server through
 * System.Data.SqlClient). It also reuses one metadata source read from the embedded
 * EntitiesModel1.rlinq resource, unless a constructor receives its own settings. The
 * IEntitiesModel1UnitOfWork members are implemented explicitly and forward to the base context
 * methods of the same name.
 */
using System.Linq;
using Telerik.OpenAccess;
using Telerik.OpenAccess.Metadata;
using Telerik.OpenAccess.Data.Common;
using Telerik.OpenAccess.Metadata.Fluent;
using Telerik.OpenAccess.Metadata.Fluent.Advanced;
using Telerik.OpenAccess.FluentAPI.Meta;
using Telerik.OpenAccess.Query;

namespace DeleteDontCommitSample
{
  public class EntitiesModel1 : Telerik.OpenAccess.OpenAccessContext, IEntitiesModel1UnitOfWork
  {
    /// <summary>
    /// Name of the connection entry used by the constructors that take no connection argument.
    /// </summary>
    private static string connectionStringName = @"DeleteSampleConnection";
    private static Telerik.OpenAccess.BackendConfiguration backend = GetBackendConfiguration();
	  private static Telerik.OpenAccess.Metadata.MetadataSource metadataSource = XmlMetadataSource.FromAssemblyResource("EntitiesModel1.rlinq");

    public EntitiesModel1():
        base(connectionStringName, backend, metadataSource)
    {
    }

    public EntitiesModel1(string connection):
        base(connection, backend, metadataSource)
    {
    }

	public EntitiesModel1(BackendConfiguration backendConfiguration) :
            base(connectionStringName, backendConfiguration, metadataSource)
	{
	}

        /// <summary>
        /// The metadataSource parameter hides the static field of the same name, so the caller's
        /// source is the one passed on.
        /// </summary>
        public EntitiesModel1(string connection, Telerik.OpenAccess.Metadata.MetadataSource metadataSource) : 
            base(connection, backend, metadataSource)
        {
        }

        public EntitiesModel1(string connection, BackendConfiguration backendConfiguration, Telerik.OpenAccess.Metadata.MetadataSource metadataSource) : 
            base(connection, backendConfiguration, metadataSource)
        {
        }
        /// <summary>
        /// Each read calls GetAll again and returns a query over the set.
        /// </summary>
        public System.Linq.IQueryable<SinglePK> SinglePKs
        {
            get
            {
                return this.GetAll<SinglePK>();
            }
        }

        public System.Linq.IQueryable<CompositePK> CompositePKs
        {
            get
            {
                return this.GetAll<CompositePK>();
            }
        }

        /// <summary>
        /// Public, so callers can build the default configuration, change it and pass it to the
        /// BackendConfiguration constructor; each call returns a new object.
        /// </summary>
        public static BackendConfiguration GetBackendConfiguration()
        {
		    BackendConfiguration backendConfiguration = new BackendConfiguration();
		    backendConfiguration.Backend = "MsSql";
		    backendConfiguration.ProviderName = "System.Data.SqlClient";
            return backendConfiguration;
        }

        /// <summary>
        /// Inside an explicit interface member, this.Delete resolves to the context's public
        /// method, not back to this member, so there is no recursion; the same holds for the
        /// members below.
        /// </summary>
        void IUnitOfWork.Delete(object instance)
        {
            this.Delete(instance);
        }

        void IUnitOfWork.SaveChanges()
        {
            this.SaveChanges();
        }

        void IUnitOfWork.ClearChanges()
        {
            this.ClearChanges();
        }

        void IUnitOfWork.Add(object instance)
        {
            this.Add(instance);
        }

        IQueryable<T> IUnitOfWork.GetAll<T>()
        {
            return GetAll<T>();
        }

        T IUnitOfWork.GetObjectByKey<T>(ObjectKey key)
        {
            return GetObjectByKey<T>(key);
        }
   }
}
