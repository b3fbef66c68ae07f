using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Pelrimex {
    /// <summary>
    /// Reads and writes the save as JSON in one file under Application.persistentDataPath.
    /// </summary>
    public static class SaveDataLoader {
        public static string GetNativeSaveLocation() {
            return Path.Combine(Application.persistentDataPath, "save.json");
        }

        /// <summary>
        /// Returns null when there is no save file yet.
        /// </summary>
        public static SaveManager.SaveData Load() {
            var path = GetNativeSaveLocation();
            return File.Exists(path) ? JsonConvert.DeserializeObject<SaveManager.SaveData>(File.ReadAllText(path)) : null;
        }

        public static void Save(SaveManager.SaveData data) {
            var path = GetNativeSaveLocation();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }
}
