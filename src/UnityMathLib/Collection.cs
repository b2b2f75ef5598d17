/*
 * Static helpers for Unity scenes and text: depth-first search of a GameObject hierarchy by name
 * or component type, layer assignment over a whole hierarchy, enum index lookup, array and object
 * casts, and conversion of amounts, time spans, dates and number arrays to and from delimited
 * text. The text helpers work in pairs: ImplodeArray joins values with a delimiter and the Explode
 * methods split them back, so DateTimeToString and StringToDateTime round-trip through six
 * colon-separated integers. Int arrays are joined through the float overload, and each split
 * method peels values off the front of the string one at a time. Nothing is stored between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityMathLib
{
    public class Collection : MonoBehaviour
    {


        //
        // ********************************************************************************
        // Find GameObject with name
        // NOTE: this does not work for unloaded Scene (use Resources Route)
        
        public static GameObject FindRecursively(GameObject pRootObject, string pObjectName)
        {
            // Pre-order depth-first search: the root's own name comes first, then each child in
            // index order, and a non-matching child is searched in full before its next sibling.
            // The first match wins and null means no match, with inactive objects included.
            // Example: if root A has children B (with child X) and X, searching for X returns B's
            // child, not A's direct child.
            Transform t_RootTransform = pRootObject.transform;
            Transform t_ChildTransform = null;
            GameObject t_ReturnObject = null;
            
            // Check Self Name
            if (pRootObject.name == pObjectName)
            {
                t_ReturnObject = pRootObject;
            }
            else
            {
                // Loops Through Children Checking Name
                for (int i = 0; i < t_RootTransform.childCount; ++i)
                {
                    t_ChildTransform = t_RootTransform.GetChild(i);
                    if (t_ChildTransform.gameObject.name == pObjectName)
                    {
                        t_ReturnObject = t_ChildTransform.gameObject;
                    }
                    else
                    {
                        t_ReturnObject = FindRecursively(t_ChildTransform.gameObject, pObjectName);
                    }

                    // End loop if found
                    if (t_ReturnObject != null)
                    {
                        break;
                    }
                }
            }

            return t_ReturnObject;
        }

        public static int GetEnumIndex(Array pEnumArray, string pEnumType)
        {
            // Returns the position of the first element whose ToString equals pEnumType, which for
            // an array from Enum.GetValues is the enum name. When nothing matches, the result
            // stays 0, which callers cannot tell apart from a match at index 0.
            int returnValue = 0;

            for (int i = 0; i < pEnumArray.Length; i++)
            {
                if (pEnumArray.GetValue(i).ToString() == pEnumType)
                {
                    returnValue = i;
                    break;
                }
            }

            return returnValue;
        }

        public static List<T> CastListTo<T>(Array pListToCast)
        {
            List<T> returnLust = new List<T>(0);

            for (int i = 0; i < pListToCast.Length; i++)
            {
                // Each element is cast from object, so value types unbox only to their exact boxed
                // type and a mismatch throws InvalidCastException.
                returnLust.Add((T)pListToCast.GetValue(i));
            }

            return returnLust;
        }

        public static T CastObjectAs<T>(object pObjToCast)
        {
            object returnObj = pObjToCast;

            // A plain runtime cast: a wrong type throws InvalidCastException, and null passes
            // through for reference types but throws for value types.
            return (T)returnObj;
        }

        public static T FindObjectTypeRecursively<T>(GameObject pRootObject) where T : UnityEngine.Object
        {
            // Uses the same pre-order search as FindRecursively, but matches the first object
            // carrying a component of type T and returns that object's first such component, or
            // null if no object in the hierarchy has one.
            Transform t_RootTransform = pRootObject.transform;
            Transform t_ChildTransform = null;
            Component t_ChildComponent = null;
            UnityEngine.Object t_ReturnObject = null;

            // Check Self Name
            if (pRootObject.GetComponent(typeof(T)) != null)
            {
                t_ReturnObject = pRootObject.GetComponent(typeof(T));
            }
            else
            {
            	// Loops Through Children Checking Name
                for (int i = 0; i < t_RootTransform.childCount; ++i)
                {
                    t_ChildTransform = t_RootTransform.GetChild(i);
                	if (t_ChildTransform.gameObject.GetComponent(typeof(T)) != null)
                    {
                    	t_ReturnObject = t_ChildTransform.gameObject.GetComponent(typeof(T));
                    }
                	else
                    {
                    	t_ReturnObject = FindObjectTypeRecursively<T>(t_ChildTransform.gameObject);
                    }

					// End loop if found
                	if (t_ReturnObject != null)
                    {
                    	break;
                    }
                }
            }

			return (T)(object)t_ReturnObject;
        }

        // Sets all children to certain layer
        public static void SetLayerRecursively(GameObject pGO, int pLayer)
        {
            if (pGO == null)
            {
                return;
            }
            
            // The true argument includes inactive objects, and the result also contains pGO
            // itself, so the root's layer changes too.
            foreach (Transform t_current in pGO.GetComponentsInChildren<Transform>(true))
            {
                t_current.gameObject.layer = pLayer;
            }
        }
        
        // ********************************************************************************
		// PARSING STRINGS
		// ********************************************************************************
        
		public static string ToCurrencyString(int pCurrencyValue)
        {
            string t_returnStr = pCurrencyValue.ToString();
            string bigMath = "999,999,999";
            // Numbers of three characters or fewer come back unchanged.
            if (t_returnStr.Length > 3)
            {
	            // Commas are inserted from the right, so earlier insertions never shift the
	            // positions still to come. Example: 1234567 has length 7, so i starts at 3 and
	            // inserts at index 4, giving 1234,567; then i is 0 and inserts at index 1, giving
	            // 1,234,567.
	            for (int i = t_returnStr.Length - 4; i >= (pCurrencyValue < 0 ? 1 : 0); i -= 3)
                {
                    t_returnStr = t_returnStr.Insert(i + 1, ",");
                }
            }

            return t_returnStr;
        }

        public static string TimeSpanToString(TimeSpan pTimeSpan)
        {
            string t_ReturnStr = string.Empty;

            // Each part is padded to two digits and joined with colons, so 1 h 5 min 9 s gives
            // 01:05:09. Hours is the 0–23 component, so whole days are not shown: a 26-hour span
            // prints 02:00:00.
            string[] t_Strgs = new string[3]
            {
                (pTimeSpan.Hours < 10)? "0"+pTimeSpan.Hours.ToString() :  pTimeSpan.Hours.ToString(),
                (pTimeSpan.Minutes < 10)? "0"+pTimeSpan.Minutes.ToString() :  pTimeSpan.Minutes.ToString(),
                (pTimeSpan.Seconds < 10)? "0"+pTimeSpan.Seconds.ToString() :  pTimeSpan.Seconds.ToString()
            };

            t_ReturnStr = Collection.ImplodeArray(t_Strgs, ":");

            return t_ReturnStr;
        }


        // ********************************************************************************
        // Datetime unpacking
        // ********************************************************************************

        public static string DateTimeToString(DateTime pDateTime)
        {
            string t_ReturnStr = string.Empty;

            // Parts are written in year, month, day, hour, minute, second order without padding,
            // so a minute of 5 appears as 5, not 05. Milliseconds and DateTimeKind are not kept.
            // The ints go through the float overload of ImplodeArray, which prints these small
            // whole numbers without decimals.
            int[] Dateparts = new int[6]{
                                        pDateTime.Year,
                                        pDateTime.Month,
                                        pDateTime.Day,
                                        pDateTime.Hour,
                                        pDateTime.Minute,
                                        pDateTime.Second
                                        };

            t_ReturnStr = Collection.ImplodeArray(Dateparts, ":");


            return t_ReturnStr;
        }
    
        public static DateTime StringToDateTime(string pStringTime)
        {
            // Needs at least six integers; extra parts are ignored, and fewer give
            // default(DateTime), i.e. DateTime.MinValue. A non-numeric part throws FormatException
            // from ExplodeArray, and an impossible value such as month 13 throws
            // ArgumentOutOfRangeException from the constructor.
            int[]  Dateparts = Collection.ExplodeArray(pStringTime,":");

            if (Dateparts.Length > 5)
            {
                return new DateTime(Dateparts[0],
                                    Dateparts[1],
                                    Dateparts[2],
                                    Dateparts[3],
                                    Dateparts[4],
                                    Dateparts[5]);
            }
            else
            {
                return new DateTime();
            }
        }


        
        // ********************************************************************************
        // Common Math Ops
        // ********************************************************************************
        
        public static Vector3 MultiplyVector(Vector3 pVector1, Vector3 pVector2)
        {
            // Component-wise product: (1,2,3) and (4,5,6) give (4,10,18).
            return new Vector3(pVector1.x * pVector2.x, pVector1.y * pVector2.y, pVector1.z * pVector2.z);
        }


        public static GameObject FindChildGameObject(GameObject pParentObj, string pObjectName)
        {
            GameObject returnObj = null;

            // Enumerating a Transform yields only its direct children, so unlike FindRecursively
            // this never looks at grandchildren; the first match wins and null is returned if
            // there is none.
            foreach (Transform tr in pParentObj.transform)
            {
                if (tr.gameObject.name == pObjectName)
                {
                    returnObj = tr.gameObject;
                    break;
                }

            }

            return returnObj;
        }

        // ********************************************************************************
        // ARRAYS to STRING
        // ********************************************************************************

        public static string ImplodeArray(Vector3 pVector, string pDelimiter)
        {
            // Produces x, y and z joined by the delimiter, each formatted as in
            // ImplodeArray(float[]).
            return ImplodeArray(new float[] { pVector.x, pVector.y, pVector.z }, pDelimiter);
        }

        public static string ImplodeArray(int[] pIntArray, string pDelimiter)
        {
            float[] FloatArray = new float[0];

            if (pIntArray == null)
            {
                return string.Empty;
            }
            else
            {
                if (pIntArray.Length <= 0)
                {
                    return string.Empty;
                }
                else
                {
                    // Each int is widened to float so that one join routine serves both types. A
                    // float keeps about seven significant digits, so above 16777216 some values
                    // round, and values of eight digits or more print in exponent form such as
                    // 1.234568E+07, which ExplodeArray cannot read back.
                    FloatArray = new float[pIntArray.Length];
                    for (int i = 0; i < pIntArray.Length; i++)
                    {
                        FloatArray[i] = pIntArray[i];
                    }

                    return ImplodeArray(FloatArray, pDelimiter);
                }

            }
            
        }
        
        public static string ImplodeArray(float[] pIntArray, string pDelimiter)
        {
            string t_ReturnStr = string.Empty;

            if (pIntArray == null)
            {
                return t_ReturnStr;
            }
            else
            {
                if (pIntArray.Length <= 0)
                {
                    return t_ReturnStr;
                }
                else
                {
                    // Null or empty input gives an empty string. Otherwise the first value is
                    // written bare and each later one is prefixed by the delimiter, so there is no
                    // trailing delimiter. ToString follows the current culture, whose decimal
                    // separator may be a comma.
                    t_ReturnStr = pIntArray[0].ToString();

                    for (int i = 1; i < pIntArray.Length; i++)
                    {
                        t_ReturnStr += pDelimiter;
                        t_ReturnStr += pIntArray[i].ToString();
                    }

                    return t_ReturnStr;
                }

            }        
            

        }
        
        public static string ImplodeArray(string[] pStrArray, string pDelimiter)
        {
            string t_ReturnStr = string.Empty;

            if (pStrArray == null)
            {
                return t_ReturnStr;
            }
            else
            {
                if (pStrArray.Length <= 0)
                {
                    return t_ReturnStr;
                }
                else
                {
                    // Follows the same joining rule as the float overload; a null element throws
                    // NullReferenceException at its ToString call.
                    t_ReturnStr = pStrArray[0].ToString();

                    for (int i = 1; i < pStrArray.Length; i++)
                    {
                        t_ReturnStr += pDelimiter;
                        t_ReturnStr += pStrArray[i].ToString();
                    }

                    return t_ReturnStr;
                }

            }
            

        }
        // ********************************************************************************
        // STRING to Array
        // BASED ON PHP: http://php.net/manual/en/function.explode.php
        // ********************************************************************************    
        
        public static int[] ExplodeArray(string pString, string pDelimiter)
        {
            return ExplodeArrayAsList(pString, pDelimiter).ToArray();
        }

        public static List<int> ExplodeArrayAsList(string pString, string pDelimiter)
        {
            List<int> returnList = new List<int>(10);

            string tempStr = string.Empty;
            
            // Collect Strings easily in loop
            int tempInt = 0;
            
            // Convert Strings to Int

            int t_DelimLoc = 0;
            
            // Each pass takes the text before the first delimiter, converts it with
            // Convert.ToInt32, then removes that value and the delimiter.
            // Example: 3:14:9 yields 3 and leaves 14:9, then yields 14
            // and leaves 9 for the tail step. An empty field, as in 1::2, throws FormatException,
            // and a null pString throws at Contains.
            while (pString.Contains(pDelimiter))
            {
                // Find Location of Delmiter
                t_DelimLoc = pString.IndexOf(pDelimiter);
                
                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);
                
                // Cast to INT
                tempInt = Convert.ToInt32(tempStr);
                
                // Add to List
                returnList.Add(tempInt);
                
                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc + pDelimiter.Length);
            }

            // get remaining string
            if (pString.Length > 0)
            {
                // Whatever remains after the last delimiter is the final value. A trailing
                // delimiter leaves nothing here, so 1:2: yields only 1 and 2, and empty input
                // yields an empty list.
                t_DelimLoc = pString.Length;
                
                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);
                
                // Cast to INT
                tempInt = Convert.ToInt32(tempStr);
                
                // Add to List
                returnList.Add(tempInt);
                
                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc);
            }
        
            return returnList;
        }
        
        public static string[] ExplodeArrayAsString(string pString, string pDelimiter)
        {
            return ExplodeArrayAsStringList(pString, pDelimiter).ToArray();
        }

        public static List<string> ExplodeArrayAsStringList(string pString, string pDelimiter)
        {
            List<string> returnList = new List<string>(10);

            string tempStr = string.Empty;
            string tempStrPiece = string.Empty;

            int t_DelimLoc = 0;

            // Uses the same peeling loop as ExplodeArrayAsList but keeps each piece as text, so
            // empty fields survive: a::b gives a, an empty string, then b. A leading delimiter
            // gives a leading empty string, while a trailing one adds nothing.
            while (pString.Contains(pDelimiter))
            {
                // Find Location of Delmiter
                t_DelimLoc = pString.IndexOf(pDelimiter);

                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);

                tempStrPiece = tempStr;

                // Add to List
                returnList.Add(tempStrPiece);

                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc + pDelimiter.Length);
            }

            // get remaining string
            if (pString.Length > 0)
            {
                t_DelimLoc = pString.Length;

                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);

                tempStrPiece = tempStr;

                // Add to List
                returnList.Add(tempStrPiece);

                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc);
            }

            return returnList;
        }
        
        public static float[] ExplodeArrayAsFloat(string pString, string pDelimiter)
        {
            List<float> returnList = new List<float>(10);
            
            string tempStr = string.Empty;
            
            // Collect Strings easily in loop
            float tempInt = 0;
            
            int t_DelimLoc = 0;
            
            // Same loop, but with float.Parse, which reads the current culture's number format, so
            // text written by ImplodeArray(float[]) reads back only under the same culture.
            while (pString.Contains(pDelimiter))
            {
                // Find Location of Delmiter
                t_DelimLoc = pString.IndexOf(pDelimiter);
                
                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);
                
                // Parse to float
                tempInt = float.Parse(tempStr);
                
                // Add to List
                returnList.Add(tempInt);
                
                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc + pDelimiter.Length);
            }
            
            // get remaining string
            if (pString.Length > 0)
            {
                t_DelimLoc = pString.Length;
                
                // Get Next Value
                tempStr = pString.Substring(0, t_DelimLoc);
                
                // Parse to float
                tempInt = float.Parse(tempStr);
                
                // Add to List
                returnList.Add(tempInt);
                
                // Pop Value out of string
                pString = pString.Remove(0, t_DelimLoc);
            }
            
            return returnList.ToArray();
        }
    }
}
