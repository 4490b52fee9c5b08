/*
 * Checks the mod's effect on filling a party by driving the example's Program. The static
 * constructor loads the mod once for the whole class. Counts runs Fill and maps each troop's
 * StringId to its count. The assertions compare Values in stack order.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using HarmonyLib;
using TaleWorlds.CampaignSystem.Party;
using Xunit;

namespace UnlockPartyTemplateLimit.Tests
{
    // Each test fills a party through the example, with the mod loaded once as the game loads it.
    public class FillPartyStacksTests
    {
        private static readonly object Mod;

        static FillPartyStacksTests()
        {
            Mod = Program.LoadMod();
        }

        private static Dictionary<string, int> Counts(params string[] args)
        {
            return Program.Fill(args).MemberRoster.ToDictionary(troop => troop.Key.StringId, troop => troop.Value);
        }

        [Fact]
        public void LoadingTheModPatchesFillPartyStacks()
        {
            Assert.IsType<SubModule>(Mod);
            // After loading, MobileParty.FillPartyStacks must carry exactly one Harmony prefix.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(MobileParty), "FillPartyStacks")).Prefixes);
        }

        [Fact]
        public void BanditPartyFillsEveryStack()
        {
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Counts("bandit", "0.5", "-1", "a:1:1", "b:2:2", "c:3:3", "d:4:4", "e:5:5").Values);
            // A lone bandit stack gets its count of 3 at progress 0.
            Assert.Equal(new[] { 3 }, Counts("bandit", "0", "-1", "looter:3:3").Values);
        }

        [Fact]
        public void PartyWithoutLimitFillsEachStackByProgress()
        {
            // The expected counts fit MIN + PROGRESS × (MAX − MIN): a is 2 + 0.5 × 8 = 6, b is 0 +
            // 0.5 × 4 = 2, c is 1 and d is 0.5 × 6 = 3.
            Assert.Equal(new[] { 6, 2, 1, 3 }, Counts("lord", "0.5", "-1", "a:2:10", "b:0:4", "c:1:1", "d:0:6").Values);
        }

        [Fact]
        public void PartyWithLimitDrawsExactlyThatManyByWeight()
        {
            Assert.Equal(10, Counts("lord", "0", "10", "a:1:3", "b:2:2").Values.Sum());
            // Even though every MAX is 0, a limit of 5 still gives 5 troops, all under one id.
            Assert.Equal(new[] { 5 }, Counts("lord", "0", "5", "a:0:0", "b:0:0").Values);
            var garrison = Counts("garrison", "0", "10000", "archer:1:1:ranged", "foot:1:1", "rider:1:1:mounted");
            // Over 10000 draws, archers must be more than twice the foot troops and foot more than
            // 1.5 times the riders; on failure the message prints the counts.
            Assert.True(garrison["archer"] > 2 * garrison["foot"] && garrison["foot"] > 1.5 * garrison["rider"], string.Join(" ", garrison));
        }
    }
}
