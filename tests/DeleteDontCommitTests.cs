/*
 * xUnit tests that run EntitiesModel1 contexts against SQLite files. Each test gets a fresh file,
 * except the one that runs the compiled program twice in a shared temp folder. Seed commits one
 * SinglePK and one CompositePK and returns the key the database gave the SinglePK. The tests check
 * that flushed deletes last only until a context is disposed unsaved, that saved instances come
 * back as the same objects, and that an entity's state queries are answered through its context.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DeleteDontCommitSample;
using Telerik.OpenAccess;
using Xunit;

public class DeleteDontCommitTests
{
  /// <summary>
  /// A new GUID file name on each call keeps the tests from seeing each other's rows.
  /// </summary>
  private static string NewDatabase() => "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

  private static int Seed(string database)
  {
    // The context is disposed only after SaveChanges, so both rows are committed before the caller
    // opens its own context.
    using var context = new EntitiesModel1(database);
    var single = new SinglePK();
    context.Add(single);
    context.Add(new CompositePK { Location = "here" });
    context.SaveChanges();
    // Read after SaveChanges, by which point the database has assigned the key.
    return single.Id;
  }

  [Fact]
  public void ProgramRunTwiceLeavesOneRowOfEach()
  {
    string dir = Directory.CreateTempSubdirectory().FullName;
    // Two runs in the same folder check that the second run still leaves exactly one row of each.
    for (int run = 0; run < 2; run++)
    {
      using var program = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DeleteDontCommitSample.dll")) { WorkingDirectory = dir });
      program.WaitForExit();
      Assert.Equal(0, program.ExitCode);
    }
    using var context = new EntitiesModel1("Data Source=" + Path.Combine(dir, "DeleteSample.db"));
    Assert.Single(context.SinglePKs.ToList());
    CompositePK composite = Assert.Single(context.CompositePKs.ToList());
    Assert.Equal((0, "here"), (composite.Id, composite.Location));
  }

  [Fact]
  public void FlushedDeletesAreGoneUntilTheContextIsDisposed()
  {
    string database = NewDatabase();
    int id = Seed(database);
    using (var context = new EntitiesModel1(database))
    {
      context.Delete(context.SinglePKs.FirstOrDefault(x => x.Id == id));
      context.Delete(context.CompositePKs.FirstOrDefault(x => x.Id == 0 && x.Location == "here"));
      // Writes the deletes inside the open transaction without committing, so the queries that
      // follow no longer find the rows.
      context.FlushChanges();
      Assert.Null(context.SinglePKs.FirstOrDefault(x => x.Id == id));
      Assert.Null(context.CompositePKs.FirstOrDefault(x => x.Id == 0 && x.Location == "here"));
    }
    // The first context was disposed without SaveChanges, so its deletes were rolled back.
    using (var context = new EntitiesModel1(database))
    {
      Assert.NotNull(context.SinglePKs.FirstOrDefault(x => x.Id == id));
      Assert.NotNull(context.CompositePKs.FirstOrDefault(x => x.Id == 0 && x.Location == "here"));
    }
  }

  [Fact]
  public void UnitOfWorkAddsFindsAndClearsADelete()
  {
    using var model = new EntitiesModel1(NewDatabase());
    IEntitiesModel1UnitOfWork unitOfWork = model;
    var single = new SinglePK();
    var composite = new CompositePK { Id = 7, Location = "there" };
    unitOfWork.Add(single);
    unitOfWork.Add(composite);
    unitOfWork.SaveChanges();
    Assert.Same(single, Assert.Single(unitOfWork.GetAll<SinglePK>()));
    Assert.Same(single, unitOfWork.GetObjectByKey<SinglePK>(new ObjectKey(typeof(SinglePK).FullName, single.Id)));
    Assert.Same(composite, unitOfWork.GetObjectByKey<CompositePK>(new ObjectKey(typeof(CompositePK).FullName, 7, "there")));
    Assert.Null(unitOfWork.GetObjectByKey<CompositePK>(new ObjectKey(typeof(CompositePK).FullName, 7, "elsewhere")));

    unitOfWork.Delete(composite);
    // Discards the pending delete, so the SaveChanges that follows keeps the instance.
    unitOfWork.ClearChanges();
    unitOfWork.SaveChanges();
    Assert.Same(composite, Assert.Single(unitOfWork.CompositePKs));
  }

  [Fact]
  public void KeysAreGivenByTheDatabaseAndLoadedIntoTheirFields()
  {
    string database = NewDatabase();
    int first = Seed(database);
    var second = new SinglePK();
    using var context = new EntitiesModel1(database);
    context.Add(second);
    context.SaveChanges();
    // The database assigns SinglePK keys, so the second insert gets a key different from the
    // seeded one.
    Assert.NotEqual(first, second.Id);
    Assert.Equal(new[] { first, second.Id }, context.SinglePKs.Select(x => x.Id).OrderBy(x => x));
    CompositePK loaded = context.GetObjectByKey<CompositePK>(new ObjectKey(typeof(CompositePK).FullName, 0, "here"));
    Assert.Equal((0, "here"), (loaded.Id, loaded.Location));
  }

  [Fact]
  public void CompositePKReportsItsStateThroughTheContext()
  {
    string database = NewDatabase();
    using (var context = new EntitiesModel1(database))
    {
      var added = new CompositePK();
      context.Add(added);
      // Set after Add, so the write goes through the context, which marks _location dirty.
      added.Location = "here";
      Assert.True(added.OpenAccessEnhancedIsNew());
      Assert.True(added.OpenAccessEnhancedIsDirty("_location"));
      Assert.Equal("here", added.Location);
      context.SaveChanges();
      Assert.False(added.OpenAccessEnhancedIsNew());
    }
    using (var context = new EntitiesModel1(database))
    {
      CompositePK loaded = context.CompositePKs.Single();
      Assert.True(loaded.OpenAccessEnhancedIsPersistent());
      Assert.False(loaded.OpenAccessEnhancedIsNew());
      Assert.Same(context, loaded.OpenAccessEnhancedGetPersistenceManager());
      // A second query returns the same object, not a copy.
      Assert.Same(loaded, context.CompositePKs.Single());
      context.Delete(loaded);
      Assert.True(loaded.OpenAccessEnhancedIsDeleted());
    }
  }
}
