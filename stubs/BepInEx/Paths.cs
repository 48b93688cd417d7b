// Stand-in for the BepInEx mod loader: the folders it works in.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        private static string root;

        // The loader's folder: "BepInEx" under the working directory unless the host set another.
        public static string BepInExRootPath
        {
            get
            {
                if (root == null) root = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static string ConfigPath => Made(Path.Combine(BepInExRootPath, "config"));

        public static string PluginPath => Made(Path.Combine(BepInExRootPath, "plugins"));

        // Host's part: points the loader at another folder (created with config and plugins).
        public static void SetRoot(string rootPath)
        {
            root = Path.GetFullPath(rootPath);
            Directory.CreateDirectory(root);
            Made(Path.Combine(root, "config"));
            Made(Path.Combine(root, "plugins"));
        }

        private static string Made(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
