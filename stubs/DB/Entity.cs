// Stand-in for the DB data-access library (not served by any registry): the entity base class.
namespace DB.Entity
{
    public class Entity
    {
        public int Id { get; set; }
    }
}
