using System.Collections.Generic;

namespace Pelrimex.UI.StoryMenu
{
    /// <summary>
    /// One world's progress as the menus show it, built by GlobalManager.GetMenuWorldData.
    /// </summary>
    public class MenuWorldData
    {
        public int World;
        public int TotalLevels;
        public int LevelsCleared;
        public int StarsCollected;
        /// <summary>
        /// One entry per unlocked level, 0 for a level not yet cleared.
        /// </summary>
        public List<int> UnlockedLevelsStars = new List<int>();
        public List<int> StoryLevelsSeen;
        public bool Nudged;
    }
}
