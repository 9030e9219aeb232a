// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, which MonoGame lacks: folders under the user's data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>A real folder where a player's (or the game's) files are kept.</summary>
    public class StorageContainer
    {
        public string Path { get; private set; }

        /// <summary>Opens (creating it if needed) the folder of the given name under the data root.</summary>
        internal StorageContainer(string name)
        {
            Path = System.IO.Path.Combine(DataRoot, name);
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// The data root: the folder named by the BATTLEHAVOC_DATA environment variable, else a folder
        /// named after the game under the user's local data folder.
        /// </summary>
        internal static string DataRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("BATTLEHAVOC_DATA");
                if (string.IsNullOrEmpty(root))
                    root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        DreamscapeEngine.Settings.Environment.GameName ?? "DreamscapeGame");
                return root;
            }
        }
    }
}
