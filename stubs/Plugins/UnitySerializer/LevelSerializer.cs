// Stand-in for Unity Serializer's LevelSerializer: saves the loaded level's name and each scene object's name,
// active flag and local position to a JSON file, and loads such a file by loading its level and putting those
// values back on the objects of the same names. Paths are relative to Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class LevelSerializer
{
    public static string PlayerName = string.Empty;

    private static System.Action<string> s_restore;

    private class SavedObject
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    private class SavedLevel
    {
        public string Level { get; set; }
        public List<SavedObject> Objects { get; set; }
    }

    public static void SerializeLevelToFile(string relativePath)
    {
        SavedLevel level = new SavedLevel { Level = Application.loadedLevelName, Objects = new List<SavedObject>() };
        foreach (GameObject go in SceneObjects())
        {
            Vector3 p = go.transform.localPosition;
            level.Objects.Add(new SavedObject { Name = go.name, Active = go.activeSelf, X = p.x, Y = p.y, Z = p.z });
        }
        string path = FullPath(relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonSerializer.Serialize(level));
    }

    public static void LoadSavedLevelFromFile(string relativePath)
    {
        SavedLevel level = JsonSerializer.Deserialize<SavedLevel>(File.ReadAllText(FullPath(relativePath)));

        // Only the next scene load is this one's; a later request replaces this one.
        if (s_restore != null)
            EngineHost.SceneLoaded -= s_restore;
        s_restore = loadedName =>
        {
            EngineHost.SceneLoaded -= s_restore;
            s_restore = null;
            if (loadedName == level.Level)
                Restore(level);
        };
        EngineHost.SceneLoaded += s_restore;
        Application.LoadLevel(level.Level);
    }

    // The n-th saved object of a name goes back onto the n-th live scene object of that name.
    private static void Restore(SavedLevel level)
    {
        List<GameObject> live = new List<GameObject>(SceneObjects());
        foreach (SavedObject saved in level.Objects)
        {
            GameObject go = live.Find(o => o.name == saved.Name);
            if (go == null)
                continue;
            live.Remove(go);
            go.transform.localPosition = new Vector3(saved.X, saved.Y, saved.Z);
            go.SetActive(saved.Active);
        }
    }

    private static string FullPath(string relativePath)
    {
        return Path.Combine(Application.persistentDataPath, relativePath);
    }

    // The objects of the loaded scene: those not kept across loads by DontDestroyOnLoad.
    private static IEnumerable<GameObject> SceneObjects()
    {
        foreach (GameObject go in EngineHost.Objects)
            if (!go.IsPersistent)
                yield return go;
    }
}
