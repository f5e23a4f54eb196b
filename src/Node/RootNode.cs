/*
 * Base for roots. It holds a path that is fixed at construction and compares roots by that path
 * alone, using ordinal string equality.
 */
using SyncLib.Database;
using System.Collections.Generic;

namespace SyncLib.Node
{
    public abstract class RootNode : IRootNode
    {
        #region Constructor

        protected RootNode(string pRootPath) => Path = pRootPath;

        #endregion

        #region Properties

        public string Path { get; private set; }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is RootNode node))
                return false;

            return Equals((IRootNode)node);
        }

        public bool Equals(IRootNode p)
        {
            if (p == null)
                return false;

            // String inequality here is ordinal and case-sensitive, so "C:\Data" and "c:\data"
            // count as different roots.
            if (p.Path != Path)
                return false;

            return true;
        }

        /// <summary>
        /// The hash comes from the path alone, to match Equals. EqualityComparer also accepts a
        /// null path without throwing.
        /// </summary>
        public override int GetHashCode() => 467214278 + EqualityComparer<string>.Default.GetHashCode(Path);

        #endregion
    }
}
