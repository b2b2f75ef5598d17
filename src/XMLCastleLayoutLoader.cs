/*
 * Parses castle layout XML into a CastleLayout with a forward-only XmlReader, so elements must
 * appear in the exact order XMLCastleLayoutWriter emits. The reader takes the layout ID and name
 * and an optional heart level. It then reads optional dock and heart rooms and a list of other
 * rooms, each with its placeable objects. Room names and skins are resolved through DataManager
 * from the stored IDs. The last result also stays in castleLayout.
 */
using UnityEngine;
using System.Xml;
using System.IO;

public class XMLCastleLayoutLoader
{
	public CastleLayout castleLayout;

	public CastleLayout LoadLayoutFromXml(string pXmlText)
	{
		XmlReaderSettings settings = new XmlReaderSettings ();
		settings.IgnoreWhitespace = true;

		// The bundled layout is loaded on every call but used only when pXmlText equals
		// string.Empty. A null pXmlText makes StringReader throw.
		TextAsset xmlData = Resources.Load("TextAssets/XMLLayout") as TextAsset;

		string xmlText = (pXmlText != string.Empty) ? pXmlText : xmlData.text;

		castleLayout = new CastleLayout();

		using (XmlReader reader = XmlReader.Create(new StringReader(xmlText), settings))
		{
			ReadXmlData(reader);
		}

		return castleLayout;
	}

	public void ReadXmlData(XmlReader reader)
	{
		// Any element missing or out of order here makes ReadStartElement throw an XmlException.
		reader.ReadStartElement ("xml");
		reader.ReadStartElement ("CastleLayout");

		reader.ReadStartElement ("NPCCastleLayoutID");
		// After ReadStartElement the reader sits on the text node: Value gives the text, Skip
		// moves past it, and ReadEndElement consumes the closing tag. int.Parse throws on
		// non-numeric text.
		castleLayout.castleID = int.Parse(reader.Value);
		reader.Skip ();
		reader.ReadEndElement ();
		
		reader.ReadStartElement ("CastleLayoutName");
		castleLayout.castleName = reader.Value;
		reader.Skip();
		reader.ReadEndElement ();

		// A missing heart level defaults to 1.
		if(reader.IsStartElement("CastleHeartLevel"))
		{
			reader.ReadStartElement ("CastleHeartLevel");
			castleLayout.castleHeartLvl = int.Parse(reader.Value);
			reader.Skip();
			reader.ReadEndElement ();
		}
		else
		{
			castleLayout.castleHeartLvl = 1;
		}

		if(reader.IsStartElement("DockRoom"))
		{
			castleLayout.dockRoomLayout = ReadRoomLayout("DockRoom", reader);
		}

		if(reader.IsStartElement("HeartRoom"))
		{
			castleLayout.heartRoomLayout = ReadRoomLayout("HeartRoom", reader);
		}

		// A self-closing AllOtherRooms element is skipped whole; otherwise its OtherRoom children
		// are read until a different element appears.
		if(!reader.IsEmptyElement)
		{
			reader.ReadStartElement("AllOtherRooms");
			
			while(reader.IsStartElement("OtherRoom"))
			{
				RoomLayout roomReader = ReadRoomLayout("OtherRoom", reader);

				if(roomReader != null)
				{
					castleLayout.theOtherRooms.Add(roomReader);
				}
			}

			reader.ReadEndElement();
		}
		else
		{
			reader.Skip();
		}

		// Closes CastleLayout and then xml.
		reader.ReadEndElement();
		reader.ReadEndElement();
	}
	
