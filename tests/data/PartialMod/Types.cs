/*
 * Test data: a subclass of PartialBase.BaseThing and an empty win condition.
 */
namespace PartialMod
{
    public class BrokenThing : PartialBase.BaseThing { }
    public sealed class HoldTheHillWinCondition : Landfall.TABS.WinConditions.WinCondition { }
}
