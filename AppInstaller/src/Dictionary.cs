using System.Windows;

namespace AppInstaller
{
  /// <summary>
  /// The current language dictionary, under the name Index reads it by; it is App.languageDictionary.
  /// </summary>
  public static class Dictionary
  {
    public static ResourceDictionary LanguageDictionary => App.languageDictionary;
  }
}
