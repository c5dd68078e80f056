/*
 * Lets an object of type T persist itself through a PersistenceContainer<T> passed to Persist.
 */
namespace Seltalia.Serialization.Persistence
{
    public interface IPersistable<T>
    {
        void Persist(PersistenceContainer<T> c);
    }
}
