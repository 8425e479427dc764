/*
 * Base town building: it holds its town, type, level and construction turn, and charges the type's
 * maintenance each turn. It also handles upgrades and the building dialog, and reads and writes
 * itself as XML. OnSelected shows the type's dialog with a callback that draws the default Upgrade
 * and OK buttons, or draws them directly when there is no dialog. ReadXml and WriteXml must keep
 * the same field order: type name, level, construction day.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class Building : IXmlSerializable
{
	protected Town m_town;
	public BuildingType Type;
	public int Level;
	public int ConstructionDay; // When the building began construction (or was created)
	
	protected BuildingDialogUI m_activeDialog = null;

	/// <summary>
	/// Leaves the town unset until SetTown is called, as happens when building from XML.
	/// </summary>
	public Building()
	{
	}
	
	public Building(Town town, BuildingType type)
	{
		m_town = town;
		ConstructionDay = Game.World.Turn;
		Type = type;
	}
	
	public void SetTown(Town t)
	{
		m_town = t;
	}

	public Town GetTown()
	{
		return m_town;
	}
	
	public virtual void UpdateTurn()
	{
		Game.World.Resources -= Type.Maintainance;
	}
	
	public virtual void AllianceChanged(TownAllianceLevel level)
	{
	}
	
	public bool CanUpgrade()
	{
		int nextLevel = Level + 1;
		// Costs is indexed by level: with 3 costs, level 1 can upgrade when resources cover
		// Costs[2], but level 2 cannot upgrade.
		return ((nextLevel < Type.Costs.Length) && (Game.World.Resources >= Type.Costs[nextLevel]));
	}
	
	public bool HasUpgrade()
	{
		int nextLevel = Level + 1;
		return (nextLevel < Type.Costs.Length);
	}
	
	public virtual bool OnSelected(TownUI ui)
	{
		if(null != Type.Dialog)
		{
			BuildingDialogUI dialog = UIManager.ShowDialog(Type.Dialog) as BuildingDialogUI;
			dialog.Building = this;
			// The callback returns true once OK is pressed, which also clears the active dialog.
			dialog.OnGuiCallback = () =>
				{
					if(DefaultBuildingUI(ui))
					{
						m_activeDialog = null;
						return true;
					}
					return false;
				};
			m_activeDialog = dialog;
			return true;
		}
		else
		{
			return DefaultBuildingUI(ui);
		}
	}
	
	protected bool DefaultBuildingUI(TownUI ui)
	{
		// Upgrade is drawn only when a next level exists, and enabled only when it is affordable.
		if(HasUpgrade() && GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
        GameUI.ScreenHeight - GameUI.ButtonHeight*2 - GameUI.ButtonSpacing*2, "Upgrade", CanUpgrade()))
		{
			if(ui.UpgradeBuilding(this))
			{
				// Lets an open dialog refresh after a successful upgrade.
				if(null != m_activeDialog)
				{
					m_activeDialog.BuildingUpgraded();
				}
			}
		}
		
		// The return value tells the caller whether OK was pressed.
		return GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
        GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok);
	}
	
	public XmlSchema GetSchema()
	{
		return null;
	}

	void IXmlSerializable.ReadXml(XmlReader reader)
	{
		// The explicit interface method also consumes the end tag, so overrides of the virtual
		// ReadXml can read extra content before it.
		ReadXml(reader);
		reader.ReadEndElement();
	}
	
	public virtual void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		
		reader.ReadStartElement();
		if(!reader.IsEmptyElement)
		{
			string buildingName = reader.Read<string>();
			Type = BuildingType.FindType(buildingName);
			// An unknown type name aborts loading with an XmlException.
			if(null == Type)
			{
				throw new XmlException("Unknown building type " + buildingName);
			}
			Level = reader.Read<int>();
			ConstructionDay = reader.Read<int>();
		}
	}
	
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.Write<string>(Type.Name);
		writer.Write<int>(Level);
		writer.Write<int>(ConstructionDay);
	}
}
