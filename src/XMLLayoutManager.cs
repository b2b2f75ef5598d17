using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes care of saving and also loading castle layouts references NPCCastles and CastleLayouts
/// </summary>
public class XMLLayoutManager : Singleton<XMLLayoutManager>
{
    public List<CastleLayout> allXMLLayouts;

    private void Start()
    {
        Initialize();
    }

    public void Initialize ()
    {
        allXMLLayouts = new List<CastleLayout>(0);
    }

    /// <summary>
    /// Loads the castle layout that corresponds to the pNPC castle id . Serializes the XML to CastleLayout class and caches it in AllXMLLayouts
    /// </summary>
    /// <param name="pNPCCastleLayoutID"></param>
    public IEnumerator __LoadCastleLayout(int pNPCCastleLayoutID)
    {
        string remotePath = NetworkUpdateManager.XMLLayoutURI + "XMLCastleLayout_" + pNPCCastleLayoutID.ToString() + ".xml?t=" + Random.Range(0.0f, 100000.0f);
        Debug.Log("Starting download: " + remotePath);
        using (WWW www = new WWW(remotePath))
        {
            yield return www;
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                //we got the xml (www.text) so let's give it to our reader
                XMLCastleLayoutLoader layoutLoader = new XMLCastleLayoutLoader();
                CastleLayout newLayout = layoutLoader.LoadLayoutFromXml(www.text);
                if(newLayout != null)
                {
                    //first, we check if we already have it;
                    CastleLayout oldLayout = allXMLLayouts.Find(el => el.castleID == newLayout.castleID);
                    if(oldLayout != null)
                    {
                        //we should remove it to replace it with our new one;
                        allXMLLayouts.Remove(oldLayout);
                    }

                    allXMLLayouts.Add(newLayout);
                }
                Debug.Log("Layout Loaded and added to List. Castle Name: " + (newLayout != null ? newLayout.castleName : string.Empty));
            }
            else
            {
                Debug.Log(www.error);
            }
            www.Dispose();
        }
        Debug.Log("Finished Loading!");
    }

    public IEnumerator __SaveCastleLayout (CastleLayout pCastleLayout, string pPassword)
    {
        XMLCastleLayoutWriter xmlWriter = new XMLCastleLayoutWriter();
        string xmlLayout = xmlWriter.WriteCastleLayout(pCastleLayout);
        PHPConnectManager.Instance.SendRequest_PutLayoutXMLDoc(pCastleLayout.castleID, pPassword, xmlLayout);
        yield return new WaitForEndOfFrame();
    }
}
