/*
 * Comparison callback that takes both operands by ref, so struct values aren't copied.
 */
namespace SelmeTix.Algorithm {
    public delegate int Comparison<T>(ref T x, ref T y);
}
