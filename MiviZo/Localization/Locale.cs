using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace Localization
{
  public class Locale : INotifyPropertyChanged
  {
    private Locale() { }

    public static Locale Instance
    {
      get
      {
        return instance;
      }
    }
    private static readonly Locale instance = new Locale();

    /// <summary>
    /// Returns null when there is no entry assembly or resource stream, or when reading fails.
    /// </summary>
    private static string[] GetResourceNames()
    {
      System.IO.Stream stream = null;

      try
      {
        var asm = Assembly.GetEntryAssembly();

        // This naming convention is generated automatically
        // by the BAML compiler
        string resourceName = asm.GetName().Name + ".g.resources";

        stream = asm.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
          Console.WriteLine($"GetResourceNames cannot get resource stream: {resourceName}");
          return null;
        }
        using (var reader = new ResourceReader(stream))
        {
          // Calling reader.Dispose also closes the underlying stream
          stream = null;
          var names =
                       (from entry in reader.Cast<DictionaryEntry>()
                        select (string)entry.Key
                       ).ToArray();
          Console.WriteLine("GetResourceNames return", names);
          return names;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("GetResourceNames exception while reading resource stream", e);
        return null;
      }
      finally
      {
        if (stream != null) stream.Dispose();
      }
    }

    private static void ChangeCulture(LocaleItem locale)
    {
      // Dictionaries are only ever appended. The last one added wins a key lookup, so the newest
      // choice shows.
      Thread.CurrentThread.CurrentCulture = locale.CInfo;
      Thread.CurrentThread.CurrentUICulture = locale.CInfo;

      // Resource dictionaries are saved localized source-code strings
      Application.Current.Resources.MergedDictionaries.Add(locale.Dict);
    }

    private static IEnumerable<LocaleItem> LoadFromCurrentAssembly()
    {
      // Collect all culture names that also have a .baml file
      string[] cultures =
          (from ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures)
           where !string.IsNullOrEmpty(ci.Name)
           select Regex.Escape(ci.Name)).ToArray();
      // With "ka-GE" the pattern matches "ka-ge.baml" or "views/ka-ge.baml", because the match
      // below ignores case.
      string re = "(^|/)(" + string.Join("|", cultures) + ")\\.baml$";

      // Load all cultures supported by resources and also
      // a collection, which is used to display native names for cultures not supported by resources
      var UICulture = Thread.CurrentThread.CurrentUICulture;
      var kbd = InputLanguageManager.Current.AvailableInputLanguages.Cast<CultureInfo>();
      var Native = UICulture;
      if (UICulture.TwoLetterISOLanguageName.ToLower() == "en") // Thread's UI Culture is originally set to the English
      {
        // Use it only if Windows is configured for multiple locales
        if (kbd.Where(lang => lang.TwoLetterISOLanguageName.ToLower() != "en").Count() > 0)
          Native = kbd.Where(lang => lang.TwoLetterISOLanguageName.ToLower() != "en").First();
      }
      // The query is deferred. Every Count, First or ElementAt on it, including through Items,
      // reads the resource stream and sorts again. OrderBy is stable, so items of equal rank keep
      // their resource order.
      var source = (GetResourceNames() ?? new string[0]).Where(name => Regex.Match(name, re, RegexOptions.IgnoreCase).Success).Select(name => new LocaleItem(name)).
        OrderBy(item =>
        {
          // A lower rank sorts first. When Native equals UICulture, rank 1 covers both.
          if (item.CInfo.TwoLetterISOLanguageName == Native.TwoLetterISOLanguageName) return 1;  // 1st locale = Windows language, e.g., Georgian
          if (item.CInfo.TwoLetterISOLanguageName == UICulture.TwoLetterISOLanguageName) return 2;  // 2nd locale = Thread's UI Culture, e.g., English
          if (kbd.Where(lang => lang.TwoLetterISOLanguageName == item.CInfo.TwoLetterISOLanguageName).Count() > 0) return 3;  // 3rd = other locales, that come with Windows
          if (item.CInfo.TwoLetterISOLanguageName.ToLower() == "en") return 4;  // 4th English
          return 5; // Everything else
        });

      // Verify the source collection is not empty before updating the combo box
      if (source.Count() > 0)
      {
        _CurrentIndex = 0;
        ChangeCulture(source.First());
      }
      return source;
    }

    /// <summary>
    /// This runs on first use of Locale and switches the culture, so that first use must come after
    /// Application.Current exists. Static fields are set in written order, so _CurrentIndex below
    /// gets 0 after this runs.
    /// </summary>
    static IEnumerable<LocaleItem> _Items = LoadFromCurrentAssembly();

    public static IEnumerable<LocaleItem> Items
    {
      get { return _Items; }
    }

    static int _CurrentIndex = 0;

    public int ItemsIndex
    {
      get { return _CurrentIndex; }
      set
      {
        // Out-of-range values are ignored and raise no PropertyChanged.
        if (value >= 0 && value < _Items.Count())
        {
          _CurrentIndex = value;
          ChangeCulture(_Items.ElementAt(value));
          OnPropertyChanged("ItemsIndex"); // Not used by the binding, but allows to communicate the index from the outside
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }
  }
}
