/*
 * Adds a way to empty an ObservableCollection one item at a time.
 */
namespace GARLEREX.HuntTag.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Removes index 0 as many times as the starting Count. Each removal raises its own Remove
        /// notification, instead of the single Reset that Clear raises.
        /// </summary>
        public static void ClearFix<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection)
        {
            int c = collection.Count;
            for (int i = 0; i < c; i++)
            {
                collection.RemoveAt(0);
            }
        }
    }
}
