// Stand-in for the phone's Start tiles (Microsoft.Phone.Shell): created tiles are kept and reported to the host.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> Tiles = new List<ShellTile>();

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            // ActiveTiles starts empty in this stub. On the phone the app's primary tile is always
            // the first entry.
            get { return Tiles; }
        }

        public Uri NavigationUri { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            foreach (ShellTile tile in Tiles)
            {
                if (tile.NavigationUri.OriginalString == navigationUri.OriginalString)
                {
                    throw new InvalidOperationException("Tiles can only be created once for each unique NavigationUri.");
                }
            }
            Tiles.Add(new ShellTile(navigationUri));
            StandardTileData standard = initialData as StandardTileData;
            WindowsPhone.Phone.Report("ShellTile.Create " + navigationUri.OriginalString + " \"" + initialData.Title + "\" " + (standard != null ? standard.BackgroundImage.OriginalString : ""));
        }
    }
}
