/*
 * A singleton that, when constructed, unloads and then reloads the weapon data, scene objects,
 * quests, sprites and diary system. Unloading shuts these down, then forces a full garbage
 * collection and waits for pending finalizers.
 */
using System;


public class InitializeScene : Singleton<InitializeScene>
{
    public bool IsMPPrepared;

    public InitializeScene()
    {
        LoadAllDataBases();
    }

    private void LoadAllDataBases()
    {
        UnloadAllDataBases();
        Weapon.Load();
        SceneObjectSystem.GetInstance();
        QuestSystem.GetInstance();
        SpritesCollection.GetInstance();
        Singleton<Diary.System>.GetInstance();
    }

    public void UnloadAllDataBases()
    {
        Weapon.Unload();
        SceneObjectSystem.ShutDown();
        SpritesCollection.ShutDown();
        Singleton<Diary.System>.ShutDown();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
