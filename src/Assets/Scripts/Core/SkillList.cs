/*
 * Saves a skill list to XML as skill names and rebuilds it by looking each name up in
 * Skill.GetSkills().
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class SkillList : IXmlSerializable
{
	public List<Skill> Skills = new List<Skill>();

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (!empty)
		{
			List<string> list = XmlReaderEx.Read<List<string>>(reader);
			// A name that matches no skill becomes null and is then dropped, so unknown names
			// vanish and do not throw.
			Skills = list.ConvertAll((string skill) => Array.Find(Skill.GetSkills(), (Skill s) => s.Name == skill)).FindAll((Skill s) => s != null);
			reader.ReadEndElement();
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		List<string> list = Skills.ConvertAll((Skill skill) => skill.Name);
		XmlWriterEx.Write<List<string>>(writer, list);
	}
}
