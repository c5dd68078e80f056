/*
 * Converts values of T to and from a simple string form.
 */
namespace Seltalia.Shared {
    public interface ISimpleSerializer<T>{
        string ToSimpleString(T value);
        T FromSimpleString(string value);
    }
}
