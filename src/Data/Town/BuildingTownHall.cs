/*
 * Town hall that earns gold and offers heroes for recruitment. Each turn it pays maintenance, adds
 * gold and every GenerationRate turns rebuilds the recruit list. Construction and alliance changes
 * also rebuild the list. Recruits are saved after the base building fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class BuildingTownHall : Building
{
	public List<Character> Recruits;
	
	public BuildingTownHall()
	{
	}
	
	public BuildingTownHall(Town town, BuildingType type) : base(town, type)
	{
		SelectHeroes();
	}

	private RecruitBuildingType RecruitType {
		// Assumes Type is a RecruitBuildingType; the cast throws otherwise.
		get { return (RecruitBuildingType)Type; }
	}
	
	public override void AllianceChanged(TownAllianceLevel level)
	{
		base.AllianceChanged(level);
		SelectHeroes();
	}

	public override void UpdateTurn()
	{
		base.UpdateTurn();
		// Example: level 2 with Income 10 adds 30 gold.
		Game.World.Resources.Gold += (1 + Level) * RecruitType.Income;
		
		// Example: GenerationRate 7 refreshes recruits on turns 7, 14 and so on.
		if(Game.World.Turn % RecruitType.GenerationRate == 0)
		{
			SelectHeroes();
			MessageLog.AddMessage("New Heroes are ready for recruitment");
		}
	}
	
	public void SelectHeroes()
	{
		Recruits = new List<Character>();

		// Fame adds one recruit per 3 levels: BaseRecruits 2 and FameLv 7 give 4, capped at 5,
		// then reduced by 2, to no fewer than 1, in capturable towns.
		int numRecruits = RecruitType.BaseRecruits + Mathf.Max(0, Game.FameLv / 3);
		
		// Cant recruit more than 5 heroes
		numRecruits = Mathf.Min(numRecruits, 5);
		
		// Reduce the number of recruits in a capturable towns
		if(m_town is CapturableTown)
		{
			numRecruits = Mathf.Max(1, numRecruits - 2);
		}
		
		for(int i=0;i<numRecruits;++i)
		{
			// Get a hero class
			CharacterClass p_class = RecruitType.Classes.FromArray();
			
			// Higher level where there is more fame
			int p_level = UnityEngine.Random.Range(0, Game.FameLv) + 1;

			if(null != RecruitType.InitialClass)
			{
				// With an InitialClass set, the first BaseRecruits slots and any level-1 roll
				// become level-1 heroes of that class.
				if(p_level == 1 || i < RecruitType.BaseRecruits)
				{
					p_class = RecruitType.InitialClass;
					p_level = 1;
				}
			}
			
			// Pick a portrait
			PortraitSettings p_portrait = PortraitManager.Instance.
				CreateSettings(p_class.Race, p_class.Sexes.FromArray());
			
			// 15% chance of 2 traits
			// 55% chance of 1 trait
			// 30% chance of 0 trait
			
			List<Skill> traits = new List<Skill>();
			
			int p_traitcount = 0;
			
			float traitRoll = UnityEngine.Random.value;
			if(traitRoll < 0.15f)
			{
				p_traitcount = 2;
			}
			else if(traitRoll < 0.7f)
			{
				p_traitcount = 1;
			}
			
			while(traits.Count < p_traitcount)
			{
				Skill trait = null;
				// Redraws until the trait is new, so the trait list must hold at least
				// p_traitcount distinct entries for the loop to finish.
				do
				{
					trait = Skill.GetTraits().FromArray();
				} while(traits.Contains(trait));
				
				traits.Add(trait);
			}
			
			Character character = Character.CreatePlayer(p_class, p_level, traits, p_portrait);
			Recruits.Add(character);
		}
	}
	
	public override void ReadXml (XmlReader reader)
	{
		base.ReadXml (reader);
		// Reads recruits after the base fields, matching the order of WriteXml.
		Recruits = reader.Read<List<Character>>();
	}

	public override void WriteXml (XmlWriter writer)
	{
		base.WriteXml (writer);
		writer.Write<List<Character>>(Recruits);
	}
}
