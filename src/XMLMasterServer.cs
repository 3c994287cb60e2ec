/*
 * Reads the root's Address and Port elements of MasterServer.xml in the given folder, loading the
 * file anew on each call; a port outside 0 to 65535 throws.
 */
using System.IO;
using System.Xml.Linq;

public static class XMLMasterServer
{
    public static string LoadAddress(string directory)
    {
        return Load(directory).Element("Address").Value;
    }

    public static ushort LoadPort(string directory)
    {
        return ushort.Parse(Load(directory).Element("Port").Value);
    }

    static XElement Load(string directory)
    {
        return XDocument.Load(Path.Combine(directory, "MasterServer.xml")).Root;
    }
}
