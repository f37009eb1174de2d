using System;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace Localization
{
    public class LocaleItem
    {
        public ResourceDictionary Dict;
        public LocaleItem(string baml_uri)
        {
            try
            {
                // Group 1 is the path without ".baml" and group 2 is its last segment, used as the
                // culture name; "lang/de-DE.baml" gives "lang/de-DE" and "de-DE".
                string pattern = @"(.*?([^/]+))\.baml";
                Match m = Regex.Match(baml_uri, pattern, RegexOptions.IgnoreCase);
                // Without a match, Dict, CInfo and Name all stay unset.
                if (m.Success)
                {
                    string xaml_resource_uri = "pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/" + m.Groups[1].Value + ".xaml";
                    Dict = new ResourceDictionary { Source = new Uri(xaml_resource_uri, UriKind.Absolute) };
                    CInfo = new System.Globalization.CultureInfo(m.Groups[2].Value);
                    Name = CInfo.TwoLetterISOLanguageName.ToUpper();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("LocaleItem ctor failed \"" + baml_uri + "\"", e);
                // On failure CInfo falls back to the current UI culture, Dict to an empty dictionary
                // when it was not loaded, and Name keeps the input so it can be seen in a list.
                Dict = Dict ?? new ResourceDictionary();
                CInfo = Thread.CurrentThread.CurrentUICulture;
                Name = "FAILED " + baml_uri;
            }
        }
        public string Name { get; set; }
        public System.Globalization.CultureInfo CInfo { get; set; }
        public override string ToString()
        {
            return this.Name + "  " + this.CInfo.NativeName;
        }
    }
}
