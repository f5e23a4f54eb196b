// Stand-in for the DB data-access library (not served by any registry): unit of work over a context.
using System;

namespace DB.UnifOfWork
{
    public interface IUnitOfWork : IDisposable
    {
        int Complete();
    }

    public class UnitOfWork : IUnitOfWork
    {
        protected BraberiaContext _context;

        public UnitOfWork(BraberiaContext context)
        {
            _context = context;
        }

        public int Complete()
        {
            return _context.SaveChanges();
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
