using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB.Context;
using SyncLib.Database;
using Xunit;

namespace SyncLib.Tests
{
    public class AclTests : IDisposable
    {
        private readonly SqliteDataOwnageUnitOfWork _Uow;

        public AclTests()
        {
            // Each test gets a fresh database file with a new GUID in its name, because xUnit
            // builds a new instance per test and the rows below must not pile up across tests.
            _Uow = new SqliteDataOwnageUnitOfWork(new SqliteInfo(Path.Combine(Path.GetTempPath(), "synclib-acl-" + Guid.NewGuid().ToString("N") + ".db")));
            // "part" holds two path ACLs with different access. The "other" workspace row for
            // "writer" must not narrow its whole-workspace ReadWrite on "ws".
            foreach (var (account, workspace, access, path) in new[]
            {
                ("writer", "ws", "ReadWrite", ""),
                ("reader", "ws", "ReadOnly", ""),
                ("viewer", "ws", "PreviewOnly", ""),
                ("part", "ws", "ReadWrite", "reports"),
                ("part", "ws", "ReadOnly", "public"),
                ("expired", "ws", "LicenseExpired", ""),
                ("nobody", "ws", "None", ""),
                ("writer", "other", "ReadOnly", "x")
            })
                _Uow.Acls.Add(new Acl { AccountName = account, WorkspaceName = workspace, AccessType = access, Path = path });
            // The rows are committed with Complete before any test queries them.
            _Uow.Complete();
        }

        /// <summary>
        /// Always asks about workspace "ws", for a single account.
        /// </summary>
        private bool Has(string pAccount, string pPath, RequiredAccess pAccess) =>
            _Uow.Acls.HasAccessOnWorkspace("ws", new List<string> { pAccount }, pPath, pAccess);

        [Fact]
        public void AccessTypesGrantTheRequiredAccess()
        {
            Assert.True(Has("writer", "a.txt", RequiredAccess.ReadWrite));
            Assert.True(Has("writer", "a.txt", RequiredAccess.ReadOnly));
            Assert.False(Has("reader", "a.txt", RequiredAccess.ReadWrite));
            Assert.True(Has("reader", "a.txt", RequiredAccess.ReadOnly));
            // PreviewOnly does not even grant ReadOnly.
            Assert.False(Has("viewer", "a.txt", RequiredAccess.ReadOnly));
            Assert.False(Has("expired", "a.txt", RequiredAccess.ReadOnly));
            Assert.False(Has("stranger", "a.txt", RequiredAccess.ReadOnly));
            // Access is granted when any one of the listed accounts has it, even though "stranger"
            // has no ACL.
            Assert.True(_Uow.Acls.HasAccessOnWorkspace("ws", new List<string> { "stranger", "reader" }, "a.txt", RequiredAccess.ReadOnly));
        }

        [Fact]
        public void APathAclGrantsOnlyThePathsUnderIt()
        {
            Assert.True(Has("part", Path.Combine("reports", "q1.txt"), RequiredAccess.ReadWrite));
            Assert.False(Has("part", Path.Combine("public", "q1.txt"), RequiredAccess.ReadWrite));
            Assert.True(Has("part", Path.Combine("public", "q1.txt"), RequiredAccess.ReadOnly));
            Assert.False(Has("part", Path.Combine("private", "q1.txt"), RequiredAccess.ReadOnly));
            // the folder itself, but not a sibling whose name begins with the folder's
            Assert.True(Has("part", "reports", RequiredAccess.ReadWrite));
            Assert.False(Has("part", Path.Combine("reports-old", "q1.txt"), RequiredAccess.ReadOnly));
        }

        [Fact]
        public void GetAndGetPathsLeaveOutExpiredAndNone()
        {
            Assert.Empty(_Uow.Acls.Get(new List<string> { "expired", "nobody" }, "ws"));
            Assert.Empty(_Uow.Acls.GetPaths(new List<string> { "expired", "nobody" }, "ws"));
            // The order of GetPaths is not fixed, so it is sorted before comparing. "expired" adds
            // no path.
            Assert.Equal(new[] { "public", "reports" }, _Uow.Acls.GetPaths(new List<string> { "part", "expired" }, "ws").ToArray().OrderBy(p => p));
            // a whole-workspace ACL is the single entry
            Assert.Equal(new List<string> { "" }, _Uow.Acls.GetPaths(new List<string> { "part", "reader" }, "ws"));
        }

        public void Dispose()
        {
            _Uow.Dispose();
        }
    }
}
