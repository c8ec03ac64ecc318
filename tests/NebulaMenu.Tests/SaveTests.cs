/*
 * Tests for saving: "Save now" and F6 write SaveData.json and a backup, autosave waits while
 * enemies are near, a reminder fires after 20 minutes, backups are restored from the title screen
 * and pruned to five per save, and a multiplayer client is refused. Time passes in frames of
 * StandIn.Step seconds, 1/30 by default, and Pass makes one long frame.
 */
using System.IO;
using System.Linq;
using Sons.Save;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class SaveTests
{
    /// <summary>
    /// The save file of the save currently loaded, since SaveFolder follows it.
    /// </summary>
    private static string Data => Path.Combine(SaveMgr.SaveFolder, "SaveData.json");

    /// <summary>One frame that lasts that many seconds.</summary>
    private static void Pass(float seconds)
    {
        StandIn.Step = seconds;
        StandIn.Frame();
        // Step goes back to 1/30 so later waits run at the usual frame length.
        StandIn.Step = 1f / 30f;
    }

    [Fact]
    public void SaveNow_WritesTheSaveAndABackup()
    {
        World.Load(3);
        World.Open("Save");
        World.Click("Save now");
        Assert.True(File.Exists(Data));
        Assert.True(World.Shows("Saved") && World.Shows("saved "));
        // The backup listed for save "3" must hold its own SaveData.json.
        Assert.Contains(SaveMgr.Backups(), b => b.save == "3" && File.Exists(Path.Combine(b.path, "SaveData.json")));
    }

    [Fact]
    public void SaveKey_SavesOutsideTheMenuOnly()
    {
        World.Load(4);
        World.Open("Save");
        // F6 is ignored while the menu is open, so nothing is written until Insert closes it.
        World.Run("key F6");
        Assert.False(File.Exists(Data));
        World.Run("key Insert");
        World.Run("key F6");
        Assert.True(File.Exists(Data));
        Assert.True(World.Shows("Saved ✓"));
    }

    [Fact]
    public void Autosave_WaitsWhileEnemiesAreNear_ThenSaves()
    {
        World.Load(5);
        // A single frame of just over ten minutes reaches autosave while enemies are near, so it
        // only waits and writes nothing; once the player is 200 m away it saves within 5.1 s.
        Pass(601);
        Assert.Equal("autosave waiting: enemies nearby", SaveMgr.Status);
        Assert.False(File.Exists(Data));
        PlayerTeleportUtil.GotoPosition(new Vector3(0, 0, -200));
        World.Run("wait 5.1");
        Assert.StartsWith("autosaved", SaveMgr.Status);
        Assert.True(File.Exists(Data));
    }

    [Fact]
    public void Reminder_AfterTwentyMinutesWithoutSaving()
    {
        World.Load();
        World.Open("Save");
        World.Click("Autosave");
        World.Click("Remind me if not saved for 20 min");
        World.Run("key Insert");
        // 1260 s is 21 minutes with autosave off and the reminder on, which gives the "21 min"
        // line naming F6.
        Pass(1260);
        Assert.True(World.Shows("Not saved for 21 min · F6 to save"));
        SaveMgr.Auto.Value = true;
        SaveMgr.Remind.Value = false;
    }

    [Fact]
    public void Restore_TwoClicksOnTheTitle_PutsTheBackupBackAndKeepsTheCurrentFiles_NeedsTheSaveFolder()
    {
        World.Load(6);
        World.Run("key F6");
        string saved = File.ReadAllText(Data);
        File.WriteAllText(Data, "changed");
        File.WriteAllText(Path.Combine(SaveMgr.SaveFolder, "junk.txt"), "");
        World.Run("title");
        World.Open("Save");
        // The backup row is found by its drawn text ending in "save 6".
        string row = StandIn.Drawn.First(d => d.Text.EndsWith("save 6")).Text;
        // The first click only arms the row, so the file still says "changed"; the second click,
        // on "Sure? click", restores it.
        World.ClickRow(row, "Restore");
        Assert.Equal("changed", File.ReadAllText(Data));
        World.ClickRow(row, "Sure? click");
        Assert.Equal(saved, File.ReadAllText(Data));
        // Files present before the restore, junk.txt among them, leave the save folder but are
        // kept in a single folder under "6-before-restore".
        Assert.False(File.Exists(Path.Combine(SaveMgr.SaveFolder, "junk.txt")));
        Assert.True(World.Shows("Restored. Load the save now."));
        var kept = Directory.GetDirectories(Path.Combine(SaveMgr.BackupDir, "6-before-restore")).Single();
        Assert.True(File.Exists(Path.Combine(kept, "junk.txt")));
        // A save id with no save folder is refused with a message instead of a restore.
        Assert.Equal("save folder not found", SaveMgr.Restore("404", kept));
        World.Run("key Insert");
    }

    [Fact]
    public void Backup_PrunesToTheNewestFivePerSave()
    {
        World.Load(9);
        Directory.CreateDirectory(SaveMgr.SaveFolder);
        File.WriteAllText(Data, "{}");
        string dir = Path.Combine(SaveMgr.BackupDir, "9");
        // Six dated backups from the 1st to the 6th plus the new one make seven; pruning keeps
        // five, so the 1st and 2nd go, the 3rd sorts first, and the new one sorts last and holds
        // SaveData.json.
        for (int i = 1; i <= 6; i++) Directory.CreateDirectory(Path.Combine(dir, $"2000-01-0{i}_00-00-00"));
        SaveMgr.Backup("9");
        var left = Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n).ToList();
        Assert.Equal(5, left.Count);
        Assert.Equal("2000-01-03_00-00-00", left[0]);
        Assert.True(File.Exists(Path.Combine(dir, left[4], "SaveData.json")));
    }

    [Fact]
    public void SaveNow_KeepsTheLoadedWorldsOwnName_AndRefusesAClient()
    {
        World.Load(12);
        World.Run("key F6");
        World.Load(11);
        Directory.CreateDirectory(SaveMgr.SaveFolder);
        // A ".name" file already in save 11's folder names that world, and saving must keep it as
        // the only ".name" file.
        File.WriteAllText(Path.Combine(SaveMgr.SaveFolder, "Lake_House_09_15_00.name"), "");
        World.Run("key F6");
        Assert.StartsWith("Lake_House", Path.GetFileName(Directory.GetFiles(SaveMgr.SaveFolder, "*.name").Single()));
        SaveMgr.SaveType = SaveGameType.MultiplayerClient;
        // A client's save returns false with a toast; the type is set back to single player
        // afterwards.
        Assert.False(SaveMgr.SaveNow(false));
        Assert.Equal("Only the host can save", Hud.ToastText);
        SaveMgr.SaveType = SaveGameType.SinglePlayer;
    }
}