	/// <summary>
	/// A self-closing room element such as DockRoom is consumed and yields null. Otherwise the six
	/// fields are read in fixed order and the room end tag is consumed at the end.
	/// </summary>
	public RoomLayout ReadRoomLayout(string pRoomName, XmlReader pReader)
	{
		bool isEmpty = pReader.IsEmptyElement;
		pReader.ReadStartElement(pRoomName);
		RoomLayout roomReader = null;

		if(!isEmpty)
		{
			roomReader = new RoomLayout();
			pReader.ReadStartElement("PlayerRoomID");
			// ReadContentAsInt reads the text and leaves the reader on the end tag that
			// ReadEndElement then consumes.
			roomReader.roomData.playerRoomID = pReader.ReadContentAsInt();
			pReader.ReadEndElement();

			pReader.ReadStartElement("RoomTypeID");
			roomReader.roomData.roomID = pReader.ReadContentAsInt();
			roomReader.roomData.roomName = Singleton<DataManager>.Instance.GetRoomName(roomReader.roomData.roomID);
			pReader.ReadEndElement();

			pReader.ReadStartElement("SkinTypeID");
			roomReader.roomData.skinData = Singleton<DataManager>.Instance.GetSkinData(pReader.ReadContentAsInt());
			pReader.ReadEndElement();

			pReader.ReadStartElement("RoomTileID");
			roomReader.roomData.roomTileID = pReader.ReadContentAsInt();
			pReader.ReadEndElement();

			pReader.ReadStartElement("UpgradeLevel");
			roomReader.roomData.upgradeLevel = pReader.ReadContentAsInt();
			pReader.ReadEndElement();

			pReader.ReadStartElement("RotationIteration");
			// The integer is cast to the enum unchecked, so any number is accepted.
			roomReader.roomData.rotIteration = (RotationIteration)pReader.ReadContentAsInt();
			pReader.ReadEndElement();

			// Handles AllPlaceableObjects written as a self-closing tag, which the writer produces
			// for a room with no objects.
			if(!pReader.IsEmptyElement)
			{
				pReader.ReadStartElement("AllPlaceableObjects");
				
				while(pReader.IsStartElement("PlaceableObject"))
				{
					PlaceableData objReader = ReadRoomObjects(pReader);

					if(objReader != null)
					{
						roomReader.roomObjects.Add(objReader);
					}
				}

				pReader.ReadEndElement();
			}
			else
			{
				pReader.Skip();
			}

			pReader.ReadEndElement();
		}

		return roomReader;
	}

	/// <summary>
	/// Returns null for a self-closing PlaceableObject element; otherwise reads six integer fields
	/// in fixed order.
	/// </summary>
	public PlaceableData ReadRoomObjects(XmlReader pReader)
	{
		bool isEmpty = pReader.IsEmptyElement;
		
		pReader.ReadStartElement ("PlaceableObject");

		PlaceableData objReader = null;

		if(!isEmpty)
		{
			objReader = new PlaceableData();

			pReader.ReadStartElement ("ActorType");
			objReader.objectType = (ActorType)pReader.ReadContentAsInt();       // ActorType
			pReader.ReadEndElement();

			pReader.ReadStartElement ("ObjectID");
			objReader.objectID = pReader.ReadContentAsInt();      				// ObjectType
			pReader.ReadEndElement();	

			pReader.ReadStartElement ("PlayerRoomID");
			objReader.playerRoomID = pReader.ReadContentAsInt();      			// PlayerRoomID
			pReader.ReadEndElement();	

			pReader.ReadStartElement ("CurrentTileID");
			objReader.currentTileID = pReader.ReadContentAsInt();      			// CurrentTileID
			pReader.ReadEndElement();	

			pReader.ReadStartElement ("UpgradeLevel");
			objReader.upgradeLvl = pReader.ReadContentAsInt();      			// UpgradeLevel
			pReader.ReadEndElement();

			pReader.ReadStartElement ("RotationIteration");
			objReader.rotIteration = (RotationIteration)pReader.ReadContentAsInt(); // RotationIteration
			pReader.ReadEndElement();

			// Moves past the closing PlaceableObject tag.
			pReader.Skip();
		}

		return objReader;
	}
}
