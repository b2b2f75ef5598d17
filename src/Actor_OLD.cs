/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Actor_OLD : MonoBehaviour
{

}
