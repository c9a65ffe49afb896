using System.Collections.ObjectModel;

namespace VoiceTranslator
{
    /// <summary>
    /// The observable collection that holds the history; every change raises CollectionChanged.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
    }
}
