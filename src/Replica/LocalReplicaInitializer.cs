/*
 * A mutable struct of public fields with what a local replica needs: location Guid, root
 * directory, workspace name, SQLite info, path filter and temp directory path. As a struct it is
 * copied on assignment, so edits to a copy do not reach the original.
 */
using System;
using System.IO;
using SyncLib.Utilities;
using DB.Context;


namespace SyncLib.Replica
{
	public struct LocalReplicaInitializer
	{
		public Guid LocationId;

		public DirectoryInfo Root;

		public String WorkspaceName;

		public SqliteInfo Info;

		public PathFilter Filter;

		public String TempDirectoryPath;
	}
}
