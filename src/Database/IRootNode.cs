/*
 * A read-only root path that nodes point to, with equality declared against any object or another
 * root.
 */
using System;

namespace SyncLib.Database
{
	public interface IRootNode
	{
        String Path { get;}

        bool Equals(object obj);

        bool Equals(IRootNode p);
    }
}
