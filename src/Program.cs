/*
 * Runs two contexts against the database in turn. The first makes sure one SinglePK and one
 * CompositePK exist, adding them if none is found, and commits with SaveChanges. The second
 * deletes both by key and calls FlushChanges but never SaveChanges. It then queries again and
 * asserts which rows each query returns.
 */
using System.Linq;
using System.Diagnostics;
using Telerik.OpenAccess;


namespace DeleteDontCommitSample
{
    class Program
    {
        static void Main(string[] args)
        {
            // Declared outside the first using block so that their key values can be read in the
            // second context.
            SinglePK single = null;
            CompositePK composite = null;
            

            using (var context = new EntitiesModel1()) // populate the data
            {
                single = context.SinglePKs.FirstOrDefault();
                if (single == null)
                {
                    single = new SinglePK();
                    context.Add(single);
                }

                composite = context.CompositePKs.FirstOrDefault();
                if (composite == null)
                {
                    // Location is set because it is part of the composite key; Id is left at its
                    // default.
                    composite = new CompositePK() { Location = "here" };
                    context.Add(composite);
                }

                context.SaveChanges();
            }

            using (var context = new EntitiesModel1())
            {
                // Each entity is looked up again so that the object passed to Delete belongs to
                // this context and not to the disposed first one.
                var singleToDelete = context.SinglePKs.FirstOrDefault(x => x.Id == single.Id);
                context.Delete(singleToDelete);

                // Both key parts are matched, as in the third query below.
                var compositeToDelete = context.CompositePKs.FirstOrDefault(x => x.Id == composite.Id && x.Location == composite.Location);
                context.Delete(compositeToDelete);

                // No SaveChanges follows, so the deletes are flushed but never saved in this
                // context.
                context.FlushChanges();

                SinglePK singleAfterFlush = context.SinglePKs.FirstOrDefault(x => x.Id == single.Id);
                CompositePK singleCompositeAfterFlush = context.CompositePKs.FirstOrDefault(x => x.Id == composite.Id); // it is gone, as expected
                CompositePK compositeAfterFlush = context.CompositePKs.FirstOrDefault(x => x.Id == composite.Id && x.Location == composite.Location); // it is still there.
                		
				// Debug.Assert runs only in Debug builds.
				Debug.Assert(singleAfterFlush == null);
				Debug.Assert(singleCompositeAfterFlush == null);
				Debug.Assert(compositeAfterFlush != null);
		    }
		}
	}
}
