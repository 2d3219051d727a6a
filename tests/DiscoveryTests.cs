/*
 * Checks win-condition discovery against PartialMod.dll, an assembly that loads only in part.
 * After that assembly is loaded from the partial folder, the finder must still return
 * HoldTheHillWinCondition and KillAllWinCondition, log exactly one partial-load warning naming it,
 * and pass over it in silence on a later search.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dorberel.FourTeams;
using Example;
using Landfall.TABS.WinConditions;
using Xunit;

namespace FourTeams.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void PartlyLoadingModKeepsItsReadableWinConditionsAndWarnsOnce()
        {
            Session.Start();
            Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "partial", "PartialMod.dll"));
            string[] found = null;
            string log = Play.Capture(() => found = WinConditionFinder.FindWinConditions().Select(t => t.Name).ToArray());
            Assert.Contains("HoldTheHillWinCondition", found);
            Assert.Contains("KillAllWinCondition", found);
            Assert.Single(Regex.Matches(log, @"\[Warning:Four Teams\] Partially unloadable assembly: PartialMod,"));
            // Only a fresh capture of a second search is checked, so this passes only if an
            // assembly is never reported twice.
            Assert.DoesNotContain("PartialMod,", Play.Capture(() => WinConditionFinder.FindWinConditions()));
        }

        [Fact]
        public void LoadTypesReturnsAWholeAssemblyAsIs()
        {
            Assert.Equal(typeof(Plugin).Assembly.GetTypes(), SafeDiscovery.LoadTypes(typeof(Plugin).Assembly));
        }
    }
}
