/*
 * Tests for the Teleport page. Saved spots live in Settings.Spots as "name;x;y;z" entries joined
 * by "|", and quick rows go back to the last position or to a companion. Load drops malformed
 * entries, and Save writes numbers the same whatever the locale. Each test empties Spots at its
 * end.
 */
using System.Globalization;
using System.Linq;
using Sons.Ai.Vail;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class TeleportTests
{
    private static Vector3 Me => LocalPlayer.Transform.position;

    [Fact]
    public void SaveThisSpot_ThenGoThere_AndBackToWhereIWas()
    {
        World.Load();
        // Starting empty, the first saved spot is named "Spot 1" and stored with its whole-number
        // coordinates.
        Settings.Spots.Value = "";
        PlayerTeleportUtil.GotoPosition(new Vector3(5, 0, 7));
        World.Open("Teleport");
        World.Click("+ Save this spot");
        Assert.Equal("Spot 1;5;0;7", Settings.Spots.Value);
        World.Run("key Insert");
        PlayerTeleportUtil.GotoPosition(Vector3.zero);
        World.Open("Teleport");
        World.ClickRow("Spot 1", "Go ›");
        Assert.Equal(new Vector3(5, 0, 7), Me);
        Assert.False(Menu.IsOpen);
        World.Open("Teleport");
        World.ClickRow("Back to where I was", "Go ›");
        Assert.Equal(Vector3.zero, Me);
        Settings.Spots.Value = "";
    }

    [Fact]
    public void Spots_RenameWithoutSeparators_AndDelete()
    {
        World.Load();
        Settings.Spots.Value = "Camp;1;0;1|Lake;2;0;2";
        World.Open("Teleport");
        World.ClickRow("Camp", "Rename");
        // The typed ";" and "|" would break the format and are dropped, so only "x" is added to
        // the name.
        World.Run("type ;x|");
        World.Run("key Return");
        Assert.Equal("Campx;1;0;1|Lake;2;0;2", Settings.Spots.Value);
        World.ClickRow("Lake", "✕");
        Assert.Equal("Campx;1;0;1", Settings.Spots.Value);
        Assert.True(World.Shows("Spot removed"));
        Settings.Spots.Value = "";
    }

    [Fact]
    public void ToKelvin_LandsInFrontOfHim()
    {
        World.Load();
        var k = Helpers.Find(VailActorTypeId.Kelvin).First().transform;
        World.Open("Teleport");
        World.ClickRow("To Kelvin", "Go ›");
        // The player lands 1.5 m from him, and a dot product above 1.49 puts that almost straight
        // along his forward.
        Assert.Equal(1.5f, Vector3.Distance(Me, k.position), 3);
        Assert.True(Vector3.Dot(Me - k.position, k.forward) > 1.49f);
        Assert.False(Menu.IsOpen);
    }

    [Fact]
    public void QuickRowsThatCannotGo_SayWhyAndStayOpen()
    {
        World.Load();
        Teleport.Back = null;
        // With no back position and every Virginia dead, each row shows its reason, the menu stays
        // open and the player does not move.
        foreach (var v in Helpers.Find(VailActorTypeId.Virginia)) v._isDead = true;
        World.Open("Teleport");
        World.ClickRow("Back to where I was", "Go ›");
        Assert.True(World.Shows("Nowhere yet"));
        World.ClickRow("To Virginia", "Go ›");
        Assert.True(World.Shows("Virginia not found nearby"));
        Assert.True(Menu.IsOpen);
        Assert.Equal(Vector3.zero, Me);
    }

    [Fact]
    public void SpotFormat_DropsMalformedEntries_StripsSeparators_WhateverTheLocale()
    {
        World.Start();
        var culture = CultureInfo.CurrentCulture;
        // German formatting uses a decimal comma, so "1.5" parsing correctly and 0.25 writing with
        // a dot proves both sides are culture-independent.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // Only A is valid: "||" is an empty entry, B has a non-number, C has three parts and D has
        // five.
        Settings.Spots.Value = "A;1.5;-2;3||B;x;0;0|C;1;2|D;1;2;3;4";
        var list = Teleport.Load();
        Assert.Equal(("A", new Vector3(1.5f, -2, 3)), (list.Single().Name, list.Single().Pos));
        // The separators in the name are stripped on save, so it is written as "Camp".
        list.Add(new Spot { Name = "Ca|m;p", Pos = new Vector3(0.25f, 0, -1) });
        Teleport.Save(list);
        CultureInfo.CurrentCulture = culture;
        Assert.Equal("A;1.5;-2;3|Camp;0.25;0;-1", Settings.Spots.Value);
        Assert.Equal(2, Teleport.Load().Count);
        Settings.Spots.Value = "";
    }
}
