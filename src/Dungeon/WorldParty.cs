/*
 * Places a party on the world map by wrapping a Party together with movement points, an Index that
 * picks its textures, and a WorldPath. ReadXml reads the fields in the same order WriteXml writes
 * them. It then sets each active member's Party back to the loaded one and rebuilds the icons,
 * which are marked XmlIgnore and are never saved.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class WorldParty : WorldEntity
{
	public Party Party;
	public int MovementPoints;
	public int MaxMovementPoints;
	public int Index;
	
	[XmlIgnore]
	public TextureAtlasEntry BackgroundImage;
	[XmlIgnore]
	public TextureAtlasEntry Icon;
	[XmlIgnore]
	public TextureAtlasEntry BoatIcon;
	
	public WorldPath Path;
	
	[XmlIgnore]
	public int VisionRadius
	{
		get
		{
			var radius = 1; // Always have at least radius 1.
			foreach (var member in Party.ActiveMembers)
			{
				// Find stops at the first match, so each member counts once; two scouts give a
				// radius of 3.
				if (member.Skills.Find(s => s.Name == "Scouting") != null)
				{
					++radius;
				}
			}
			return radius;
		}
	}
	
	public WorldParty()
	{
	}
	
	public WorldParty(Point position, Party party) : base(position)
	{
		Party = party;
	}

	public void SetIcons()
	{
		// With Index 2, the names looked up are party_2, player_boat_0002 and bg_2.
		Icon = FlowController.Instance.WorldTextures.FindEntry("party_" + Index);
		BoatIcon = FlowController.Instance.WorldTextures.FindEntry("player_boat_000" + Index);
		
		BackgroundImage = GameUI.Icons.FindEntry("bg_" + Index);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		
		Party = reader.Read<Party>();
		MovementPoints = reader.Read<int>();
		MaxMovementPoints = reader.Read<int>();
		Index = reader.Read<int>();
		Path = reader.Read<WorldPath>();
		
		foreach (var member in Party.ActiveMembers)
		{
            member.Party = Party;
		}
		
		SetIcons();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		
		writer.Write(Party);
		writer.Write(MovementPoints);
		writer.Write(MaxMovementPoints);
		writer.Write(Index);
		writer.Write(Path);
	}
}
