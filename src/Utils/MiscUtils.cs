/*
 * Extension that fills every slot of an array in place with one value; an empty array is left
 * untouched.
 */
namespace GarmeLix.Utils
{
    internal static class MiscUtils
    {
        internal static void Populate<T>(this T[] arr, T value)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = value;
            }
        }
    }
}
