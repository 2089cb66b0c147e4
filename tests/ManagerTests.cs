/*
 * Checks Manager against resource files copied beside the test binaries, under a Spanish system
 * locale. Device starts are built from a number and carrier starts from a string, and each is
 * checked for locale, strings, resource paths and XAML placeholder filling. Expected paths come
 * from InFolder, so they match the full paths the library returns. Other system locales are tested
 * by running the example program in a child process with LC_ALL set and reading its printed lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace Jalvonex.Utilities.Tests
{
    //
    // The system locale of the test run is es_ES (tests.runsettings).
    //
    public class ManagerTests
    {
        /// <summary>
        /// Joins the output folder, a resource subfolder and a name, giving the exact string that
        /// the path assertions compare with.
        /// </summary>
        private static string InFolder(string directory, string name)
        {
            return Path.Combine(AppContext.BaseDirectory, directory, name);
        }

        /// <summary>
        /// Moves to the first element and returns it with its markup, the same way the example
        /// program prints it.
        /// </summary>
        private static string ReadXAML(XmlTextReader reader)
        {
            reader.MoveToContent();
            return reader.ReadOuterXml();
        }

        [Fact]
        public void DeviceStartLoadsMexicanSpanishOnASpanishSystem()
        {
            Manager manager                 = new Manager(0);

            Assert.True(manager.IsInitSuccessful);
            Assert.Equal("es", manager.GetCurrentLocale());
            Assert.Equal("Administrador de conexiones", manager.GetLocaleString("title"));
        }

        [Fact]
        public void WwanDeviceLoadsEnglishWhateverTheSystem()
        {
            // With 4 the test expects English, even though the run's system locale is Spanish.
            Manager manager                 = new Manager(4);

            Assert.Equal("en", manager.GetCurrentLocale());
            Assert.Equal("Connection Manager", manager.GetLocaleString("title"));
        }

        [Fact]
        public void ResourceFilesGiveTheirFullPath()
        {
            Manager manager                 = new Manager(0);

            Assert.Equal(InFolder("html", "help.html"), manager.GetHtml("help.html"));
            Assert.Equal(InFolder("image", "logo.png"), manager.GetImage("logo.png"));
        }

        [Fact]
        public void UnknownNamesGiveTheTagEmptyOrNull()
        {
            Manager manager                 = new Manager(0);

            Assert.Equal("no_such_tag", manager.GetLocaleString("no_such_tag"));
            // Lookups depend on the kind of resource: an image name given to GetHtml and an html
            // name given to GetImage both return an empty string, not null.
            Assert.Equal("", manager.GetHtml("logo.png"));
            Assert.Equal("", manager.GetImage("help.html"));
            Assert.Null(manager.GetXAML("no_such.xaml"));
            Assert.Null(manager.GetCarrierImage("logo.png"));
        }

        [Fact]
        public void XamlFileGetsImagePathsBeforeStrings()
        {
            // Asserts that image names became full paths, text tags became Spanish strings, and no
            // res_ placeholder is left.
            string xaml                     = ReadXAML(new Manager(0).GetXAML("page.xaml"));

            Assert.Contains("Source=\"" + InFolder("image", "logo.png") + "\"", xaml);
            Assert.Contains("Text=\"Administrador de conexiones\"", xaml);
            Assert.DoesNotContain("res_", xaml);
        }

        [Fact]
        public void XamlContentGetsItsPlaceholdersFilled()
        {
            XmlTextReader reader            = new Manager(0).GetXAML("<TextBlock Text=\"res_connect_man\" />", false);

            Assert.Equal("<TextBlock Text=\"Conectar\" />", ReadXAML(reader));
        }

        // the example's generic carrier has no Resources.es-ES.xml
        [Fact]
        public void CarrierStartFallsBackToEnglishUS()
        {
            // Builds a device Manager and discards it before building the carrier one, in the same
            // order the example uses.
            new Manager(0);
            Manager carrier                 = new Manager("");

            Assert.True(carrier.IsInitSuccessful);
            Assert.Equal("Generic Mobile", carrier.GetLocaleString("carrier"));
            Assert.Equal(InFolder(Path.Combine("carriers", "generic"), "carrier.png"), carrier.GetCarrierImage("carrier.png"));
        }

        [Fact]
        public void UnknownCarrierOrImageFails()
        {
            new Manager(0);

            // An unknown carrier name makes init report failure rather than throwing.
            Assert.False(new Manager("no_such_carrier").IsInitSuccessful);
            Manager carrier                 = new Manager("generic");
            Assert.Null(carrier.GetCarrierImage("no_such.png"));
            // a carrier start indexes no html, image or xaml folder
            Assert.Equal("", carrier.GetHtml("help.html"));
            Assert.Equal("", carrier.GetImage("logo.png"));
            Assert.Null(carrier.GetXAML("page.xaml"));
        }

        // fr: an unknown language gives the default language; en_GB: a known language without
        // that region gives its first listed region
        [Theory]
        [InlineData("fr_FR.UTF-8", "fr")]
        [InlineData("en_GB.UTF-8", "en")]
        public void OtherSystemLocaleFallsBackToEnglishUS(string systemLocale, string currentLocale)
        {
            // Runs the example in its own process so that LC_ALL applies from its start; the
            // arguments are device 0, carrier generic and the single name title.
            ProcessStartInfo start          = new ProcessStartInfo("dotnet", "Jalvonex.Utilities.Example.dll 0 generic title");
            start.WorkingDirectory          = AppContext.BaseDirectory;
            start.RedirectStandardOutput    = true;
            start.Environment["LC_ALL"]     = systemLocale;

            Process example                 = Process.Start(start);
            // Reads all output before waiting, so a full pipe cannot keep the child from exiting.
            string output                   = example.StandardOutput.ReadToEnd();
            example.WaitForExit();

            Assert.Contains("IsInitSuccessful: True", output);
            Assert.Contains("GetCurrentLocale: " + currentLocale, output);
            Assert.Contains("GetLocaleString(title): Connection Manager", output);
        }
    }
}
