// Stand-in for the DB data-access library (not served by any registry): generic repository over a context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using log4net;
using Microsoft.EntityFrameworkCore;

namespace DB.Repository
{
    public interface IRepository<T> where T : class
    {
        IEnumerable<T> Find(Expression<Func<T, bool>> predicate);

        IEnumerable<T> GetAll();

        int Count(Expression<Func<T, bool>> predicate);

        void Add(T entity);

        void Remove(T entity);

        void Update(T entity);
    }

    public class Repository<T> : IRepository<T> where T : class
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(Repository<T>));

        protected BraberiaContext _context;

        public Repository(BraberiaContext context)
        {
            _context = context;
        }

        public IEnumerable<T> Find(Expression<Func<T, bool>> predicate)
        {
            return _context.Set<T>().Where(predicate).ToList();
        }

        public IEnumerable<T> GetAll()
        {
            return _context.Set<T>().ToList();
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return _context.Set<T>().Count(predicate);
        }

        public void Add(T entity)
        {
            _context.Set<T>().Add(entity);
        }

        public void Remove(T entity)
        {
            _context.Set<T>().Remove(entity);
        }

        public void Update(T entity)
        {
            _context.Set<T>().Update(entity);
        }
    }
}
