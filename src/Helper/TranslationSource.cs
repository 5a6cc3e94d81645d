/*
 * Shares one instance through Instance. FirePropertyChangedEvent notifies each PropertyChanged
 * subscriber, with this instance as sender, and does nothing when none is attached.
 */
using System.ComponentModel;

namespace DorriNo.Helper
{
    public class TranslationSource : INotifyPropertyChanged
    {
        public static TranslationSource Instance { get; } = new TranslationSource();

        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChangedEvent()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
