/*
 * Clicks each menu page by name and checks that its uppercase title is drawn right of x 700, then
 * that Teleport, opened from the title, asks for a save.
 */
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class ExampleTests
{
    [Fact]
    public void TheOpenKeyShowsTheMenu_AndEveryPageIsReachedByClickingIt()
    {
        World.Load();
        World.Run("key Insert");
        Assert.Contains("label  NEBULA", World.Run("screen"));
        for (int i = 0; i < Menu.PageCount; i++)
        {
            World.Click(Menu.PageName(i));
            Assert.Contains(StandIn.Drawn, d => d.Text == Menu.PageName(i).ToUpper() && d.Rect.x > 700);
        }
        World.Run("key Insert");
        World.Run("title");
        World.Open("Teleport");
        Assert.True(World.Shows("Load a save first."));
        World.Run("key Insert");
    }
}
