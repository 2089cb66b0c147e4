/*
 * Runs the library from the command line. A Manager built from the first argument, parsed as an
 * unsigned number, prints its init result and locale, then every lookup for each name from the
 * third argument on. A second Manager, built from the carrier argument, then prints its own init
 * result, strings and carrier images.
 */
using System;
using System.Xml;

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
            // uint.Parse throws when the first argument is missing, negative or not a number, so
            // nothing is printed in that case.
            Manager manager                 = new Manager(uint.Parse(args[0]));
            Console.WriteLine("IsInitSuccessful: " + manager.IsInitSuccessful);
            Console.WriteLine("GetCurrentLocale: " + manager.GetCurrentLocale());

            // Starts at 2 to skip the two leading arguments; the carrier loop below does the same.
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
                    // MoveToContent skips any declaration and whitespace, so ReadOuterXml returns
                    // the first element with all its markup.
                    xaml.MoveToContent();
                    Console.WriteLine("GetXAML(" + name + "): " + xaml.ReadOuterXml());
                }
                else
                {
                    Console.WriteLine("GetXAML(" + name + "): none");
                }
            }

            Manager carrierManager          = new Manager(args[1]);
            Console.WriteLine("Carrier IsInitSuccessful: " + carrierManager.IsInitSuccessful);

            for (int i = 2; i < args.Length; i++)
            {
                string name                 = args[i];
                Console.WriteLine("Carrier GetLocaleString(" + name + "): " + carrierManager.GetLocaleString(name));
                // GetCarrierImage can return null for an unknown image, which is printed as none.
                Console.WriteLine("Carrier GetCarrierImage(" + name + "): " + (carrierManager.GetCarrierImage(name) ?? "none"));
            }
        }
    }
}
