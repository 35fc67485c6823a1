/*
 * Extends the save-and-read contract with a settable file name.
 */
namespace OblaLia.XMLLibrary
{
    public interface ISaveableWithFileName : ISaveable
    {
        string FileName { get; set; }
    }
}
