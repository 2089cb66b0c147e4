/*
 * Loads localized strings and indexes resource files for an application, then serves them to
 * callers by tag. One constructor takes a device-presence bit mask and picks a locale from the
 * system language ID: en-US when the WWAN bit is set, es-MX for any Spanish, otherwise the
 * system's own language and region. It then reads a localization.xml header that lists languages,
 * regions and per-region string files, parses the chosen string file, and maps the top-level files
 * of the html, image and xaml folders by name. The other constructor takes a carrier name, loads
 * Resources.<lang>-<country>.xml from carriers/<carrier> (falling back to en-US when that file is
 * absent) and maps that folder's files under the carrier name. The getters read these shared
 * dictionaries, and GetXAML also rewrites res_..._man placeholders before handing back an XML
 * reader.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace Jalvonex.Utilities
{
    public class Manager
    {
        /// <summary>
        /// Set by Initialize(string, string) only when the header parses and GetLocale succeeds,
        /// and by InitializeWWANResources to the result of InitLocaleResources.
        /// </summary>
        private bool isInitSuccessful = false;
                
        /// <summary>
        /// Both imports return a Windows LANGID, which the code passes to
        /// CultureInfo.GetCultureInfo as a culture identifier.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetUserDefaultLangID")]
        private static extern ushort GetUserDefaultLangID();

        [DllImport("kernel32.dll", EntryPoint = "GetSystemDefaultLangID")]
        private static extern ushort GetSystemDefaultLangID();
        
        /**
            Set resourceXML file.
        */
        private String resourceXmlFile = "localization.xml";
        /// <summary>
        /// Index 1 holds language ids whose header element has default="1", and index 0 holds the
        /// rest, in file order. The lists are created only in Initialize(uint), so header parsing
        /// needs that method to have run first.
        /// </summary>
        List<List<String>> defaultLanguages;
        /// <summary>
        /// Language id -&gt; region id -&gt; entry with the keys "default" (the region's attribute,
        /// possibly null) and "location" (path of that region's string file), filled by
        /// ParseLocalizationHeaderXmlFile.
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string,string>>> languages = new Dictionary<string,Dictionary<string,Dictionary<string,string>>>();
        /// <summary>
        /// Fallback language and region chosen by GetLocale from the languages marked default;
        /// stays empty strings if none is found.
        /// </summary>
        private string [] defaultLocale = {
                                              "", ""
                                          };
        /// <summary>
        /// Tag id -&gt; localized text. It accumulates across every parsed string file, and a
        /// repeated id keeps its first value because Dictionary.Add throws and the error is only
        /// logged.
        /// </summary>
        private Dictionary<string,string> localizationStrings = new Dictionary<string,string>();
        /// <summary>
        /// Resource type -&gt; directory names to scan; ProcessDirectories turns each type into a
        /// fileNames entry.
        /// </summary>
        private Dictionary<String, string []> directories = new Dictionary<string,string[]>();

        /// <summary>
        /// Outer key is "html", "image", "xaml" or the carrier name; inner map is file name (with
        /// extension) -&gt; full path, such as "logo.png" -&gt; "&lt;base&gt;\image\logo.png".
        /// </summary>
        private Dictionary<String, Dictionary<string, string>> fileNames = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Requested language and country; GetLocale falls back when this pair is not in the
        /// header.
        /// </summary>
        string [] currentLocale = { "", "" };
        /// <summary>
        /// Set only by the carrier constructor and used as the fileNames key read by
        /// GetCarrierImage.
        /// </summary>
        string carrier          = "";

        //
        // Constructor
        //
        public Manager(uint devicePresence)
        {
            // Makes the relative "localization.xml" and the html, image and xaml folders resolve
            // against the application folder rather than the launching process's working
            // directory; this changes the current directory for the whole process.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Initialize(devicePresence);
        }

        public Manager(string rCarrier)
        {
            // A null carrier throws NullReferenceException here; only the empty string maps to
            // "generic".
            if(rCarrier.Equals(string.Empty))
                rCarrier = "generic";
            carrier = rCarrier;
            // On Windows this gives a relative path such as "carriers\generic", resolved against
            // whatever the current directory is, since this constructor does not set it.
            InitializeWWANResources(Path.Combine("carriers", rCarrier));
        }

        //
        // Properties
        //
        public Boolean IsInitSuccessful
        {
            get { return isInitSuccessful; }
        }

        //
        // Methods
        //
        public void Initialize(uint devicePresence)
        {
            System.Console.WriteLine(resourceXmlFile);
            defaultLanguages = new List<List<string>>();
            defaultLanguages.Add(new List<string>());
            defaultLanguages.Add(new List<string>());
            // get user default locale
            string locale                   = CultureInfo.GetCultureInfo(GetSystemDefaultLangID()).ToString();
            char[] charsToTrim              = { '-' };
            string [] localeAray            = { "", "" };
            // Culture names split into at most two parts at the first hyphen: "en-US" gives ["en",
            // "US"] and "zh-Hant-TW" gives ["zh", "Hant-TW"].
            localeAray                      = locale.Split(charsToTrim, 2);
 
            // The WWAN test comes first, so such a device uses en-US whatever the system language
            // is; after that, every Spanish variant, such as es-ES or es-AR, is mapped to es-MX.
            if(IsWwanSku(devicePresence))
            {
                Initialize("en", "US");
            }
            // get string resources file
            else if(localeAray[0].Equals("es"))
            {
                Initialize("es", "MX");
            }
            else
            {
                Initialize(localeAray[0], localeAray[1]);
            }
            
        }

        public void InitializeWWANResources(string rResourcePath)
        {
            string locale                   = "";
            char[] charsToTrim              = { '-' };
            string [] localeAray            = { "", "" };

            // get user default locale
            locale                          = CultureInfo.GetCultureInfo(GetSystemDefaultLangID()).ToString();
            localeAray                      = locale.Split(charsToTrim, 2);
            // The result becomes IsInitSuccessful, so callers of this constructor learn of a
            // missing strings file or carrier folder through that property.
            isInitSuccessful                = InitLocaleResources(localeAray[0], localeAray[1], rResourcePath);
        }

        public Boolean InitLocaleResources(string languageTag, string countryTag, string rResourcePath)
        {
            currentLocale[0]                = languageTag;
            currentLocale[1]                = countryTag;
            // For languageTag "fr", countryTag "FR" and path "carriers\generic", this reads
            // "carriers\generic\Resources.fr-FR.xml".
            Boolean bSuccess = ParseLocaleXmlFile(Path.Combine(rResourcePath, "Resources." + languageTag + "-" + countryTag + ".xml"));
            if(!bSuccess)
            {
                // ParseLocaleXmlFile returns false only when the file does not exist, so the en-US
                // file is tried only then, not when the first file parses with no tags.
                bSuccess = ParseLocaleXmlFile(Path.Combine(rResourcePath, "Resources." + @"en-US.xml"));
            }
            if(bSuccess)
            {
                // The carrier folder is indexed only after some strings file was found; if it is
                // missing, the whole call reports failure.
                bSuccess = ProcessWWANFiles(rResourcePath);
            }

            return bSuccess;   
        }

        private Boolean ProcessWWANFiles(string rResourcePath)
        {
            Dictionary<string, string> dictionaryFile    = new Dictionary<string,string>();
            DirectoryInfo directoryInfo     = new DirectoryInfo(rResourcePath);
            // A folder is rejected if it is missing or if its name has an extension, for example
            // "generic.old".
            if(!directoryInfo.Exists)
            {
                directoryInfo               = null;
            }
            else
            {
                if(directoryInfo.Extension.Length != 0)
                {
                    directoryInfo           = null;
                }
            }
            
            if (directoryInfo != null)
            {
                // Only files directly in the folder are listed, including the Resources.*.xml
                // files themselves; subfolders are not searched.
                FileInfo[] fileName         = directoryInfo.GetFiles();
                foreach (FileInfo f in fileName)
                {
                    dictionaryFile.Add(f.Name, f.FullName);
                }

                // The carrier name is the key, so calling InitLocaleResources a second time on the
                // same instance makes Dictionary.Add throw for the duplicate key.
                fileNames.Add(carrier, dictionaryFile);
                return true;
            }

            return false;
        }

        private Boolean IsWwanSku(uint devicePresence)
        {
            // Only bit 0x4 is tested: devicePresence 0x5 gives 0x5 & 0x4 = 4, which is true, while
            // 0x3 gives 0, which is false.
            long dpWWANMask                 = 0x00000004;

            // WWAN
            if((devicePresence & dpWWANMask) > 0)
            {
                return true;
            }

            return false;
        }

        public void Initialize(string languageTag, string countryTag)
        {
            currentLocale[0]                = languageTag;
            currentLocale[1]                = countryTag;
            // If localization.xml is missing, nothing else happens: no strings are loaded, no
            // folders are indexed, and IsInitSuccessful stays false.
            if (ParseLocalizationHeaderXmlFile(resourceXmlFile))
            {
                if(GetLocale())
                {
                    isInitSuccessful        = true;
                }
                // initialize directories to parse
                string [] html              = { "html" };
                string [] image             = { "image" };
                string [] xaml              = { "xaml" };
                // These keys, and the later fileNames entries, are added with Dictionary.Add, so a
                // second call on the same instance throws for a duplicate key.
                directories.Add("html", html);
                directories.Add("image", image);
                directories.Add("xaml", xaml);
                // The folders are indexed even when GetLocale fails, as long as the header file
                // exists.
                ProcessDirectories();
            }
        }

        /****************************************************************
         * 
         * Determine the default locale and parse the string file of the current locale
         * 
         * ****************************************************************/
        private Boolean GetLocale()
        {
            string lang           = "";
            string region            = "";

            // Only languages marked default="1" in the header are considered, in file order, and
            // the first one with at least one region wins.
            foreach (string curr in defaultLanguages[1])
            {
                Boolean isFirst = true;
                foreach (KeyValuePair<string, Dictionary<string, string>> region_info in languages[curr])
                {
                    // The first region is taken provisionally, and any later region whose default
                    // is "1" replaces it. For example, regions US, GB(default="1") and AU give GB,
                    // while US, GB and AU with no defaults give US.
                    if (isFirst || (region_info.Value.ContainsKey("default") && region_info.Value["default"] == "1"))
                    {

                        lang = curr;
                        region = region_info.Key;
                    }

                    isFirst = false;
                }
                if (region.Length > 0 && lang.Length > 0)
                {
                    defaultLocale[0] = lang;
                    defaultLocale[1] = region;
                    break;
                }
            }

            // if locale can be found, try to open
            if (languages.ContainsKey(currentLocale[0]) && languages[currentLocale[0]].ContainsKey(currentLocale[1]))
            {
                // Exact match: this parses the file recorded as that region's "location".
                return ParseLocaleXmlFile(languages[currentLocale[0]][currentLocale[1]]["location"]) ;
            }
            if (languages.ContainsKey(currentLocale[0]))
            {
                string country                          = "";
                foreach (KeyValuePair<string, Dictionary<string, string>> country_info in languages[currentLocale[0]])
                {
                    // Every region entry built by ParseLocalizationHeaderXmlFile carries a
                    // "default" key, even when the attribute is absent, so this takes the first
                    // region listed for the language.
                    if (country_info.Value.ContainsKey("default"))
                    {
                        country                         = country_info.Key;
                        break;
                    }
                }
                if (country.Length > 0)
                {
                    return ParseLocaleXmlFile(languages[currentLocale[0]][country]["location"]);
                }
                else
                {
                    // The fallback indexes languages with defaultLocale, which must have been
                    // filled by the loop above.
                    return ParseLocaleXmlFile(languages[defaultLocale[0]][defaultLocale[1]]["location"]);
                }
            }
            else
            {                
                return ParseLocaleXmlFile(languages[defaultLocale[0]][defaultLocale[1]]["location"]);
            }
        }

        private Boolean ParseLocaleXmlFile(String location)
        {
            FileInfo fileInfo                       = new FileInfo(location);
            if (fileInfo.Exists)
            {
                XmlTextReader textReader = new XmlTextReader(location);
                if (textReader != null)
                {
                    // Clearing XmlResolver stops the reader from fetching external DTDs or
                    // entities named in the file.
                    textReader.XmlResolver = null;
                    while (textReader.Read())
                    {
                        XmlNodeType type = textReader.NodeType;
                        // Each <tag id="..."> element adds one string; ReadString returns the
                        // element's text content, for example <tag id="ok">Accept</tag> gives "ok"
                        // -> "Accept".
                        if ((type == XmlNodeType.Element) && (textReader.Name == "tag"))
                        {
                            try
                            {
                                // A null id or an id already present makes Add throw; the
                                // exception is printed and reading continues with the next
                                // element.
                                localizationStrings.Add(textReader.GetAttribute("id"), textReader.ReadString());
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Resource Manager Exception: " + e);
                            }
                        }
                    }

                    textReader.Close();
                }

                // True only means that the file existed; it says nothing about how many tags were
                // loaded.
                return true;
            }
            return false;
        }

        private Boolean ParseLocalizationHeaderXmlFile(String location)
        {
            string language                         = null;

            FileInfo fileInfo                       = new FileInfo(location);
            if (fileInfo.Exists)
            {
                XmlTextReader textReader = new XmlTextReader(location);
                if (textReader != null)
                {
                    textReader.XmlResolver = null;
                    while (textReader.Read())
                    {
                        XmlNodeType type = textReader.NodeType;
                        if (type == XmlNodeType.Element)
                        {
                            // A <language> element sets the language that later <region> elements
                            // are filed under, so regions must follow their language in the file.
                            if(textReader.Name == "language")
                            {
                                language = textReader.GetAttribute("id");
                                Dictionary<string, Dictionary<string,string>> temp = new Dictionary<string,Dictionary<string,string>>();
                                // A language id seen again adds no new entry and keeps its first
                                // default classification, but its later regions are still added to
                                // the same entry.
                                if(!languages.ContainsKey(language))
                                {
                                    languages.Add(language, temp);
                                    string defaultAttribute = textReader.GetAttribute("default");
                                    if (defaultAttribute == "1")
                                    {
                                        defaultLanguages[1].Add(language);
                                    }
                                    else
                                    {
                                        defaultLanguages[0].Add(language);
                                    }
                                }
                            }
                            if (textReader.Name == "region")
                            {
                                string country                          = textReader.GetAttribute("id");
                                Dictionary<string, string> tempParam    = new Dictionary<string,string>();
                                // The attribute value is stored even when it is null, so this key
                                // exists for every region.
                                tempParam.Add("default", textReader.GetAttribute("default"));
                                // ReadString takes the element's text as the path of that region's
                                // string file, for example <region id="US"
                                // default="1">Strings\en-US.xml</region>.
                                tempParam.Add("location", textReader.ReadString());
                                // A region id repeated under the same language makes Add throw,
                                // and the exception is not caught here.
                                languages[language].Add(country, tempParam);
                            }
                           
                        }
                    }

                    textReader.Close();
                }
                return true;
            }
            return false;
        }

        private void ProcessDirectories()
        {
            ICollection<String> keys = directories.Keys;

            foreach (string type in keys)
            {
                Dictionary<string, string> tempDict = new Dictionary<string, string>();
                foreach (string d in directories[type])
                {
                    // A missing folder gives null and contributes nothing, so that type still gets
                    // an empty map below.
                    Dictionary<string, string> dict = ProcessDirectory(type, d);
                    if (dict != null)
                    {
                        foreach (KeyValuePair<string, string> item in dict)
                        {
                            // Files from different folders of the same type share one map, so two
                            // files with the same name would make Add throw.
                            tempDict.Add(item.Key, item.Value);
                        }
                    }
                }

                // Every registered type gets an entry, possibly empty, which lets GetHtml and
                // GetImage fail with an empty-string result instead of a missing-key error.
                fileNames.Add(type, tempDict);
            }
        }

        /// <summary>
        /// Returns file name -&gt; full path for the files directly inside directoryName, or null
        /// if the folder is missing or its name has an extension.
        /// </summary>
        private Dictionary<string, string> ProcessDirectory(string type, string directoryName)
        {
            Dictionary<string, string> dictionaryFile    = new Dictionary<string,string>();
            DirectoryInfo directoryInfo     = new DirectoryInfo(directoryName);
            if(!directoryInfo.Exists)
            {
                directoryInfo               = null;
                return null;
            }
            else
            {
                if(directoryInfo.Extension.Length != 0)
                {
                    directoryInfo           = null;
                    return null;
                }
            }
            
            FileInfo[] fileName             = directoryInfo.GetFiles();
            foreach (FileInfo f in fileName)
            {
                dictionaryFile.Add(f.Name, f.FullName);
            }

            return dictionaryFile;
        }

        //
        // Attribute Getters
        //
        public string GetHtml(string tag)
        {
            // The tag is a file name with its extension, for example "help.html", and the result
            // is a full path; on a miss the result is "".
            if (fileNames.ContainsKey("html") && fileNames["html"].ContainsKey(tag))
            {
                return fileNames["html"][tag];
            }
            return "";
        }

        public string GetImage(string tag)
        {
            if (fileNames.ContainsKey("image") && fileNames["image"].ContainsKey(tag))
            {
                return fileNames["image"][tag];
            }
            return "";
        }

        public string GetCarrierImage(string tag)
        {
            // Unlike GetHtml and GetImage, a miss returns null rather than "", and the carrier key
            // is "" unless the carrier constructor ran.
            if (fileNames.ContainsKey(carrier))
            {
                if (fileNames[carrier].ContainsKey(tag))
                {
                    return fileNames[carrier][tag];
                }
            }
            return null;
        }

        public XmlTextReader GetXAML(string tag)
        {
            return GetXAML(tag, true);
        }

        /// <summary>
        /// With bFilename true, tag names a file in the xaml folder, and a name that is not found
        /// returns null. With bFilename false, tag is the XAML text itself. The caller owns the
        /// returned reader.
        /// </summary>
        public XmlTextReader GetXAML(string tag, Boolean bFilename)
        {
            if(!bFilename || (fileNames.ContainsKey("xaml") && fileNames["xaml"].ContainsKey(tag)))
            {
                string xamlStream               = "";
                // Tag is file name...
                if (bFilename)
                {
                    // Reads the whole file into memory so the placeholders can be replaced in the
                    // string before parsing.
                    StreamReader stream = new StreamReader(fileNames["xaml"][tag]);
                    xamlStream                  = stream.ReadToEnd();
                    stream.Close();
                }
                // tag is XAML content
                else
                {
                    xamlStream                  = tag;
                }

                // replace all res_[._a-zA-Z0-9]*_man with strings
                // assumes that all other strings are within correct XAML format
                Regex r = new Regex("res_[._a-zA-Z0-9]*_man");
                // The pattern is greedy and includes underscores, so "res_a_man_b_man" is one
                // match, not two.
                MatchCollection matches         = r.Matches(xamlStream);

                for(int i = 0; i < matches.Count; i++)
                {
                    string fullTag              = matches[i].Value;
                    // get tag from the full tag by removing the prefix "res_" and suffix "_man"
                   
                    string tagPart              = fullTag.Substring(4, fullTag.Length - 8);
                    // "res_title_man" gives "title"; the shortest match, "res__man", gives an
                    // empty tag and is left unchanged.
                    if (tagPart.Length != 0)
                    {
                        string tempImage            = GetImage(tagPart);
                        string tempLocale           = GetLocaleString(tagPart);
                        string tempDLL              = GetDLLString(tagPart);
                        // An image path takes precedence over a localized string. Because
                        // GetLocaleString returns the tag itself on a miss, an unknown placeholder
                        // such as "res_title_man" is replaced by "title".
                        if (tempImage.Length > 0)
                        {
                            // String.Replace changes every occurrence in the text at once, so a
                            // later match for the same tag finds nothing left to replace.
                            xamlStream              = xamlStream.Replace(fullTag, tempImage);
                        }
                        else if (tempLocale.Length > 0)
                        {
                            xamlStream              = xamlStream.Replace(fullTag, tempLocale);
                        }
                        else if (tempDLL.Length > 0)
                        {
                            xamlStream              = xamlStream.Replace(fullTag, tempDLL);
                        }
                    }
                }

                TextReader tr                   = new StringReader(xamlStream);
                XmlTextReader reader            = new XmlTextReader(tr);
                // As with the string files, the returned reader will not resolve external DTDs or
                // entities.
                reader.XmlResolver              = null;

                return reader;
            }
            return null;
        }

        public string GetLocaleString(string tag)
        {
            // A missing tag returns the tag itself, so callers always get a non-null string when
            // tag is non-null.
            if(localizationStrings.ContainsKey(tag))
            {
                return localizationStrings[tag];
            }
            return tag;
        }

        private string GetDLLString(string tag)
        {
            return "";
        }

        /// <summary>
        /// Returns only the language part, for example "en" for en-US, as set by whichever
        /// initialization ran.
        /// </summary>
        public string GetCurrentLocale()
        {
            try
            {
                return currentLocale[0];
            }
            catch
            {
                return "en";
            }
        }
        
    }
}
