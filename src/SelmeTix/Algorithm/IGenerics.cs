/*
 * Lookup callback that maps a key to a value, with variant type parameters.
 */
namespace SelmeTix.Algorithm {
    public delegate TV FetchData<in TK, out TV>(TK id);
}
