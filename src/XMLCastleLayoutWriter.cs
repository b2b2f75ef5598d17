/*
 * Serializes a CastleLayout to a tab-indented XML string with no declaration, in the element order
 * XMLCastleLayoutLoader reads back. Each room is opened by the caller and closed inside
 * WriteRoomLayout.
 */
using UnityEngine;
using System.Xml;
using System.IO;

public class XMLCastleLayoutWriter
{
	public string WriteCastleLayout(CastleLayout pCastleLayout)
	{
		XmlWriterSettings settings = new XmlWriterSettings ();
		settings.Indent = true;
		settings.IndentChars = "\t";
		settings.OmitXmlDeclaration = true;
		
		using (StringWriter stringWriter = new StringWriter())
		{
			using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
			{
				// Because OmitXmlDeclaration is set, no declaration is emitted here.
				writer.WriteStartDocument ();
				writer.WriteStartElement ("xml");
				writer.WriteStartElement ("CastleLayout");

				writer.WriteElementString ("NPCCastleLayoutID", pCastleLayout.castleID.ToString ());
				writer.WriteElementString ("CastleLayoutName", pCastleLayout.castleName.ToString ());
				writer.WriteElementString ("CastleHeartLevel", pCastleLayout.castleHeartLvl.ToString());

				// WriteRoomLayout writes the closing tag for this element, so each call must
				// follow exactly one WriteStartElement.
				writer.WriteStartElement ("DockRoom");
				// Rooms are never written as empty elements; a null room throws inside
				// WriteRoomLayout.
				WriteRoomLayout(pCastleLayout.dockRoomLayout, writer); // End DockRoom

				writer.WriteStartElement ("HeartRoom");
				WriteRoomLayout(pCastleLayout.heartRoomLayout, writer); // End HeartRoom
				
				writer.WriteStartElement("AllOtherRooms");
				
				for(int j = 0; j < pCastleLayout.theOtherRooms.Count; j++)
				{
					writer.WriteStartElement("OtherRoom");
					WriteRoomLayout(pCastleLayout.theOtherRooms[j], writer);
				}
					
				// The writer is closed before the StringWriter is read so its buffered output is
				// flushed into it.
				writer.Close ();
			}

			return stringWriter.ToString();
		}
	}
	
	void WriteRoomLayout(RoomLayout pRoomLayout, XmlWriter pWriter)
	{
		pWriter.WriteElementString("PlayerRoomID", pRoomLayout.roomData.playerRoomID.ToString());
		pWriter.WriteElementString("RoomTypeID", pRoomLayout.roomData.roomID.ToString());
		pWriter.WriteElementString("SkinTypeID", pRoomLayout.roomData.skinData.id.ToString());
		pWriter.WriteElementString("RoomTileID", pRoomLayout.roomData.roomTileID.ToString());
		pWriter.WriteElementString("UpgradeLevel", pRoomLayout.roomData.upgradeLevel.ToString());
		// Written as an integer to match the loader's cast back to RotationIteration.
		pWriter.WriteElementString("RotationIteration", ((int)pRoomLayout.roomData.rotIteration).ToString());

		// With no objects this comes out self-closing, which the loader detects through
		// IsEmptyElement.
		pWriter.WriteStartElement("AllPlaceableObjects");

		for(int i = 0; i < pRoomLayout.roomObjects.Count; i++)
		{
			WriteRoomPlaceableData(pRoomLayout.roomObjects[i], pWriter);
		}

		pWriter.WriteEndElement();
		// Closes the room element opened by the caller.
		pWriter.WriteEndElement();  // ending Room
	}

	void WriteRoomPlaceableData(PlaceableData pPlaceableData, XmlWriter pWriter)
	{
		pWriter.WriteStartElement("PlaceableObject");

		pWriter.WriteElementString("ActorType", ((int)pPlaceableData.objectType).ToString());
		pWriter.WriteElementString("ObjectID", pPlaceableData.objectID.ToString());
		pWriter.WriteElementString("PlayerRoomID", pPlaceableData.playerRoomID.ToString());
		pWriter.WriteElementString("CurrentTileID", pPlaceableData.currentTileID.ToString());
		pWriter.WriteElementString("UpgradeLevel", pPlaceableData.upgradeLvl.ToString());
		pWriter.WriteElementString("RotationIteration", ((int)pPlaceableData.rotIteration).ToString());
		
		pWriter.WriteEndElement();
	}
}
