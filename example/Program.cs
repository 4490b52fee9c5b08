/*
 * Plays the game's part for a mod: it reads SubModule.xml beside the executable, loads the DLL it
 * names, creates the named submodule class and calls its OnSubModuleLoad, then builds a party
 * template from the arguments and fills a MobileParty with it. LoadMod has to run before Fill so
 * that whatever the mod sets up at load is in place when FillPartyStacks runs. Main prints each
 * roster entry as "id: count".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;

namespace Example
{
    // Does the game's part: loads the mod as its SubModule.xml says, then fills one party.
    // Arguments: KIND PROGRESS LIMIT TROOP:MIN:MAX[:ranged][:mounted]...
    public static class Program
    {
        public static object LoadMod()
        {
            var subModule = XElement.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Element("SubModules").Element("SubModule");
            // DLLName is resolved against the executable's folder, so the DLL must sit beside it.
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
            // With throwOnError set to true, GetType throws if the class is not in that assembly,
            // instead of returning null.
            var mod = Activator.CreateInstance(assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value, true));
            // OnSubModuleLoad is protected in MBSubModuleBase, which is why the lookup asks for
            // NonPublic.
            mod.GetType().GetMethod("OnSubModuleLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mod, null);
            return mod;
        }

        public static MobileParty Fill(params string[] args)
        {
            // Each call replaces the static Campaign.Current; the invariant culture makes "0.5"
            // parse the same under any locale.
            Campaign.Current = new Campaign { PlayerProgress = float.Parse(args[1], CultureInfo.InvariantCulture) };
            var template = new PartyTemplateObject();
            // For example, "archer:1:1:ranged" splits into archer, 1, 1 and ranged; Contains
            // matches whole parts, so the flags may follow MAX in either order.
            foreach (var parts in args.Skip(3).Select(arg => arg.Split(':')))
            {
                var character = new CharacterObject { StringId = parts[0], IsRanged = parts.Contains("ranged"), IsMounted = parts.Contains("mounted") };
                template.Stacks.Add(new PartyTemplateStack { Character = character, MinValue = int.Parse(parts[1]), MaxValue = int.Parse(parts[2]) });
            }
            // Any other KIND, such as "lord", leaves both flags false.
            var party = new MobileParty { IsBandit = args[0] == "bandit", IsGarrison = args[0] == "garrison" };
            // A LIMIT of "-1" matches the parameter's default.
            party.FillPartyStacks(template, int.Parse(args[2]));
            return party;
        }

        public static void Main(string[] args)
        {
            LoadMod();
            foreach (var troop in Fill(args).MemberRoster)
            {
                Console.WriteLine($"{troop.Key.StringId}: {troop.Value}");
            }
        }
    }
}
