/*
 * Tests the Items and Inventory pages: search, category filters, spawning, favourites and per-item
 * max stacks. It also covers how Items.Load builds its sorted list from the item database, the
 * Carry.MaxFor rule and the carry-more switch. The constants are the item ids used by the test
 * world. Tests that change Settings or Carry values put them back at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Sons.Items.Core;
using TheForest.Utils;
using Xunit;

namespace NebulaMenu.Tests;

public class ItemsTests
{
    private const int Rope = 403, EnergyBar = 434, Arrows = 507;

    [Fact]
    public void ItemsPage_SearchCategorySpawnFavouriteAndOwnMax()
    {
        World.Load();
        // Favourites are cleared so the Favourites filter later shows only what this test marks.
        Settings.Favourites.Value = "";
        World.Open("Items");
        World.Click("All");
        World.Click("Search items...");
        World.Run("type rop");
        Assert.True(World.Shows("Rope") && !World.Shows("Bow"));
        World.Click("Rope");
        World.Click("1");
        World.Run("type 2");
        World.Click("Spawn");
        Assert.Equal(14, LocalPlayer.Inventory.AmountOf(Rope));
        World.Click("☆ Favourite");
        World.Click("+");
        World.Run("wait 0.1");
        // The "+" button raises Rope's own max by one, from 20 to 21. "Use normal" puts the game's
        // 20 back.
        Assert.Equal(21, ItemDatabaseManager.ItemById(Rope)._maxAmount);
        World.Click("Use normal");
        World.Run("wait 0.1");
        Assert.Equal(20, ItemDatabaseManager.ItemById(Rope)._maxAmount);
        World.Click("rop");
        World.Run("key Backspace"); World.Run("key Backspace"); World.Run("key Backspace");
        World.Click("Favourites");
        Assert.True(World.Shows("Rope") && !World.Shows("Energy Bar"));
        World.Click("Food");
        Assert.True(World.Shows("Energy Bar") && !World.Shows("Rope  "));
    }

    [Fact]
    public void Load_TitlesCategoriesAndOrder_OnlyOnceTheDatabaseIsThere()
    {
        World.Load();
        World.Run("title");
        // With the list cleared, Load returns false at the title and true once a world has loaded
        // the database.
        Items.List.Clear();
        Assert.False(Items.Load());
        World.Run("load 1");
        Assert.True(Items.Load());
        var by = Items.List.ToDictionary(e => e.Title);
        Assert.Equal(new[] { "Crafting", "Food", "Weapons", "Clothes", "Ammo", "Other" },
            new[] { "Rope", "Energy Bar", "Bow", "Hide Armour", "Arrows", "Radio" }.Select(t => by[t].Cat));
        // No UI title: the name made readable.
        Assert.Equal(576, by["Plank quarter"].Id);
        Assert.Equal("energy bar", by["Energy Bar"].Lower);
        // Titles are sorted case-insensitively.
        Assert.Equal(Items.List.Select(e => e.Title).OrderBy(t => t, System.StringComparer.OrdinalIgnoreCase), Items.List.Select(e => e.Title));
        // The bits 4 | 8, which is 12, are taken as Food.
        Assert.Equal("Food", Items.Category(4 | 8));
        // Spaced splits camel case and underscores into words and lowers all but the first letter.
        // Digits become their own word.
        Assert.Equal("Fingers male", Items.Spaced("FingersMale"));
        Assert.Equal("Big rock 2", Items.Spaced("big_rock_2"));
    }

    [Fact]
    public void CarryRule_OwnValueThenCategoryMultiplierWhileOn()
    {
        var cats = new[] { "Crafting" };
        var own = new Dictionary<int, int> { [1] = 7 };
        // Id 1's own value 7 wins even with the switch off. Id 2 in a listed category with the
        // switch on gets 20 × 5 = 100. An unlisted category or the switch off leaves 20. A game
        // max of 1 stays 1, even over id 1's own 7.
        Assert.Equal(7, Carry.MaxFor(1, 20, "Food", false, 5, cats, own));
        Assert.Equal(100, Carry.MaxFor(2, 20, "Crafting", true, 5, cats, own));
        Assert.Equal(20, Carry.MaxFor(2, 20, "Food", true, 5, cats, own));
        Assert.Equal(20, Carry.MaxFor(2, 20, "Crafting", false, 5, cats, own));
        Assert.Equal(1, Carry.MaxFor(1, 1, "Crafting", true, 5, cats, own));
    }

    [Fact]
    public void InventoryPage_CarryMoreSwitchMultiplierAndCategories()
    {
        World.Load();
        // With Mult at 0 the three listed categories double: Rope 20 to 40, Arrows 40 to 80,
        // Energy Bar 10 to 20.
        Carry.Mult.Value = 0;
        Carry.Cats.Value = "Food,Crafting,Ammo";
        World.Open("Inventory");
        World.Click("Carry more");
        World.Run("wait 0.1");
        Assert.Equal((40, 80, 20), (ItemDatabaseManager.ItemById(Rope)._maxAmount, ItemDatabaseManager.ItemById(Arrows)._maxAmount, ItemDatabaseManager.ItemById(EnergyBar)._maxAmount));
        World.Click("×5");
        World.Click("Food");
        World.Click("Crafting");
        World.Run("wait 0.1");
        // After ×5 and clicking Food and Crafting out of the list, only Ammo is raised: Arrows 40
        // × 5 = 200, and the others are back at 20 and 10.
        Assert.Equal((20, 200, 10), (ItemDatabaseManager.ItemById(Rope)._maxAmount, ItemDatabaseManager.ItemById(Arrows)._maxAmount, ItemDatabaseManager.ItemById(EnergyBar)._maxAmount));
        World.Click("Carry more");
        World.Run("wait 0.1");
        // Switching Carry more off puts the game's maxima back.
        Assert.Equal((40, 10), (ItemDatabaseManager.ItemById(Arrows)._maxAmount, ItemDatabaseManager.ItemById(EnergyBar)._maxAmount));
        Carry.Mult.Value = 0;
        Carry.Cats.Value = "Food,Crafting,Ammo";
    }
}
