/*
 * Provides an empty ObservableCollection subclass and an extension that copies any sequence, in
 * order, into a new ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixviro.Common
{
    public class ObservableCollectionExtension<T> : ObservableCollection<T>
    {
    }

    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> p_Source)
        {
            return new ObservableCollection<T>(p_Source);
        }
    }
}
