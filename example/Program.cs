/*
 * Demonstrates a round trip through one XML file. Main saves two Window objects under a root
 * element named MainNode: one section goes through XmlPropertiesSerializer and one through
 * XmlSerializerExtender. It then builds a second XMLSaver whose targets are empty and registered
 * under the same section names, and reads the file back into them. Exit code 0 means both steps
 * succeeded, while 1 covers bad arguments, a failed Save and a failed Read.
 */
using System;

namespace OblaLia.XMLLibrary.Example
{
    public class Window
    {
        public string Title { get; set; }
        public int Width { get; set; }
        public bool Maximized { get; set; }
    }

    public class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the file path, is required, so both zero and extra arguments
            // print the usage text.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
                return 1;
            }

            XMLSaver saver = new XMLSaver(args[0], "MainNode");
            saver.Add(new XmlPropertiesSerializer(new Window { Title = "Editor", Width = 800, Maximized = true }, "Properties"));
            XmlSerializerExtender<Window> serialized = new XmlSerializerExtender<Window>("Serialized");
            // Maximized is left at its default false, so the second printed line shows "maximized
            // False".
            serialized.Obj = new Window { Title = "Preview", Width = 640 };
            saver.Add(serialized);
            if (!saver.Save())
            {
                Console.Error.WriteLine("could not write " + args[0]);
                return 1;
            }

            // properties starts empty and is filled in place through the serializer that wraps it,
            // so its values are printed directly instead of through that serializer.
            Window properties = new Window();
            XmlSerializerExtender<Window> read = new XmlSerializerExtender<Window>("Serialized");
            XMLSaver reader = new XMLSaver(args[0], "MainNode");
            reader.Add(new XmlPropertiesSerializer(properties, "Properties"));
            reader.Add(read);
            // After a successful Read, read.Obj holds the deserialized Window, which the output
            // below dereferences.
            if (!reader.Read())
            {
                Console.Error.WriteLine("could not read " + args[0]);
                return 1;
            }

            Console.WriteLine("Properties: " + properties.Title + ", " + properties.Width + ", maximized " + properties.Maximized);
            Console.WriteLine("Serialized: " + read.Obj.Title + ", " + read.Obj.Width + ", maximized " + read.Obj.Maximized);
            return 0;
        }
    }
}
