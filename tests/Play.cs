using System;
using System.IO;
using System.Linq;
using Example;
using Landfall.TABS;
using Landfall.TABS.UnitPlacement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Every test starts the game afresh, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FourTeams.Tests
{
    /// <summary>Plays the game as the example does.</summary>
    internal static class Play
    {
        internal static string Capture(Action action)
        {
            StringWriter writer = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(writer);
            try { action(); } finally { Console.SetOut(old); }
            return writer.ToString();
        }

        /// <summary>Placement, with four teams enabled from the battle settings panel.</summary>
        internal static void FourTeams()
        {
            Session.Start();
            Session.Run("placement");
            Session.Run("panel open");
            Session.Run("click FourTeamsModeRow");
        }

        internal static Unit Place(float x, float z) { return UnitPlacementBrush().Place(x, z); }
        internal static UnitPlacementBrush UnitPlacementBrush() { return UnityEngine.Object.FindObjectsOfType<UnitPlacementBrush>().Single(); }
        internal static T Named<T>(string name) where T : Component { return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(c => c.name == name); }
        internal static string Label => Named<Button>("FourTeamsModeRow").GetComponentInChildren<TextMeshProUGUI>(true).text;
    }
}
