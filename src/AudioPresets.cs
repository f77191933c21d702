/*
 * Maps scene names to music track names and holds the string keys for tracks, a sound effect and
 * scenes. Unknown scenes fall back to the main theme. The mapping is static, so a change made
 * through SetMusicForScene is seen by every later lookup.
 */
using UnityEngine;

public static class AudioPresets
{
    public static class SceneMusicMapping
    {
        /// <summary>
        /// Keys must match the SceneNames strings exactly, because the default comparer is
        /// case-sensitive.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> SceneToMusicMap = 
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "Main_menu", Music.MenuTheme },
                { "LevelSelectScene", Music.MainTheme },
                { "GameScene", Music.PlantSelectionTheme }
            };

        public static string GetMusicForScene(string sceneName)
        {
            if (SceneToMusicMap.TryGetValue(sceneName, out string musicName))
            {
                return musicName;
            }
            return Music.MainTheme;
        }

        public static void SetMusicForScene(string sceneName, string musicName)
        {
            // Adds or replaces an entry; a null sceneName throws ArgumentNullException.
            SceneToMusicMap[sceneName] = musicName;
        }
    }

    public static class Music
    {
        public const string MainTheme = "MainTheme";
        public const string MenuTheme = "MenuTheme";
        public const string Grasswalk = "Grasswalk";
        public const string PlantSelectionTheme = "Chooseyourseeds";
    }

    public static class SFX
    {
        public const string ButtonClick = "ButtonClick";
    }

    public static class SceneNames
    {
        public const string MainMenu = "Main_menu";
        public const string LevelSelection = "LevelSelectScene";
        public const string GameScene = "GameScene";
    }
}
