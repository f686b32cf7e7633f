using System.Linq;
using Telerik.OpenAccess;

namespace DeleteDontCommitSample
{
  /// <summary>
  /// Unit of work over the sample model: the context's IUnitOfWork members and its two sets.
  /// </summary>
  public interface IEntitiesModel1UnitOfWork : IUnitOfWork
  {
    IQueryable<SinglePK> SinglePKs { get; }
    IQueryable<CompositePK> CompositePKs { get; }
  }
}
