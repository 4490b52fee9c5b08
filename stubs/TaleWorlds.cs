// Stand-in for the game's TaleWorlds assemblies: only what the mod, the example and the tests call.
using System;
using System.Collections.Generic;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()
        {
        }
    }
}

namespace TaleWorlds.Core
{
    public static class MBRandom
    {
        private static readonly Random Random = new Random();

        public static float RandomFloat => (float)Random.NextDouble();

        public static int RandomInt(int maxValue) => Random.Next(maxValue);

        public static int RoundRandomized(float f)
        {
            int floor = (int)Math.Floor(f);
            return (RandomFloat < f - floor) ? floor + 1 : floor;
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign
    {
        public static Campaign Current { get; set; }
        public float PlayerProgress { get; set; }
    }

    public class CharacterObject
    {
        public string StringId { get; set; }
        public bool IsRanged { get; set; }
        public bool IsMounted { get; set; }
    }
}

namespace TaleWorlds.CampaignSystem.Party
{
    public class PartyTemplateStack
    {
        public CharacterObject Character { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
    }

    public class PartyTemplateObject
    {
        public List<PartyTemplateStack> Stacks { get; } = new List<PartyTemplateStack>();
    }

    public class MobileParty
    {
        public bool IsBandit { get; set; }
        public bool IsGarrison { get; set; }
        public Dictionary<CharacterObject, int> MemberRoster { get; } = new Dictionary<CharacterObject, int>();

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront)
        {
            // insertAtFront is ignored in this stub, while the game's roster uses it to put the
            // troop first.
            MemberRoster.TryGetValue(element, out int count);
            MemberRoster[element] = count + numberToAdd;
        }

        // The game without the mod: only the first three stacks, each at its MinValue.
        public void FillPartyStacks(PartyTemplateObject pt, int troopNumberLimit = -1)
        {
            for (int i = 0; i < Math.Min(3, pt.Stacks.Count); i++)
            {
                AddElementToMemberRoster(pt.Stacks[i].Character, pt.Stacks[i].MinValue, false);
            }
        }
    }
}
