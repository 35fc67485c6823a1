/*
 * Adds a parameterless update method to node-readable XML serializable types.
 */
namespace OblaLia.XMLLibrary
{
    public interface IXmlUpdatable : IExtendedXmlSerializable
    {
        void UpdateDataFromXml();
    }
}
