/*
 * Contract for objects that save and read themselves, reporting success as a bool and raising
 * events around each step.
 */
using System.ComponentModel;

namespace OblaLia.XMLLibrary
{
    public interface ISaveable
    {
        bool Save();
        bool Read();

        event PropertyChangedEventHandler FileSaved;
        event PropertyChangedEventHandler FileRead;

        event PropertyChangedEventHandler FilePreviewRead;
        event PropertyChangedEventHandler FilePreviewSaved;
    }
}
