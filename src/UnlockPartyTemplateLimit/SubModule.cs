/*
 * Replaces the game's MobileParty.FillPartyStacks with a Harmony prefix that fills a party's
 * member roster from its template. SubModule applies the patches when the module loads. Bandit
 * parties get a randomized count for each template stack, scaled by player progress. Other parties
 * either get a fixed count per stack when no limit is given, or draw single troops by weight until
 * the limit is reached. The prefix returns false, so the game's own method is skipped.
 */
using HarmonyLib;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace UnlockPartyTemplateLimit
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            var harmony = new Harmony("XXFillPartyStacks");
            // PatchAll scans this assembly for [HarmonyPatch] classes, which is how
            // FillPartyStacksPatch gets applied.
            harmony.PatchAll();
        }
    }

    public class XXFillPartyStacks
    {
        [HarmonyPatch(typeof(MobileParty))]
        [HarmonyPatch("FillPartyStacks")]
        public class FillPartyStacksPatch
        {
            [HarmonyPrefix]
            public static bool Prefix(PartyTemplateObject pt, MobileParty __instance, int troopNumberLimit = -1)
            {
                if (__instance.IsBandit)
                {
                    float progress = Campaign.Current.PlayerProgress;
                    // num grows with progress: it is 0.4 at progress 0 and 1.2 at progress 1.
                    float num = 0.4f + 0.8f * progress;
                    int num2 = MBRandom.RandomInt(2);
                    // A coin flip picks the party size. On 0, num4 falls in 0.2 up to 1.0. On 1,
                    // num4 is 1 plus four times the product of three random floats, so it falls in
                    // 1 up to 5 but leans toward 1.
                    float num3 = (num2 == 0) ? MBRandom.RandomFloat : (MBRandom.RandomFloat * MBRandom.RandomFloat * MBRandom.RandomFloat * 4f);
                    float num4 = (num2 == 0) ? (num3 * 0.8f + 0.2f) : (1f + num3);
                    float num5 = MBRandom.RandomFloat;
                    float num6 = MBRandom.RandomFloat;
                    float num7 = MBRandom.RandomFloat;
                    // For example, with Min 2, Max 10, num 0.8, num4 1.5 and num5 0.5, this gives
                    // 2 + 0.8*1.5*0.5*8 = 6.8, which RoundRandomized turns into 6 or 7. Since
                    // num*num4 can exceed 1, counts can go past MaxValue.
                    float num8 = (pt.Stacks.Count > 0) ? (pt.Stacks[0].MinValue + num * num4 * num5 * (pt.Stacks[0].MaxValue - pt.Stacks[0].MinValue)) : 0f;
                    float num9 = (pt.Stacks.Count > 1) ? (pt.Stacks[1].MinValue + num * num4 * num6 * (pt.Stacks[1].MaxValue - pt.Stacks[1].MinValue)) : 0f;
                    float num10 = (pt.Stacks.Count > 2) ? (pt.Stacks[2].MinValue + num * num4 * num7 * (pt.Stacks[2].MaxValue - pt.Stacks[2].MinValue)) : 0f;
                    __instance.AddElementToMemberRoster(pt.Stacks[0].Character, MBRandom.RoundRandomized(num8), false);
                    if (pt.Stacks.Count > 1)
                    {
                        __instance.AddElementToMemberRoster(pt.Stacks[1].Character, MBRandom.RoundRandomized(num9), false);
                    }
                    if (pt.Stacks.Count > 2)
                    {
                        __instance.AddElementToMemberRoster(pt.Stacks[2].Character, MBRandom.RoundRandomized(num10), false);
                    }
                    try
                    {
                        if (pt.Stacks.Count > 3)
                        {
                            for (int i = 3; i < pt.Stacks.Count; i++)
                            {
                                // Stacks after the third reuse num5, so they share the first
                                // stack's random fraction.
                                float num11 = pt.Stacks[i].MinValue + num * num4 * num5 * (pt.Stacks[i].MaxValue - pt.Stacks[i].MinValue);
                                __instance.AddElementToMemberRoster(pt.Stacks[i].Character, MBRandom.RoundRandomized(num11), false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // The default negative limit fills every stack deterministically. For example,
                    // at progress 0.5 with Min 4 and Max 10, (int)(0.5*6) + 4 gives 7. The loop
                    // below then does nothing.
                    if (troopNumberLimit < 0)
                    {
                        float progress = Campaign.Current.PlayerProgress;
                        for (int j = 0; j < pt.Stacks.Count; j++)
                        {
                            int elementNumber = (int)(progress * (pt.Stacks[j].MaxValue - pt.Stacks[j].MinValue)) + pt.Stacks[j].MinValue;
                            CharacterObject character = pt.Stacks[j].Character;
                            __instance.AddElementToMemberRoster(character, elementNumber, false);
                        }
                    }

                    // Each pass adds one troop. A stack's weight is its Min/Max midpoint times 6
                    // for ranged garrison troops, 2 for other unmounted garrison troops, and 1
                    // otherwise.
                    for (int k = 0; k < troopNumberLimit; k++)
                    {
                        int num12 = -1;
                        float totalWeight = 0f;
                        for (int l = 0; l < pt.Stacks.Count; l++)
                        {
                            totalWeight += ((__instance.IsGarrison && pt.Stacks[l].Character.IsRanged) ? 6f : ((__instance.IsGarrison && !pt.Stacks[l].Character.IsMounted) ? 2f : 1f)) * ((pt.Stacks[l].MaxValue + pt.Stacks[l].MinValue) / 2f);
                        }
                        float randomWeight = MBRandom.RandomFloat * totalWeight;
                        for (int m = 0; m < pt.Stacks.Count; m++)
                        {
                            randomWeight -= ((__instance.IsGarrison && pt.Stacks[m].Character.IsRanged) ? 6f : ((__instance.IsGarrison && !pt.Stacks[m].Character.IsMounted) ? 2f : 1f)) * ((pt.Stacks[m].MaxValue + pt.Stacks[m].MinValue) / 2f);
                            // The running subtraction acts as a roulette wheel: the stack whose
                            // weight pushes the remainder below zero is chosen.
                            if (randomWeight < 0f)
                            {
                                num12 = m;
                                break;
                            }
                        }
                        // If nothing was chosen, for example when all weights are zero, the first
                        // stack is used.
                        if (num12 < 0)
                        {
                            num12 = 0;
                        }
                        CharacterObject item = pt.Stacks[num12].Character;
                        __instance.AddElementToMemberRoster(item, 1, false);
                    }
                }
                return false;
            }
        }
    }
}
