using System.Collections.Generic;
using System.IO;

namespace Owlboy.Dialogs.EventsEditor {
  /// <summary>
  /// Keeps the events editor's recent event names in a text file, one name a line, newest first.
  /// </summary>
  public static class ConfigIO {
    private const string RecentEventsFile = "Content\\recentEvents.txt";

    /// <summary>
    /// An empty list when the file doesn't exist yet.
    /// </summary>
    public static LinkedList<string> GetRecentEventsList() {
      var list = new LinkedList<string>();
      if ( FileExt.Exists( RecentEventsFile ) ) {
        foreach ( var line in FileExt.ReadAllLines( RecentEventsFile ) ) {
          if ( line.Length > 0 ) {
            list.AddLast( line );
          }
        }
      }
      return list;
    }

    /// <summary>
    /// The name is a Windows path, which FileExt reads on every system; so is its folder here.
    /// </summary>
    public static void SaveRecentEvents( string fileName, LinkedList<string> recentEvents ) {
      string folder = Path.GetDirectoryName( fileName.Replace( '\\', '/' ) );
      if ( !string.IsNullOrEmpty( folder ) ) {
        Directory.CreateDirectory( folder );
      }
      FileExt.WriteAllLines( fileName, recentEvents );
    }
  }
}
