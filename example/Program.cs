using System;
using System.Xml;
using Jalvonex.Utilities;

namespace Jalvonex.Utilities.Example
{
    //
    // The shortest program that uses the library:
    // Jalvonex.Utilities.Example <devicePresence> <carrier> <name>...
    //
    public class Program
    {
        public static void Main(string[] args)
        {
            Manager manager                 = new Manager(uint.Parse(args[0]));
            Console.WriteLine("IsInitSuccessful: " + manager.IsInitSuccessful);
            Console.WriteLine("GetCurrentLocale: " + manager.GetCurrentLocale());

            for (int i = 2; i < args.Length; i++)
            {
                string name                 = args[i];
                Console.WriteLine("GetLocaleString(" + name + "): " + manager.GetLocaleString(name));
                Console.WriteLine("GetHtml(" + name + "): " + manager.GetHtml(name));
                Console.WriteLine("GetImage(" + name + "): " + manager.GetImage(name));

                // a name that starts with '<' is XAML content
                XmlTextReader xaml          = name.StartsWith("<") ? manager.GetXAML(name, false) : manager.GetXAML(name);
                if (xaml != null)
                {
                    xaml.MoveToContent();
                    Console.WriteLine("GetXAML(" + name + "): " + xaml.ReadOuterXml());
                }
                else
                {
                    Console.WriteLine("GetXAML(" + name + "): none");
                }
            }
        }
    }
}
