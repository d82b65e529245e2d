/*
 * Loads text data in two ways: as a TextAsset from the "bindata" asset bundle, or by reading a
 * file into a string, which gives an empty string and logs an error when the path is missing.
 */
namespace DB
{
    using Core;
    using UnityEngine;

    public static class DBFileHelper
    {
        public static TextAsset TestLoadFromAB(string prefabName)
        {
            return MenusABM.Get().LoadAsset<TextAsset>("bindata", prefabName);
        }
        public static string LoadFromJSON(string path)
        {
            string content = string.Empty;
            if (System.IO.File.Exists(path))
            {
                content = System.IO.File.ReadAllText(path);
            }
            else 
            {
                Debug.LogError("path does not exist: " + path);
            }
            return content;
        }
    }
}
