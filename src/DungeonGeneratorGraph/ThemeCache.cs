/*
 * Holds a cache path and a Theme, creating a new in-memory Theme on demand.
 */
using UnityEngine;

namespace DungeonGeneratorGraph
{
    public class ThemeCache
    {
        public Theme theme;
        public string cachePath;

        public ThemeCache(string CachePath)
        {
            cachePath = CachePath;
        }

        /// <summary>
        /// Creates a theme only when none is set, whereas NewTheme always replaces the current one.
        /// </summary>
        public void AssureTheme()
        {
            if (theme == null)
            {
                NewTheme();
            }
        }

        public void NewTheme()
        {
            theme = ScriptableObject.CreateInstance<Theme>();
        }

        public void SetupCacheEvents()
        {
        }

        public void ClearCacheEvents()
        {
        }
    }
}
