namespace RapidServiceRequest.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Changeset - what items are new elements of inner set, what items have been updated and what items have been deleted
    /// </summary>
    public class Changesets<T>
    {
        /// <summary>
        /// New items which are in the inner collection but no in the outer one.
        /// </summary>
        public HashSet<T> New = new HashSet<T>();

        /// <summary>
        /// Items which are present in both collections.
        /// </summary>
        public HashSet<T> Update = new HashSet<T>();

        /// <summary>
        /// Items which were deleted.
        /// </summary>
        public HashSet<T> Delete = new HashSet<T>();

        /// <summary>
        /// Compares an old set with a new one: items only in inner are New, items in both are
        /// Update, items only in outer are Delete. Example: outer {1,2}, inner {2,3} gives New {3},
        /// Update {2}, Delete {1}.
        /// </summary>
        public static Changesets<T> Get(HashSet<T> outer, HashSet<T> inner)
        {
            var changesets = new Changesets<T>()
            {
                New = new HashSet<T>(inner)
            };
            foreach (var item in outer)
            {
                if (inner.Contains(item))
                {
                    changesets.Update.Add(item);
                    changesets.New.Remove(item);
                }
                else
                {
                    changesets.Delete.Add(item);
                }
            }

            return changesets;
        }
    }
}
