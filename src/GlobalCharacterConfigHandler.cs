using System.Collections;
using System.Collections.Generic;
using Mono.Xml;

/// <summary>
/// Reads CharacterConfig. CharacterList is ordered by id, so list position and id agree for ids
/// 0 to N-1; CharacterMap finds a character by id.
/// </summary>
public class GlobalCharacterConfigHandler : SmallXmlParser.IContentHandler
{
	public List<CharacterData> CharacterList = new List<CharacterData>();
	public Hashtable CharacterMap = new Hashtable();

	public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
	{
		if (name != "character") return;

		CharacterData c = new CharacterData();
		c.id = int.Parse(attrs.GetValue("id"));
		c.name = attrs.GetValue("name");
		c.tier = int.Parse(attrs.GetValue("tier"));
		c.odd = int.Parse(attrs.GetValue("odd"));
		c.speed = float.Parse(attrs.GetValue("speed"));
		c.minSpeed = float.Parse(attrs.GetValue("minSpeed"));
		c.obsRecovery = float.Parse(attrs.GetValue("obsRecovery"));
		c.tileOffset = int.Parse(attrs.GetValue("tileOffset"));
		c.Purchasable = attrs.GetValue("price") != null;
		if (c.Purchasable)
		{
			c.priceInDollar = float.Parse(attrs.GetValue("price"));
		}

		CharacterList.Add(c);
		CharacterList.Sort((a, b) => a.id.CompareTo(b.id));
		CharacterMap[c.id] = c;
	}

	public void OnEndElement(string name)
	{
	}

	public void OnChars(string text)
	{
	}
}
